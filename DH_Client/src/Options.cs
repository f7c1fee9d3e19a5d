/*
 * Lets the user edit client settings held by frmMain. The constructor copies nickname, language,
 * grid and distance values from _main._Settings into the controls and localizes every caption
 * through _main._L._LS.Read. btn_OK_Click writes the values back, applies them to the main window,
 * repaints, saves the settings and disposes the form; Cancel disposes it without writing anything.
 * Language choices come from files named lang*.xml in the startup folder.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;

namespace DH_Client {
	/// <summary>
	/// Summary description for Options.
	/// </summary>
	public class Options : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lbl_Nickname;
		private System.Windows.Forms.TextBox txt_Nickname;
		private frmMain _main;
		private System.Windows.Forms.Button btn_OK;
		private System.Windows.Forms.Button btn_Cancel;
		private System.Windows.Forms.ComboBox cb_language;
		private System.Windows.Forms.Label lbl_Language;
		private System.Windows.Forms.CheckBox chk_DrawGrid;
		public System.Windows.Forms.CheckBox chk_adjustNPCtoGrid;
		private System.Windows.Forms.CheckBox chk_AutoSaveWB;
		public System.Windows.Forms.CheckBox chk_ShowDistance;
		private System.Windows.Forms.TextBox txt_OneCellDistance;
		private System.Windows.Forms.ComboBox cmb_DistanceString;
		private System.Windows.Forms.Label lbl_OneCellIs;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Options(frmMain main)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_main = main;
			// The menu caption is reused as the window title, with the & mnemonic marker removed.
			this.Text = main._L._LS.Read("mi_Options").Replace("&","");

			try 
			{
				txt_Nickname.Text = _main.MyNickname;

				DirectoryInfo langdir = new DirectoryInfo(Application.StartupPath);

				foreach(FileInfo fi in langdir.GetFiles()) 
				{
					if(fi.Name.StartsWith("lang")&&fi.Name.EndsWith(".xml")) 
					{
						// A file named langEnglish.xml yields the item English, which matches the
						// default Settings.Language.
						cb_language.Items.Add(fi.Name.Replace("lang","").Replace(".xml",""));
					}
				}

				// If no file matches the saved language, no item is selected and btn_OK_Click keeps
				// the language as it is.
				cb_language.SelectedItem = _main._Settings.Language;
				lbl_Language.Text = main._L._LS.Read("lbl_language");
				lbl_Nickname.Text = main._L._LS.Read("lbl_Nickname");
				chk_DrawGrid.Text = main._L._LS.Read("chk_DrawGrid");
				lbl_OneCellIs.Text = main._L._LS.Read("lbl_OneCellIs");
				chk_ShowDistance.Text = main._L._LS.Read("chk_ShowDistance");
				chk_adjustNPCtoGrid.Text = main._L._LS.Read("chk_adjustNPCtoGrid");
				chk_AutoSaveWB.Text = main._L._LS.Read("chk_AutoSaveWB");

				txt_OneCellDistance.Text = main._Settings.Distance.ToString();
				chk_DrawGrid.Checked = main._Settings.DrawGrid;
				chk_adjustNPCtoGrid.Checked = main._Settings.AdjustNPCtoGrid;
				// The checkbox stays visible but is greyed out whenever the main window reports
				// that this option is disabled.
				chk_adjustNPCtoGrid.Enabled = !main.DisableAdjustNPCtoGrid;
				chk_AutoSaveWB.Checked = main._Settings.AutoSaveWB;
				chk_ShowDistance.Checked = main._Settings.ShowDistance;

				// A saved unit that is not among the preset units is added, so the combo box can
				// still show it.
				if (!cmb_DistanceString.Items.Contains(main._Settings.DistanceString))
					cmb_DistanceString.Items.Add(main._Settings.DistanceString);
				cmb_DistanceString.Text = main._Settings.DistanceString;
				// Localized label text can change the width of the auto-sized label, so the
				// distance box and unit box are shifted to sit 3 pixels after it.
				txt_OneCellDistance.Left = lbl_OneCellIs.Right + 3;
				cmb_DistanceString.Left = txt_OneCellDistance.Right + 3;
			} 
			catch(Exception e) 
			{
				// On any failure the error is logged and the form still opens with whatever was
				// filled in before the exception.
				_main._DH_Client.log.error(this.GetType().ToString(), "Options(frmMain):", e);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Options));
			this.btn_OK = new System.Windows.Forms.Button();
			this.btn_Cancel = new System.Windows.Forms.Button();
			this.lbl_Nickname = new System.Windows.Forms.Label();
			this.txt_Nickname = new System.Windows.Forms.TextBox();
			this.lbl_Language = new System.Windows.Forms.Label();
			this.cb_language = new System.Windows.Forms.ComboBox();
			this.chk_DrawGrid = new System.Windows.Forms.CheckBox();
			this.chk_adjustNPCtoGrid = new System.Windows.Forms.CheckBox();
			this.chk_AutoSaveWB = new System.Windows.Forms.CheckBox();
			this.chk_ShowDistance = new System.Windows.Forms.CheckBox();
			this.lbl_OneCellIs = new System.Windows.Forms.Label();
			this.txt_OneCellDistance = new System.Windows.Forms.TextBox();
			this.cmb_DistanceString = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// btn_OK
			// 
			this.btn_OK.Location = new System.Drawing.Point(8, 200);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new System.Drawing.Size(88, 24);
			this.btn_OK.TabIndex = 0;
			this.btn_OK.Text = "OK";
			this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.Location = new System.Drawing.Point(128, 200);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(88, 24);
			this.btn_Cancel.TabIndex = 1;
			this.btn_Cancel.Text = "Cancel";
			this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
			// 
			// lbl_Nickname
			// 
			this.lbl_Nickname.Location = new System.Drawing.Point(8, 8);
			this.lbl_Nickname.Name = "lbl_Nickname";
			this.lbl_Nickname.Size = new System.Drawing.Size(80, 16);
			this.lbl_Nickname.TabIndex = 2;
			this.lbl_Nickname.Text = "Nickname:";
			// 
			// txt_Nickname
			// 
			this.txt_Nickname.Location = new System.Drawing.Point(72, 5);
			this.txt_Nickname.Name = "txt_Nickname";
			this.txt_Nickname.Size = new System.Drawing.Size(128, 20);
			this.txt_Nickname.TabIndex = 3;
			this.txt_Nickname.Text = "";
			// 
			// lbl_Language
			// 
			this.lbl_Language.AutoSize = true;
			this.lbl_Language.Location = new System.Drawing.Point(8, 40);
			this.lbl_Language.Name = "lbl_Language";
			this.lbl_Language.Size = new System.Drawing.Size(58, 16);
			this.lbl_Language.TabIndex = 4;
			this.lbl_Language.Text = "Language:";
			// 
			// cb_language
			// 
			this.cb_language.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_language.Location = new System.Drawing.Point(72, 37);
			this.cb_language.Name = "cb_language";
			this.cb_language.Size = new System.Drawing.Size(128, 21);
			this.cb_language.TabIndex = 5;
			// 
			// chk_DrawGrid
			// 
			this.chk_DrawGrid.Checked = true;
			this.chk_DrawGrid.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chk_DrawGrid.Location = new System.Drawing.Point(8, 72);
			this.chk_DrawGrid.Name = "chk_DrawGrid";
			this.chk_DrawGrid.Size = new System.Drawing.Size(208, 16);
			this.chk_DrawGrid.TabIndex = 6;
			this.chk_DrawGrid.Text = "Draw Grid";
			// 
			// chk_adjustNPCtoGrid
			// 
			this.chk_adjustNPCtoGrid.Location = new System.Drawing.Point(8, 96);
			this.chk_adjustNPCtoGrid.Name = "chk_adjustNPCtoGrid";
			this.chk_adjustNPCtoGrid.Size = new System.Drawing.Size(208, 16);
			this.chk_adjustNPCtoGrid.TabIndex = 7;
			this.chk_adjustNPCtoGrid.Text = "Adjust NPC and Player size to Grid";
			// 
			// chk_AutoSaveWB
			// 
			this.chk_AutoSaveWB.Checked = true;
			this.chk_AutoSaveWB.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chk_AutoSaveWB.Location = new System.Drawing.Point(8, 120);
			this.chk_AutoSaveWB.Name = "chk_AutoSaveWB";
			this.chk_AutoSaveWB.Size = new System.Drawing.Size(208, 16);
			this.chk_AutoSaveWB.TabIndex = 8;
			this.chk_AutoSaveWB.Text = "Autosave Whiteboard every 2 min";
			// 
			// chk_ShowDistance
			// 
			this.chk_ShowDistance.Checked = true;
			this.chk_ShowDistance.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chk_ShowDistance.Location = new System.Drawing.Point(8, 144);
			this.chk_ShowDistance.Name = "chk_ShowDistance";
			this.chk_ShowDistance.Size = new System.Drawing.Size(208, 16);
			this.chk_ShowDistance.TabIndex = 9;
			this.chk_ShowDistance.Text = "Show distance on ping";
			// 
			// lbl_OneCellIs
			// 
			this.lbl_OneCellIs.AutoSize = true;
			this.lbl_OneCellIs.Location = new System.Drawing.Point(24, 161);
			this.lbl_OneCellIs.Name = "lbl_OneCellIs";
			this.lbl_OneCellIs.Size = new System.Drawing.Size(58, 16);
			this.lbl_OneCellIs.TabIndex = 10;
			this.lbl_OneCellIs.Text = "One cell = ";
			// 
			// txt_OneCellDistance
			// 
			this.txt_OneCellDistance.Location = new System.Drawing.Point(80, 159);
			this.txt_OneCellDistance.Name = "txt_OneCellDistance";
			this.txt_OneCellDistance.Size = new System.Drawing.Size(28, 20);
			this.txt_OneCellDistance.TabIndex = 11;
			this.txt_OneCellDistance.Text = "5";
			// 
			// cmb_DistanceString
			// 
			this.cmb_DistanceString.Items.AddRange(new object[] {
																	"mm",
																	"cm",
																	"dm",
																	"m",
																	"ft"});
			this.cmb_DistanceString.Location = new System.Drawing.Point(111, 159);
			this.cmb_DistanceString.Name = "cmb_DistanceString";
			this.cmb_DistanceString.Size = new System.Drawing.Size(48, 21);
			this.cmb_DistanceString.TabIndex = 12;
			this.cmb_DistanceString.Text = "ft";
			// 
			// Options
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(224, 234);
			this.ControlBox = false;
			this.Controls.Add(this.cmb_DistanceString);
			this.Controls.Add(this.txt_OneCellDistance);
			this.Controls.Add(this.lbl_OneCellIs);
			this.Controls.Add(this.chk_ShowDistance);
			this.Controls.Add(this.chk_AutoSaveWB);
			this.Controls.Add(this.chk_DrawGrid);
			this.Controls.Add(this.lbl_Language);
			this.Controls.Add(this.txt_Nickname);
			this.Controls.Add(this.chk_adjustNPCtoGrid);
			this.Controls.Add(this.cb_language);
			this.Controls.Add(this.lbl_Nickname);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.btn_OK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Options";
			this.Text = "Options";
			this.ResumeLayout(false);

		}
		#endregion

		private void btn_OK_Click(object sender, System.EventArgs e)
		{
			// Every occurrence of (GM) is removed, so Bob(GM) becomes Bob, and the textbox shows
			// the stripped name.
			txt_Nickname.Text = txt_Nickname.Text.Replace("(GM)", "");
			_main.ChangeNickName(txt_Nickname.Text);
			// SelectedItem is null when no language file matched the saved language, and then the
			// language is left unchanged.
			if (cb_language.SelectedItem != null)
				_main.ChangeLanguage(cb_language.SelectedItem.ToString());
			_main._Settings.DrawGrid = chk_DrawGrid.Checked;
			_main._Settings.AdjustNPCtoGrid = chk_adjustNPCtoGrid.Checked;
			_main._Settings.AutoSaveWB = chk_AutoSaveWB.Checked;

			// start autosave if we are connected to server and have autosave checkbox checked
			if (chk_AutoSaveWB.Checked && _main._DH_Client.IsConnected) 
				_main.timer_AutoSaveWB.Enabled = true;

			// The grid spacing trackbar on the main window is shown only while the grid is drawn.
			if (chk_DrawGrid.Checked) 
				_main.trckbar_GridSpacing.Visible = true;
			else 
				_main.trckbar_GridSpacing.Visible = false;

			_main._Settings.ShowDistance = chk_ShowDistance.Checked;
			
			double tempDistance;
			try 
			{
				// Both a rejected string and a Parse exception fall back to 5, so abc gives 5;
				// Double.Parse follows the current culture's decimal separator.
				if (DH_Client_Main.IsNumeric(txt_OneCellDistance.Text))
					tempDistance = Double.Parse(txt_OneCellDistance.Text);
				else // default
					tempDistance = 5;
			}
			catch (Exception)
			{
				tempDistance = 5;
			}
			_main._Settings.Distance = tempDistance;
			_main._Settings.DistanceString = cmb_DistanceString.Text;
			// The whiteboard is repainted at once so the new grid and distance settings show
			// without waiting for another paint.
			using (Graphics g = _main.pictureBox1.CreateGraphics())
				_main._WB.DoPaint(g);

			// Saving comes after every field above has been updated, so the stored file holds the
			// new values.
			_main.SaveSettings();
			_main.SendAdjustNPCtoGridSetting();
			
			// Align controls due to text length change in labels
			_main.cmb_Opacity.Left = _main.lbl_Opacity.Right + 5;
			// move label a bit on right so background won't cover all transparency combobox content
			_main.lbl_ReceivingObjects.Left = _main.cmb_Opacity.Right+10;
			
			// Dispose closes the form; OK and Cancel both end this way.
			Dispose();
		}

		private void btn_Cancel_Click(object sender, System.EventArgs e)
		{
			Dispose();
		}
	}
}
