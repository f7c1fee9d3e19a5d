/*
 * Drives the server form and its DH_main handler over real TCP sockets. Each RawClient sends
 * framed NetMsg messages, reads the replies with Expect, and collects the types of whatever else
 * arrived with Drain. Most tests open a RunningServer and connect clients that Join with a
 * nickname. They then check what the server answers, what it relays to the other clients, and what
 * it keeps in DH._WB.WB_Objects and the form's controls. Handling is asynchronous, so state checks
 * wait through RunningServer.WaitFor. The tests share server_settings.xml, the cache folder and
 * one listening port, which is why a second server started beside a first one is expected to fail.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LORDELIX;
using Xunit;

public class ServerTests
{
	[Fact]
	public void StartListensAtOnce_StopAndStartRestart_SecondServerIsRefused()
	{
		using (RunningServer server = new RunningServer())
		{
			// The status text shows that the server listens as soon as the form is constructed,
			// with no Start click, and a connection opened and closed at once must be accepted.
			Assert.Contains("TCP Server Started.", server.Form.txtStatus.Text);
			new RawClient().Dispose();

			RunningServer.Click(server.Form, "btnStop_Click");
			Assert.True(server.Form.btnStart.Enabled);
			// After Stop, connecting to port 24291 on loopback must fail. This proves the listener
			// was closed and not just the Start button re-enabled.
			Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 24291));

			RunningServer.Click(server.Form, "btnStart_Click");
			// The restarted listener must accept again. The connection counter may lag the
			// connect, so it is awaited until it shows the one open client.
			using (new RawClient())
				Assert.True(RunningServer.WaitFor(() => server.Form.txtConnections.Text == "1"));

			// A second form built while the first still listens cannot take the port, and it
			// reports this in its status box instead of throwing from the constructor.
			using (frmMain second = new frmMain())
				Assert.Contains("Could not start TCP Server", second.txtStatus.Text);
		}
	}

	[Fact]
	public void WithItsWindowRunning_TheServerStillAcceptsAfterTheStatusBoxHasFilled()
	{
		// Deleting the settings file makes this form start from its defaults, and the finally
		// block deletes it again so later tests start the same way.
		File.Delete("server_settings.xml");
		frmMain form = null;
		bool shown = false;
		// The form runs on its own thread under Application.Run so it has a message loop, and
		// Shown flags when the window is up.
		Thread window = new Thread(() =>
		{
			form = new frmMain();
			form.Shown += delegate { shown = true; };
			Application.Run(form);
		});
		// A background thread cannot keep the test process alive if the window never closes.
		window.IsBackground = true;
		window.Start();
		Assert.True(RunningServer.WaitFor(() => shown));
		try
		{
			// Fifteen join-and-leave cycles each add lines to the status box. The next client then
			// checks that the server still completes a handshake.
			for (int i = 0; i < 15; i++)
				new RawClient().Join("Guest" + i).Dispose();
			using (RawClient last = new RawClient())
			{
				last.Send(NetMsg.Version, Application.ProductVersion);
				Assert.Equal(form._ProductVersion, last.Expect(NetMsg.Version).ReadString());
				last.Send(NetMsg.SendNickname, "Last");
				// Only this client is still connected, so a count of 1 shows that all fifteen
				// departures were removed from the nick list.
				Assert.Equal(1, last.Expect(NetMsg.Nicklist).ReadInt32());
			}
		}
		finally
		{
			// StopServer and Close must run on the window's thread, so they are queued with
			// BeginInvoke. The handler is fetched with RunningServer.Field.
			DH_main dh = (DH_main)RunningServer.Field(form, "_DH");
			form.BeginInvoke(new MethodInvoker(() => { dh.StopServer(); form.Close(); }));
			// Joining for at most five seconds means a window that fails to close cannot stall the
			// run.
			window.Join(5000);
			File.Delete("server_settings.xml");
		}
	}

	[Fact]
	public void SettingsAreSavedAndLoadedAtTheNextStart()
	{
		using (RunningServer server = new RunningServer())
		{
			server.Form.txt_GM_Password.Text = "secret";
			server.Form.chkbox_MultipleGMs.Checked = true;
			// Stopping the first server frees the port for the next form, which must load the
			// password and the multiple-GM flag typed into the first one.
			server.DH.StopServer();

			using (frmMain next = new frmMain())
			{
				Assert.Equal("secret", next.txt_GM_Password.Text);
				Assert.True(next.chkbox_MultipleGMs.Checked);
				((DH_main)RunningServer.Field(next, "_DH")).StopServer();
			}
		}
	}

	[Fact]
	public void JoiningGetsNickListGMsAndObjects_OthersAreTold()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient gm = new RawClient().Join("Gm"))
		{
			// The GM request is answered before the line is sent, so the GM flag is set when the
			// server stores the drawing.
			gm.Send(NetMsg.IWantToBeGM, "defaultpass");
			gm.Expect(NetMsg.IWantToBeGM);
			// The first field is the object index 7, which the new player later receives back as
			// the first value of its WBLine.
			gm.Send(NetMsg.WBLine, 7, Color.Red.ToArgb(), 2, 0, 0, 10, 10, 50, 50, (byte)255);
			Assert.True(RunningServer.WaitFor(() => server.DH._WB.WB_Objects.Count == 1));

			using (RawClient player = new RawClient())
			{
				player.Send(NetMsg.Version, System.Windows.Forms.Application.ProductVersion);
				Assert.Equal(server.Form._ProductVersion, player.Expect(NetMsg.Version).ReadString());
				player.Send(NetMsg.SendNickname, "Ann");

				// The nick list is a count followed by name, id and GM flag for each player. With
				// the GM and Ann it holds 2 entries, joined here into strings like "Gm 5 True".
				NetMsgObj_Read list = player.Expect(NetMsg.Nicklist);
				Assert.Equal(2, list.ReadInt32());
				List<string> entries = new List<string>();
				for (int i = 0; i < 2; i++)
					entries.Add(list.ReadString() + " " + list.ReadInt32() + " " + list.ReadBoolean());
				Assert.Contains("Gm " + gm.Id + " True", entries);
				// The joiner then gets the current GM's name, the object count 1 and the stored
				// line with index 7.
				Assert.Equal("Gm", player.Expect(NetMsg.HaveNewGM).ReadString());
				Assert.Equal(1, player.Expect(NetMsg.NumberOfObjects).ReadInt32());
				Assert.Equal(7, player.Expect(NetMsg.WBLine).ReadInt32());

				// The already connected GM is told the new player's name, and the server form
				// counts two connections.
				Assert.Equal("Ann", gm.Expect(NetMsg.PlayerJoined).ReadString());
				Assert.Equal("2", server.Form.txtConnections.Text);
			}
		}
	}

	[Fact]
	public void AClientOfAnotherVersionIsAnsweredAndDisconnected()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient client = new RawClient())
		{
			// A client that reports a different version still gets the server's version in reply,
			// and then its socket is closed.
			client.Send(NetMsg.Version, "0.0.1");
			Assert.Equal(server.Form._ProductVersion, client.Expect(NetMsg.Version).ReadString());
			Assert.True(client.IsClosed());
		}
	}

	[Fact]
	public void ATakenNicknameGetsA2AndAnOverride_ASecondNicknameIsANickchange()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient first = new RawClient().Join("Bob"))
		using (RawClient second = new RawClient())
		{
			// Version and nickname are sent by hand instead of through Join, so the override can
			// be expected before the nick list.
			second.Send(NetMsg.Version, System.Windows.Forms.Application.ProductVersion);
			second.Send(NetMsg.SendNickname, "Bob");
			// "Bob" is taken, so the server sends OverrideNickname and lists this client as
			// "Bob(2)".
			second.Expect(NetMsg.OverrideNickname);
			NetMsgObj_Read list = second.Expect(NetMsg.Nicklist);
			list.ReadInt32();
			List<string> names = new List<string>();
			for (int i = 0; i < 2; i++) { names.Add(list.ReadString()); list.ReadInt32(); list.ReadBoolean(); }
			Assert.Contains("Bob(2)", names);

			// A nickname sent again after joining is handled as a rename. The first client gets
			// the old and new names and no second PlayerJoined.
			second.Send(NetMsg.SendNickname, "Carl");
			NetMsgObj_Read change = first.Expect(NetMsg.Nickchange);
			Assert.Equal("Bob(2)", change.ReadString());
			Assert.Equal("Carl", change.ReadString());
			Assert.DoesNotContain(NetMsg.PlayerJoined, first.Drain());
		}
	}

	[Fact]
	public void LeavingSendsQuitDeletesThePlayersTokenAndSendsANewNickList()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient stays = new RawClient().Join("Stays"))
		{
			// This client is not in a using block because it is disposed by hand in the middle of
			// the test.
			RawClient leaves = new RawClient().Join("Leaves");
			// This places a player token at index 3 owned by this client's id. Waiting for the
			// relay to the other client shows that the server stored it before the disconnect.
			leaves.Send(NetMsg.WBPlayer, 3, 0, 2, 0, 0, 100, 100, leaves.Id, (byte)0, 0f, (byte)255);
			stays.Expect(NetMsg.WBPlayer);
			leaves.Dispose();

			// On disconnect the remaining client gets PlayerQuit with the name and id, then the
			// deletion of the token at index 3, then a nick list of one.
			NetMsgObj_Read quit = stays.Expect(NetMsg.PlayerQuit);
			Assert.Equal("Leaves", quit.ReadString());
			Assert.Equal(leaves.Id, quit.ReadInt32());
			Assert.Equal(3, stays.Expect(NetMsg.WBObjectDelete).ReadInt32());
			Assert.Equal(1, stays.Expect(NetMsg.Nicklist).ReadInt32());
			Assert.Empty(server.DH._WB.WB_Objects);
			Assert.Equal("1", server.Form.txtConnections.Text);
		}
	}

	[Fact]
	public void MessagesFromASocketWithoutNicknameAreIgnored()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient joined = new RawClient().Join("Joined"))
		using (RawClient anonymous = new RawClient())
		{
			// This socket never sent a version or nickname, so its chat and its drawing must be
			// neither relayed nor stored.
			anonymous.Send(NetMsg.Chat, "<x> hello");
			anonymous.Send(NetMsg.WBLine, 1, 0, 1, 0, 0, 0, 0, 20, 20, (byte)255);
			Assert.Empty(joined.Drain());
			Assert.Empty(server.DH._WB.WB_Objects);
		}
	}

	[Fact]
	public void ChatGoesToTheOthers_AWhisperOnlyToItsTarget()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient a = new RawClient().Join("A"))
		using (RawClient b = new RawClient().Join("B"))
		using (RawClient c = new RawClient().Join("C"))
		{
			// Chat and ChatAction go to every other client but not back to the sender.
			a.Send(NetMsg.Chat, "<A> hi");
			Assert.Equal("<A> hi", b.Expect(NetMsg.Chat).ReadString());
			Assert.Equal("<A> hi", c.Expect(NetMsg.Chat).ReadString());
			a.Send(NetMsg.ChatAction, "* A waves");
			Assert.Equal("* A waves", c.Expect(NetMsg.ChatAction).ReadString());
			Assert.DoesNotContain(NetMsg.Chat, a.Drain());

			// A whisper carries the sender's name, the text and the target id, and only c, whose
			// id is given, receives it.
			a.Send(NetMsg.ChatWhisper, "A", "psst", c.Id);
			NetMsgObj_Read whisper = c.Expect(NetMsg.ChatWhisper);
			Assert.Equal("A", whisper.ReadString());
			Assert.Equal("psst", whisper.ReadString());
			Assert.DoesNotContain(NetMsg.ChatWhisper, b.Drain());
		}
	}

	[Fact]
	public void DiceRollsGoToAll_HiddenRollsOnlyToTheRoller()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient roller = new RawClient().Join("Roller"))
		using (RawClient other = new RawClient().Join("Other"))
		{
			// The request sends 10, 3, 2. The reply carries the roller's name, then 3, 10, 2, then
			// three results between 1 and 10, so 3 is the die count and 10 the highest face. Both
			// clients get it.
			roller.Send(NetMsg.Roll, 10, 3, 2);
			foreach (RawClient client in new[] { roller, other })
			{
				NetMsgObj_Read roll = client.Expect(NetMsg.Roll);
				Assert.Equal("Roller", roll.ReadString());
				Assert.Equal(3, roll.ReadInt32());
				Assert.Equal(10, roll.ReadInt32());
				Assert.Equal(2, roll.ReadInt32());
				for (int i = 0; i < 3; i++) Assert.InRange(roll.ReadInt32(), 1, 10);
			}

			// A hidden roll is answered only to the roller, as an ordinary Roll message.
			roller.Send(NetMsg.RollHidden, 6, 1, 0);
			roller.Expect(NetMsg.Roll);
			Assert.DoesNotContain(NetMsg.Roll, other.Drain());
		}
	}

	[Fact]
	public void AShadowrunSixRollsAgainAndAdds()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient roller = new RawClient().Join("Roller"))
		{
			// A six is rolled again and added, and a die stops only on 1 to 5. Every total is
			// therefore 6k plus 1 to 5, never a multiple of 6: for example, 6 then 4 gives 10. The
			// 300 dice make it practically certain that at least one die exceeds 6.
			roller.Send(NetMsg.RollShadowrun, 300, 5);
			NetMsgObj_Read roll = roller.Expect(NetMsg.RollShadowrun);
			Assert.Equal("Roller", roll.ReadString());
			Assert.Equal(300, roll.ReadInt32());
			Assert.Equal(5, roll.ReadInt32());
			bool sawMoreThanSix = false;
			for (int i = 0; i < 300; i++)
			{
				int value = roll.ReadInt32();
				Assert.True(value >= 1 && value % 6 != 0, "a die stopped on " + value);
				sawMoreThanSix |= value > 6;
			}
			Assert.True(sawMoreThanSix);
		}
	}

	[Fact]
	public void GameMasterRegistration_PasswordAndOneGMRules()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient gm = new RawClient().Join("Gm"))
		using (RawClient other = new RawClient().Join("Other"))
		{
			// A wrong password is refused with false, and the default password is accepted with
			// true while the other client is told of the new GM.
			gm.Send(NetMsg.IWantToBeGM, "wrong");
			Assert.False(gm.Expect(NetMsg.IWantToBeGM).ReadBoolean());

			gm.Send(NetMsg.IWantToBeGM, "defaultpass");
			Assert.True(gm.Expect(NetMsg.IWantToBeGM).ReadBoolean());
			Assert.Equal("Gm", other.Expect(NetMsg.HaveNewGM).ReadString());

			// With one GM registered, a second is refused until the multiple-GMs box is checked.
			// After that the form counts two GMs.
			other.Send(NetMsg.IWantToBeGM, "defaultpass");
			Assert.False(other.Expect(NetMsg.IWantToBeGM).ReadBoolean());
			server.Form.chkbox_MultipleGMs.Checked = true;
			other.Send(NetMsg.IWantToBeGM, "defaultpass");
			Assert.True(other.Expect(NetMsg.IWantToBeGM).ReadBoolean());
			Assert.Equal("Connected GM's: 2", server.Form.lbl_connectedGMs.Text);
		}
	}

	[Fact]
	public void WhenTheLastGMLeavesTheOthersGetGridSettingsZero()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient player = new RawClient().Join("Player"))
		{
			// The GM is disposed by hand while the player stays, and the server then sends the
			// remaining player a grid spacing of 0.
			RawClient gm = new RawClient().Join("Gm");
			gm.Send(NetMsg.IWantToBeGM, "defaultpass");
			gm.Expect(NetMsg.IWantToBeGM);
			gm.Dispose();
			Assert.Equal(0, player.Expect(NetMsg.SendGridSettings).ReadInt32());
		}
	}

	[Fact]
	public void WhiteboardObjectsAreKeptChangedDeletedAndCleared()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient gm = new RawClient().Join("Gm"))
		using (RawClient other = new RawClient().Join("Other"))
		{
			// These messages create a line at index 1 and the NPC "Orc" at index 2, then change
			// offset, position, size, facing, opacity, mode and name. The relayed name change is
			// the last one sent, so waiting for it lets the stored state be checked.
			gm.Send(NetMsg.WBLine, 1, 0, 1, 0, 0, 0, 0, 20, 20, (byte)255);
			gm.Send(NetMsg.WBNPC, 2, 0, 1, 0, 0, 50, 50, 0f, (byte)0, "Orc", (byte)255);
			gm.Send(NetMsg.WBObjectOffsetUpdate, 1, 30, 40);
			gm.Send(NetMsg.WBNPCPosUpdate, 2, 5, 6, Color.Blue.ToArgb(), 3, 1.5f, (byte)128);
			gm.Send(NetMsg.WBNPCModeUpdate, 2, (byte)4);
			gm.Send(NetMsg.SendNPCNameChange, 2, "Troll");
			other.Expect(NetMsg.SendNPCNameChange);

			// The form lists each stored object by its kind. The list is sorted so that its order
			// plays no part.
			Assert.Equal("WB Objects: 2", server.Form.lbl_WB_Objects.Text);
			Assert.Equal(new object[] { "Line", "NPC" }, SortedItems(server));
			Assert.Equal(30, ((WBObject)server.DH._WB.WB_Objects[1]).OffsetX);
			WBObject_NPC npc = (WBObject_NPC)server.DH._WB.WB_Objects[2];
			// The expected values pair, in order, with offset X and Y, width 3, facing 1.5,
			// opacity 128, mode 4 and the new name.
			Assert.Equal(new object[] { 5, 6, 3, 1.5f, (byte)128, (byte)4, "Troll" },
				new object[] { npc.OffsetX, npc.OffsetY, npc.drawwidth, npc.blickrichtung, npc.opacity, npc.position, npc.Name });

			gm.Send(NetMsg.WBObjectDelete, 1);
			Assert.Equal(1, other.Expect(NetMsg.WBObjectDelete).ReadInt32());
			Assert.False(server.DH._WB.WB_Objects.ContainsKey(1));
			// changes that cross the delete on their way are dropped
			gm.Send(NetMsg.WBObjectOffsetUpdate, 1, 30, 40);
			gm.Send(NetMsg.WBPlayerPosUpdate, 1, 5, 6, Color.Blue.ToArgb(), 3, 1.5f, (byte)128);

			// Clearing afterwards still empties both the store and the form's list, so the ignored
			// updates to index 1 left no entry behind.
			gm.Send(NetMsg.WBDeleteAllObjects);
			other.Expect(NetMsg.WBDeleteAllObjects);
			Assert.Empty(server.DH._WB.WB_Objects);
			Assert.Empty(server.Form.lstWBObjects.Items);
		}
	}

	[Fact]
	public void ImagesAreAskedForWhenNotCachedAndHandedOutComplete()
	{
		byte[] png;
		// A 4×3 PNG with one red pixel, compressed with BZip2 at block size 9, is the image
		// payload, and guid marks its format as PNG.
		using (Bitmap bitmap = new Bitmap(4, 3))
		using (MemoryStream ms = new MemoryStream())
		{
			bitmap.SetPixel(1, 1, Color.Red);
			bitmap.Save(ms, ImageFormat.Png);
			png = ms.ToArray();
		}
		MemoryStream compressed = new MemoryStream();
		ICSharpCode.SharpZipLib.BZip2.BZip2.Compress(new MemoryStream(png), compressed, false, 9);
		byte[] guid = ImageFormat.Png.Guid.ToByteArray();

		using (RunningServer server = new RunningServer())
		using (RawClient gm = new RawClient().Join("Gm"))
		using (RawClient other = new RawClient().Join("Other"))
		{
			// WBImageInfo names a file that the server's cache does not hold, so the server
			// answers NeedImage for index 4.
			gm.Send(NetMsg.WBImageInfo, 4, "0123456789abcdef0123456789abcdef.png", 0, 0, 0, 0, 4, 3, false, guid);
			Assert.Equal(4, gm.Expect(NetMsg.NeedImage).ReadInt32());

			// The full WBImage carries the compressed bytes. The server relays it and keeps a
			// bitmap whose pixel 1,1 is red.
			gm.Send(NetMsg.WBImage, 4, compressed.ToArray(), 4, 3, 0, 0, 10, 20, false, guid);
			other.Expect(NetMsg.WBImage);
			WBObject_Image stored = (WBObject_Image)server.DH._WB.WB_Objects[4];
			Assert.Equal(Color.Red.ToArgb(), stored._image.GetPixel(1, 1).ToArgb());

			// The message from GetSendMsg starts with a type byte and the index, followed here by
			// the name under which the server cached the image.
			NetMsgObj_Read info = new NetMsgObj_Read(stored.GetSendMsg(5).ReadAll());
			info.ReadByte();
			info.ReadInt32();
			string cached = info.ReadString();
			// another program reading the cached file does not keep the server from it
			using (new FileStream(App_Path.AppPath + "\\cache\\" + cached, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// With that file cached and open for reading elsewhere, the server takes the info
				// message for index 5 without asking for the image and relays it.
				gm.Send(NetMsg.WBImageInfo, 5, cached, 0, 0, 0, 0, 4, 3, false, guid);
				Assert.Equal(5, other.Expect(NetMsg.WBImageInfo).ReadInt32());
			}

			// A client lacking the image asks with NeedImage. It gets the complete WBImage, whose
			// bytes decompress to the original PNG.
			other.Send(NetMsg.NeedImage, 5);
			NetMsgObj_Read complete = other.Expect(NetMsg.WBImage);
			Assert.Equal(5, complete.ReadInt32());
			MemoryStream decompressed = new MemoryStream();
			ICSharpCode.SharpZipLib.BZip2.BZip2.Decompress(new MemoryStream(complete.ReadByteArray()), decompressed, false);
			Assert.Equal(png, decompressed.ToArray());
		}
	}

	[Fact]
	public void SettingsPingsAndDistributionAreRelayedToTheOthers_GotImageToAllWithTheSender()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient gm = new RawClient().Join("Gm"))
		using (RawClient other = new RawClient().Join("Other"))
		{
			gm.Send(NetMsg.SendGridSettings, 40);
			Assert.Equal(40, other.Expect(NetMsg.SendGridSettings).ReadInt32());
			gm.Send(NetMsg.SendAdjustNPCtoGridSetting, true);
			Assert.True(other.Expect(NetMsg.SendAdjustNPCtoGridSetting).ReadBoolean());
			// The ping's first value, -1, reaches the other client unchanged.
			gm.Send(NetMsg.WBSendPing, -1, 100, 200);
			Assert.Equal(-1, other.Expect(NetMsg.WBSendPing).ReadInt32());
			// The distribution and NPC-control messages end with a target id, so other receives
			// them, and the GM does not get its own PlayerControledNPCs back.
			gm.Send(NetMsg.WBStartDistributingImage, 9, 1, other.Id);
			Assert.Equal(9, other.Expect(NetMsg.WBStartDistributingImage).ReadInt32());
			gm.Send(NetMsg.PlayerControledNPCs, 1, 2, other.Id);
			Assert.Equal(1, other.Expect(NetMsg.PlayerControledNPCs).ReadInt32());
			Assert.DoesNotContain(NetMsg.PlayerControledNPCs, gm.Drain());

			// WBGotImage also goes back to its sender, and it arrives with the image index and the
			// id of the client that reported it.
			other.Send(NetMsg.WBGotImage, 9);
			foreach (RawClient client in new[] { gm, other })
			{
				NetMsgObj_Read got = client.Expect(NetMsg.WBGotImage);
				Assert.Equal(9, got.ReadInt32());
				Assert.Equal(other.Id, got.ReadInt32());
			}
		}
	}

	[Fact]
	public void FramesSplitOverTwoReadsOrJoinedInOneAreEachProcessed()
	{
		using (RunningServer server = new RunningServer())
		using (RawClient sender = new RawClient().Join("Sender"))
		using (RawClient other = new RawClient().Join("Other"))
		{
			// Frame builds the bytes of one message with its length prefix. Cutting after 12 bytes
			// and pausing 200 ms makes the server see the message in two reads.
			byte[] split = RawClient.Frame(NetMsg.Chat, "<Sender> one long line");
			sender.SendRaw(Slice(split, 0, 12));
			System.Threading.Thread.Sleep(200);
			sender.SendRaw(Slice(split, 12, split.Length - 12));
			Assert.Equal("<Sender> one long line", other.Expect(NetMsg.Chat).ReadString());
			// a read that ends inside the length prefix
			sender.SendRaw(Slice(split, 0, 4));
			System.Threading.Thread.Sleep(200);
			sender.SendRaw(Slice(split, 4, split.Length - 4));
			Assert.Equal("<Sender> one long line", other.Expect(NetMsg.Chat).ReadString());

			// Two frames sent in one write must come out as two messages, in order.
			byte[] first = RawClient.Frame(NetMsg.Chat, "<Sender> two");
			byte[] second = RawClient.Frame(NetMsg.Chat, "<Sender> three");
			byte[] joined = new byte[first.Length + second.Length];
			first.CopyTo(joined, 0);
			second.CopyTo(joined, first.Length);
			sender.SendRaw(joined);
			Assert.Equal("<Sender> two", other.Expect(NetMsg.Chat).ReadString());
			Assert.Equal("<Sender> three", other.Expect(NetMsg.Chat).ReadString());
		}
	}

	/// <summary>
	/// Copies length bytes from start into a new array. Array.Copy throws if the range runs past
	/// the end.
	/// </summary>
	static byte[] Slice(byte[] bytes, int start, int length)
	{
		byte[] part = new byte[length];
		Array.Copy(bytes, start, part, 0, length);
		return part;
	}

	/// <summary>
	/// Copies the server form's object list and sorts it with string comparison. Each item is cast
	/// to string, so any other kind of item makes the sort throw.
	/// </summary>
	static object[] SortedItems(RunningServer server)
	{
		List<object> items = new List<object>();
		foreach (object item in server.Form.lstWBObjects.Items) items.Add(item);
		items.Sort((x, y) => string.Compare((string)x, (string)y));
		return items.ToArray();
	}
}
