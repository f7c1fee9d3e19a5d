/*
 * Builds and saves the client's table of UI strings, then puts them onto the main form.
 * CreateDefaultLocalizationSettings fills the shared _LS table with built-in English text and
 * writes it, sorted by key, to langEnglish.xml. For a non-English setting,
 * LoadLocalizationSettings first reloads langEnglish.xml. It then lays lang<language>.xml on top,
 * so that file's entries replace the English ones and keys it lacks keep the English text, and
 * writes the merged table back to the language file. ApplySettings copies the strings to form
 * controls; if any entry is missing, it rebuilds the defaults and calls the form's
 * LoadLocalization.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Xml.Serialization;
using System.IO;


namespace DH_Client
{
	public class Localization
	{
		/// <summary>
		/// Key-to-entry table that all three methods here read or fill; it stays empty until
		/// CreateDefaultLocalizationSettings or LoadLocalizationSettings puts entries in it.
		/// </summary>
		public LocalizationSettings _LS = new LocalizationSettings();
		public Localization()
		{
		}
		public void CreateDefaultLocalizationSettings()
		{
			// Add replaces a key that already exists, so running this on a filled table overwrites
			// those keys with English text and leaves any other keys in place.
			_LS.Add("btn_connect","Connect");
			_LS.Add("btn_disconnect","Disconnect");
			_LS.Add("mi_Whisper","Whisper");
			_LS.Add("mi_File","&File");
			_LS.Add("mi_RegisterGM","&Register as GM");
			_LS.Add("mi_SaveWB","&Save Whiteboard");
			_LS.Add("mi_LoadWB","&Load Whiteboard");
			_LS.Add("mi_ClearWB","&Clear Whiteboard");
			_LS.Add("mi_Edit","&Edit");
			_LS.Add("mi_Options","&Options");
			_LS.Add("mi_about","&About");
			_LS.Add("str_Whisper_From", "*whipser from {0}*: {1}");
			_LS.Add("str_Whisper_To", "*whipser to {0}*: {1}");
			_LS.Add("str_GM_PW_Wrong", "*** GM Password wrong!");
			_LS.Add("str_GM_PW_Right","*** You are now a GameMaster!");
			_LS.Add("str_Enter_GM_PW","Please enter GameMaster password:");
			_LS.Add("lbl_language","Language:");
			_LS.Add("str_Roll","# {0} rolls with {1} D{2}: {3} - Result: {4}");
			_LS.Add("str_RollShadowrun","# {0} rolls against {1}: {2} - Successes: {3}");
			_LS.Add("lbl_Nickname","Nickname:");
			_LS.Add("str_Helptext","The following commands are available:\r\n\t/d <number> - roll <number> D6\r\n"+
				"\t/d<number1> <number2> - roll <number2> D<number1> (Example: /d10 5 - roll 5 D10)\r\n"+
				"\t/hd<number1> <number2> - roll <number2> D<number1> (hidden, so only you will see the result)\r\n" +
				"\tWhen using the /d or /hd commands you can also add a modifier (i.e. /d6 2 +4) that will be added to the result\r\n"+
				"\t/ds <number1> <number2> - \"Shadowrun-style\" - roll <number1> dice against target number <number2>\r\n"+
				"\t/w <name> <text> - whisper <text> to <name>\r\n"+
				"\t/me <text> - send <text> as an action");
			_LS.Add("chk_DrawGrid","Draw Grid");
			_LS.Add("str_EnterText","Enter the Text:");
			_LS.Add("str_EnterNPCName","Enter the name of the NPC");
			_LS.Add("lbl_HelpText","For help on chatcommands just type /help in the chatbox.\n\n" +
				"To move objects just select them (using the selection tool) by clicking them or drawing a rectangle around them, and then left-click inside the selection rectangle and drag them around.\n" +
				"To move just one objects click and drag it with the selection tool (like you would move icons on the desktop).\n\n" +
				"To place NPC's with names just select the NPC tool und rightclick in the drawing space.\n\n" +
				"To move the names of NPC's around the NPC pin just select one or more and then rightclick outside of the selection rectangle.\n" +
				"To change the direction of the NPC's just select one or more and click the middle mouse button where you want them to look.\n" +
				"You can also move the name and change the direction of your players pin the same way.\n" +
				"Player controled NPC's work the same way, you just have to hold down the alt-key to perform the functions.\n\n" +
				"To send a 'ping' with your player pin or with the selected NPC(s) hold down the CTRL key while leftclicking on the drawing space.\n\n" +
				"To move the attribute info window of NPC's/Players as GM, select them and move them around like any other object. To move them as player hold down the alt key, leftclick on them an drag.\n" +
				"To quickhide / quickshow the attribute info window, just alt-rightclick the attribute info window / player or NPC.\n" +
				"To quickedit the value of a attribute, just leftclick the attribute in the attribute info window while using the Player or Selection tool. If you enter no text the attribute will be hidden.");
			_LS.Add("mi_Help","&Help");
			_LS.Add("str_NickOverride","*** Your Nick is already taken! You're now known as {0}");
			_LS.Add("mi_NPCInfo","&NPC Info");
			_LS.Add("mi_Exit","E&xit");
			_LS.Add("str_HaveNewGM","*** {0} is now GameMaster!");
			_LS.Add("str_ServerHasOtherVersion","The Server and you have different versions (Server: {0}). Different versions are incompatible, disconnecting.");
			_LS.Add("grp_AddNewAttribute","Add New Attribute");
			_LS.Add("btn_Refresh","Refresh");
			_LS.Add("chk_adjustNPCtoGrid","Adjust NPC and Player size to Grid");
			_LS.Add("str_JoinMsg","* Joins: {0}");
			_LS.Add("grp_TextToAdd","Text to Add");
			_LS.Add("mi_AddInitiativeBox","Add Initiative Box");
			_LS.Add("btn_Cancel","Cancel");
			_LS.Add("btn_OK","OK");
			_LS.Add("chk_AutoSaveWB","Autosave Whiteboard every 2 min");
			_LS.Add("str_MakeTransparent","Make background transparent?");
			_LS.Add("lbl_OneCellIs","One cell =");
			_LS.Add("chk_ShowDistance","Show distance on ping");
			_LS.Add("str_CouldNotConnect","* Could not connect to Server!");
			_LS.Add("lbl_ReceivingImage","Receiving image - {0}%");
			_LS.Add("lbl_ReceivingObjects","Receiving objects - {0}/{1}");
			_LS.Add("mi_ExportWB","&Export Whiteboard");
			_LS.Add("lbl_Opacity","Opacity:");
			_LS.Add("lbl_SendingImage","Sending Image - {0}%");
			_LS.Add("lbl_DistibutingImage","Distributing image - {0}/{1}");
			_LS.Add("str_QuitMsg","* Quit: {0}");
			_LS.Add("mi_PlayerControledNPCs","&Player Controled NPCs");
			_LS.Add("str_Connected","*** Successfully connected to {0}");
			_LS.Add("str_Nickchange","* {0} is now known as {1}");
			_LS.Add("str_GotNPCControl","* You got control over NPC '{0}'");
			_LS.Add("str_LostNPCControl","* You lost control over NPC '{0}'");
			
			// save langEnglish.xml
			LSE[] ls = new LSE[_LS.Setting.Count];
			// The keys are copied out and sorted so the file lists its entries alphabetically by
			// key; the array is sized to the table's count, so each key gets exactly one slot.
			ArrayList alKeys = new ArrayList(_LS.Setting.Keys);
			alKeys.Sort();
			int r;
			for(r = 0; r < alKeys.Count; r++)
			{
				// Each value is already an LSE that holds its own key, so the array alone carries
				// both key and text into the file.
				ls[r] = (LSE) _LS.Setting[alKeys[r]];
			}
			ObjectXMLSerializer oxm = new ObjectXMLSerializer();
			// The name is relative, so the file lands in the process's current working directory.
			oxm.Save(ls,"langEnglish.xml");
		}
		
		public void LoadLocalizationSettings(string language,frmMain _m)
		{
			// load English default
			try
			{
				// These checks use the saved setting, while the file read in the second step is
				// named from the language argument. For English the table is not cleared, so
				// entries from langEnglish.xml overwrite what is already there.
				if(_m._Settings.Language != "English")
				{
					// A fresh table drops the strings of any language loaded earlier before the
					// English base is read in.
					_LS.Setting = new Hashtable();

					ObjectXMLSerializer oxm = new ObjectXMLSerializer();
					LSE[] ls = new LSE[0];
			
                    // The empty LSE array only tells LoadObjects what type to read; the method's
                    // result replaces the array.
                    ls = (LSE[])oxm.LoadObjects(ls, "langEnglish.xml");
			
					for(int r = 0; r < ls.Length; r++)
					{
						_LS.Add(ls[r].i,ls[r].s);
					}
				}
			}
			catch
			{
				// If reading the English file fails, the file is regenerated from the built-in
				// defaults and control goes back to the form's LoadLocalization.
				_m._L.CreateDefaultLocalizationSettings();
				_m.LoadLocalization();
			}

			// load the other language if it exists
			try
			{
				// Language = English or other => add english default for missing stuff
				ObjectXMLSerializer oxm = new ObjectXMLSerializer();
				LSE[] ls = new LSE[0];
			
                // Entries read here go through Add, which replaces English entries with the same
                // key; keys missing from this file keep their English text. For English this reads
                // langEnglish.xml a second time.
                ls = (LSE[])oxm.LoadObjects(ls, "lang" + language + ".xml");
			
				for(int r = 0; r < ls.Length; r++)
				{
					_LS.Add(ls[r].i,ls[r].s);
				}
			}
			catch
			{
				// A broken non-English file falls back to English. The setting is switched and
				// saved before the form reloads, so the next load takes the English path. For
				// English, only the message is shown here.
				if(_m._Settings.Language != "English")
				{
					MessageBox.Show("The language file 'lang" + _m._Settings.Language + ".xml' is corrupt - switching to English!","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
					_m._Settings.Language = "English";
					_m.SaveSettings();
					_m.LoadLocalization();
				}
				else
				{
					MessageBox.Show("The language file 'langEnglish.xml' is corrupt - replacing it with the default file!","Error!",MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
			}

			// Writing the merged table back gives the language file an entry, in English, for
			// every key it lacked. After the fallback above has switched the setting to English,
			// this block is skipped.
			if(_m._Settings.Language != "English")
			{
				ObjectXMLSerializer oxm = new ObjectXMLSerializer();
				LSE[] ls = new LSE[_LS.Setting.Count];
			
				ArrayList alKeys = new ArrayList(_LS.Setting.Keys);
				alKeys.Sort();
				int r;
				for(r = 0; r < alKeys.Count; r++)
				{
					ls[r] = (LSE) _LS.Setting[alKeys[r]];
				}

				oxm.Save(ls,"lang" + language + ".xml");
			}		
		}

		public void ApplySettings(frmMain _m)
		{
			// Each Read throws when its key is missing from the table: the cast yields null and
			// its s field is then dereferenced. The catch below turns that into a rebuild.
			try
			{
				_m.btn_connect.Text = _LS.Read("btn_connect");
				_m.mi_Whisper.Text = _LS.Read("mi_Whisper");
				_m.mi_File.Text = _LS.Read("mi_File");
				_m.mi_RegisterGM.Text = _LS.Read("mi_RegisterGM");
				_m.mi_SaveWB.Text = _LS.Read("mi_SaveWB");
				_m.mi_LoadWB.Text = _LS.Read("mi_LoadWB");
				_m.mi_ClearWB.Text = _LS.Read("mi_ClearWB");
				_m.mi_Edit.Text = _LS.Read("mi_Edit"); 
				_m.mi_Options.Text = _LS.Read("mi_Options");
				_m.mi_about.Text = _LS.Read("mi_about");
				_m.mi_Help.Text = _LS.Read("mi_Help");
				_m.mi_NPCInfo.Text = _LS.Read("mi_NPCInfo");
				_m.mi_Exit.Text = _LS.Read("mi_Exit");
				_m.mi_AddInitiativeBox.Text = _LS.Read("mi_AddInitiativeBox");
				_m.mi_ExportWB.Text = _LS.Read("mi_ExportWB");
				_m.lbl_Opacity.Text = _LS.Read("lbl_Opacity");
				_m.mi_PlayerControledNPCs.Text = _LS.Read("mi_PlayerControledNPCs");
	
				// The results are thrown away. These reads only confirm that each remaining key is
				// present, so a gap in the table triggers the rebuild in the catch.
				_LS.Read("str_Whisper_From"); 
				_LS.Read("str_Whisper_To"); 
				_LS.Read("str_GM_PW_Wrong"); 
				_LS.Read("str_GM_PW_Right");
				_LS.Read("str_Enter_GM_PW");
				_LS.Read("lbl_language");
				_LS.Read("str_Roll");
				_LS.Read("str_RollShadowrun");
				_LS.Read("lbl_Nickname");
				_LS.Read("str_Helptext");
				_LS.Read("chk_DrawGrid");
				_LS.Read("str_EnterNPCName");
				_LS.Read("str_EnterText");
				_LS.Read("lbl_HelpText");
				_LS.Read("str_NickOverride");
				_LS.Read("str_HaveNewGM");
				_LS.Read("str_ServerHasOtherVersion");
				_LS.Read("chk_adjustNPCtoGrid");
				_LS.Read("str_JoinMsg");
				_LS.Read("grp_TextToAdd");
				_LS.Read("btn_Cancel");
				_LS.Read("btn_OK");
				_LS.Read("chk_AutoSaveWB");
				_LS.Read("str_MakeTransparent");
				_LS.Read("lbl_OneCellIs");
				_LS.Read("chk_ShowDistance");
				_LS.Read("str_CouldNotConnect");
				_LS.Read("lbl_ReceivingImage");
				_LS.Read("lbl_ReceivingObjects");
				_LS.Read("lbl_SendingImage");
				_LS.Read("lbl_DistibutingImage");
				_LS.Read("str_QuitMsg");
				_LS.Read("str_Connected");
				_LS.Read("str_Nickchange");
				_LS.Read("str_GotNPCControl");
				_LS.Read("str_LostNPCControl");
				
				// The NPC info form may not exist yet; its two keys are read either way, so a
				// missing key triggers the rebuild whether or not the form is open.
				if(_m._frmNPCInfo != null)
				{
					_m._frmNPCInfo.grp_NewAttribute.Text = _LS.Read("grp_AddNewAttribute");
					_m._frmNPCInfo.btn_RefreshNPCs.Text = _LS.Read("btn_Refresh");
				}
				else
				{
					_LS.Read("grp_AddNewAttribute");
					_LS.Read("btn_Refresh");
				}
			}
			catch
			{
				// A missing key rebuilds the English defaults through the form's _L, which also
				// rewrites langEnglish.xml, and then asks the form to reload its localization.
				_m._L.CreateDefaultLocalizationSettings();
				_m.LoadLocalization();
			}
		}
	}
}
