/*
 * Tests the client's board files, its autosave timer, image export, the options dialog, language
 * files and the help menu. Most calls go through frmMain's methods and handlers, with
 * RunningClient answering the modal dialogs they open. The board and options tests connect a GM
 * and a player to one RunningServer. That way, what the GM saves, loads or changes can be checked
 * on the player's side and on the server's.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DH_Client;
using Xunit;

public class FileAndOptionsTests
{
	[Fact]
	public void SaveWBLeavesOutPlayersAndNPCBoxesAndPutsThemBack_LoadWBReplacesEveryBoard()
	{
		string path = Path.GetFullPath("saved.wbf");
		using (RunningServer server = new RunningServer())
		using (RunningClient gm = new RunningClient("Gm").Connect().BecomeGM())
		using (RunningClient player = new RunningClient("Pia").Connect())
		{
			// In Player paint mode, the player's click places its own figure.
			player.Click(MouseButtons.Left, 300, 300);
			gm.Tool(1);
			gm.Drag(100, 100, 200, 150);
			gm.Tool(9);
			gm.Click(MouseButtons.Left, 400, 100);
			// Adding HP to the attribute names lets the NPC's attribute box show it.
			gm.Form._Settings.NPCInfoAttributeNames.Add("HP");
			WBObject_NPC npc = (WBObject_NPC)gm.Objects(typeof(WBObject_NPC))[0];
			npc.AttributeBox.SetAttributeVisible("HP", true);
			WBObject_AttributeBox initiative = new WBObject_AttributeBox(null, 77, gm.DH);
			initiative.isInitiativeBox = true;
			initiative.AddAttribute("Orc");
			gm.WB.AddObject(initiative, 77);
			// The GM's five are the player's figure, the line, the NPC, the NPC's attribute box
			// and the initiative box. The player's board has one fewer.
			Assert.True(RunningServer.WaitFor(() => gm.WB.WB_Objects.Count == 5 && player.WB.WB_Objects.Count == 4));
			object[] before = gm.WB.WB_Objects_Indices.ToArray();

			gm.Form.SaveWB(path);
			// Keys are compared sorted, since SaveWB takes the player and NPC boxes off for
			// writing and their order after putting them back may differ.
			Assert.Equal(before.OrderBy(k => k), gm.WB.WB_Objects_Indices.ToArray().OrderBy(k => k));
			// a write that fails puts them back too
			Assert.ThrowsAny<IOException>(() => gm.Form.SaveWB(Path.Combine(path + ".missing", "saved.wbf")));
			Assert.Equal(before.OrderBy(k => k), gm.WB.WB_Objects_Indices.ToArray().OrderBy(k => k));

			// Loading replaces the GM's, the player's and the server's boards with the file's
			// three objects. The initiative box keeps key 77 and its flag.
			gm.Form.LoadWB(path);
			string[] loaded = { "WBObject_AttributeBox", "WBObject_Line", "WBObject_NPC" };
			Assert.Equal(loaded, gm.WB.WB_Objects.Values.Cast<object>().Select(o => o.GetType().Name).OrderBy(n => n));
			Assert.True(((WBObject_AttributeBox)gm.WB.WB_Objects[77]).isInitiativeBox);
			Assert.True(RunningServer.WaitFor(() => player.WB.WB_Objects.Count == 3
				&& player.WB.WB_Objects.Values.Cast<object>().Select(o => o.GetType().Name).OrderBy(n => n).SequenceEqual(loaded)));
			Assert.Equal(3, server.DH._WB.WB_Objects.Count);
		}
		File.Delete(path);
	}

	[Fact]
	public void AutosaveRunsEveryTwoMinutesWhileConnected()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient client = new RunningClient("Ann"))
		{
			Assert.False(client.Form.timer_AutoSaveWB.Enabled);
			client.Connect();
			Assert.True(client.Form.timer_AutoSaveWB.Enabled);
			// 120000 ms is two minutes.
			Assert.Equal(120000, client.Form.timer_AutoSaveWB.Interval);
			client.Form.btn_connect.PerformClick();
			Assert.False(client.Form.timer_AutoSaveWB.Enabled);
		}
	}

	[Fact]
	public void ExportWritesTheBoardAsJpgGifOrBmp()
	{
		using (RunningClient client = new RunningClient("Ann"))
		{
			// The board is painted once before any export. Each export must come out at 1400 by
			// 1050, the size Paint draws at too.
			client.Paint();
			foreach (ImageFormat format in new[] { ImageFormat.Jpeg, ImageFormat.Gif, ImageFormat.Bmp })
			{
				// Jpeg's name would give "jpeg", so it is mapped to "jpg"; Gif and Bmp give "gif"
				// and "bmp".
				string path = Path.GetFullPath("export." + (format == ImageFormat.Jpeg ? "jpg" : format.ToString().ToLower()));
				File.Delete(path);
				RunningClient.AnswerFileDialog(path);
				client.WB.ExportWB();
				using (Image exported = Image.FromFile(path))
				{
					// Compared by raw-format GUID, so a file written in another format under the
					// right extension fails.
					Assert.Equal(format.Guid, exported.RawFormat.Guid);
					Assert.Equal(new Size(1400, 1050), exported.Size);
				}
				File.Delete(path);
			}
		}
	}

	static void Set(Options options, string field, Action<Control> change)
	{
		// Fetches a control of the dialog by field name, public or not, and hands it to the
		// change, so the test fills in the dialog as a user would.
		change((Control)typeof(Options).GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(options));
	}

	[Fact]
	public void OptionsOKKeepsNicknameGridAutosaveAndDistance_AndTellsTheOthers()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient gm = new RunningClient("Gm").Connect().BecomeGM())
		using (RunningClient player = new RunningClient("Pia").Connect())
		{
			Options options = new Options(gm.Form);
			options.Show();
			// The "(GM)" suffix is taken off: the rename and the saved nickname both read "Zed".
			Set(options, "txt_Nickname", c => c.Text = "Zed(GM)");
			// English is added if the dialog did not list it, so that it can be selected.
			Set(options, "cb_language", c => { ComboBox box = (ComboBox)c; if (!box.Items.Contains("English")) box.Items.Add("English"); box.SelectedItem = "English"; });
			Set(options, "chk_DrawGrid", c => ((CheckBox)c).Checked = false);
			Set(options, "chk_adjustNPCtoGrid", c => ((CheckBox)c).Checked = true);
			Set(options, "chk_AutoSaveWB", c => ((CheckBox)c).Checked = false);
			Set(options, "txt_OneCellDistance", c => c.Text = "1.5");
			Set(options, "cmb_DistanceString", c => c.Text = "m");
			RunningServer.Click(options, "btn_OK_Click");

			Assert.True(player.Sees("* Gm is now known as Zed"));
			Assert.False(gm.Form.trckbar_GridSpacing.Visible);
			// AdjustNPCtoGrid reaches the player's settings through the server.
			Assert.True(RunningServer.WaitFor(() => player.Form._Settings.AdjustNPCtoGrid));
			Settings saved = (Settings)new ObjectXMLSerializer().Load(new Settings(), "settings.xml");
			Assert.Equal(new object[] { "Zed", false, true, false, 1.5, "m" },
				new object[] { saved.Nickname, saved.DrawGrid, saved.AdjustNPCtoGrid, saved.AutoSaveWB, saved.Distance, saved.DistanceString });

			// a saved language whose file is gone leaves no language picked; OK still applies the rest
			gm.Form._Settings.Language = "Klingon";
			options = new Options(gm.Form);
			options.Show();
			Set(options, "chk_DrawGrid", c => ((CheckBox)c).Checked = true);
			RunningServer.Click(options, "btn_OK_Click");
			// Turning the grid back on shows the spacing trackbar again.
			Assert.True(gm.Form.trckbar_GridSpacing.Visible);
		}
	}

	[Fact]
	public void ALanguageFileChangesTheMenus_ABrokenOneFallsBackToEnglish()
	{
		using (RunningClient client = new RunningClient("Ann"))
		{
			// A copy of the English file with only the File caption changed.
			// ChangeLanguage("Pirate") reads langPirate.xml.
			File.WriteAllText("langPirate.xml", File.ReadAllText("langEnglish.xml").Replace(">&amp;File<", ">&amp;Ship<"));
			client.Form.ChangeLanguage("Pirate");
			Assert.Equal("&Ship", client.Form.mi_File.Text);

			File.WriteAllText("langBroken.xml", "<not a language file");
			string caption = null;
			RunningClient.AnswerDialog(delegate (Form box) { caption = box.Text; box.Close(); });
			// The file is not XML, so an error box opens, answered above, and the language falls
			// back to English.
			client.Form.ChangeLanguage("Broken");
			Assert.Equal("Error!", caption);
			Assert.Equal("English", client.Form._Settings.Language);
			Assert.Equal("&File", client.Form.mi_File.Text);
		}
		File.Delete("langPirate.xml");
		File.Delete("langBroken.xml");
	}

	[Fact]
	public void HelpAndAboutOpenTheirWindows_ExitEndsTheProgram()
	{
		using (RunningClient client = new RunningClient("Ann"))
		{
			client.Handler("mi_Help_Click", EventArgs.Empty);
			// Help and About open as ordinary windows, so each is found in OpenForms and must be
			// there exactly once.
			frmHelp help = Application.OpenForms.OfType<frmHelp>().Single();
			Assert.StartsWith("For help on chatcommands just type /help", help.txt_HelpText.Text);
			help.Close();

			client.Handler("mi_about_Click", EventArgs.Empty);
			frmAbout about = Application.OpenForms.OfType<frmAbout>().Single();
			Assert.Contains(Application.ProductVersion, about.lbl_About.Text);
			about.Close();

			client.Handler("mi_Exit_Click", EventArgs.Empty);
			Assert.True(client.Form.IsDisposed);
		}
	}
}
