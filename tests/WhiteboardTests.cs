/*
 * Tests the drawing client against a running server. RunningClient drives a client form's mouse
 * and key handlers, and the checks look at what other clients, the server form and painted bitmaps
 * end up with. Changes reach other boards asynchronously, so most checks wait through
 * RunningServer.WaitFor. The last tests use the client classes alone: offset clamping, hit tests,
 * matching message numbers in both programs, and a round trip of each object kind through the
 * server's LORDELIX classes and back through the client's ProcessMsg.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DH_Client;
using Xunit;

public class WhiteboardTests
{
	[Fact]
	public void TheBoardPaintsWhiteWithItsGrid_TheGMsSpacingReachesThePlayers()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient gm = new RunningClient("Gm").Connect().BecomeGM())
		using (RunningClient player = new RunningClient("Pia").Connect())
		{
			// Paint renders the player's board. The column at x=30 is blank and x=40 lies on a
			// grid line.
			Bitmap board = player.Paint();
			Assert.Equal(Color.White.ToArgb(), board.GetPixel(30, 290).ToArgb());
			Assert.NotEqual(Color.White.ToArgb(), board.GetPixel(40, 290).ToArgb());

			// The GM's slider sets spacing 60, which reaches the player, whose own slider is
			// disabled, and the grid line moves from 40 to 60.
			gm.Form.trckbar_GridSpacing.Value = 60;
			Assert.True(RunningServer.WaitFor(() => player.Form._Settings.GridSpacing == 60));
			Assert.False(player.Form.trckbar_GridSpacing.Enabled);
			board = player.Paint();
			Assert.Equal(Color.White.ToArgb(), board.GetPixel(40, 290).ToArgb());
			Assert.NotEqual(Color.White.ToArgb(), board.GetPixel(60, 290).ToArgb());

			// Turning DrawGrid off leaves the column at 60 white.
			player.Form._Settings.DrawGrid = false;
			Assert.Equal(Color.White.ToArgb(), player.Paint().GetPixel(60, 290).ToArgb());
		}
	}

	[Fact]
	public void APlayersTokenIsPlacedMovedAndTurned_EveryoneSeesIt()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient gm = new RunningClient("Gm").Connect())
		using (RunningClient player = new RunningClient("Pia").Connect())
		{
			// Neither client is GM here. A player's left click places its own token, named after
			// it and tied to its player id.
			player.Click(MouseButtons.Left, 200, 200);
			Assert.True(RunningServer.WaitFor(() => gm.Objects(typeof(WBObject_Player)).Count == 1));
			WBObject_Player token = (WBObject_Player)gm.Objects(typeof(WBObject_Player))[0];
			Assert.Equal("Pia", token.Name);
			Assert.Equal(player.Form.MyPlayerID, token.PlayerID);

			// A second left click moves the token, and going from 200,200 to 300,260 is an offset
			// of 100,60.
			player.Click(MouseButtons.Left, 300, 260);
			Assert.True(RunningServer.WaitFor(() => token.OffsetX == 100 && token.OffsetY == 60));
			// A right click sets position 1. A middle click at 400,160 lies 100 right and 100 up
			// from 300,260, which turns the facing to π/4.
			player.Click(MouseButtons.Right, 300, 260);
			Assert.True(RunningServer.WaitFor(() => token.position == 1));
			player.Click(MouseButtons.Middle, 400, 160);
			Assert.True(RunningServer.WaitFor(() => Math.Abs(token.blickrichtung - Math.PI / 4) < 0.01));
			Assert.Equal("Player", server.Form.lstWBObjects.Items[0]);

			// The pixel 7 right of the token's point is drawn, so the token is painted on the GM's
			// board too.
			Bitmap board = gm.Paint();
			Assert.NotEqual(Color.White.ToArgb(), board.GetPixel(300 + 7, 260).ToArgb());
		}
	}

	[Fact]
	public void AReceivedPingMarksTheBoardInRed()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient gm = new RunningClient("Gm").Connect().BecomeGM())
		using (RunningClient player = new RunningClient("Pia").Connect())
		{
			// Tool 9 places an NPC, and the player's copy is then looked up by its index.
			gm.Tool(9);
			gm.Click(MouseButtons.Left, 100, 100);
			Assert.True(RunningServer.WaitFor(() => player.Objects(typeof(WBObject_NPC)).Count == 1));
			int npc = (int)player.WB.WB_Objects_Indices[0];

			// The ping is fed straight into the player's ProcessMsg as a type byte, the NPC index,
			// x 300 and y 300. The board is then red at that point.
			NetMsgObj_Send ping = new NetMsgObj_Send();
			ping.Write((byte)NetMsg.WBSendPing);
			ping.Write(npc);
			ping.Write(300);
			ping.Write(300);
			player.DH.ProcessMsg(new NetMsgObj_Read(ping.ReadAll()));
			Bitmap board = player.Paint();
			Assert.Equal(Color.Red.ToArgb(), board.GetPixel(300, 300).ToArgb());
			Assert.Equal(300, ((WBObject_NPC)player.WB.WB_Objects[npc]).pingX);
		}
	}

	[Fact]
	public void TheGMsDrawingToolsReachEveryBoardTheServerAndLaterClients()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient gm = new RunningClient("Gm").Connect().BecomeGM())
		using (RunningClient player = new RunningClient("Pia").Connect())
		{
			// Together these tools draw a line, a freehand line, a rectangle, a circle, a text and
			// two NPCs, and the image added below makes 8 objects.
			gm.Tool(1);
			gm.Drag(100, 100, 200, 150);
			gm.Tool(2);
			// The freehand line gets one point from MouseDown, one from each of 12 moves and one
			// from MouseUp, hence "Lines (14 Points)".
			gm.Handler("pictureBox1_MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 300, 0));
			for (int i = 1; i <= 12; i++)
				gm.Handler("pictureBox1_MouseMove", new MouseEventArgs(MouseButtons.Left, 0, 10 + i * 5, 300 + i, 0));
			gm.Handler("pictureBox1_MouseUp", new MouseEventArgs(MouseButtons.Left, 1, 80, 320, 0));
			gm.Tool(4);
			gm.Drag(300, 300, 350, 350);
			gm.Tool(6);
			gm.Drag(500, 500, 520, 520);
			gm.Tool(7);
			// AnswerInputBox sets the reply to the next prompt. The empty answer makes the first
			// text click create nothing, and "Treasure" makes the second one place a text.
			RunningClient.AnswerInputBox("");
			gm.Click(MouseButtons.Left, 600, 100);
			RunningClient.AnswerInputBox("Treasure");
			gm.Click(MouseButtons.Left, 600, 100);
			// The NPC placed by the left click is listed as "1". The right-button press at
			// 750,100, answered with "Orc", adds "Orc 1".
			gm.Tool(9);
			gm.Click(MouseButtons.Left, 700, 100);
			RunningClient.AnswerInputBox("Orc");
			gm.Handler("pictureBox1_MouseDown", new MouseEventArgs(MouseButtons.Right, 1, 750, 100, 0));

			string path = System.IO.Path.GetFullPath("tool_image.png");
			using (Bitmap picture = new Bitmap(30, 20))
			{
				picture.SetPixel(3, 4, Color.Blue);
				picture.Save(path, ImageFormat.Png);
			}
			// The image is added to the GM's board in code rather than with a tool. Its blue pixel
			// at 3,4 shows at 803,404 on the player's board.
			gm.WB.AddObject(new WBObject_Image(800, 400, path, ImageFormat.Png));

			Assert.True(RunningServer.WaitFor(() => player.WB.WB_Objects.Count == 8));
			Assert.Equal(new[] { "Image", "Line", "Lines (14 Points)", "NPC", "NPC", "Rectangle", "Circle", "Text" }.OrderBy(n => n),
				server.Form.lstWBObjects.Items.Cast<string>().OrderBy(n => n));
			Assert.True(((WBObject_Rectangle)player.Objects(typeof(WBObject_Rectangle))[0]).filled);
			Assert.True(((WBObject_Circle)player.Objects(typeof(WBObject_Circle))[0]).filled);
			Assert.Equal("Treasure", ((WBObject_Text)player.Objects(typeof(WBObject_Text))[0]).text);
			Assert.Equal(new[] { "1", "Orc 1" }, player.Objects(typeof(WBObject_NPC)).Cast<WBObject_NPC>().Select(n => n.Name).OrderBy(n => n));
			WBObject_Image image = (WBObject_Image)player.Objects(typeof(WBObject_Image))[0];
			Assert.Equal(Color.Blue.ToArgb(), image._image.GetPixel(3, 4).ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), player.Paint().GetPixel(803, 404).ToArgb());

			// a client without the image in its cache asks the server for it
			NetMsgObj_Read info = new NetMsgObj_Read(image.GetSendMsg(0).ReadAll());
			info.ReadByte();
			info.ReadInt32();
			// Deleting the cached file makes a client that joins afterward fetch the image from
			// the server. The empty label shows that its object transfer finished.
			System.IO.File.Delete(App_Path.AppPath + "\\cache\\" + info.ReadString());
			using (RunningClient later = new RunningClient("Lee").Connect())
			{
				Assert.True(RunningServer.WaitFor(() => later.WB.WB_Objects.Count == 8));
				Assert.Equal("", later.Form.lbl_ReceivingObjects.Text);
				Assert.True(RunningServer.WaitFor(() => later.Objects(typeof(WBObject_Image)).Count == 1));
			}
		}
	}

	[Fact]
	public void TheSelectToolSelectsMovesTurnsDeletesAndResizesImages_ClearEmptiesEveryBoard()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient gm = new RunningClient("Gm").Connect().BecomeGM())
		using (RunningClient player = new RunningClient("Pia").Connect())
		{
			gm.Tool(1);
			gm.Drag(100, 100, 200, 150);
			gm.Tool(9);
			gm.Click(MouseButtons.Left, 400, 400);
			Assert.True(RunningServer.WaitFor(() => player.WB.WB_Objects.Count == 2));
			WBObject_Line line = (WBObject_Line)player.Objects(typeof(WBObject_Line))[0];

			// Tool 0 selects. A click at 150,125 picks the line, and dragging by 50,50 moves it to
			// that offset.
			gm.Tool(0);
			gm.Click(MouseButtons.Left, 150, 125);
			Assert.True(gm.WB.HaveObjectToMove);
			gm.Drag(150, 125, 200, 175);
			Assert.True(RunningServer.WaitFor(() => line.OffsetX == 50 && line.OffsetY == 50));

			// Clicking the NPC selects it and a right click sets position 1. Delete then removes
			// it, leaving the line alone.
			gm.Click(MouseButtons.Left, 400, 400);
			gm.Click(MouseButtons.Right, 600, 600);
			WBObject_NPC npc = (WBObject_NPC)player.Objects(typeof(WBObject_NPC))[0];
			Assert.True(RunningServer.WaitFor(() => npc.position == 1));

			gm.Handler("frmMain_KeyDown", new KeyEventArgs(Keys.Delete));
			Assert.True(RunningServer.WaitFor(() => player.WB.WB_Objects.Count == 1));

			string path = System.IO.Path.GetFullPath("grip_image.png");
			using (Bitmap picture = new Bitmap(30, 20)) picture.Save(path, ImageFormat.Png);
			gm.WB.AddObject(new WBObject_Image(800, 400, path, ImageFormat.Png));
			Assert.True(RunningServer.WaitFor(() => player.Objects(typeof(WBObject_Image)).Count == 1));
			WBObject_Image image = (WBObject_Image)player.Objects(typeof(WBObject_Image))[0];
			// Clicking inside the 30×20 image at 800,400 selects it. Dragging from 825,415 to
			// 875,445 sets width 875-800=75 and height 50, which keeps the 3:2 ratio, and a right
			// click restores 30×20.
			gm.Click(MouseButtons.Left, 815, 410);
			gm.Handler("pictureBox1_MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 825, 415, 0));
			gm.Handler("pictureBox1_MouseUp", new MouseEventArgs(MouseButtons.Left, 1, 875, 445, 0));
			Assert.True(RunningServer.WaitFor(() => image.width == 75 && image.height == 50));
			gm.Click(MouseButtons.Right, 870, 445);
			Assert.True(RunningServer.WaitFor(() => image.width == 30 && image.height == 20));

			// Clearing empties the GM's, the player's and the server's boards.
			gm.Handler("mi_ClearWB_Click", EventArgs.Empty);
			Assert.True(RunningServer.WaitFor(() => player.WB.WB_Objects.Count == 0));
			Assert.Empty(gm.WB.WB_Objects);
			Assert.Empty(server.DH._WB.WB_Objects);
		}
	}

	[Fact]
	public void TheGMGivesAnNPCToAPlayer_ThePlayerIsTold()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient gm = new RunningClient("Gm").Connect().BecomeGM())
		using (RunningClient player = new RunningClient("Pia").Connect())
		{
			gm.Tool(9);
			gm.Click(MouseButtons.Left, 100, 100);
			Assert.True(RunningServer.WaitFor(() => player.WB.WB_Objects.Count == 1));
			// a second NPC renamed like the first one is listed too
			gm.Click(MouseButtons.Left, 200, 100);
			((WBObject_NPC)gm.WB.WB_Objects[gm.WB.WB_Objects_Indices[1]]).Name = "1";
			Assert.True(RunningServer.WaitFor(() => player.WB.WB_Objects.Count == 2));

			// The dialog lists both NPCs by index even though both are named "1". Each row's combo
			// box is set to Pia through reflection.
			frmPlayerControledNPCs dialog = new frmPlayerControledNPCs(gm.Form);
			dialog.Show();
			Assert.Equal(2, dialog.PCNPCS.Count);
			foreach (GUI_PlayerControlledNPCs_Store row in dialog.PCNPCS.Values)
				((ComboBox)typeof(GUI_PlayerControlledNPCs_Store).GetField("cmb", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(row)).Text = "Pia";
			Assert.Equal("Pia", dialog.PCNPCS[gm.WB.WB_Objects_Indices[0].ToString()]);
			// OK sends the assignment. The player is told in chat, both NPCs carry its id, and one
			// of them becomes its active NPC.
			RunningServer.Click(dialog, "btn_OK_Click");

			Assert.True(player.Sees("* You got control over NPC '1'"));
			foreach (WBObject_NPC npc in player.Objects(typeof(WBObject_NPC)))
				Assert.Equal(player.Form.MyPlayerID, npc.ControledByPlayerID);
			Assert.Contains((object)player.WB.ActivePlayerControledNPC, player.WB.WB_Objects_Indices.ToArray());
		}
	}

	[Fact]
	public void OffsetsKeepAnObjectOnTheBoardOnceItsBordersAreKnown()
	{
		// Before CalculateBorders runs, an offset is stored as given, as -5000 shows.
		WBObject_Line line = new WBObject_Line(100, 100, Color.Black, 1, 255);
		line.EndX = 200;
		line.EndY = 150;
		line.OffsetX = -5000;
		Assert.Equal(-5000, line.OffsetX);

		// Once borders are known, offsets are clamped. The line's x range 100..200 keeps OffsetX
		// between 10-200=-190 and 1400-100-10=1290, and Y follows alike with 100..150 and 1050.
		line.CalculateBorders();
		line.OffsetX = 5000;
		line.OffsetY = 5000;
		Assert.Equal(1400 - 100 - 10, line.OffsetX);
		Assert.Equal(1050 - 100 - 10, line.OffsetY);
		line.OffsetX = -5000;
		line.OffsetY = -5000;
		Assert.Equal(10 - 200, line.OffsetX);
		Assert.Equal(10 - 150, line.OffsetY);
		line.OffsetX = 40;
		Assert.Equal(40, line.OffsetX);
	}

	[Fact]
	public void HitTestsAreStrict_ImagesAreNotCaughtByTheSelectionFrame()
	{
		// A client that never connects is enough for hit tests.
		using (RunningClient client = new RunningClient("Ann"))
		{
			WBObject_Rectangle rect = new WBObject_Rectangle(0, 0, Color.Black, 1, 255);
			rect._rect = new Rectangle(100, 100, 50, 50);
			client.WB.AddReceivedObject(rect, 1);
			// Hits are strict: the rectangle 100,100 of size 50×50 is hit at 101,101 but not on
			// its edges at x=100 or x=150.
			Assert.True(client.WB.DoesIntersect(1, 101, 101));
			Assert.False(client.WB.DoesIntersect(1, 100, 120));
			Assert.False(client.WB.DoesIntersect(1, 150, 120));
			// A selection frame from 140,140 overlaps the rectangle and catches it, while one from
			// 160,160 misses.
			Assert.True(client.WB.DoesRectangleIntersect(1, 140, 140, 200, 200));
			Assert.False(client.WB.DoesRectangleIntersect(1, 160, 160, 200, 200));

			string path = System.IO.Path.GetFullPath("hit_image.png");
			using (Bitmap picture = new Bitmap(40, 40)) picture.Save(path, ImageFormat.Png);
			client.WB.AddReceivedObject(new WBObject_Image(100, 100, path, ImageFormat.Png), 2);
			// An image is hit by a click inside it, but even a frame enclosing it fully does not
			// select it.
			Assert.True(client.WB.DoesIntersect(2, 120, 120));
			Assert.False(client.WB.DoesRectangleIntersect(2, 90, 90, 200, 200));
		}
	}

	[Fact]
	public void BothProgramsNumberTheMessagesAlike()
	{
		// Every message name in the server's NetMsg must parse in the client's NetMsg to the same
		// number, or messages would be read as the wrong type.
		foreach (string name in Enum.GetNames(typeof(LORDELIX.NetMsg)))
			Assert.Equal((int)Enum.Parse(typeof(LORDELIX.NetMsg), name), (int)Enum.Parse(typeof(NetMsg), name));
	}

	[Fact]
	public void EachObjectIsReadByTheServerAsItsOwnKindAndSentBackAlike()
	{
		using (RunningClient client = new RunningClient("Ann"))
		{
			WBObject_Line line = new WBObject_Line(1, 2, Color.Red, 3, 200) { EndX = 30, EndY = 40 };
			WBObject_Lines lines = new WBObject_Lines(1, 2, Color.Red, 3, 200);
			lines.AddPoint(5, 6);
			WBObject_Rectangle rect = new WBObject_Rectangle(0, 0, Color.Red, 3, 200) { _rect = new Rectangle(1, 2, 3, 4), filled = true };
			WBObject_Circle circle = new WBObject_Circle(1, 2, Color.Red, 3, 200) { radius = 9, filled = true };
			WBObject_Text text = new WBObject_Text(1, 2, Color.Red, 200) { text = "x" };
			WBObject_NPC npc = new WBObject_NPC(1, 2, Color.Red, 3, client.WB, 200) { Name = "Orc", position = 3, blickrichtung = 1.5f };
			WBObject_Player token = new WBObject_Player(1, 2, Color.Red, 3, client.WB, 200) { PlayerID = 4, position = 5 };

			// Each object is sent under its own index from 10 up, rebuilt by the server class of
			// the same kind, sent back and processed by the client. The resent message must match
			// the original byte for byte.
			int index = 10;
			foreach (WBObject sent in new WBObject[] { line, lines, rect, circle, text, npc, token })
			{
				// OffsetX is set to 7 so the offset is part of what the comparison covers.
				sent.OffsetX = 7;
				LORDELIX.NetMsgObj_Read msg = new LORDELIX.NetMsgObj_Read(sent.GetSendMsg(index).ReadAll());
				LORDELIX.NetMsg type = (LORDELIX.NetMsg)msg.ReadByte();
				Assert.Equal(index, msg.ReadInt32());
				LORDELIX.WBObject kept = ServerObject(type, msg);
				Assert.Equal(sent.GetType().Name, kept.GetType().Name);

				client.DH.ProcessMsg(new NetMsgObj_Read(kept.GetSendMsg(index).ReadAll()));
				WBObject back = (WBObject)client.WB.WB_Objects[index];
				Assert.Equal(sent.GetType(), back.GetType());
				Assert.Equal(sent.GetSendMsg(index).ReadAll(), back.GetSendMsg(index).ReadAll());
				index++;
			}
		}
	}

	/// <summary>
	/// Builds the server-side object from a message whose type byte and index were already read. An
	/// unlisted type throws an ArgumentException that names the type.
	/// </summary>
	static LORDELIX.WBObject ServerObject(LORDELIX.NetMsg type, LORDELIX.NetMsgObj_Read msg)
	{
		switch (type)
		{
			case LORDELIX.NetMsg.WBLine: return new LORDELIX.WBObject_Line(msg);
			case LORDELIX.NetMsg.WBLines: return new LORDELIX.WBObject_Lines(msg);
			case LORDELIX.NetMsg.WBRectangle: return new LORDELIX.WBObject_Rectangle(msg);
			case LORDELIX.NetMsg.WBCircle: return new LORDELIX.WBObject_Circle(msg);
			case LORDELIX.NetMsg.WBText: return new LORDELIX.WBObject_Text(msg);
			case LORDELIX.NetMsg.WBNPC: return new LORDELIX.WBObject_NPC(msg);
			case LORDELIX.NetMsg.WBPlayer: return new LORDELIX.WBObject_Player(msg);
		}
		throw new ArgumentException(type.ToString());
	}
}
