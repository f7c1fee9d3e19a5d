/*
 * Main window of the server: the Start and Stop buttons hand control to the DH_main instance it
 * creates, and the password box and multiple-GM check box write straight into that object's
 * settings and save them on every change. On construction it loads those settings from an XML file
 * through ObjectXMLSerializer and copies them into the controls.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace LORDELIX
{
	public class frmMain : System.Windows.Forms.Form
	{
		private DH_main _DH;

		public System.Windows.Forms.Button btnStart;
		public System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.Label lblConnections;
		public System.Windows.Forms.TextBox txtConnections;
		public System.Windows.Forms.TextBox txtStatus;
		private System.Windows.Forms.PageSetupDialog pageSetupDialog1;
		public System.Windows.Forms.Label lbl_WB_Objects;
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.TextBox txt_GM_Password;
		public System.Windows.Forms.ListBox lstWBObjects;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public string _ProductVersion;
		public System.Windows.Forms.CheckBox chkbox_MultipleGMs;
		public System.Windows.Forms.Label lbl_connectedGMs;

		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// _DH must exist before LoadSettings runs, because loading reads and replaces
			// _DH._Settings and the event handlers write into it.
			_DH = new DH_main(this);

			LORDELIX.App_Path.AppPath = Application.StartupPath;

			// Appends the application's product version to the title set by the designer.
			this.Text = this.Text + " " + Application.ProductVersion;
			_ProductVersion =  Application.ProductVersion;

			LoadSettings();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
			this.btnStart = new System.Windows.Forms.Button();
			this.btnStop = new System.Windows.Forms.Button();
			this.lblConnections = new System.Windows.Forms.Label();
			this.txtConnections = new System.Windows.Forms.TextBox();
			this.txtStatus = new System.Windows.Forms.TextBox();
			this.pageSetupDialog1 = new System.Windows.Forms.PageSetupDialog();
			this.lbl_WB_Objects = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.txt_GM_Password = new System.Windows.Forms.TextBox();
			this.lstWBObjects = new System.Windows.Forms.ListBox();
			this.chkbox_MultipleGMs = new System.Windows.Forms.CheckBox();
			this.lbl_connectedGMs = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnStart
			// 
			this.btnStart.Location = new System.Drawing.Point(136, 8);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(56, 23);
			this.btnStart.TabIndex = 0;
			this.btnStart.Text = "Start";
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// btnStop
			// 
			this.btnStop.Enabled = false;
			this.btnStop.Location = new System.Drawing.Point(208, 8);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(56, 23);
			this.btnStop.TabIndex = 1;
			this.btnStop.Text = "Stop";
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// lblConnections
			// 
			this.lblConnections.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblConnections.Location = new System.Drawing.Point(8, 8);
			this.lblConnections.Name = "lblConnections";
			this.lblConnections.Size = new System.Drawing.Size(100, 16);
			this.lblConnections.TabIndex = 2;
			this.lblConnections.Text = "Connections:";
			// 
			// txtConnections
			// 
			this.txtConnections.Enabled = false;
			this.txtConnections.Location = new System.Drawing.Point(96, 8);
			this.txtConnections.Name = "txtConnections";
			this.txtConnections.Size = new System.Drawing.Size(24, 20);
			this.txtConnections.TabIndex = 3;
			this.txtConnections.Text = "0";
			// 
			// txtStatus
			// 
			this.txtStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtStatus.BackColor = System.Drawing.SystemColors.Control;
			this.txtStatus.Location = new System.Drawing.Point(8, 72);
			this.txtStatus.Multiline = true;
			this.txtStatus.Name = "txtStatus";
			this.txtStatus.ReadOnly = true;
			this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtStatus.Size = new System.Drawing.Size(336, 112);
			this.txtStatus.TabIndex = 4;
			this.txtStatus.Text = "";
			// 
			// lbl_WB_Objects
			// 
			this.lbl_WB_Objects.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbl_WB_Objects.Location = new System.Drawing.Point(376, 48);
			this.lbl_WB_Objects.Name = "lbl_WB_Objects";
			this.lbl_WB_Objects.Size = new System.Drawing.Size(96, 16);
			this.lbl_WB_Objects.TabIndex = 5;
			this.lbl_WB_Objects.Text = "WB Objects: 0";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "Gamemaster Password:";
			// 
			// txt_GM_Password
			// 
			this.txt_GM_Password.Location = new System.Drawing.Point(134, 37);
			this.txt_GM_Password.Name = "txt_GM_Password";
			this.txt_GM_Password.Size = new System.Drawing.Size(128, 20);
			this.txt_GM_Password.TabIndex = 7;
			this.txt_GM_Password.Text = "defaultpass";
			this.txt_GM_Password.TextChanged += new System.EventHandler(this.txt_GM_Password_TextChanged);
			// 
			// lstWBObjects
			// 
			this.lstWBObjects.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.lstWBObjects.Location = new System.Drawing.Point(352, 72);
			this.lstWBObjects.Name = "lstWBObjects";
			this.lstWBObjects.Size = new System.Drawing.Size(136, 108);
			this.lstWBObjects.TabIndex = 8;
			// 
			// chkbox_MultipleGMs
			// 
			this.chkbox_MultipleGMs.Location = new System.Drawing.Point(280, 8);
			this.chkbox_MultipleGMs.Name = "chkbox_MultipleGMs";
			this.chkbox_MultipleGMs.Size = new System.Drawing.Size(128, 16);
			this.chkbox_MultipleGMs.TabIndex = 9;
			this.chkbox_MultipleGMs.Text = "Allow multiple GM\'s";
			this.chkbox_MultipleGMs.CheckedChanged += new System.EventHandler(this.chkbox_MultipleGMs_CheckedChanged);
			// 
			// lbl_connectedGMs
			// 
			this.lbl_connectedGMs.Location = new System.Drawing.Point(280, 32);
			this.lbl_connectedGMs.Name = "lbl_connectedGMs";
			this.lbl_connectedGMs.Size = new System.Drawing.Size(120, 16);
			this.lbl_connectedGMs.TabIndex = 10;
			this.lbl_connectedGMs.Text = "Connected GM\'s: 0";
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(492, 189);
			this.Controls.Add(this.lbl_connectedGMs);
			this.Controls.Add(this.chkbox_MultipleGMs);
			this.Controls.Add(this.lstWBObjects);
			this.Controls.Add(this.txt_GM_Password);
			this.Controls.Add(this.txtStatus);
			this.Controls.Add(this.txtConnections);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbl_WB_Objects);
			this.Controls.Add(this.lblConnections);
			this.Controls.Add(this.btnStop);
			this.Controls.Add(this.btnStart);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(500, 10000);
			this.MinimumSize = new System.Drawing.Size(500, 144);
			this.Name = "frmMain";
			this.Text = "Dungeon Helper Server";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new frmMain());
		}

		private void btnStart_Click(object sender, System.EventArgs e)
		{
			_DH.StartServer();
		}

		private void btnStop_Click(object sender, System.EventArgs e)
		{
			_DH.StopServer();
		}

		/// <summary>
		/// Each keystroke saves the settings, and setting Text from LoadSettings also fires this
		/// handler when the loaded password differs from the current text.
		/// </summary>
		private void txt_GM_Password_TextChanged(object sender, System.EventArgs e)
		{
			_DH._Settings.GM_Password = this.txt_GM_Password.Text;

			_DH.SaveSettings();
		}

		private void lstWBObjects_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		private void chkbox_MultipleGMs_CheckedChanged(object sender, System.EventArgs e)
		{
			_DH._Settings.AllowMultipleGMs = this.chkbox_MultipleGMs.Checked;

			_DH.SaveSettings();
		}

		public void LoadSettings()
		{
			// The file name is relative, so it resolves against the current working directory, not
			// App_Path.AppPath.
			try
			{
				// Create the XMLObjectSerializer
				ObjectXMLSerializer xmlObjectSerializer = new ObjectXMLSerializer();

				// Deserialize the settings from disk
				_DH._Settings = (Settings) xmlObjectSerializer.Load(_DH._Settings, "server_settings.xml");

				if (_DH._Settings.GM_Password != null)
				{
					this.txt_GM_Password.Text = _DH._Settings.GM_Password;
				}

				// When the value changes, this fires chkbox_MultipleGMs_CheckedChanged, which
				// saves the settings again.
				this.chkbox_MultipleGMs.Checked = _DH._Settings.AllowMultipleGMs;
			}
			catch (Exception ex)
			{
				// A missing or malformed file throws inside Load before the assignment, so
				// _DH._Settings keeps its previous object, the controls keep their current values,
				// and only a console line is written.
				Console.WriteLine("Error in LoadSettings: " + ex.Message);
			}
		}

	}
}
