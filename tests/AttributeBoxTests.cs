/*
 * Exercises attribute and initiative boxes end to end. A server, a GM, a player and raw clients
 * run in process; the forms are driven through their handlers and reflection; and the tests check
 * board objects, the saved settings and what other clients receive. The last two tests use a lone
 * client to check sorting, hit testing and the initiative box's message round trip, including a
 * pass through the server's own box type.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DH_Client;
using Xunit;

public class AttributeBoxTests
{
	/// <summary>
	/// Opens the NPC info dialog the way its menu handler does and returns the instance that the
	/// main form keeps.
	/// </summary>
	static frmNPCInfo OpenNPCInfo(RunningClient gm)
	{
		gm.Handler("mi_NPCInfo_Click", EventArgs.Empty);
		return gm.Form._frmNPCInfo;
	}

	/// <summary>
	/// Sets the dialog's private text field by reflection, then runs the add button's handler.
	/// </summary>
	static void AddAttribute(frmNPCInfo info, string name)
	{
		((TextBox)typeof(frmNPCInfo).GetField("txt_AddAttribute", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(info)).Text = name;
		RunningServer.Click(info, "btn_AddAttribute_Click");
	}

	/// <summary>
	/// Selects tool 9, clicks, switches back to tool 0, and takes the last WBObject_NPC on the
	/// board as the one just placed.
	/// </summary>
	static WBObject_NPC PlaceNPC(RunningClient gm, int x, int y)
	{
		gm.Tool(9);
		gm.Click(MouseButtons.Left, x, y);
		gm.Tool(0);
		return (WBObject_NPC)gm.Objects(typeof(WBObject_NPC)).Cast<WBObject_NPC>().Last();
	}

	[Fact]
	public void NPCInfoAddsAndRemovesAttributes_ValuesAndTicksShowInABoxBesideTheToken()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient gm = new RunningClient("Gm").Connect().BecomeGM())
		using (RunningClient player = new RunningClient("Pia").Connect())
		{
			// The player's click is what gives the GM the single WBObject_Player awaited below.
			player.Click(MouseButtons.Left, 300, 300);
			WBObject_NPC npc = PlaceNPC(gm, 100, 100);
			Assert.True(RunningServer.WaitFor(() => gm.Objects(typeof(WBObject_Player)).Count == 1));

			frmNPCInfo info = OpenNPCInfo(gm);
			// The NPC is listed under the name "1" and the player under the player's own name.
			Assert.Equal(new[] { "1", "Pia" }, info.lst_NPCs.Items.Cast<string>().OrderBy(n => n));
			AddAttribute(info, "HP");
			AddAttribute(info, "AC");
			// The settings keep attribute names sorted, AC before HP, and save them to
			// settings.xml at once.
			Assert.Equal(new object[] { "AC", "HP" }, gm.Form._Settings.NPCInfoAttributeNames.ToArray());
			Assert.Contains("<anyType xsi:type=\"xsd:string\">HP</anyType>", System.IO.File.ReadAllText("settings.xml"));

			info.lst_NPCs.SetSelected(info.lst_NPCs.Items.IndexOf("1"), true);
			info.RefreshSelectedNPCs();
			info.SetNewValue("HP", "12");
			info.SetVisible("HP", true);
			Assert.Equal("HP: 12", npc.AttributeBox.GetString());
			Assert.Contains(npc.AttributeBox, gm.Objects(typeof(WBObject_AttributeBox)).Cast<object>());
			Assert.Same(npc, npc.AttributeBox.host);
			// Attribute boxes stay on the GM's client, so the player gets none.
			Assert.Empty(player.Objects(typeof(WBObject_AttributeBox)));

			Button minus = new Button();
			minus.Tag = "HP";
			// A button tagged with an attribute name stands in for that row's button, and the
			// click removes HP from both the settings and the box.
			info.NPCIA.btn_Click(minus, EventArgs.Empty);
			Assert.Equal(new object[] { "AC" }, gm.Form._Settings.NPCInfoAttributeNames.ToArray());
			Assert.Null(npc.AttributeBox.GetAttributeEntry("HP"));

			// a token that comes in while the user works in the dialog's list leaves the list alone
			using (RawClient lou = new RawClient().Join("Lou"))
			{
				// as a click in the list gives it focus
				typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("SetFocus", BindingFlags.NonPublic | BindingFlags.Static)
					.Invoke(null, new object[] { info.lst_NPCs.Handle });
				// A token arriving from a third client while the list has focus must leave the
				// list's two entries unchanged.
				lou.Send(LORDELIX.NetMsg.WBPlayer, 3, 0, 2, 0, 0, 500, 300, lou.Id, (byte)0, 0f, (byte)255);
				Assert.True(RunningServer.WaitFor(() => gm.Objects(typeof(WBObject_Player)).Count == 2));
				Assert.Equal(2, info.lst_NPCs.Items.Count);
			}
			// Leaving the using block disconnects Lou, and Lou's token goes away again.
			Assert.True(RunningServer.WaitFor(() => gm.Objects(typeof(WBObject_Player)).Count == 1));

			PlaceNPC(gm, 200, 100);
			RunningServer.Click(info, "btn_RefreshNPCs_Click");
			// Only the refresh button brings the second NPC into the list, giving three entries.
			Assert.Equal(3, info.lst_NPCs.Items.Count);
			info.Dispose();
		}
	}

	[Fact]
	public void AClickOnAnAttributeEditsIt_AnEmptyValueHidesIt()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient gm = new RunningClient("Gm").Connect().BecomeGM())
		{
			// Adding the name before the NPC is placed gives its box an HP entry from the start.
			gm.Form._Settings.NPCInfoAttributeNames.Add("HP");
			WBObject_NPC npc = PlaceNPC(gm, 200, 100);
			WBObject_AttributeBox box = npc.AttributeBox;
			box.SetAttributeValue("HP", "12");
			box.SetAttributeVisible("HP", true);

			// A point 5 px inside the box's text origin, shifted by the box's offsets, falls on
			// its first line.
			int x = box._X + box.OffsetX + 5, y = box._Y + box.OffsetY + 5;
			gm.Click(MouseButtons.Left, x, y);
			Assert.True(gm.Form.txt_AttribChange.Visible);
			Assert.Equal("HP", gm.Form.txt_AttribChange.AttributeName);
			gm.Form.txt_AttribChange.Text = "8";
			gm.Handler("txt_AttribChange_KeyPress", new KeyPressEventArgs('\r'));
			Assert.Equal("HP: 8", box.GetString());

			gm.Click(MouseButtons.Left, x, y);
			gm.Form.txt_AttribChange.Text = "";
			gm.Handler("txt_AttribChange_KeyPress", new KeyPressEventArgs('\r'));
			// An empty value hides the attribute instead of showing "HP: ".
			Assert.Empty(box.GetVisibleAttributes());
		}
	}

	[Fact]
	public void AnInitiativeBoxReachesEveryBoardAndLaterClients_ItsValuesChangeEverywhere_DeleteRemovesIt()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient gm = new RunningClient("Gm").Connect().BecomeGM())
		using (RunningClient player = new RunningClient("Pia").Connect())
		{
			player.Click(MouseButtons.Left, 600, 500);
			PlaceNPC(gm, 500, 500);
			Assert.True(RunningServer.WaitFor(() => gm.Objects(typeof(WBObject_Player)).Count == 1));

			gm.Handler("mi_InitiativeBox_Click", EventArgs.Empty);
			frmInitiativeBox dialog = Application.OpenForms.OfType<frmInitiativeBox>().Single();
			// Rows are keyed by token name, and their values are set directly.
			dialog.IBE["1"].Value = "15";
			dialog.IBE["Pia"].Value = "18";
			dialog.txt_TextToAdd.Text = "R1";
			RunningServer.Click(dialog, "btn_OK_Click");

			Assert.True(RunningServer.WaitFor(() => player.Objects(typeof(WBObject_AttributeBox)).Count == 1));
			WBObject_AttributeBox box = (WBObject_AttributeBox)player.Objects(typeof(WBObject_AttributeBox))[0];
			Assert.True(box.isInitiativeBox);
			// Each line joins the token name, the added text and the value, and the lines are
			// sorted by name.
			Assert.Equal("1: R1: 15\nPia: R1: 18", box.GetString());
			Assert.Contains("InitiativeBox", server.Form.lstWBObjects.Items.Cast<string>());
			using (RunningClient later = new RunningClient("Lee").Connect())
				Assert.True(RunningServer.WaitFor(() => later.Objects(typeof(WBObject_AttributeBox)).Count == 1));

			// As the assertion below shows, this click hits the box's second line, Pia's.
			gm.Click(MouseButtons.Left, 5, 17);
			Assert.Equal("Pia: R1", gm.Form.txt_AttribChange.AttributeName);
			gm.Form.txt_AttribChange.Text = "20";
			gm.Handler("txt_AttribChange_KeyPress", new KeyPressEventArgs('\r'));
			// The edited value reaches the player's copy of the box.
			Assert.True(RunningServer.WaitFor(() => box.GetAttributeEntry("Pia: R1").Value == "20"));

			// The drag selects the box, so Delete removes it from the player's board and from the
			// server's list.
			gm.Drag(200, 200, 1, 1);
			gm.Handler("frmMain_KeyDown", new KeyEventArgs(Keys.Delete));
			Assert.True(RunningServer.WaitFor(() => player.Objects(typeof(WBObject_AttributeBox)).Count == 0));
			Assert.DoesNotContain("InitiativeBox", server.Form.lstWBObjects.Items.Cast<string>());
		}
	}

	[Fact]
	public void OnlyVisibleAttributesShow_SortedByName_AClickHitsOneLineEvery12Pixels()
	{
		using (RunningClient client = new RunningClient("Ann"))
		{
			WBObject_AttributeBox box = new WBObject_AttributeBox(null, 1, client.DH);
			box.NPC_Info_Init(new ArrayList(new[] { "b", "A", "c" }));
			box.AddAttribute("A");
			box.SetAttributeValue("A", "1");
			box.SetAttributeValue("c", "3");
			box.SetAttributeVisible("c", true);
			box.SetAttributeVisible("A", true);

			// Init creates entries for b, A and c. b is never made visible, so only A and c show,
			// with upper-case A sorted first.
			Assert.Equal(new[] { "A", "c" }, box.GetVisibleAttributes().Cast<NPCInfoEntry>().Select(e => e.Name));
			Assert.Equal("A: 1\nc: 3", box.GetString());
			// Lines are 12 px apart after a 3 px margin. y 3 and y 14 give index 0, y 15 gives 1,
			// and y 27 gives (27 - 3) / 12 = 2, which is past the last line, so the result is "".
			Assert.Equal("A", box.GetAttributeNameByCoords(0, 3));
			Assert.Equal("A", box.GetAttributeNameByCoords(0, 14));
			Assert.Equal("c", box.GetAttributeNameByCoords(0, 15));
			Assert.Equal("", box.GetAttributeNameByCoords(0, 27));
			// The box has grown past its 3 px margin on each side, which shows that
			// CalculateBorders measured the text.
			Assert.True(box._Right - box._Left > 6 && box._Bottom - box._Top > 6);
		}
	}

	[Fact]
	public void AnInitiativeBoxReadsBackFromItsOwnMessageAndFromTheServers()
	{
		using (RunningClient client = new RunningClient("Ann"))
		{
			WBObject_AttributeBox box = new WBObject_AttributeBox(null, 5, client.DH);
			box.isInitiativeBox = true;
			box.AddAttribute("Orc");
			box.SetAttributeValue("Orc", "12");
			box.AddAttribute("Pia");

			// ProcessMsg reads the box's own message and stores the result as an initiative box
			// under index 5.
			client.DH.ProcessMsg(new NetMsgObj_Read(box.GetSendMsg(5).ReadAll()));
			WBObject_AttributeBox own = (WBObject_AttributeBox)client.WB.WB_Objects[5];
			Assert.True(own.isInitiativeBox);
			Assert.Equal("Orc: 12\nPia:", own.GetString());

			LORDELIX.NetMsgObj_Read msg = new LORDELIX.NetMsgObj_Read(box.GetSendMsg(6).ReadAll());
			Assert.Equal((byte)LORDELIX.NetMsg.WBInitiativeBox, msg.ReadByte());
			Assert.Equal(6, msg.ReadInt32());
			// The server's box type reads the payload after the type byte and the index. Its own
			// message then loads on the client under index 6 with the same text.
			LORDELIX.WBObject_AttributeBox kept = new LORDELIX.WBObject_AttributeBox(msg);
			client.DH.ProcessMsg(new NetMsgObj_Read(kept.GetSendMsg(6).ReadAll()));
			Assert.Equal("Orc: 12\nPia:", ((WBObject_AttributeBox)client.WB.WB_Objects[6]).GetString());
		}
	}
}
