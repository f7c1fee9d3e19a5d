/*
 * Runs the main window of a networked whiteboard and chat client. It turns mouse, keyboard,
 * toolbar and menu events into changes on the shared Whiteboard held in _WB, and into network
 * messages sent through DH_Client_Main. Mouse handling is a small state machine keyed on
 * _WB.Paint_Mode: MouseDown starts an action by creating _temp_object, recording
 * StartClickX/StartClickY, or switching to MoveDoIt or ImageResize; MouseMove previews it; MouseUp
 * commits it and resets the mode. Every outgoing message is a NetMsg byte followed by fields in a
 * fixed order that the receiver must read identically. Settings go to settings.xml on server-text,
 * resize, move and grid changes, and whiteboards go to binary .wbf files.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DH_Client
{
	/// <summary>
	/// The controls are public fields because this instance is handed to DH_Client_Main, Options,
	/// frmAbout, frmNPCInfo, frmInitiativeBox and the other forms built here, which reach back into
	/// it.
	/// </summary>
	public class frmMain : Form
	{
		public TextBox txt_server;
		public Button btn_connect;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Debounces the grid-spacing broadcast. It is created on the first trackbar change,
		/// restarted on every later change, and disposed and set to null in its Elapsed handler, so
		/// each new burst of changes builds a fresh timer.
		/// </summary>
		private PingTimer SendGridSettingsTimer;

		public ChatInputWithHistory txt_chat_input;
		public TextBox txt_chat_log;
		/// <summary>
		/// Connection and session object built in the constructor with this form; IsConnected,
		/// isGM, UserIDs and MyPlayerIndex() come from it, and nearly every handler returns early
		/// or does nothing while IsConnected is false.
		/// </summary>
		public DH_Client_Main _DH_Client;
		public ListBox list_Nicknames;

		/// <summary>
		/// Loaded from _Settings.Nickname at startup and replaced by ChangeNickName.
		/// </summary>
		public string MyNickname;
		public ToolBar toolBar1;
		public ToolBarButton btn_Line;
		public ToolBarButton btn_Lines;
		public ImageList imageList1;
		public ToolBarButton btn_Rectangle;

		/// <summary>
		/// The whiteboard model; LoadWB and mi_ClearWB_Click replace the whole instance, so code
		/// must read this field each time rather than keep its own reference.
		/// </summary>
		public Whiteboard _WB;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		/// <summary>
		/// Created on first use by mi_vieweditchar_Click and reused afterwards.
		/// </summary>
		public frmCharShadowrun _frmCharShadowrun = null;

		public MainMenu mainMenu1;
		private MenuItem menuItem4;
		public MenuItem mi_SaveWB;
		public MenuItem mi_LoadWB;

		/// <summary>
		/// Starts with defaults and is replaced in LoadSettings when settings.xml exists;
		/// SaveSettings writes the whole object back.
		/// </summary>
		public Settings _Settings = new Settings();
		/// <summary>
		/// Shape being drawn between MouseDown and MouseUp; it is set to null once added to the
		/// board, and the MouseMove and MouseUp branches for drawing tools do nothing while it is
		/// null.
		/// </summary>
		public object _temp_object;
		/// <summary>
		/// Maps a typed NPC base name to the last number handed out for it; the empty string key
		/// holds the counter for unnamed NPCs placed with a left click.
		/// </summary>
		public Hashtable NPC_Names_Numbers = new Hashtable();

		/// <summary>
		/// In Select mode this is the press position used to tell a click from a drag; -1 marks a
		/// Ctrl-click ping so MouseMove and MouseUp skip rectangle selection. In ImageResize mode
		/// it holds the press offset from the image's bottom-right corner instead.
		/// </summary>
		public int StartClickX;
		public ToolBarButton btn_Select;
		private ColorDialog colorDialog1;
		public PictureBox pict_color_pick;
		public MenuItem mi_about;

		public Localization _L = new Localization();

		public ToolBarButton btn_Text;
		public ToolBarButton btn_Image;
		public int StartClickY;
		/// <summary>
		/// Offered as the default in the next NPC name prompt; it stores the name as typed, before
		/// the number suffix is added.
		/// </summary>
		public string LastNPCName;
		public ContextMenu contextMenu1;
		public MenuItem mi_File;
		public MenuItem mi_Edit;
		public MenuItem mi_Options;
		public MenuItem mi_ClearWB;
		private MenuItem menuItem2;
		public MenuItem mi_RegisterGM;

		public ToolBarButton btn_NPC;
		public ToolBarButton btn_Player;
		public ToolBarButton btn_RectangleFilled;
		public ToolBarButton btn_Circle;
		public ToolBarButton btn_CircleFilled;
		/// <summary>
		/// Set by mi_NPCInfo_Click; elsewhere in this file the window counts as open exactly while
		/// mi_NPCInfo is disabled.
		/// </summary>
		public frmNPCInfo _frmNPCInfo = null;
		public MenuItem mi_vieweditchar;
		private MenuItem menuItem3;
		/// <summary>
		/// Compared with ControledByPlayerID to find NPCs this user may move, and removed from the
		/// recipient list when distributing an image.
		/// </summary>
		public int MyPlayerID;
		public bool DisableGridSettings=false;
		public TrackBar trckbar_GridSpacing;
		public MenuItem mi_Help;
		private MenuItem menuItem1;
		private MenuItem menuItem5;
		public MenuItem mi_NPCInfo;
		private MenuItem menuItem6;
		public MenuItem mi_Exit;
		public bool UseOldScroll=false;
		public int OldScrollX=0;
		public int OldScrollY;
		/// <summary>
		/// Hosts pictureBox1; its Left/Top and XPos/YPos are added to board coordinates to place
		/// the inline edit boxes on the form.
		/// </summary>
		public PanelErsatz panelErsatz1;
		public PictureBox pictureBox1;
		public AttribChangeTextbox txt_AttribChange;
		public MenuItem mi_AddInitiativeBox;
		public System.Windows.Forms.Timer timer_AutoSaveWB;
		private System.Windows.Forms.PictureBox pictbox_DrawWidth;
		public System.Windows.Forms.VScrollBar scrl_Drawwidth;
		public TextBox txt_NPCNameChange;
		public Label lbl_ReceivingImage;
		public Label lbl_ReceivingObjects;
		public bool DisableAdjustNPCtoGrid=false;
		public MenuItem mi_ExportWB;
		public MenuItem mi_Whisper;
		public Label lbl_Opacity;
		public ComboBox cmb_Opacity;
		public string _ProductVersion="";
		public Label lbl_DistibutingImage;
		private MenuItem menuItem7;
		public MenuItem mi_PlayerControledNPCs;
		#region Statische Methoden


		/// <summary>
		/// GetAsyncKeyState reports the physical key state at the moment of the call; the high bit
		/// 0x8000 is set while the key is held down.
		/// </summary>
		[DllImport("user32", EntryPoint = "GetAsyncKeyState")]
		private static extern int GetAsyncKeyState(int vKey);
		
		/// <summary>
		/// Reads the live key state instead of event modifiers, so mouse handlers can test Ctrl
		/// without a KeyEventArgs.
		/// </summary>
		public static bool ControlKey
		{
			get
			{
				return Convert.ToBoolean(GetAsyncKeyState((int)Keys.ControlKey) & 0x8000);
			} // get
		}
		/// <summary>
		/// Keys.Menu is the Alt key; Alt+right-click and Alt+left-click on the board select the
		/// attribute-box and player-controlled-NPC actions.
		/// </summary>
		public static bool AltKey
		{
			get
			{
				return Convert.ToBoolean(GetAsyncKeyState((int)Keys.Menu) & 0x8000);
			} // get
		}
		/// <summary>
		/// Set on the first Alt KeyDown while the board has focus and cleared on KeyUp, so keyboard
		/// auto-repeat does not redraw the NPC links for every repeated KeyDown.
		/// </summary>
		public bool AltKeyIsDown = false;
		#endregion	

		/// <summary>
		/// The order matters here. Controls must exist before pictureBox1 is taken from
		/// panelErsatz1. _DH_Client must exist before the Whiteboard that takes it, and before
		/// LoadSettings, whose catch block logs through it. LoadSettings must run before
		/// LoadLocalization, which reads _Settings.Language.
		/// </summary>
		public frmMain()
		{
			//
			// Für die Windows Form-Designerunterstützung ist der folgende Aufruf erforderlich.
			//
			InitializeComponent();
										
			// pictureBox1 belongs to panelErsatz1 rather than to the designer code, so its look
			// and its paint and mouse handlers are wired here; 1400x1050 is the drawing surface
			// size.
			pictureBox1 = panelErsatz1.pictureBox1;
			this.pictureBox1.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(1400, 1050);
			this.pictureBox1.TabIndex = 9;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
			this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
			this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
			this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
			
			// The title and _ProductVersion both carry the running assembly's version.
			this.Text += " " + Application.ProductVersion;
			_ProductVersion = Application.ProductVersion;
			
			
			this._DH_Client = new DH_Client_Main(this);
			App_Path.AppPath = Application.StartupPath;
			_WB = new DH_Client.Whiteboard(_DH_Client);

			
			

			LoadSettings();
			LoadLocalization();
			
			
			// Positioned after LoadLocalization because lbl_Opacity auto-sizes to its translated
			// text, so its right edge is only known once the language is applied.
			cmb_Opacity.Left = lbl_Opacity.Right+5;
			lbl_ReceivingObjects.Left = cmb_Opacity.Right+10;

			// Attached after LoadSettings, so setting Top and Left from the saved settings does
			// not trigger frmMain_Move and another save.
			this.Move += new EventHandler(frmMain_Move);

		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only managed components are released when called from Dispose(); finalizer calls
			// skip them.
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. Der Inhalt der 
		/// Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
            this.txt_server = new System.Windows.Forms.TextBox();
            this.btn_connect = new System.Windows.Forms.Button();
            this.txt_chat_input = new DH_Client.ChatInputWithHistory();
            this.txt_chat_log = new System.Windows.Forms.TextBox();
            this.list_Nicknames = new System.Windows.Forms.ListBox();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.mi_Whisper = new System.Windows.Forms.MenuItem();
            this.toolBar1 = new System.Windows.Forms.ToolBar();
            this.btn_Select = new System.Windows.Forms.ToolBarButton();
            this.btn_Line = new System.Windows.Forms.ToolBarButton();
            this.btn_Lines = new System.Windows.Forms.ToolBarButton();
            this.btn_Rectangle = new System.Windows.Forms.ToolBarButton();
            this.btn_RectangleFilled = new System.Windows.Forms.ToolBarButton();
            this.btn_Circle = new System.Windows.Forms.ToolBarButton();
            this.btn_CircleFilled = new System.Windows.Forms.ToolBarButton();
            this.btn_Text = new System.Windows.Forms.ToolBarButton();
            this.btn_Image = new System.Windows.Forms.ToolBarButton();
            this.btn_NPC = new System.Windows.Forms.ToolBarButton();
            this.btn_Player = new System.Windows.Forms.ToolBarButton();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mi_File = new System.Windows.Forms.MenuItem();
            this.mi_SaveWB = new System.Windows.Forms.MenuItem();
            this.mi_LoadWB = new System.Windows.Forms.MenuItem();
            this.mi_ExportWB = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.mi_RegisterGM = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.mi_Exit = new System.Windows.Forms.MenuItem();
            this.mi_Edit = new System.Windows.Forms.MenuItem();
            this.mi_ClearWB = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.mi_vieweditchar = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.mi_Options = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.mi_NPCInfo = new System.Windows.Forms.MenuItem();
            this.mi_AddInitiativeBox = new System.Windows.Forms.MenuItem();
            this.mi_PlayerControledNPCs = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.mi_Help = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mi_about = new System.Windows.Forms.MenuItem();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.pict_color_pick = new System.Windows.Forms.PictureBox();
            this.trckbar_GridSpacing = new System.Windows.Forms.TrackBar();
            this.panelErsatz1 = new DH_Client.PanelErsatz();
            this.txt_AttribChange = new DH_Client.AttribChangeTextbox();
            this.timer_AutoSaveWB = new System.Windows.Forms.Timer(this.components);
            this.scrl_Drawwidth = new System.Windows.Forms.VScrollBar();
            this.pictbox_DrawWidth = new System.Windows.Forms.PictureBox();
            this.txt_NPCNameChange = new System.Windows.Forms.TextBox();
            this.lbl_ReceivingImage = new System.Windows.Forms.Label();
            this.lbl_ReceivingObjects = new System.Windows.Forms.Label();
            this.lbl_Opacity = new System.Windows.Forms.Label();
            this.cmb_Opacity = new System.Windows.Forms.ComboBox();
            this.lbl_DistibutingImage = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.trckbar_GridSpacing)).BeginInit();
            this.SuspendLayout();
            // 
            // txt_server
            // 
            this.txt_server.Location = new System.Drawing.Point(8, 8);
            this.txt_server.Name = "txt_server";
            this.txt_server.Size = new System.Drawing.Size(96, 20);
            this.txt_server.TabIndex = 0;
            this.txt_server.Text = "dhserver.example";
            this.txt_server.TextChanged += new System.EventHandler(this.txt_server_TextChanged);
            // 
            // btn_connect
            // 
            this.btn_connect.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btn_connect.Location = new System.Drawing.Point(112, 6);
            this.btn_connect.Name = "btn_connect";
            this.btn_connect.Size = new System.Drawing.Size(112, 24);
            this.btn_connect.TabIndex = 1;
            this.btn_connect.Text = "Connect";
            this.btn_connect.Click += new System.EventHandler(this.btn_connect_Click);
            // 
            // txt_chat_input
            // 
            this.txt_chat_input.AcceptsTab = true;
            this.txt_chat_input.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txt_chat_input.Location = new System.Drawing.Point(0, 533);
            this.txt_chat_input.Multiline = true;
            this.txt_chat_input.Name = "txt_chat_input";
            this.txt_chat_input.Size = new System.Drawing.Size(728, 20);
            this.txt_chat_input.TabIndex = 2;
            this.txt_chat_input.Text = "";
            this.txt_chat_input.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txt_chat_input_KeyPress);
            this.txt_chat_input.TextChanged += new System.EventHandler(this.txt_chat_input_TextChanged);
            // 
            // txt_chat_log
            // 
            this.txt_chat_log.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txt_chat_log.BackColor = System.Drawing.SystemColors.Window;
            this.txt_chat_log.Location = new System.Drawing.Point(0, 332);
            this.txt_chat_log.Multiline = true;
            this.txt_chat_log.Name = "txt_chat_log";
            this.txt_chat_log.ReadOnly = true;
            this.txt_chat_log.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txt_chat_log.Size = new System.Drawing.Size(584, 200);
            this.txt_chat_log.TabIndex = 4;
            this.txt_chat_log.Text = "";
            // 
            // list_Nicknames
            // 
            this.list_Nicknames.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.list_Nicknames.Location = new System.Drawing.Point(560, 332);
            this.list_Nicknames.Name = "list_Nicknames";
            this.list_Nicknames.Size = new System.Drawing.Size(168, 199);
            this.list_Nicknames.Sorted = true;
            this.list_Nicknames.TabIndex = 7;
            this.list_Nicknames.MouseUp += new System.Windows.Forms.MouseEventHandler(this.list_Nicknames_MouseUp);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mi_Whisper});
            this.contextMenu1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // mi_Whisper
            // 
            this.mi_Whisper.Index = 0;
            this.mi_Whisper.Text = "Whisper";
            this.mi_Whisper.Click += new System.EventHandler(this.mi_Whisper_Click);
            // 
            // toolBar1
            // 
            this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.btn_Select,
            this.btn_Line,
            this.btn_Lines,
            this.btn_Rectangle,
            this.btn_RectangleFilled,
            this.btn_Circle,
            this.btn_CircleFilled,
            this.btn_Text,
            this.btn_Image,
            this.btn_NPC,
            this.btn_Player});
            this.toolBar1.ButtonSize = new System.Drawing.Size(24, 24);
            this.toolBar1.CausesValidation = false;
            this.toolBar1.Divider = false;
            this.toolBar1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolBar1.DropDownArrows = true;
            this.toolBar1.Enabled = false;
            this.toolBar1.ImageList = this.imageList1;
            this.toolBar1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.toolBar1.Location = new System.Drawing.Point(8, 34);
            this.toolBar1.Name = "toolBar1";
            this.toolBar1.ShowToolTips = true;
            this.toolBar1.Size = new System.Drawing.Size(344, 34);
            this.toolBar1.TabIndex = 9;
            this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
            // 
            // btn_Select
            // 
            this.btn_Select.Enabled = false;
            this.btn_Select.ImageIndex = 0;
            this.btn_Select.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            // 
            // btn_Line
            // 
            this.btn_Line.Enabled = false;
            this.btn_Line.ImageIndex = 1;
            this.btn_Line.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            // 
            // btn_Lines
            // 
            this.btn_Lines.Enabled = false;
            this.btn_Lines.ImageIndex = 2;
            this.btn_Lines.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            // 
            // btn_Rectangle
            // 
            this.btn_Rectangle.Enabled = false;
            this.btn_Rectangle.ImageIndex = 3;
            this.btn_Rectangle.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            // 
            // btn_RectangleFilled
            // 
            this.btn_RectangleFilled.Enabled = false;
            this.btn_RectangleFilled.ImageIndex = 11;
            this.btn_RectangleFilled.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            // 
            // btn_Circle
            // 
            this.btn_Circle.Enabled = false;
            this.btn_Circle.ImageIndex = 12;
            this.btn_Circle.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            // 
            // btn_CircleFilled
            // 
            this.btn_CircleFilled.Enabled = false;
            this.btn_CircleFilled.ImageIndex = 13;
            this.btn_CircleFilled.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            // 
            // btn_Text
            // 
            this.btn_Text.Enabled = false;
            this.btn_Text.ImageIndex = 4;
            this.btn_Text.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            // 
            // btn_Image
            // 
            this.btn_Image.Enabled = false;
            this.btn_Image.ImageIndex = 5;
            this.btn_Image.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            // 
            // btn_NPC
            // 
            this.btn_NPC.Enabled = false;
            this.btn_NPC.ImageIndex = 9;
            this.btn_NPC.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            // 
            // btn_Player
            // 
            this.btn_Player.ImageIndex = 10;
            this.btn_Player.Pushed = true;
            this.btn_Player.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(24, 24);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.White;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mi_File,
            this.mi_Edit,
            this.menuItem7,
            this.menuItem4});
            // 
            // mi_File
            // 
            this.mi_File.Index = 0;
            this.mi_File.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mi_SaveWB,
            this.mi_LoadWB,
            this.mi_ExportWB,
            this.menuItem5,
            this.mi_RegisterGM,
            this.menuItem6,
            this.mi_Exit});
            this.mi_File.Text = "&File";
            // 
            // mi_SaveWB
            // 
            this.mi_SaveWB.Index = 0;
            this.mi_SaveWB.Text = "&Save Whiteboard";
            this.mi_SaveWB.Click += new System.EventHandler(this.mi_SaveWB_Click);
            // 
            // mi_LoadWB
            // 
            this.mi_LoadWB.Enabled = false;
            this.mi_LoadWB.Index = 1;
            this.mi_LoadWB.Text = "&Load Whiteboard";
            this.mi_LoadWB.Click += new System.EventHandler(this.mi_LoadWB_Click);
            // 
            // mi_ExportWB
            // 
            this.mi_ExportWB.Index = 2;
            this.mi_ExportWB.Text = "&Export Whiteboard";
            this.mi_ExportWB.Click += new System.EventHandler(this.mi_ExportWB_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 3;
            this.menuItem5.Text = "-";
            // 
            // mi_RegisterGM
            // 
            this.mi_RegisterGM.Index = 4;
            this.mi_RegisterGM.Text = "&Register as GM";
            this.mi_RegisterGM.Click += new System.EventHandler(this.mi_RegisterGM_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 5;
            this.menuItem6.Text = "-";
            // 
            // mi_Exit
            // 
            this.mi_Exit.Index = 6;
            this.mi_Exit.Text = "E&xit";
            this.mi_Exit.Click += new System.EventHandler(this.mi_Exit_Click);
            // 
            // mi_Edit
            // 
            this.mi_Edit.Index = 1;
            this.mi_Edit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mi_ClearWB,
            this.menuItem2,
            this.mi_vieweditchar,
            this.menuItem3,
            this.mi_Options});
            this.mi_Edit.Text = "&Edit";
            // 
            // mi_ClearWB
            // 
            this.mi_ClearWB.Enabled = false;
            this.mi_ClearWB.Index = 0;
            this.mi_ClearWB.Text = "&Clear Whiteboard";
            this.mi_ClearWB.Click += new System.EventHandler(this.mi_ClearWB_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Text = "-";
            // 
            // mi_vieweditchar
            // 
            this.mi_vieweditchar.Index = 2;
            this.mi_vieweditchar.Text = "&View/Edit Char";
            this.mi_vieweditchar.Visible = false;
            this.mi_vieweditchar.Click += new System.EventHandler(this.mi_vieweditchar_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 3;
            this.menuItem3.Text = "-";
            this.menuItem3.Visible = false;
            // 
            // mi_Options
            // 
            this.mi_Options.Index = 4;
            this.mi_Options.Text = "&Options";
            this.mi_Options.Click += new System.EventHandler(this.mi_Options_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 2;
            this.menuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mi_NPCInfo,
            this.mi_AddInitiativeBox,
            this.mi_PlayerControledNPCs});
            this.menuItem7.Text = "Tools";
            // 
            // mi_NPCInfo
            // 
            this.mi_NPCInfo.Enabled = false;
            this.mi_NPCInfo.Index = 0;
            this.mi_NPCInfo.Text = "&NPCInfo";
            this.mi_NPCInfo.Click += new System.EventHandler(this.mi_NPCInfo_Click);
            // 
            // mi_AddInitiativeBox
            // 
            this.mi_AddInitiativeBox.Enabled = false;
            this.mi_AddInitiativeBox.Index = 1;
            this.mi_AddInitiativeBox.Text = "Inititiative Box";
            this.mi_AddInitiativeBox.Click += new System.EventHandler(this.mi_InitiativeBox_Click);
            // 
            // mi_PlayerControledNPCs
            // 
            this.mi_PlayerControledNPCs.Enabled = false;
            this.mi_PlayerControledNPCs.Index = 2;
            this.mi_PlayerControledNPCs.Text = "&Player Controled NPCs";
            this.mi_PlayerControledNPCs.Click += new System.EventHandler(this.mi_PlayerControledNPCs_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 3;
            this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mi_Help,
            this.menuItem1,
            this.mi_about});
            this.menuItem4.Text = "?";
            // 
            // mi_Help
            // 
            this.mi_Help.Index = 0;
            this.mi_Help.Text = "&Help";
            this.mi_Help.Click += new System.EventHandler(this.mi_Help_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.Text = "-";
            // 
            // mi_about
            // 
            this.mi_about.Index = 2;
            this.mi_about.Text = "&About";
            this.mi_about.Click += new System.EventHandler(this.mi_about_Click);
            // 
            // pict_color_pick
            // 
            this.pict_color_pick.BackColor = System.Drawing.Color.Black;
            this.pict_color_pick.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pict_color_pick.Enabled = false;
            this.pict_color_pick.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pict_color_pick.Location = new System.Drawing.Point(318, 2);
            this.pict_color_pick.Name = "pict_color_pick";
            this.pict_color_pick.Size = new System.Drawing.Size(32, 30);
            this.pict_color_pick.TabIndex = 11;
            this.pict_color_pick.TabStop = false;
            this.pict_color_pick.Click += new System.EventHandler(this.pict_color_pick_Click);
            // 
            // trckbar_GridSpacing
            // 
            this.trckbar_GridSpacing.AutoSize = false;
            this.trckbar_GridSpacing.Location = new System.Drawing.Point(350, 32);
            this.trckbar_GridSpacing.Maximum = 140;
            this.trckbar_GridSpacing.Minimum = 20;
            this.trckbar_GridSpacing.Name = "trckbar_GridSpacing";
            this.trckbar_GridSpacing.Size = new System.Drawing.Size(200, 40);
            this.trckbar_GridSpacing.SmallChange = 5;
            this.trckbar_GridSpacing.TabIndex = 15;
            this.trckbar_GridSpacing.TickFrequency = 5;
            this.trckbar_GridSpacing.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.trckbar_GridSpacing.Value = 80;
            this.trckbar_GridSpacing.GotFocus += new System.EventHandler(this.trckbar_GridSpacing_GotFocus);
            this.trckbar_GridSpacing.ValueChanged += new System.EventHandler(this.trckbar_GridSpacing_ValueChanged);
            // 
            // panelErsatz1
            // 
            this.panelErsatz1.Location = new System.Drawing.Point(0, 72);
            this.panelErsatz1.Name = "panelErsatz1";
            this.panelErsatz1.Size = new System.Drawing.Size(728, 256);
            this.panelErsatz1.TabIndex = 16;
            this.panelErsatz1.HorzScrollValueChanged += new System.Windows.Forms.ScrollEventHandler(this.panelErsatz1_HorzScrollValueChanged);
            this.panelErsatz1.VertScrollValueChanged += new System.Windows.Forms.ScrollEventHandler(this.panelErsatz1_VertScrollValueChanged);
            // 
            // txt_AttribChange
            // 
            this.txt_AttribChange.Location = new System.Drawing.Point(248, 168);
            this.txt_AttribChange.Name = "txt_AttribChange";
            this.txt_AttribChange.Size = new System.Drawing.Size(72, 20);
            this.txt_AttribChange.TabIndex = 17;
            this.txt_AttribChange.TabStop = false;
            this.txt_AttribChange.Text = "";
            this.txt_AttribChange.Visible = false;
            this.txt_AttribChange.LostFocus += new System.EventHandler(this.txt_AttribChange_LostFocus);
            this.txt_AttribChange.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txt_AttribChange_KeyPress);
            // 
            // timer_AutoSaveWB
            // 
            this.timer_AutoSaveWB.Interval = 120000;
            this.timer_AutoSaveWB.Tick += new System.EventHandler(this.timer_AutoSaveWB_Tick);
            // 
            // scrl_Drawwidth
            // 
            this.scrl_Drawwidth.Enabled = false;
            this.scrl_Drawwidth.LargeChange = 1;
            this.scrl_Drawwidth.Location = new System.Drawing.Point(242, 1);
            this.scrl_Drawwidth.Maximum = 6;
            this.scrl_Drawwidth.Minimum = 1;
            this.scrl_Drawwidth.Name = "scrl_Drawwidth";
            this.scrl_Drawwidth.Size = new System.Drawing.Size(16, 31);
            this.scrl_Drawwidth.TabIndex = 18;
            this.scrl_Drawwidth.Value = 5;
            this.scrl_Drawwidth.Scroll += new System.Windows.Forms.ScrollEventHandler(this.scrl_Drawwidth_Scroll);
            // 
            // pictbox_DrawWidth
            // 
            this.pictbox_DrawWidth.Location = new System.Drawing.Point(260, 1);
            this.pictbox_DrawWidth.Name = "pictbox_DrawWidth";
            this.pictbox_DrawWidth.Size = new System.Drawing.Size(31, 31);
            this.pictbox_DrawWidth.TabIndex = 19;
            this.pictbox_DrawWidth.TabStop = false;
            this.pictbox_DrawWidth.Paint += new System.Windows.Forms.PaintEventHandler(this.pictbox_DrawWidth_Paint);
            // 
            // txt_NPCNameChange
            // 
            this.txt_NPCNameChange.Location = new System.Drawing.Point(352, 168);
            this.txt_NPCNameChange.Name = "txt_NPCNameChange";
            this.txt_NPCNameChange.Size = new System.Drawing.Size(72, 20);
            this.txt_NPCNameChange.TabIndex = 20;
            this.txt_NPCNameChange.Text = "";
            this.txt_NPCNameChange.Visible = false;
            this.txt_NPCNameChange.LostFocus += new System.EventHandler(this.txt_NPCNameChange_LostFocus);
            this.txt_NPCNameChange.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txt_NPCNameChange_KeyPress);
            // 
            // lbl_ReceivingImage
            // 
            this.lbl_ReceivingImage.AutoSize = true;
            this.lbl_ReceivingImage.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.lbl_ReceivingImage.Location = new System.Drawing.Point(240, 8);
            this.lbl_ReceivingImage.Name = "lbl_ReceivingImage";
            this.lbl_ReceivingImage.Size = new System.Drawing.Size(0, 16);
            this.lbl_ReceivingImage.TabIndex = 21;
            this.lbl_ReceivingImage.Tag = "0";
            // 
            // lbl_ReceivingObjects
            // 
            this.lbl_ReceivingObjects.AutoSize = true;
            this.lbl_ReceivingObjects.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.lbl_ReceivingObjects.Location = new System.Drawing.Point(440, 8);
            this.lbl_ReceivingObjects.Name = "lbl_ReceivingObjects";
            this.lbl_ReceivingObjects.Size = new System.Drawing.Size(0, 16);
            this.lbl_ReceivingObjects.TabIndex = 22;
            this.lbl_ReceivingObjects.Tag = "0";
            // 
            // lbl_Opacity
            // 
            this.lbl_Opacity.AutoSize = true;
            this.lbl_Opacity.Location = new System.Drawing.Point(360, 8);
            this.lbl_Opacity.Name = "lbl_Opacity";
            this.lbl_Opacity.Size = new System.Drawing.Size(46, 16);
            this.lbl_Opacity.TabIndex = 23;
            this.lbl_Opacity.Text = "Opacity:";
            // 
            // cmb_Opacity
            // 
            this.cmb_Opacity.Items.AddRange(new object[] {
            "100%",
            "90%",
            "80%",
            "70%",
            "60%",
            "50%",
            "40%",
            "30%",
            "20%",
            "10%"});
            this.cmb_Opacity.Location = new System.Drawing.Point(440, 5);
            this.cmb_Opacity.MaxLength = 4;
            this.cmb_Opacity.Name = "cmb_Opacity";
            this.cmb_Opacity.Size = new System.Drawing.Size(56, 21);
            this.cmb_Opacity.TabIndex = 24;
            this.cmb_Opacity.Text = "100%";
            this.cmb_Opacity.LostFocus += new System.EventHandler(this.cmb_Transparency_LostFocus);
            // 
            // lbl_DistibutingImage
            // 
            this.lbl_DistibutingImage.AutoSize = true;
            this.lbl_DistibutingImage.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.lbl_DistibutingImage.Location = new System.Drawing.Point(576, 8);
            this.lbl_DistibutingImage.Name = "lbl_DistibutingImage";
            this.lbl_DistibutingImage.Size = new System.Drawing.Size(0, 16);
            this.lbl_DistibutingImage.TabIndex = 25;
            this.lbl_DistibutingImage.Tag = "0";
            // 
            // frmMain
            // 
            this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(728, 553);
            this.Controls.Add(this.lbl_DistibutingImage);
            this.Controls.Add(this.cmb_Opacity);
            this.Controls.Add(this.lbl_Opacity);
            this.Controls.Add(this.txt_NPCNameChange);
            this.Controls.Add(this.txt_AttribChange);
            this.Controls.Add(this.txt_chat_log);
            this.Controls.Add(this.txt_chat_input);
            this.Controls.Add(this.txt_server);
            this.Controls.Add(this.lbl_ReceivingObjects);
            this.Controls.Add(this.lbl_ReceivingImage);
            this.Controls.Add(this.pictbox_DrawWidth);
            this.Controls.Add(this.scrl_Drawwidth);
            this.Controls.Add(this.panelErsatz1);
            this.Controls.Add(this.trckbar_GridSpacing);
            this.Controls.Add(this.pict_color_pick);
            this.Controls.Add(this.toolBar1);
            this.Controls.Add(this.list_Nicknames);
            this.Controls.Add(this.btn_connect);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.MinimumSize = new System.Drawing.Size(712, 500);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Dungeon Helper";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyDown);
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.frmMain_KeyPress);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmMain_KeyUp);
            this.Activated += new System.EventHandler(this.frmMain_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.trckbar_GridSpacing)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Reads settings.xml from the working directory if present, otherwise keeps the defaults,
		/// and then copies the values onto the form. Any exception is logged and the remaining
		/// assignments are skipped. For example, a saved GridSpacing outside the trackbar's 20..140
		/// range makes the Value setter throw, so DrawGrid visibility is not applied.
		/// </summary>
		public void LoadSettings()
		{
			try
			{
				
				if(System.IO.File.Exists("settings.xml"))
				{
					ObjectXMLSerializer xmls = new ObjectXMLSerializer();
					_Settings = (Settings)xmls.Load(
						_Settings,
						"settings.xml");
				}
				MyNickname = _Settings.Nickname;
				txt_server.Text = _Settings.Server_Hostname;
				// WindowState is set before the bounds; the bounds stored are the last
				// normal-state ones, because frmMain_Resize only records them while not maximized.
				WindowState = (_Settings.Maximized == true) ? FormWindowState.Maximized : FormWindowState.Normal;
				Top				= _Settings.Top;
				Left			= _Settings.Left;
				Width			= _Settings.Width;
				Height			= _Settings.Height;
				// If the value differs from the current one, this raises
				// trckbar_GridSpacing_ValueChanged, which saves settings, recalculates figure
				// borders and starts the grid-broadcast timer; _WB therefore has to exist already.
				this.trckbar_GridSpacing.Value = _Settings.GridSpacing;
				trckbar_GridSpacing.Visible = _Settings.DrawGrid;
			}
			catch(Exception e)
			{
				_DH_Client.log.error(this.GetType().ToString(), "LoadSettings():", e);	
			}
		}

		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new frmMain());
		}
		/// <summary>
		/// Toggles the connection. When disconnected it builds a new ClientSocket, hooks its data,
		/// connect and close events to _DH_Client and starts connecting to the typed host. When
		/// connected it restores the localized button caption and closes the socket. Focus returns
		/// to the chat input either way.
		/// </summary>
		private void btn_connect_Click(object sender, System.EventArgs e)
		{
			if(_DH_Client.IsConnected==false)
			{
				// A new socket is made for each attempt, so each attempt gets its own event
				// subscriptions.
				_DH_Client._Client = new tcp_client.ClientSocket(_DH_Client);
				_DH_Client._Client.DataArrival +=new EventHandler(_DH_Client.Read);
				_DH_Client._Client.ConnectSuccess += new EventHandler(_DH_Client.Connect);
				_DH_Client._Client.Closed +=new EventHandler(_DH_Client.Disconnect);
				
				_DH_Client.StartConnect(txt_server.Text);
			}
			else
			{
				btn_connect.Text = this._L._LS.Read("btn_connect");
				_DH_Client._Client.Close(true);
				_DH_Client._Client = null;
			}
			
			txt_chat_input.Focus();
			
			
		}

		/// <summary>
		/// Enter sends the trimmed line, Tab cycles through nickname completions around the caret,
		/// and any other key ends a completion cycle.
		/// </summary>
		private void txt_chat_input_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
            // Raises the form's KeyPress event with this key; frmMain_KeyPress acts only when the
            // board has focus, so it ignores keys from here.
            base.OnKeyPress(e);
			if(e.KeyChar == '\r')
			{
				// Whitespace-only input is not sent, but the box is still cleared and the Enter
				// key swallowed.
				if(_DH_Client.IsConnected & (txt_chat_input.Text.TrimEnd(null) != "") )
				{
					_DH_Client.PreParseChatInputData( txt_chat_input.Text.TrimEnd(null) );	
				}
				txt_chat_input.Text="";
				e.Handled	= true;
			}
            if (e.KeyChar == '\t')
            {
				// The first Tab splits the text around the caret. Example: "hi Bo there" with the
				// caret after "Bo" gives Pre "hi Bo" and Post " there". The fragment becomes "Bo"
				// plus the empty text before Post's first space, Pre shrinks to "hi " and Post
				// stays " there". Every UserIDs key starting with "bo", ignoring case, becomes a
				// candidate.
				if (NickCompletion.Count == 0)
				{
					NickCompletionPre  = txt_chat_input.Text.Substring(0, txt_chat_input.SelectionStart);
					NickCompletionPost = txt_chat_input.Text.Substring(txt_chat_input.SelectionStart);

					string CheckNick = NickCompletionPre.Substring(NickCompletionPre.LastIndexOf(" ") + 1) + (NickCompletionPost.IndexOf(" ") >= 0 ? NickCompletionPost.Substring(0, NickCompletionPost.IndexOf(" ")) : "");
					NickCompletionPre  = NickCompletionPre.Substring(0, NickCompletionPre.LastIndexOf(" ") + 1);
					NickCompletionPost = (NickCompletionPost.IndexOf(" ") >= 0 ? NickCompletionPost.Substring(NickCompletionPost.IndexOf(" ")) : "");

					foreach (string nick in _DH_Client.UserIDs.Keys)
					{
						if (nick.ToLower().StartsWith(CheckNick.ToLower()))
							NickCompletion.Add(nick);
					}
					// The index is advanced before it is used, so with candidates [Bob, Boris] the
					// first Tab inserts Boris and the next inserts Bob; with one candidate it
					// wraps to 0 every time.
					NickCompletionIndex = 0;
				}

				if (NickCompletion.Count > 0)
				{
					NickCompletionIndex++;
					if (NickCompletionIndex >= NickCompletion.Count)
						NickCompletionIndex = 0;

					txt_chat_input.Text = NickCompletionPre + NickCompletion[NickCompletionIndex].ToString() + NickCompletionPost;

					// Puts the caret right after the inserted nickname, before the preserved tail.
					txt_chat_input.SelectionStart = NickCompletionPre.Length + NickCompletion[NickCompletionIndex].ToString().Length ;
				}

                // Marks every Tab as handled so no tab character reaches the box, even when
                // nothing matched.
                e.Handled = true;
            }
            else
            {
                // Any non-Tab key ends the cycle, so the next Tab recomputes candidates from the
                // text as it is then.
                NickCompletion.Clear();
                NickCompletionIndex = 0;
            }
		}
        /// <summary>
        /// Completion state kept across KeyPress events; a non-empty list means a Tab cycle is in
        /// progress.
        /// </summary>
        ArrayList NickCompletion = new ArrayList();
        int NickCompletionIndex = 0;
        string NickCompletionPre = "";
        string NickCompletionPost = "";

		/// <summary>
		/// The whisper context menu appears only on right-click, while connected, with a nickname
		/// selected, because mi_Whisper_Click reads SelectedItem.
		/// </summary>
		private void list_Nicknames_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if( (e.Button == MouseButtons.Right) & (_DH_Client.IsConnected) & (list_Nicknames.SelectedItem != null) )
			{
				contextMenu1.Show(list_Nicknames, new System.Drawing.Point(e.X, e.Y));
			}
		}

		/// <summary>
		/// Serializes the whole _Settings object to settings.xml in the working directory. There is
		/// no try/catch here, so a write failure reaches the caller.
		/// </summary>
		public void SaveSettings()
		{
			
			ObjectXMLSerializer xmls = new ObjectXMLSerializer();
			xmls.Save(
				_Settings,
				"settings.xml");
		}

		/// <summary>
		/// Saves on every keystroke; the assignment in LoadSettings also lands here and saves once
		/// at startup.
		/// </summary>
		private void txt_server_TextChanged(object sender, System.EventArgs e)
		{
			_Settings.Server_Hostname = txt_server.Text;
			SaveSettings();
		}

		/// <summary>
		/// Dispatches a board press under a lock on _WB.WB_Objects, by button, Alt, Ctrl and
		/// Paint_Mode. Right+Alt toggles attribute boxes or turns the active player-controlled NPC.
		/// Right-click resets a selected image's size, turns the player's figure, places named NPCs
		/// or turns selected NPCs. Left starts the current tool's action, and middle sets facing
		/// direction. Several branches return early, so the later blocks only see presses the
		/// earlier ones did not claim.
		/// </summary>
		private void pictureBox1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Gives the board focus so the key handlers that check pictureBox1.Focused (Delete,
			// Alt links, typing into chat) apply after a click.
			this.pictureBox1.Focus();
			txt_AttribChange.Visible = false;
			#region Pipapo
			if(!_DH_Client.IsConnected)
				return;
			// The lock is held for the whole handler, including while the InputBox, file dialog
			// and message box prompts below are open.
			lock (_WB.WB_Objects)
			{
			#region Attribute Boxen
			// Right+Alt targets the first attribute box, NPC or player under the cursor; Hashtable
			// key order decides which object wins when several overlap.
			if( e.Button == MouseButtons.Right && AltKey)
			{
				// Attribute Toggeln
				bool AttrBoxFound = false;
				
				foreach (int _key in _WB.WB_Objects.Keys)
				{
					// Initiative boxes are excluded; any other attribute box under the cursor is
					// collapsed by hiding every visible attribute.
					if (_WB.WB_Objects[_key].GetType() == typeof(WBObject_AttributeBox) && _WB.DoesIntersect(_key, e.X, e.Y) && !((WBObject_AttributeBox)_WB.WB_Objects[_key]).isInitiativeBox)
					{
						AttrBoxFound = true;
						foreach(NPCInfoEntry ent in ((WBObject_AttributeBox)_WB.WB_Objects[_key]).GetVisibleAttributes())
						{
							((WBObject_AttributeBox)_WB.WB_Objects[_key]).SetAttributeVisible(ent.Name, false);
						}

						_WB.DoPaint();
						// Keeps the open NPC info window in step with the visibility change.
						if(mi_NPCInfo.Enabled == false)
							_DH_Client._main_frm._frmNPCInfo.UpdateNPCList();
						break;
					}
					else if(_WB.WB_Objects[_key].GetType() == typeof(WBObject_NPC) || _WB.WB_Objects[_key].GetType() == typeof(WBObject_Player))
					{
						if(_WB.DoesIntersect(_key, e.X, e.Y))
						{
							// A figure under the cursor gets every attribute name from
							// _Settings.NPCInfoAttributeNames shown on its AttributeBox; both NPC
							// and player objects go through the WBObject_NPC cast, as in LoadWB.
							AttrBoxFound = true;
							foreach(string s in _Settings.NPCInfoAttributeNames)
							{
								((WBObject_NPC)_WB.WB_Objects[_key]).AttributeBox.SetAttributeVisible(s, true);
							}

							_WB.DoPaint();
							if(mi_NPCInfo.Enabled == false)
								_DH_Client._main_frm._frmNPCInfo.UpdateNPCList();
							break;	
						}
					}
				}
				// If nothing was hit in Player mode, the active player-controlled NPC's position
				// steps through 0..7 (7 becomes 8 and wraps to 0). The new value is sent as
				// WBNPCModeUpdate with the key and the position.
				if(_WB.Paint_Mode == (byte)PaintModes.Player & AttrBoxFound == false)
				if(_WB.WB_Objects_Indices.Contains(_WB.ActivePlayerControledNPC))
				{
					((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC]).position++;
					if(((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC]).position > 7)
						((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC]).position = 0;

					((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC]).CalculateBorders(this.pictureBox1.CreateGraphics(), this);
					NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
					_NetMsgObj_Send.Write((Byte)NetMsg.WBNPCModeUpdate);
					_NetMsgObj_Send.Write(_WB.ActivePlayerControledNPC);
					_NetMsgObj_Send.Write(((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC]).position);
					_DH_Client.SendData(_NetMsgObj_Send);
					_WB.DoPaint();
				}
				// Right+Alt always ends here, so none of the later right-click branches run for
				// it.
				return;
			}
			#endregion
			#region Schachfigur umspiegeln (Spieler + NPC)
			else if( e.Button == MouseButtons.Right && _WB.Paint_Mode == (byte)PaintModes.Select && _WB.HaveObjectToMove == true && _WB.IndexOfObjectToMove.Count == 1 && _WB.WB_Objects[_WB.IndexOfObjectToMove[0]].GetType() == typeof(WBObject_Image) && ((WBObject_Image)_WB.WB_Objects[_WB.IndexOfObjectToMove[0]]).isPosOverResizeThing(e.X, e.Y))
			{
				// Right-click on the resize grip of the only selected image restores its native
				// pixel size and broadcasts the new size to the others.
				WBObject_Image img = ((WBObject_Image)_WB.WB_Objects[_WB.IndexOfObjectToMove[0]]);
				img.width = img._image.Width;
				img.height = img._image.Height;
				img.CalculateBorders();
				_WB.DoPaint();
				SendImageResize((int)_WB.IndexOfObjectToMove[0], img.width, img.height);
				return;
			}
				
			else if(e.Button == MouseButtons.Right && _WB.Paint_Mode == (byte)PaintModes.Player && _DH_Client.MyPlayerIndex() >= 0)
			{
				((WBObject_Player)_WB.WB_Objects[_DH_Client.MyPlayerIndex()]).position++;
				// The player's own figure cycles its position 0..7 the same way and broadcasts
				// WBPlayerModeUpdate with its index and position.
				if(((WBObject_Player)_WB.WB_Objects[_DH_Client.MyPlayerIndex()]).position == 8)
					((WBObject_Player)_WB.WB_Objects[_DH_Client.MyPlayerIndex()]).position = 0;

				((WBObject_Player)_WB.WB_Objects[_DH_Client.MyPlayerIndex()]).CalculateBorders(_DH_Client.UserIDs, this.pictureBox1.CreateGraphics(), this);

				NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
				_NetMsgObj_Send.Write((Byte)NetMsg.WBPlayerModeUpdate);
				_NetMsgObj_Send.Write(_DH_Client.MyPlayerIndex());
				_NetMsgObj_Send.Write(((WBObject_Player)_WB.WB_Objects[_DH_Client.MyPlayerIndex()]).position);
				_DH_Client.SendData(_NetMsgObj_Send);

				_WB.DoPaint(this.pictureBox1.CreateGraphics());
			}
			#endregion

            #region NPC set
            // Right-click in NPC mode prompts for a name and numbers it per name: typing "Orc"
            // twice yields "Orc 1" and then "Orc 2". If the prompt is cancelled, the new object is
            // left in _temp_object and never added.
            if (e.Button == MouseButtons.Right && _WB.Paint_Mode == (byte)PaintModes.NPC)
            {
				_temp_object = new WBObject_NPC(e.X,e.Y,pict_color_pick.BackColor,GetActWidth(),_WB,GetOpacity());
				InputBoxResult content_box = InputBox.Show(_L._LS.Read("str_EnterNPCName"), "NPC", LastNPCName);
				if (content_box.ReturnCode==DialogResult.OK)
				{


					((WBObject_NPC)_temp_object).Name = content_box.Text;
					LastNPCName = ((WBObject_NPC)_temp_object).Name;

					// The counter is keyed by the name as typed, so each base name counts
					// separately.
					if (NPC_Names_Numbers.ContainsKey(content_box.Text))
						NPC_Names_Numbers[content_box.Text] = (int)NPC_Names_Numbers[content_box.Text] + 1;
					else
						NPC_Names_Numbers[content_box.Text] = 1;
				
					((WBObject_NPC)_temp_object).Name += " " + NPC_Names_Numbers[content_box.Text].ToString();

					_WB.AddObject(_temp_object);
					_temp_object = null;

					_WB.DoPaint(this.pictureBox1.CreateGraphics());
				}
            }
            #endregion

			/*  mouse left down  */
			if(e.Button == MouseButtons.Left)
			{
				// The left button starts the action of the current tool; the drawing tools only
				// create _temp_object here and finish it in MouseUp.
				switch(_WB.Paint_Mode)
				{
					#region MS_SELECT
					case (byte)PaintModes.Select:
                        #region suche nach handles am bild
                        // A press on the grip of the single selected image switches to
                        // ImageResize. StartClickX/Y store how far the press lies from the image's
                        // bottom-right corner (with its offset), so the later size math measures
                        // from where the grip was taken. A press exactly on the corner stores 0.
                        if (_WB.HaveObjectToMove && _WB.IndexOfObjectToMove.Count == 1 && _WB.WB_Objects[_WB.IndexOfObjectToMove[0]].GetType() == typeof(WBObject_Image) && ((WBObject_Image)_WB.WB_Objects[_WB.IndexOfObjectToMove[0]]).isPosOverResizeThing(e.X, e.Y))
                        {
                            _WB.Paint_Mode = (byte)PaintModes.ImageResize;

                            StartClickX = e.X - ((WBObject_Image)_WB.WB_Objects[_WB.IndexOfObjectToMove[0]])._Right - ((WBObject_Image)_WB.WB_Objects[_WB.IndexOfObjectToMove[0]]).OffsetX;
                            StartClickY = e.Y - ((WBObject_Image)_WB.WB_Objects[_WB.IndexOfObjectToMove[0]])._Bottom - ((WBObject_Image)_WB.WB_Objects[_WB.IndexOfObjectToMove[0]]).OffsetY;
                            break;
                        }
                        #endregion

                        #region Objekt mit Strg-Klick anpingen

                        // Ctrl-click with a selection pings at the click point for each selected
                        // NPC; StartClickX = -1 tells MouseMove and MouseUp not to run rectangle
                        // selection for this press.
                        if (_WB.HaveObjectToMove && ControlKey)
                        {
                            for (int i = 0; i < _WB.IndexOfObjectToMove.Count; i++)
                            {
                                if (_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]].GetType() == typeof(WBObject_NPC))
                                {
                                    ((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).pingX = e.X;
                                    ((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).pingY = e.Y;
                                    SendPing((int)_WB.IndexOfObjectToMove[i], e.X, e.Y);
                                    StartClickX = -1;
                                }
                            }

                            _WB.DoPaint();
                        }
                        else if (ControlKey)
                        {
                            // Ctrl-click without a selection pings a bare board position, marked
                            // by key -1.
                            SendPing(-1, e.X, e.Y);
                            StartClickX = -1;
                        }
                        else
                        #endregion
                        {
                            #region sonst: Objekt(e) wählen
                            // A plain press only records its position; MouseMove and MouseUp
                            // decide between click, drag-move and rectangle selection.
                            StartClickX = e.X;
                            StartClickY = e.Y;
                            #endregion
                        }
                        break;
                    #endregion
                    #region MS_MOVE
                    case (byte)PaintModes.Move:
					case (byte)PaintModes.MoveDoIt:
						// Pressing inside the selection rectangle stores each object's grab point
						// as cursor minus offset. Example: OffsetX 30, press at x 100 stores 70,
						// and a move to x 150 gives OffsetX 80. A press outside drops back to
						// Select mode.
						if(_WB.HaveObjectToMove & _WB.DoesIntersect(_WB.SelectionRect, e.X, e.Y) == true)
						{
							for(int i=0; i<_WB.IndexOfObjectToMove.Count; i++)
							{
                                _WB.MoveObjectStartX[i] = e.X - ((WBObject)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).OffsetX;
                                _WB.MoveObjectStartY[i] = e.Y - ((WBObject)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).OffsetY;
							}
							_WB.Paint_Mode = (byte)PaintModes.MoveDoIt;
							// Draws the board without the selection and then the selection on top,
							// the same pair used wherever a move starts.
							_WB.DoPaintWithoutSelectedObjects(_DH_Client._main_frm.pictureBox1.CreateGraphics());
							_WB.DrawSelectedObjects(_DH_Client._main_frm.pictureBox1.CreateGraphics());
						}
						else
							_WB.Paint_Mode = (byte)PaintModes.Select;
						break;
					#endregion
					#region MS_LINE
					case (byte)PaintModes.Line:
						_temp_object = new WBObject_Line(e.X, e.Y, pict_color_pick.BackColor, GetActWidth(), GetOpacity());
						
						break;
					#endregion
					#region MS_LINES
					case (byte)PaintModes.Lines:
						_temp_object = new WBObject_Lines(e.X, e.Y, pict_color_pick.BackColor, GetActWidth(), GetOpacity());
						
						break;
					#endregion
					#region MS_RECTANGLE
					case (byte)PaintModes.Rectangle:
						_temp_object = new WBObject_Rectangle(e.X, e.Y, pict_color_pick.BackColor, GetActWidth(), GetOpacity());
					
						break;
					// Filled rectangles and circles use the same classes as the outline ones with
					// the filled flag set.
					case (byte)PaintModes.RectangleFilled:
						_temp_object = new WBObject_Rectangle(e.X, e.Y, pict_color_pick.BackColor, GetActWidth(), GetOpacity());
						((WBObject_Rectangle)_temp_object).filled = true;
						break;
					#endregion
					#region MS_CIRCLE
					case (byte)PaintModes.Circle:
						_temp_object = new WBObject_Circle(e.X, e.Y, pict_color_pick.BackColor, GetActWidth(),GetOpacity());
						break;
					case (byte)PaintModes.CircleFilled:
						_temp_object = new WBObject_Circle(e.X, e.Y, pict_color_pick.BackColor, GetActWidth(),GetOpacity());
						((WBObject_Circle)_temp_object).filled = true;
						break;
					#endregion
					#region MS_TEXT
					// Text is placed at once from the prompt; if the trimmed text is empty nothing
					// is added and _temp_object stays set.
					case (byte)PaintModes.Text:
						_temp_object = new WBObject_Text(e.X, e.Y, pict_color_pick.BackColor, GetOpacity());
						((WBObject_Text)_temp_object).text = InputBox.Show(_L._LS.Read("str_EnterText")).Text.Trim();
						if( ((WBObject_Text)_temp_object).text != "")
						{
							_WB.AddObject(_temp_object);
							_temp_object = null;
							_WB.DoPaint(this.pictureBox1.CreateGraphics());
						}
						break;
					#endregion
					#region MS_IMAGE
					case (byte)PaintModes.Image:
						openFileDialog1.Filter = "Images|*.bmp;*.jpg;*.gif;*.png";
						if (openFileDialog1.ShowDialog()==DialogResult.OK)
						{
                            // The format comes from the text after the last '.' in the path,
                            // lower-cased. "jpeg" is accepted although the filter lists only jpg,
                            // and any other ending falls back to Bmp.
                            switch (openFileDialog1.FileName.Split('.')[openFileDialog1.FileName.Split('.').Length - 1].ToLower())
                            {
                                case "bmp":
                                    {
                                        _temp_object = new WBObject_Image(e.X, e.Y, openFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                                        break;
                                    }
                                case "gif":
                                    {
                                        _temp_object = new WBObject_Image(e.X, e.Y, openFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Gif);
                                        break;
                                    }
                                case "jpg":
                                case "jpeg":
                                    {
                                        _temp_object = new WBObject_Image(e.X, e.Y, openFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        break;
                                    }
                                case "png":
                                    {
                                        _temp_object = new WBObject_Image(e.X, e.Y, openFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Png);
                                        break;
                                    }
                                default:
                                    {
                                        _temp_object = new WBObject_Image(e.X, e.Y, openFileDialog1.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                                        break;
                                    }

                            }

					        if(MessageBox.Show(_L._LS.Read("str_MakeTransparent"), "?", MessageBoxButtons.YesNo)==DialogResult.Yes)
						        ((WBObject_Image)_temp_object).TransparentBackground = true;
							
							
							// Recipients are every known user ID except this user's own. The count
							// goes into the label's Tag and text as progress "0 of N". The
							// announcement carries the image index, the count and each ID. The
							// same list is kept in ImageNotCompleteleyDistributed under the image
							// index.
							ArrayList KeysToSendThis = new ArrayList(_DH_Client.UserIDs.Values);
							// ArrayList.Remove compares by Equals, so the boxed int matching
							// MyPlayerID is removed; if it is absent, nothing changes.
							KeysToSendThis.Remove(MyPlayerID);//Get the image myself ;)
							lbl_DistibutingImage.Tag = KeysToSendThis.Count;
							lbl_DistibutingImage.Text = string.Format(_L._LS.Read("lbl_DistibutingImage"), "0", KeysToSendThis.Count);
							// The distributing label's width changed with its new text, so the red
							// status labels are laid out again.
							SetRedLabelPositions();

							int imageIndex = _WB.AddObject(_temp_object);
							NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
							_NetMsgObj_Send.Write((Byte)NetMsg.WBStartDistributingImage);
							_NetMsgObj_Send.Write(imageIndex);
							_NetMsgObj_Send.Write(KeysToSendThis.Count);
							for (int i=0;i<KeysToSendThis.Count;i++)
								_NetMsgObj_Send.Write((int)KeysToSendThis[i]);
							_DH_Client.SendData(_NetMsgObj_Send);

							_WB.ImageNotCompleteleyDistributed.Add(imageIndex, KeysToSendThis);

							_WB.DoPaint();
							
							_temp_object = null;
						}
						break;
						
					#endregion
					#region MS_NPC
					// Left-click NPCs share the counter under the empty key and are named just
					// "1", "2" and so on, separate from the named counters.
					case (byte)PaintModes.NPC:
					{
						_temp_object = new WBObject_NPC(e.X,e.Y,pict_color_pick.BackColor,GetActWidth(),_WB,GetOpacity());
						if (NPC_Names_Numbers.ContainsKey(""))
							NPC_Names_Numbers[""] = (int)NPC_Names_Numbers[""] + 1;
						else
							NPC_Names_Numbers[""] = 1;

						((WBObject_NPC)_temp_object).Name = NPC_Names_Numbers[""].ToString();
						_WB.AddObject(_temp_object);
						_temp_object = null;
							
						_WB.DoPaint(this.pictureBox1.CreateGraphics());
						break;
					}
					#endregion
					#region MS_PLAYER
					// With Alt, the first attribute box under the cursor (checked with
					// DoesIntersect's extra true argument) or an NPC controlled by this player
					// becomes the sole selection and goes straight to MoveDoIt. The break leaves
					// only the foreach. Such an NPC also becomes ActivePlayerControledNPC for
					// Alt+right and Alt+middle clicks.
					case (byte)PaintModes.Player:
						if(AltKey)
						{
							foreach (int _key in _WB.WB_Objects.Keys)
							{
								if (_WB.WB_Objects[_key].GetType() == typeof(WBObject_AttributeBox) && _WB.DoesIntersect(_key, e.X, e.Y, true))
								{
									_WB.IndexOfObjectToMove = new ArrayList();
									_WB.MoveObjectStartX = new ArrayList();
									_WB.MoveObjectStartY = new ArrayList();
									_WB.Paint_Mode = (byte)PaintModes.MoveDoIt;
									_WB.AddItemToMove(_key, e.X, e.Y);
									_WB.DoPaintWithoutSelectedObjects(_DH_Client._main_frm.pictureBox1.CreateGraphics());
									_WB.DrawSelectedObjects(_DH_Client._main_frm.pictureBox1.CreateGraphics());
									break;
								}
								else if(_WB.WB_Objects[_key].GetType() == typeof(WBObject_NPC) && _WB.DoesIntersect(_key, e.X, e.Y) && ((WBObject_NPC)_WB.WB_Objects[_key]).ControledByPlayerID == MyPlayerID)
								{
									
									_WB.ActivePlayerControledNPC = _key;
									_WB.IndexOfObjectToMove = new ArrayList();
									_WB.MoveObjectStartX = new ArrayList();
									_WB.MoveObjectStartY = new ArrayList();
									_WB.Paint_Mode = (byte)PaintModes.MoveDoIt;
									_WB.AddItemToMove(_key, e.X, e.Y);
									_WB.DoPaintWithoutSelectedObjects(_DH_Client._main_frm.pictureBox1.CreateGraphics());
									_WB.DrawSelectedObjects(_DH_Client._main_frm.pictureBox1.CreateGraphics());
									break;	
								}
							}
						}
						else
						{
                            // Without Alt the player's own figure is used: Ctrl pings it, a click
                            // on an attribute row opens the editor, and otherwise the figure jumps
                            // to the click. If the player has no figure yet, the first click
                            // creates one with this player's ID.
                            int MyPlayerIndex = _DH_Client.MyPlayerIndex();
							if(MyPlayerIndex >= 0)
							{
                                #region Objekt mit Strg-Klick anpingen
                                if (ControlKey)
                                {
                                    ((WBObject_Player)_WB.WB_Objects[MyPlayerIndex]).pingX = e.X;
                                    ((WBObject_Player)_WB.WB_Objects[MyPlayerIndex]).pingY = e.Y;
                                    SendPing(MyPlayerIndex, e.X, e.Y);
                                    return;
                                }
                                #endregion
								foreach (int _key in _WB.WB_Objects.Keys)
								{
									if (_WB.WB_Objects[_key].GetType() == typeof(WBObject_AttributeBox) && _WB.DoesIntersect(_key, e.X, e.Y))
									{
										string _n = ((WBObject_AttributeBox)_WB.WB_Objects[_key]).GetAttributeNameByCoords(e.X - ((WBObject_AttributeBox)_WB.WB_Objects[_key])._X - ((WBObject_AttributeBox)_WB.WB_Objects[_key]).OffsetX, e.Y - ((WBObject_AttributeBox)_WB.WB_Objects[_key])._Y - ((WBObject_AttributeBox)_WB.WB_Objects[_key]).OffsetY);
										if(_n != "")
										{
											// The board point is shifted by the panel's position
											// and XPos/YPos so the edit box appears on the form at
											// the click.
											ShowAttribTextBox(e.X + panelErsatz1.Left + panelErsatz1.XPos, e.Y + panelErsatz1.Top + panelErsatz1.YPos, _key, _n);
											return;
										}
									}
								}
								// The figure's offset is set so that _X + OffsetX equals the
								// click, and the current toolbar colour, width and opacity are
								// applied before the update is broadcast.
								if (!ControlKey)
								{
									((WBObject_Player)_WB.WB_Objects[MyPlayerIndex]).OffsetX = e.X - ((WBObject_Player)_WB.WB_Objects[MyPlayerIndex])._X;
									((WBObject_Player)_WB.WB_Objects[MyPlayerIndex]).OffsetY = e.Y - ((WBObject_Player)_WB.WB_Objects[MyPlayerIndex])._Y;
									((WBObject_Player)_WB.WB_Objects[MyPlayerIndex]).color = pict_color_pick.BackColor;
									((WBObject_Player)_WB.WB_Objects[MyPlayerIndex]).drawwidth = GetActWidth();
									((WBObject_Player)_WB.WB_Objects[MyPlayerIndex]).opacity = GetOpacity();
									SendPlayerPosUpdate();
								}
							}
							else
							{
								_temp_object = new WBObject_Player(e.X,e.Y,pict_color_pick.BackColor,GetActWidth(),_WB,GetOpacity());
								((WBObject_Player)_temp_object).PlayerID = MyPlayerID;
								_WB.AddObject(_temp_object);
								_temp_object = null;
							}
							_WB.DoPaint(this.pictureBox1.CreateGraphics());	
					
						}	
						break;
					#endregion
				}
			}
			#region MS_MIDDLE
			// Middle-click sets facing. Trig.CalculateAngleBetween gets a point straight above the
			// figure at y 0, the figure's position and the click, so the angle is measured from
			// vertical. Selected NPCs turn first. Alt turns the active player-controlled NPC.
			// Otherwise the player's own figure turns, unless a selected NPC was already turned.
			if(e.Button == MouseButtons.Middle)// Blickrichtung der Charaktere ändern
			{
				int MyPlayerIndex = _DH_Client.MyPlayerIndex();
				// Cleared when at least one selected NPC was turned, so the same middle-click does
				// not also turn the player's own figure.
				bool donotusemyplayer = true;
				if(_WB.HaveObjectToMove == true)
				{
					for(int i=0; i<_WB.IndexOfObjectToMove.Count; i++)
					{
						if(_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]].GetType() == typeof(WBObject_NPC))
						{
                            ((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).blickrichtung = (float)Trig.CalculateAngleBetween(
								new Point( ((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]])._X  + ((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).OffsetX , 0),
								new Point( ((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]])._X  + ((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).OffsetX , ((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]])._Y  + ((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).OffsetY ),
								new Point(e.X,e.Y));
							SendNPCPosUpdate((int)_WB.IndexOfObjectToMove[i]);
							donotusemyplayer = false;
						}
					}
					_WB.DoPaint(this.pictureBox1.CreateGraphics());
				}
				if(AltKey)
				{
					if(_WB.WB_Objects_Indices.Contains(_WB.ActivePlayerControledNPC))
					{
						((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC]).blickrichtung = (float)Trig.CalculateAngleBetween(
							new Point( ((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC])._X  + ((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC]).OffsetX , 0),
							new Point( ((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC])._X  + ((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC]).OffsetX , ((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC])._Y  + ((WBObject_NPC)_WB.WB_Objects[_WB.ActivePlayerControledNPC]).OffsetY ),
							new Point(e.X,e.Y));
						SendNPCPosUpdate(_WB.ActivePlayerControledNPC);
						_WB.DoPaint();
					}
				}
				else if(MyPlayerIndex >= 0)
				{
					if(donotusemyplayer)
					{
						((WBObject_Player)_WB.WB_Objects[MyPlayerIndex]).blickrichtung = (float)Trig.CalculateAngleBetween(
							new Point( ((WBObject_Player)_WB.WB_Objects[MyPlayerIndex])._X  + ((WBObject_Player)_WB.WB_Objects[MyPlayerIndex]).OffsetX , 0),
							new Point( ((WBObject_Player)_WB.WB_Objects[MyPlayerIndex])._X  + ((WBObject_Player)_WB.WB_Objects[MyPlayerIndex]).OffsetX , ((WBObject_Player)_WB.WB_Objects[MyPlayerIndex])._Y  + ((WBObject_Player)_WB.WB_Objects[MyPlayerIndex]).OffsetY ),
							new Point(e.X,e.Y));
						SendPlayerPosUpdate();
						_WB.DoPaint(this.pictureBox1.CreateGraphics());
					}
				}
			}
			#endregion
			#region Schachfigur mit rechtsklick +1 (Spieler + NPC)
			// Right-click outside the selection in Select mode steps each selected NPC's position
			// through 0..7, broadcasts WBNPCModeUpdate for each, and stays in Select mode.
			if( e.Button == MouseButtons.Right && _WB.Paint_Mode == (byte)PaintModes.Select && _WB.HaveObjectToMove == true && !_WB.DoesIntersect(_WB.SelectionRect, e.X, e.Y))
			{
				for(int i=0; i<_WB.IndexOfObjectToMove.Count; i++)
				{
					if(_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]].GetType() == typeof(WBObject_NPC))
					{
						((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).position++;
						if(((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).position > 7)
							((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).position = 0;

						((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).CalculateBorders(this.pictureBox1.CreateGraphics(), this);
						NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
						_NetMsgObj_Send.Write((Byte)NetMsg.WBNPCModeUpdate);
						_NetMsgObj_Send.Write((int)_WB.IndexOfObjectToMove[i]);
						_NetMsgObj_Send.Write(((WBObject_NPC)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).position);
						_DH_Client.SendData(_NetMsgObj_Send);
					}
				}
				
				_WB.DoPaint();
				_WB.Paint_Mode = (byte)PaintModes.Select;
			}
			#endregion
			}

			#endregion
		}

		/// <summary>
		/// Unpushes every button, leaves Player pushed and disables the whole toolbar.
		/// </summary>
		public void ResetToolBar()
		{
			foreach(ToolBarButton _b in toolBar1.Buttons)
				_b.Pushed = false;
			btn_Player.Pushed = true;
			toolBar1.Enabled = false;
		}

		/// <summary>
		/// Makes the toggle buttons behave as one radio group, then maps the button's position in
		/// toolBar1.Buttons to a paint mode. The case numbers follow the designer's AddRange order,
		/// so reordering the buttons means updating this switch. Every tool except Select clears
		/// the current selection.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			foreach(ToolBarButton _b in toolBar1.Buttons)
			{
				if(_b.GetHashCode() != e.Button.GetHashCode())
				{
					_b.Pushed = false;
				}
				else
				{
					_b.Pushed = true;
				}
			}

			int i = toolBar1.Buttons.IndexOf(e.Button);
			switch(i)
			{
				case 0:/* Select */
					_WB.Paint_Mode = (byte)PaintModes.Select;
					break;
				case 1:/* Line */
					_WB.Paint_Mode = (byte)PaintModes.Line;
					_WB.HaveObjectToMove=false;
					_WB.DoPaint(this.pictureBox1.CreateGraphics());
					break;
				case 2:/* Lines */
					_WB.Paint_Mode = (byte)PaintModes.Lines;
					_WB.HaveObjectToMove=false;
					_WB.DoPaint(this.pictureBox1.CreateGraphics());
					break;
				case 3:/* Rectangle */
					_WB.Paint_Mode = (byte)PaintModes.Rectangle;
					_WB.HaveObjectToMove=false;
					_WB.DoPaint(this.pictureBox1.CreateGraphics());
					break;
				case 4:
					_WB.Paint_Mode = (byte)PaintModes.RectangleFilled;
					_WB.HaveObjectToMove=false;
					_WB.DoPaint(this.pictureBox1.CreateGraphics());
					break;
				case 5:
					_WB.Paint_Mode = (byte)PaintModes.Circle;
					_WB.HaveObjectToMove=false;
					_WB.DoPaint(this.pictureBox1.CreateGraphics());
					break;
				case 6:
					_WB.Paint_Mode = (byte)PaintModes.CircleFilled;
					_WB.HaveObjectToMove=false;
					_WB.DoPaint(this.pictureBox1.CreateGraphics());
					break;
				case 7:/* Text */
					_WB.Paint_Mode = (byte)PaintModes.Text;
					_WB.HaveObjectToMove=false;
					_WB.DoPaint(this.pictureBox1.CreateGraphics());
					break;
				case 8:/* Image */
					_WB.Paint_Mode = (byte)PaintModes.Image;
					_WB.HaveObjectToMove=false;
					_WB.DoPaint(this.pictureBox1.CreateGraphics());
					break;
				case 9:/* NPC */
					_WB.Paint_Mode = (byte)PaintModes.NPC;
					_WB.HaveObjectToMove=false;
					_WB.DoPaint(this.pictureBox1.CreateGraphics());
					break;
				case 10:/* Player */
					_WB.Paint_Mode = (byte)PaintModes.Player;
					_WB.HaveObjectToMove=false;
					_WB.DoPaint(this.pictureBox1.CreateGraphics());
					break;
			}
			// Returns focus to the chat input so typing does not stay on the toolbar.
			txt_chat_input.Focus();
		}

		/// <summary>
		/// Commits the action started in MouseDown according to Paint_Mode: selection by click or
		/// rectangle, the end of a move, a finished shape, or the final image size.
		/// </summary>
		private void pictureBox1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(_DH_Client.IsConnected==false)
				return;
			// & binds tighter than |, so this is Left, or Right while in MoveDoIt; a right-button
			// release ends only a move.
			if(e.Button == MouseButtons.Left | e.Button == MouseButtons.Right & _WB.Paint_Mode==(byte)PaintModes.MoveDoIt)
			{
				switch(_WB.Paint_Mode)
				{
					case (byte)PaintModes.Select:
						#region Rückmeldung p_Click Event
						_WB.RemoveSelectionRectangle();
						// A release at exactly the press point counts as a click. Hits on an
						// attribute row open the value editor, and hits on a selected NPC's name
						// open the rename box. Images are queued after other hits so non-images
						// are preferred. Repeated clicks cycle a single selection through the
						// overlapping hits: with hits [A, B, Img] and A selected the next click
						// selects B, then Img, then A.
						if(e.X == this.StartClickX & e.Y == this.StartClickY & (!_WB.HaveObjectToMove || !ControlKey) )
						{
							ArrayList possible_clicks = new ArrayList();
							ArrayList PossibleImageClick = new ArrayList();
							foreach (int _key in _WB.WB_Objects.Keys)
							{
								if(_WB.DoesIntersect(_key, e.X, e.Y))
								{
									if (_WB.WB_Objects[_key].GetType() == typeof(WBObject_AttributeBox))
									{
										string _n = ((WBObject_AttributeBox)_WB.WB_Objects[_key]).GetAttributeNameByCoords(e.X - ((WBObject_AttributeBox)_WB.WB_Objects[_key])._X - ((WBObject_AttributeBox)_WB.WB_Objects[_key]).OffsetX, e.Y - ((WBObject_AttributeBox)_WB.WB_Objects[_key])._Y - ((WBObject_AttributeBox)_WB.WB_Objects[_key]).OffsetY);
										if(_n != "")
										{
											ShowAttribTextBox(e.X + panelErsatz1.Left + panelErsatz1.XPos, e.Y + panelErsatz1.Top + panelErsatz1.YPos, _key, _n);
											return;
										}
									}
									if(_WB.WB_Objects[_key].GetType() == typeof(WBObject_NPC) && _WB.HaveObjectToMove && _WB.IndexOfObjectToMove.Contains(_key) && ((WBObject_NPC)_WB.WB_Objects[_key]).IsPosOverName(e.X, e.Y))
									{
										ShowNPCNameChangeTextBox(e.X + panelErsatz1.Left + panelErsatz1.XPos, e.Y + panelErsatz1.Top + panelErsatz1.YPos, _key, ((WBObject_NPC)_WB.WB_Objects[_key]).Name);
										return;
									}
									else if (_WB.WB_Objects[_key].GetType() == typeof(WBObject_Image))
									{
										PossibleImageClick.Add(_key);
									}
									else
									{
										possible_clicks.Add(_key);
									}
								}
								
							}
							foreach(int _key in PossibleImageClick)
							{
								possible_clicks.Add(_key);
							}
							if(possible_clicks.Count == 0)
							{
								_WB.HaveObjectToMove = false;
								_WB.DoPaint();
								return;
							}
							if(_WB.HaveObjectToMove && _WB.IndexOfObjectToMove.Count == 1 && possible_clicks.Contains((int)_WB.IndexOfObjectToMove[0]))
							{
								int nextindex = possible_clicks.IndexOf((int)_WB.IndexOfObjectToMove[0])+1;
								if(nextindex == possible_clicks.Count)
									nextindex = 0;

								_WB.IndexOfObjectToMove = new ArrayList();
								_WB.MoveObjectStartX = new ArrayList();
								_WB.MoveObjectStartY = new ArrayList();
								_WB.AddItemToMove( (int)possible_clicks[nextindex] ,0, 0 ,true);
								_WB.DoPaint();
							}
							else
							{
								_WB.IndexOfObjectToMove = new ArrayList();
								_WB.MoveObjectStartX = new ArrayList();
								_WB.MoveObjectStartY = new ArrayList();
								_WB.AddItemToMove( (int)possible_clicks[0] ,0, 0 ,true);
								_WB.DoPaint();
							}
						}
						else if(this.StartClickX >= 0 && !(_WB.HaveObjectToMove && ControlKey) )
						{
							_WB.IndexOfObjectToMove = new ArrayList();
							_WB.MoveObjectStartX = new ArrayList();
							_WB.MoveObjectStartY = new ArrayList();
							_WB.HaveObjectToMove = false;
							foreach (int _key in _WB.WB_Objects.Keys)
							{
								// The drag rectangle is normalized from the press and release
								// points: press (50,80) and release (10,100) test
								// (10,80)-(50,100).
								if(_WB.DoesRectangleIntersect(_key, ((this.StartClickX < e.X) ? this.StartClickX : e.X), ((this.StartClickY < e.Y) ? this.StartClickY : e.Y), ((this.StartClickX > e.X) ? this.StartClickX : e.X), ((this.StartClickY > e.Y) ? this.StartClickY : e.Y)))
								{
									_WB.AddItemToMove(_key, 0, 0 ,true);
								}
							}

							// Mixed selections are narrowed. Figures plus other objects keep only
							// the figures, and objects of one non-figure type are kept. Two
							// different non-figure types lose every non-figure entry, leaving the
							// selection empty. The j-- keeps the three parallel lists aligned
							// after each RemoveAt.
							if (_WB.IndexOfObjectToMove.Count>1)
							{
								Type _ItemType = null;
								bool  _trypl  = false;
								for (int i=0;i<_WB.IndexOfObjectToMove.Count;i++)
								{
									//actual object
									object actobj = _WB.WB_Objects[_WB.IndexOfObjectToMove[i]];
									//if not items go from the List
									if (actobj.GetType() != typeof(WBObject_NPC) && actobj.GetType() != typeof(WBObject_Player) && _ItemType == null)
										_ItemType = actobj.GetType();
									//if trypl :)
									if (actobj.GetType() == typeof(WBObject_NPC) || actobj.GetType() == typeof(WBObject_Player))
										_trypl = true;

									if (actobj.GetType() != _ItemType || _trypl == true)
									{
										//remove different items
										if (_ItemType != null)
										{
											for (int j = 0; j < _WB.IndexOfObjectToMove.Count; j++)
											{
												if (_WB.WB_Objects[_WB.IndexOfObjectToMove[j]].GetType() != typeof(WBObject_NPC) && _WB.WB_Objects[_WB.IndexOfObjectToMove[j]].GetType() != typeof(WBObject_Player))
												{
													_WB.IndexOfObjectToMove.RemoveAt(j);
													_WB.MoveObjectStartX.RemoveAt(j);
													_WB.MoveObjectStartY.RemoveAt(j);
													j--;
												}
											}
											break;
										}
									}
								}
							}
							if (_WB.IndexOfObjectToMove.Count==0)
								_WB.HaveObjectToMove=false;
							_WB.DoPaint(this.pictureBox1.CreateGraphics());
						}
						break;
						#endregion
					// Applies the final offsets, repaints and calls UpdateObject. Non-GM users go
					// back to Player mode with nothing selected, because only the GM keeps the
					// Select tool.
					case (byte)PaintModes.MoveDoIt:
						#region Rückmeldung p_Move Event
						_WB.Paint_Mode = (byte)PaintModes.Select;
						for(int i=0; i<_WB.IndexOfObjectToMove.Count; i++)
						{
							((WBObject)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).OffsetX = e.X - (int)_WB.MoveObjectStartX[i];
							((WBObject)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).OffsetY = e.Y - (int)_WB.MoveObjectStartY[i];	
						}
						_WB.DoPaint();
						_WB.UpdateObject();
						if(!_DH_Client.isGM)
						{
							_WB.Paint_Mode = (byte)PaintModes.Player;
							_WB.HaveObjectToMove = false;
						}
						break;
						#endregion
					case (byte)PaintModes.Line:
						#region Rückmeldung p_Line Event
						if( _temp_object == null)
						{
							break;
						}
							
						// A line is kept only if the release lies more than 10 px from the start
						// on either axis: (100,100) to (105,108) is dropped and the preview
						// vanishes with the repaint.
						if( Math.Abs(Math.Abs(((WBObject_Line)_temp_object).StartX) - Math.Abs(e.X)) > 10  |  Math.Abs(Math.Abs(((WBObject_Line)_temp_object).StartY) - Math.Abs(e.Y)) > 10 )
						{
							((WBObject_Line)_temp_object).EndX = e.X;
							((WBObject_Line)_temp_object).EndY = e.Y;

							_WB.AddObject(_temp_object) ;
							_temp_object = null;
						}
						_WB.DoPaint(this.pictureBox1.CreateGraphics());
						break;
						#endregion
					case (byte)PaintModes.Lines:
						#region Rückmeldung p_Lines Event
						if( _temp_object == null)
						{
							break;
						}
						
						// A freehand stroke is kept only if more than 10 points were collected;
						// MouseMove adds one point per move event.
						if( ((WBObject_Lines)_temp_object).points.Length > 10 )
						{
							((WBObject_Lines)_temp_object).AddPoint(e.X, e.Y);

							_WB.AddObject(_temp_object) ;
							_temp_object = null;
						}
						_WB.DoPaint(this.pictureBox1.CreateGraphics());
						break;
						#endregion
					case (byte)PaintModes.Rectangle:
					case (byte)PaintModes.RectangleFilled:
						#region Rückmeldung p_Rectangle Event
						if( _temp_object == null)
						{
							break;
						}
						// Uses the same 10 px rule as lines. The rectangle is normalized so width
						// and height are never negative: start (200,50) and release (120,90) give
						// X 120, W 80, Y 50, H 40.
						if( Math.Abs(Math.Abs(((WBObject_Rectangle)_temp_object).StartX) - Math.Abs(e.X)) > 10  |  Math.Abs(Math.Abs(((WBObject_Rectangle)_temp_object).StartY) - Math.Abs(e.Y)) > 10 )
						{
							Rectangle _rec = new Rectangle(0,0,0,0);
							if( ((WBObject_Rectangle)_temp_object).StartX > e.X )
							{
								_rec.X = e.X;
								_rec.Width = ((WBObject_Rectangle)_temp_object).StartX - e.X;
							}
							else
							{
								_rec.X = ((WBObject_Rectangle)_temp_object).StartX;
								_rec.Width = e.X - ((WBObject_Rectangle)_temp_object).StartX;
							}
							if ( ((WBObject_Rectangle)_temp_object).StartY > e.Y )
							{
								_rec.Y = e.Y;
								_rec.Height = ((WBObject_Rectangle)_temp_object).StartY - e.Y;
							}
							else
							{
								_rec.Y = ((WBObject_Rectangle)_temp_object).StartY;
								_rec.Height = e.Y - ((WBObject_Rectangle)_temp_object).StartY;
							}
							((WBObject_Rectangle)_temp_object)._rect = _rec;

							_WB.AddObject(_temp_object) ;
							_temp_object = null;
						}
						_WB.DoPaint(this.pictureBox1.CreateGraphics());
						break;
						#endregion
					case (byte)PaintModes.Circle:
					case (byte)PaintModes.CircleFilled:
						#region Rückmeldung p_Circle Event
						if( _temp_object == null)
						{
							break;
						}
						
						((WBObject_Circle)_temp_object).radius = (float)Math.Sqrt( Math.Abs(e.X - ((WBObject_Circle)_temp_object)._X) * Math.Abs(e.X - ((WBObject_Circle)_temp_object)._X) + Math.Abs(e.Y - ((WBObject_Circle)_temp_object)._Y) * Math.Abs(e.Y - ((WBObject_Circle)_temp_object)._Y));
						if( ((WBObject_Circle)_temp_object).radius >= 6 )
						{
							_WB.AddObject(_temp_object) ;
							_temp_object = null;
						}
						_WB.DoPaint(this.pictureBox1.CreateGraphics());
						break;
						#endregion
					case (byte)PaintModes.ImageResize:
						#region Bild in Größe ändern
                        {
                            // Same size math as the live preview in MouseMove, followed by a
                            // switch back to Select and a SendImageResize broadcast; the preview
                            // never sends.
                            WBObject_Image img = ((WBObject_Image)_WB.WB_Objects[_WB.IndexOfObjectToMove[0]]);
                            float faktor;

                            // Keeps the aspect ratio by taking the smaller of the horizontal and
                            // vertical scale. Example: a 200x100 image at origin 0 with StartClick
                            // 0, released at (150,90): 150/200 = 0.75 against 90/100 = 0.9, so
                            // 0.75 wins and the size is 150x75.
                            if (((float)e.X - (float)img._X - (float)img.OffsetX - StartClickX) / (float)img._image.Width < ((float)e.Y - (float)img._Y - (float)img.OffsetY - StartClickY) / (float)img._image.Height)
                                faktor = ((float)e.X - (float)img._X - (float)img.OffsetX - StartClickX) / (float)img._image.Width;
                            else
                                faktor = ((float)e.Y - (float)img._Y - (float)img.OffsetY - StartClickY) / (float)img._image.Height;

                            // Enforces a 15 px minimum, width checked first. Example: 300x100 at
                            // factor 0.1 gives width 30, which passes, but height 10 fails, so the
                            // factor becomes 0.15 and the size 45x15.
                            if ((int)(img._image.Width * faktor) < 15)
                            {
                                faktor = 15 / (float)img._image.Width;// knallt sonst etwas weg und wird sowieso unsichtbar
                            }
                            else if ((int)(img._image.Height * faktor) < 15)
                            {
                                faktor = 15 / (float)img._image.Height;
                            }

                            img.width = (int)(img._image.Width * faktor);
                            img.height = (int)(img._image.Height * faktor);
                            img.CalculateBorders();
                            _WB.DoPaint();
                            _WB.Paint_Mode = (byte)PaintModes.Select;
                            SendImageResize((int)_WB.IndexOfObjectToMove[0], img.width, img.height);
                            break;
                        }
                        #endregion
				}
			}
		}
		/// <summary>
		/// Live feedback while a button is held: it starts moves once the pointer travels far
		/// enough and draws previews of the shape being made. It uses the same button test as
		/// MouseUp.
		/// </summary>
		private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(_DH_Client.IsConnected==false)
				return;
			if(e.Button == MouseButtons.Left | e.Button == MouseButtons.Right & _WB.Paint_Mode==(byte)PaintModes.MoveDoIt)
			{
				switch(_WB.Paint_Mode)
				{
					case (byte)PaintModes.Select:
						#region Select/Move Paintmode Bewegung erkennen
						// Once a press inside the selection has moved more than 6 px, the whole
						// selection starts moving, with grab points taken from the original press
						// position.
						if(_WB.HaveObjectToMove && _WB.DoesIntersect(_WB.SelectionRect, StartClickX, StartClickY))
						{
							if( Math.Abs(this.StartClickX - e.X) > 6 || Math.Abs(this.StartClickY - e.Y) > 6)
							{
								for(int i=0; i<_WB.IndexOfObjectToMove.Count; i++)
								{
									_WB.MoveObjectStartX[i] = this.StartClickX - ((WBObject)_WB.WB_Objects[_WB.IndexOfObjectToMove[i]]).OffsetX;
									_WB.MoveObjectStartY[i] = this.StartClickY - ((WBObject)_WB.WB_Objects[_WB.IndexOfObjectToMove[i]]).OffsetY;
								}
								_WB.HaveObjectToMove = true;
								_WB.Paint_Mode = (byte)PaintModes.MoveDoIt;
								_WB.DoPaintWithoutSelectedObjects(_DH_Client._main_frm.pictureBox1.CreateGraphics());
								_WB.DrawSelectedObjects(_DH_Client._main_frm.pictureBox1.CreateGraphics());
								break;
							}
						}
						// Otherwise the first non-image object under the press point becomes the
						// sole selection and starts moving. Images are skipped, so a drag starting
						// on an image draws a selection rectangle instead.
						foreach (int _key in _WB.WB_Objects.Keys)
						{
							if(_WB.WB_Objects[_key].GetType() != typeof(WBObject_Image))
							{
								if(_WB.DoesIntersect(_key,StartClickX,StartClickY) && ( Math.Abs(this.StartClickX - e.X) > 6 | Math.Abs(this.StartClickY - e.Y) > 6))
								{
									_WB.IndexOfObjectToMove = new ArrayList();
									_WB.MoveObjectStartX = new ArrayList();
									_WB.MoveObjectStartY = new ArrayList();
									_WB.AddItemToMove(_key, StartClickX, StartClickY);
									_WB.Paint_Mode = (byte)PaintModes.MoveDoIt;
									_WB.DoPaintWithoutSelectedObjects(_DH_Client._main_frm.pictureBox1.CreateGraphics());
									_WB.DrawSelectedObjects(_DH_Client._main_frm.pictureBox1.CreateGraphics());
									return;
								}
							}
						}
						// Parsed as (selection && Ctrl) || StartClickX < 0; both cases come from a
						// Ctrl-click press and draw no selection rectangle.
						if(_WB.HaveObjectToMove && ControlKey || StartClickX < 0)
						{
							//Do Nothing = No Selectionzone needed ;)
						}
                        else
						{
							_WB.DrawSelectionRectangle(this.StartClickX, this.StartClickY, e.X, e.Y);
								
						}
						break;
						#endregion
					case (byte)PaintModes.MoveDoIt:
						#region Move oder Paste im Paintmode

						for(int i=0; i<_WB.IndexOfObjectToMove.Count; i++)
						{
							((WBObject)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).OffsetX = e.X - (int)_WB.MoveObjectStartX[i];
							((WBObject)_WB.WB_Objects[(int)_WB.IndexOfObjectToMove[i]]).OffsetY = e.Y - (int)_WB.MoveObjectStartY[i];
						}
						_WB.DrawSelectedObjects(_DH_Client._main_frm.pictureBox1.CreateGraphics());
						
						break;
						#endregion
					case (byte)PaintModes.Line:
						#region Line Paintmode Bewegung erkennen
						if( _temp_object == null)
						{
							break;
						}
						
						((WBObject_Line)_temp_object).EndX = e.X;
						((WBObject_Line)_temp_object).EndY = e.Y;
						_WB.DoPaintTempObj(this.pictureBox1.CreateGraphics(), _temp_object);
						break;
						#endregion
					case (byte)PaintModes.Lines:
						#region Lines Paintmode Bewegung erkennen
						if( _temp_object == null)
						{
							break;
						}
						
						((WBObject_Lines)_temp_object).AddPoint(e.X, e.Y);
						_WB.DoPaintTempObj(this.pictureBox1.CreateGraphics(), _temp_object);
						break;
						#endregion
					case (byte)PaintModes.Rectangle:
					case (byte)PaintModes.RectangleFilled:
						#region Rectangle Paintmode Bewegung erkennen
						if( _temp_object == null)
						{
							break;
						}
						Rectangle _rectt = new Rectangle(0,0,0,0);
						if( ((WBObject_Rectangle)_temp_object).StartX > e.X )
						{
							_rectt.X = e.X;
							_rectt.Width = ((WBObject_Rectangle)_temp_object).StartX - e.X;
						}
						else
						{
							_rectt.X = ((WBObject_Rectangle)_temp_object).StartX;
							_rectt.Width = e.X - ((WBObject_Rectangle)_temp_object).StartX;
						}
						if ( ((WBObject_Rectangle)_temp_object).StartY > e.Y )
						{
							_rectt.Y = e.Y;
							_rectt.Height = ((WBObject_Rectangle)_temp_object).StartY - e.Y;
						}
						else
						{
							_rectt.Y = ((WBObject_Rectangle)_temp_object).StartY;
							_rectt.Height = e.Y - ((WBObject_Rectangle)_temp_object).StartY;
						}
						((WBObject_Rectangle)_temp_object)._rect = _rectt;

						_WB.DoPaintTempObj(this.pictureBox1.CreateGraphics(), _temp_object);
						break;
						#endregion
					case (byte)PaintModes.Circle:
					case (byte)PaintModes.CircleFilled:
						#region Circle Paintmode Bewegung erkennen
						if( _temp_object == null)
						{
							break;
						}
						
						((WBObject_Circle)_temp_object).radius = (float)Math.Sqrt( Math.Abs(e.X - ((WBObject_Circle)_temp_object)._X) * Math.Abs(e.X - ((WBObject_Circle)_temp_object)._X) + Math.Abs(e.Y - ((WBObject_Circle)_temp_object)._Y) * Math.Abs(e.Y - ((WBObject_Circle)_temp_object)._Y));
						_WB.DoPaintTempObj(this.pictureBox1.CreateGraphics(), _temp_object);
						break;
						#endregion
					case (byte)PaintModes.ImageResize:
						#region Bild ändert Größe
                                                {
                                                    // Resizes only locally for a live preview; the size
                                                    // is broadcast once in MouseUp.
                                                    WBObject_Image img = ((WBObject_Image)_WB.WB_Objects[_WB.IndexOfObjectToMove[0]]);
                                                    float faktor;

                                                    if (((float)e.X - (float)img._X - (float)img.OffsetX - StartClickX) / (float)img._image.Width < ((float)e.Y - (float)img._Y - (float)img.OffsetY - StartClickY) / (float)img._image.Height)
                                                        faktor = ((float)e.X - (float)img._X - (float)img.OffsetX - StartClickX) / (float)img._image.Width;
                                                    else
                                                        faktor = ((float)e.Y - (float)img._Y - (float)img.OffsetY - StartClickY) / (float)img._image.Height;

                                                    if ((int)(img._image.Width * faktor) < 15)
                                                    {
                                                        faktor = 15 / (float)img._image.Width;// knallt sonst etwas weg und wird sowieso unsichtbar
                                                    }
                                                    else if ((int)(img._image.Height * faktor) < 15)
                                                    {
                                                        faktor = 15 / (float)img._image.Height;
                                                    }

                                                    img.width = (int)(img._image.Width * faktor);
                                                    img.height = (int)(img._image.Height * faktor);
                                                    img.CalculateBorders();
                                                    _WB.DoPaint();
                                                    break;
                                                }
						#endregion
				}
			}
		}

		public void pictureBox1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			_WB.DoPaint(e.Graphics);
		}
		
		/// <summary>
		/// The new nickname is sent only when connected and different. It is always stored locally
		/// and in _Settings, but not saved to disk here.
		/// </summary>
		public void ChangeNickName(string newnick)
		{
			if(_DH_Client.IsConnected & (MyNickname != newnick))
				_DH_Client.SendNickName(newnick);
			this.MyNickname		=	newnick;	
			_Settings.Nickname	=	newnick;	
		}

		public void SaveWB()
		{
			saveFileDialog1.Filter		= "Whiteboard Files|*.wbf";
			saveFileDialog1.DefaultExt	= "*.wbf";
			if(saveFileDialog1.ShowDialog() == DialogResult.OK)
				SaveWB(saveFileDialog1.FileName);

		}
		/// <summary>
		/// Player figures and non-initiative attribute boxes are taken off the board before the
		/// binary save, so they are not written to the file. The finally block puts them back even
		/// if the save throws. The l-- compensates for the removal from the index list. The
		/// restored keys are appended, so they move to the end of WB_Objects_Indices after each
		/// save.
		/// </summary>
		public void SaveWB(string filename)
		{
			lock (_WB.WB_Objects)
			{
				Hashtable _pchars = new Hashtable();
				for (int l = 0; l < _WB.WB_Objects_Indices.Count; l++)
				{
					int _key = (int)_WB.WB_Objects_Indices[l];
					if (_WB.WB_Objects[_key].GetType() == typeof(WBObject_Player) || (_WB.WB_Objects[_key].GetType() == typeof(WBObject_AttributeBox) && ((WBObject_AttributeBox)_WB.WB_Objects[_key]).isInitiativeBox == false))
					{
						_pchars.Add(_key, _WB.WB_Objects[_key]);
						_WB.WB_Objects.Remove(_key);
						_WB.WB_Objects_Indices.Remove(_key);
						l--;
					}
					
				}
				try
				{
					ObjectXMLSerializer _bserial = new ObjectXMLSerializer();
					_bserial.Save(_WB, filename, SerializedFormatType.Binary);
				}
				finally//put back when the write fails too
				{
					foreach (int _key in _pchars.Keys)
					{
						_WB.WB_Objects.Add(_key, _pchars[_key]);
						_WB.WB_Objects_Indices.Add(_key);
					}
				}




			}
		}

		/// <summary>
		/// Returns false when the dialog is cancelled; a failed load throws from LoadWB(string)
		/// instead of returning false.
		/// </summary>
		public bool LoadWB()
		{
			openFileDialog1.Filter		= "Whiteboard Files|*.wbf";
			openFileDialog1.DefaultExt	= "*.wbf";
			if(openFileDialog1.ShowDialog() == DialogResult.OK)
				return LoadWB(openFileDialog1.FileName);
			return false;
		}

		/// <summary>
		/// Replaces the board. When connected the current objects are deleted through the board
		/// first. The old instance is disposed, a new one is filled from the binary file and
		/// initialised, and the previous paint mode is restored. Each figure gets its _WB pointed
		/// at the new board, and all objects are sent out. The method returns true whenever no
		/// exception occurs.
		/// </summary>
		public bool LoadWB(string filename)
		{
			ObjectXMLSerializer _bserial = new ObjectXMLSerializer();

			if (_DH_Client.IsConnected) _WB.DeleteAllObjects();
			
			Byte oldPaintmode = _WB.Paint_Mode;
			_WB.Dispose();
			_WB = null;
			_WB = new Whiteboard(_DH_Client);
			_WB = (Whiteboard)_bserial.Load(_WB, filename, SerializedFormatType.Binary);
			_WB.InitWB(_DH_Client);
			_WB.Paint_Mode = oldPaintmode;
			lock (_WB)
			{
				foreach (int _key in _WB.WB_Objects.Keys)
				{
					if (_WB.WB_Objects[_key].GetType() == typeof(WBObject_NPC) || _WB.WB_Objects[_key].GetType() == typeof(WBObject_Player))
					{
						((WBObject_NPC)_WB.WB_Objects[_key])._WB = _WB;
					}
				}
			}
			_WB._DH_Client = _DH_Client;
			_WB.SendAllObjects();

			return true;
		}

		private void frmMain_Resize(object sender, System.EventArgs e)
		{	
			// Form.ActiveForm is null when the application is not in front, so nothing is saved
			// then. A maximized window only sets the flag, which keeps the last normal bounds for
			// the next start. A minimized window changes no setting but still saves and lays out
			// the controls.
			if(Form.ActiveForm != null)
			{
				// CHECK IF MAXIMIZED
				if(Form.ActiveForm.WindowState == FormWindowState.Maximized)
				{
					_Settings.Maximized = true;
				}
				else if(Form.ActiveForm.WindowState == FormWindowState.Normal)
				{
					_Settings.Maximized = false;
					_Settings.Height	= Form.ActiveForm.Height;
					_Settings.Width		= Form.ActiveForm.Width;
					_Settings.Left		= Form.ActiveForm.Left;
					_Settings.Top		= Form.ActiveForm.Top;
				}
				SaveSettings();
				DoResizeControls();
				_WB.DoPaint();
			}
		}

		private void mi_SaveWB_Click(object sender, System.EventArgs e)
		{
			SaveWB();
		}
		
		private void mi_LoadWB_Click(object sender, System.EventArgs e)
		{
			if(this.LoadWB())
				_WB.DoPaint(this.pictureBox1.CreateGraphics());
		}
		private void button1_Click(object sender, System.EventArgs e)
		{
			
		}

		private void mi_Options_Click(object sender, System.EventArgs e)
		{
			Options _options = new Options(this);
			_options.Show();	
		}

		
		/// <summary>
		/// Opens the colour dialog on the current colour and takes its result. In Player mode the
		/// player's figure is recoloured and broadcast; otherwise, for a GM, each selected NPC is.
		/// The width preview is invalidated because it is drawn in this colour.
		/// </summary>
		private void pict_color_pick_Click(object sender, System.EventArgs e)
		{
			colorDialog1.Color = pict_color_pick.BackColor;
			colorDialog1.ShowDialog();
			pict_color_pick.BackColor = colorDialog1.Color;
			if(_DH_Client.IsConnected && _WB.Paint_Mode == (byte)PaintModes.Player && _DH_Client.MyPlayerIndex() >= 0)
			{
				((WBObject_Player)_WB.WB_Objects[_DH_Client.MyPlayerIndex()]).color = pict_color_pick.BackColor;
				SendPlayerPosUpdate();
				_WB.DoPaint();
			}
			else if(_DH_Client.IsConnected && _DH_Client.isGM == true && _WB.HaveObjectToMove == true)
			{
				foreach(int _key in _WB.IndexOfObjectToMove)
				{
					if(_WB.WB_Objects[_key].GetType() == typeof(WBObject_NPC))
					{
						((WBObject_NPC)_WB.WB_Objects[_key]).color = pict_color_pick.BackColor;
						SendNPCPosUpdate(_key);
					}
				}
				_WB.DoPaint();
			}

			txt_chat_input.Focus();
            pictbox_DrawWidth.Invalidate();
		}

		private void mi_about_Click(object sender, System.EventArgs e)
		{
			frmAbout _frmAbout = new frmAbout(this);
			_frmAbout.Show();	
		}

		/// <summary>
		/// KeyPreview is on, so these keys arrive before the focused control. Delete removes the
		/// selection for a GM while the board has focus. Enter moves focus to the chat input. The
		/// first Alt press draws the player-controlled NPC links.
		/// </summary>
		private void frmMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            if (e.KeyCode == Keys.Delete && _DH_Client.IsConnected && _DH_Client.isGM && _WB.HaveObjectToMove && (panelErsatz1.Focused || pictureBox1.Focused))
            {
                _WB.DeleteObjects();
            }
            else if (e.KeyCode == Keys.Enter && _DH_Client.IsConnected && !txt_chat_input.Focused)
            {
                txt_chat_input.Focus();
            }
            else if (e.KeyCode == Keys.Menu)
            {
				if ((panelErsatz1.Focused || pictureBox1.Focused) && !AltKeyIsDown)
                {
                    AltKeyIsDown = true;
					_WB.DrawPlayerControlledNPCLinks(pictureBox1.CreateGraphics());
                }
            }
		}

		private void mi_Whisper_Click(object sender, System.EventArgs e)
		{
			if(_DH_Client.IsConnected)
			{
                // Prefixes "/w name " to the current input, removing a five-character "(GM) "
                // marker: "(GM) Ann" yields "/w Ann ".
                txt_chat_input.Text = "/w " + (list_Nicknames.SelectedItem.ToString().StartsWith("(GM) ") ? list_Nicknames.SelectedItem.ToString().Remove(0,5) : (string)list_Nicknames.SelectedItem) + " " + txt_chat_input.Text;
				txt_chat_input.SelectionStart = txt_chat_input.Text.Length;
				this.list_Nicknames.SelectedIndex = -1;
				txt_chat_input.Focus();
			}
		}

		#region Localization

		/// <summary>
		/// Whether langEnglish.xml exists in the working directory decides between creating default
		/// localization files and loading the language in _Settings; either way the strings are
		/// applied to this form.
		/// </summary>
		public void LoadLocalization()
		{
			if(!System.IO.File.Exists("langEnglish.xml"))
			{
				_L.CreateDefaultLocalizationSettings();
			}
			else
			{
				_L.LoadLocalizationSettings(_Settings.Language, this);	
			}
			_L.ApplySettings(this);
		}

		/// <summary>
		/// Reloads only when the language actually changes.
		/// </summary>
		public void ChangeLanguage(string newlang)
		{
			if(newlang != _Settings.Language)
			{
				
				this._Settings.Language = newlang;
				LoadLocalization();
			}
		}

		#endregion
		/// <summary>
		/// Like LoadWB without a file: deletes the objects when connected, disposes the board and
		/// starts an empty one with the same paint mode.
		/// </summary>
		private void mi_ClearWB_Click(object sender, System.EventArgs e)
		{
            if (_DH_Client.IsConnected) _WB.DeleteAllObjects();
			Byte oldPaintmode = _WB.Paint_Mode;
			_WB.Dispose();
			_WB = null;
			_WB = new Whiteboard(_DH_Client);
			_WB.Paint_Mode = oldPaintmode;
			_WB.DoPaint(pictureBox1.CreateGraphics());
		}

		/// <summary>
		/// Sends IWantToBeGM with the entered password text; nothing changes locally here.
		/// </summary>
		private void mi_RegisterGM_Click(object sender, System.EventArgs e)
		{
			if(_DH_Client.IsConnected)
			{
				InputBoxResult ibr = InputBox.Show(_L._LS.Read("str_Enter_GM_PW"));
				if(ibr.ReturnCode == DialogResult.OK)
				{
					NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
					_NetMsgObj_Send.Write((Byte)NetMsg.IWantToBeGM);
					_NetMsgObj_Send.Write(ibr.Text);
					_DH_Client.SendData(_NetMsgObj_Send);
				}
			}
		}

        /// <summary>
        /// Inverts the vertical scrollbar so moving it up gives a thicker line. Its range is 1..6
        /// (Maximum 6 with LargeChange 1), giving widths 6..1; the initial value 5 gives width 2.
        /// </summary>
        public int GetActWidth()
        {
            return 7 - scrl_Drawwidth.Value;
        }

		/// <summary>
		/// Does nothing until the player has a figure. The message is WBPlayerPosUpdate, index,
		/// OffsetX, OffsetY, ARGB colour, drawwidth, blickrichtung and opacity, in that order.
		/// Borders are recalculated after sending.
		/// </summary>
		public void SendPlayerPosUpdate()
		{
			int _pIndex = _DH_Client.MyPlayerIndex();
			if(_pIndex > -1)
			{
				NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
				_NetMsgObj_Send.Write((Byte)NetMsg.WBPlayerPosUpdate);
				_NetMsgObj_Send.Write(_pIndex);
				_NetMsgObj_Send.Write(((WBObject_Player)_WB.WB_Objects[_pIndex]).OffsetX);
				_NetMsgObj_Send.Write(((WBObject_Player)_WB.WB_Objects[_pIndex]).OffsetY);
				_NetMsgObj_Send.Write(((WBObject_Player)_WB.WB_Objects[_pIndex]).color.ToArgb());
				_NetMsgObj_Send.Write(((WBObject_Player)_WB.WB_Objects[_pIndex]).drawwidth);
				_NetMsgObj_Send.Write(((WBObject_Player)_WB.WB_Objects[_pIndex]).blickrichtung);
				_NetMsgObj_Send.Write(((WBObject_Player)_WB.WB_Objects[_pIndex]).opacity);
				_DH_Client.SendData(_NetMsgObj_Send);
				((WBObject_Player)_WB.WB_Objects[_pIndex]).CalculateBorders(_DH_Client.UserIDs, this.pictureBox1.CreateGraphics(), this);
			}
		}
        /// <summary>
        /// Same field order as SendPlayerPosUpdate with the NPC's key; the key must name an NPC
        /// object because of the casts.
        /// </summary>
        public void SendNPCPosUpdate(int _key)
        {
            NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
            _NetMsgObj_Send.Write((Byte)NetMsg.WBNPCPosUpdate);
            _NetMsgObj_Send.Write(_key);
            _NetMsgObj_Send.Write(((WBObject_NPC)_WB.WB_Objects[_key]).OffsetX);
            _NetMsgObj_Send.Write(((WBObject_NPC)_WB.WB_Objects[_key]).OffsetY);
            _NetMsgObj_Send.Write(((WBObject_NPC)_WB.WB_Objects[_key]).color.ToArgb());
            _NetMsgObj_Send.Write(((WBObject_NPC)_WB.WB_Objects[_key]).drawwidth);
            _NetMsgObj_Send.Write(((WBObject_NPC)_WB.WB_Objects[_key]).blickrichtung);
            _NetMsgObj_Send.Write(((WBObject_NPC)_WB.WB_Objects[_key]).opacity);
            _DH_Client.SendData(_NetMsgObj_Send);
            ((WBObject_NPC)_WB.WB_Objects[_key]).CalculateBorders(this.pictureBox1.CreateGraphics(), this);
        }

		
		/// <summary>
		/// Fixed offsets from the window size: at Height 600 the chat log and nickname list start
		/// at y 332 and the board panel is 260 px high.
		/// </summary>
		public void DoResizeControls()
		{
			txt_chat_log.Top = Height-268;
			txt_chat_log.Width = Width-152;
			list_Nicknames.Top = Height-268;
			list_Nicknames.Left = Width-152;
			panelErsatz1.Width = Width-8;
			panelErsatz1.Height = Height-340;
			
		}

		private void frmMain_Activated(object sender, System.EventArgs e)
		{
			this.DoResizeControls();
		}
		
		private void mi_vieweditchar_Click(object sender, System.EventArgs e)
		{
			if(_frmCharShadowrun == null)
				_frmCharShadowrun = new frmCharShadowrun(this);
			_frmCharShadowrun.Show();
		}

		/// <summary>
		/// Saves the spacing, recalculates figure borders and repaints locally. Setting Tag to ""
		/// means the broadcast goes out unless something sets Tag to "DontSend" before the timer
		/// fires. The timer is restarted on every change, so a fast drag sends only the final
		/// value.
		/// </summary>
		private void trckbar_GridSpacing_ValueChanged(object sender, System.EventArgs e)
		{
			_Settings.GridSpacing = trckbar_GridSpacing.Value;
			_WB.CalculateNPCandPlayerBorders();
			trckbar_GridSpacing.Tag = "";
			SaveSettings();

			_WB.DoPaint(this.pictureBox1.CreateGraphics());
			if(SendGridSettingsTimer != null)
			{
				SendGridSettingsTimer.Stop();
				SendGridSettingsTimer.Start();
			}
			else
			{
				SendGridSettingsTimer = new PingTimer(400);
				SendGridSettingsTimer.Elapsed +=new System.Timers.ElapsedEventHandler(SendGridSettingsTimer_Elapsed);
				// Single-shot; the Elapsed handler disposes it, so the next change builds a new
				// timer.
				SendGridSettingsTimer.AutoReset = false;
				SendGridSettingsTimer.Start();
			}
		}

		private void mi_Help_Click(object sender, System.EventArgs e)
		{
			frmHelp _frmHelp = new frmHelp(this);
			_frmHelp.Show();
		}
		private void trckbar_GridSpacing_GotFocus(object sender, System.EventArgs e)
		{
			// Hands focus straight to the chat input, so the trackbar never keeps keyboard focus.
			txt_chat_input.Focus();	
		}
		/// <summary>
		/// Key -1 means a ping at a bare board position; otherwise the ping is attached to the
		/// object with that key. The local ping starts right after the message is sent.
		/// </summary>
		private void SendPing(int _key, int X, int Y)
		{
			NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
			_NetMsgObj_Send.Write((Byte)NetMsg.WBSendPing);
			_NetMsgObj_Send.Write(_key);
			_NetMsgObj_Send.Write(X);
			_NetMsgObj_Send.Write(Y);
			_DH_Client.SendData(_NetMsgObj_Send);
			if(_key == -1)
			{
				_DH_Client.InitPing(X,Y);
			}
			else
			{
				_DH_Client.InitPing(_key);
			}
		}
		private void mi_NPCInfo_Click(object sender, System.EventArgs e)
		{
			// Disabled while the window is open, which other handlers here use as the "NPC info is
			// open" test.
			mi_NPCInfo.Enabled = false;
			_frmNPCInfo = new frmNPCInfo(this);
			_frmNPCInfo.Show();
		}
		private void mi_Exit_Click(object sender, System.EventArgs e)
		{
			// Disposing the main form closes it and lets Application.Run return.
			this.Dispose();
		}

		public void ServerHasOtherVersion(string ServerVersion)
		{
			// Reuses the connect toggle, which disconnects only while IsConnected is true; if it
			// is false, the same call starts a new connection.
			this.btn_connect_Click(this.btn_connect, new EventArgs());
			MessageBox.Show(this, string.Format(this._L._LS.Read("str_ServerHasOtherVersion"), ServerVersion), "Error!");
		}

		private void panel1_Click(object sender, System.EventArgs e)
		{
			Console.WriteLine("MouseDown");
		}

		private void panelErsatz1_VertScrollValueChanged(object sender, ScrollEventArgs e)
		{
			_WB.DoPaint(this.pictureBox1.CreateGraphics());
			// The inline attribute editor is hidden on scroll because its form position no longer
			// matches the board.
			txt_AttribChange.Visible = false;
		}

		private void panelErsatz1_HorzScrollValueChanged(object sender, ScrollEventArgs e)
		{
			_WB.DoPaint(this.pictureBox1.CreateGraphics());
			txt_AttribChange.Visible = false;
		}

		public void SendAdjustNPCtoGridSetting()
		{
			if(_DH_Client.IsConnected)
			{
				NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
				_NetMsgObj_Send.Write((Byte)NetMsg.SendAdjustNPCtoGridSetting);
				_NetMsgObj_Send.Write(_Settings.AdjustNPCtoGrid);
				_DH_Client.SendData(_NetMsgObj_Send);
			}
		}
        public void SendGridSettings()
        {
            if (_DH_Client.IsConnected)
            {
                NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
                _NetMsgObj_Send.Write((Byte)NetMsg.SendGridSettings);
                _NetMsgObj_Send.Write(_Settings.GridSpacing);
                _DH_Client.SendData(_NetMsgObj_Send);
            }
        }

		private void txt_AttribChange_LostFocus(object sender, System.EventArgs e)
		{
			txt_AttribChange.Visible = false;
		}

		private void txt_NPCNameChange_LostFocus(object sender, System.EventArgs e)
		{
			txt_NPCNameChange.Visible = false;
		}

		/// <summary>
		/// Enter stores the typed value. Initiative boxes broadcast the change. An empty value
		/// hides the attribute on other boxes. The editor is then hidden and focus returns to the
		/// board.
		/// </summary>
		private void txt_AttribChange_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r')
			{
				WBObject_AttributeBox _att = ((WBObject_AttributeBox)_WB.WB_Objects[txt_AttribChange.Key]);
				_att.SetAttributeValue(txt_AttribChange.AttributeName, this.txt_AttribChange.Text);
				if(_att.isInitiativeBox)
					SendInitiativeBoxChange(txt_AttribChange.Key, txt_AttribChange.AttributeName, this.txt_AttribChange.Text);
				if(this.txt_AttribChange.Text==""&!_att.isInitiativeBox)
					_att.SetAttributeVisible(txt_AttribChange.AttributeName, false);
				_WB.DoPaint();
				e.Handled=true;
				txt_AttribChange.Visible = false;
				pictureBox1.Focus();
			}
		}

		private void txt_NPCNameChange_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == '\r')
			{
				// The NPC key is kept in the box's Tag as a boxed int by ShowNPCNameChangeTextBox.
				WBObject_NPC npc = ((WBObject_NPC)_WB.WB_Objects[(int)txt_NPCNameChange.Tag]);
				
				lock (_WB)
				{

					// Repeats until no other NPC or player has the name, appending "(2)" on each
					// collision: "Orc 1" taken gives "Orc 1(2)", and if that is taken too, "Orc
					// 1(2)(2)".
					bool namenotok;
					do
					{
						namenotok = false;
						foreach (int _key in _WB.WB_Objects_Indices)
						{
							if (_key != (int)txt_NPCNameChange.Tag)
							{
								if (_WB.WB_Objects[_key].GetType() == typeof(WBObject_NPC) || _WB.WB_Objects[_key].GetType() == typeof(WBObject_Player))
								{


									if (((WBObject_NPC)_WB.WB_Objects[_key]).Name == this.txt_NPCNameChange.Text)
									{
										txt_NPCNameChange.Text += "(2)";
										namenotok = true;
									}

								}
							}

						}
					} while (namenotok);
				}
				npc.Name = this.txt_NPCNameChange.Text;
				SendNPCNameChange((int)txt_NPCNameChange.Tag, this.txt_NPCNameChange.Text);
				npc.CalculateBorders(pictureBox1.CreateGraphics(), this);
				_WB.DoPaint();
				e.Handled=true;
				txt_NPCNameChange.Visible = false;
				pictureBox1.Focus();
			}
		}

		public void ShowAttribTextBox(int Left, int Top, int _key, string AttribName)
		{
			// Initiative boxes can be edited only by the GM; other attribute boxes by anyone.
			if (((WBObject_AttributeBox)_WB.WB_Objects[_key]).isInitiativeBox == false || _DH_Client.isGM==true)
			{
				// Centres the box vertically on the point, 8 px to the right, and preselects the
				// text so typing replaces it.
				this.txt_AttribChange.Top = Top - (txt_AttribChange.Height / 2);
				this.txt_AttribChange.Left = Left + 8;
				this.txt_AttribChange.Key = _key;
				this.txt_AttribChange.AttributeName = AttribName;
				this.txt_AttribChange.Text = ((WBObject_AttributeBox)_WB.WB_Objects[_key]).GetAttributeEntry(AttribName).Value;
				this.txt_AttribChange.SelectionStart = 0;
				this.txt_AttribChange.SelectionLength = this.txt_AttribChange.Text.Length;
				this.txt_AttribChange.Visible = true;
				// Under Mono the AutoSize labels without text put the form's stacking out of order, and the
				// board would lie above the box.
				this.txt_AttribChange.BringToFront();
				this.txt_AttribChange.Focus();
			}
		}

		/// <summary>
		/// Stores the NPC key in Tag for txt_NPCNameChange_KeyPress and preselects the current
		/// name.
		/// </summary>
		public void ShowNPCNameChangeTextBox(int Left, int Top, int _key, string Name)
		{
			this.txt_NPCNameChange.Top = Top - (txt_NPCNameChange.Height / 2);
			this.txt_NPCNameChange.Left = Left + 8;
			this.txt_NPCNameChange.Tag = _key;
			this.txt_NPCNameChange.Text = Name;
			this.txt_NPCNameChange.SelectionStart = 0;
			this.txt_NPCNameChange.SelectionLength = this.txt_NPCNameChange.Text.Length;
			this.txt_NPCNameChange.Visible = true;
			this.txt_NPCNameChange.BringToFront();
			this.txt_NPCNameChange.Focus();
		}

		/// <summary>
		/// Message layout: SendNPCNameChange, object index, new name.
		/// </summary>
		public void SendNPCNameChange(int index, string Name)
		{
			NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
			_NetMsgObj_Send.Write((Byte)NetMsg.SendNPCNameChange);
			_NetMsgObj_Send.Write(index);
			_NetMsgObj_Send.Write(Name);
			_DH_Client.SendData(_NetMsgObj_Send);
		}

		/// <summary>
		/// Message layout: InitiativeBoxUpdate, box index, attribute name, value.
		/// </summary>
		public void SendInitiativeBoxChange(int index, string Name, string Value)
		{
			NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
			_NetMsgObj_Send.Write((Byte)NetMsg.InitiativeBoxUpdate);
			_NetMsgObj_Send.Write(index);
			_NetMsgObj_Send.Write(Name);
			_NetMsgObj_Send.Write(Value);
			_DH_Client.SendData(_NetMsgObj_Send);
		}

		private void mi_InitiativeBox_Click(object sender, System.EventArgs e)
		{
			frmInitiativeBox _frmInitiativeBox = new frmInitiativeBox(this);
			_frmInitiativeBox.Show();
		}

		private void timer_AutoSaveWB_Tick(object sender, System.EventArgs e)
		{
			// Overwrites the same AutoSaveWB.wbf in the application folder on every tick, going
			// through SaveWB so player figures are left out.
			this.SaveWB(Application.StartupPath + "\\AutoSaveWB.wbf");
		}

        /// <summary>
        /// Draws a bevelled frame and a diagonal sample stroke in the current colour, with the same
        /// width formula as GetActWidth.
        /// </summary>
        private void pictbox_DrawWidth_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.White, 1f);
            e.Graphics.DrawLine(pen, 0, 0, 0, 30);
            e.Graphics.DrawLine(pen, 0, 0, 30, 0);
            pen.Dispose();
            pen = new System.Drawing.Pen(System.Drawing.Color.Black, 1f);
            e.Graphics.DrawLine(pen, 30, 30, 0, 30);
            e.Graphics.DrawLine(pen, 30, 30, 30, 0);
            pen.Dispose();
            pen = new System.Drawing.Pen(System.Drawing.Color.Gray, 1f);
            e.Graphics.DrawLine(pen, 29, 29, 0, 29);
            e.Graphics.DrawLine(pen, 29, 29, 29, 0);
            pen.Dispose();

            pen = new System.Drawing.Pen(pict_color_pick.BackColor, 7 - scrl_Drawwidth.Value);
            e.Graphics.DrawLine(pen, 7, 7, 22, 22);
            pen.Dispose();
        }

        private void scrl_Drawwidth_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            pictbox_DrawWidth.Invalidate();

            // Applies the new width to the player's figure in Player mode, or for a GM to each
            // selected NPC, and broadcasts each change.
            if (_DH_Client.IsConnected && _WB.Paint_Mode == (byte)PaintModes.Player && _DH_Client.MyPlayerIndex() >= 0)
            {
                ((WBObject_Player)_WB.WB_Objects[_DH_Client.MyPlayerIndex()]).drawwidth = 7 - scrl_Drawwidth.Value;
                SendPlayerPosUpdate();
                _WB.DoPaint();
            }
            else if (_DH_Client.IsConnected && _DH_Client.isGM == true && _WB.HaveObjectToMove == true)
            {
                foreach (int _key in _WB.IndexOfObjectToMove)
                {
                    if (_WB.WB_Objects[_key].GetType() == typeof(WBObject_NPC))
                    {
                        ((WBObject_NPC)_WB.WB_Objects[_key]).drawwidth = 7 - scrl_Drawwidth.Value;
                        SendNPCPosUpdate(_key);
                    }
                }
                _WB.DoPaint();
            }
        }

        /// <summary>
        /// Message layout: SendImageResize, object key, new width, new height.
        /// </summary>
        private void SendImageResize(int key, int newwidth, int newheight)
        {
            NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
            _NetMsgObj_Send.Write((Byte)NetMsg.SendImageResize);
            _NetMsgObj_Send.Write(key);
            _NetMsgObj_Send.Write(newwidth);
            _NetMsgObj_Send.Write(newheight);
            _DH_Client.SendData(_NetMsgObj_Send);
        }

        private void frmMain_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Typing while the board has focus goes into the chat input, with the caret moved to
            // the end.
            if (panelErsatz1.Focused || pictureBox1.Focused)
            {
				txt_chat_input.Text += e.KeyChar;
                txt_chat_input.Focus();
				txt_chat_input.SelectionStart = txt_chat_input.Text.Length;
            }
        }

        private void SendGridSettingsTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Only the GM broadcasts the spacing, and only when Tag is not "DontSend"; other users
            // keep the change local.
            if (_DH_Client.isGM && _DH_Client.IsConnected && (string)trckbar_GridSpacing.Tag != "DontSend")
            {
                NetMsgObj_Send _NetMsgObj_Send = new DH_Client.NetMsgObj_Send();
                _NetMsgObj_Send.Write((Byte)NetMsg.SendGridSettings);
                _NetMsgObj_Send.Write(trckbar_GridSpacing.Value);
                _DH_Client.SendData(_NetMsgObj_Send);

            }
            // Stops, disposes and clears the timer so the next trackbar change creates a fresh
            // one.
            SendGridSettingsTimer.Stop();
            SendGridSettingsTimer.Dispose();
            SendGridSettingsTimer = null;
        }

        private void mi_ExportWB_Click(object sender, System.EventArgs e)
        {
            _WB.ExportWB();
        }

        private void cmb_Transparency_LostFocus(object sender, System.EventArgs e)
        {
            // Normalizes the opacity text: "50" becomes "50%", "50%" stays, and anything else
            // becomes "100%". The value is then applied to the player's figure or to the GM's
            // selected NPCs, in the same way as colour and width.
            if (DH_Client_Main.IsNumeric(this.cmb_Opacity.Text) && this.cmb_Opacity.Text.Length <= 3)
                this.cmb_Opacity.Text += "%";
            else if (!(this.cmb_Opacity.Text.EndsWith("%") && DH_Client_Main.IsNumeric(this.cmb_Opacity.Text.Substring(0, this.cmb_Opacity.Text.Length - 1))))
            {
                this.cmb_Opacity.Text = "100%";
            }
			if (_DH_Client.IsConnected && _WB.Paint_Mode == (byte)PaintModes.Player && _DH_Client.MyPlayerIndex() >= 0)
			{
				((WBObject_Player)_WB.WB_Objects[_DH_Client.MyPlayerIndex()]).opacity = GetOpacity();
				SendPlayerPosUpdate();
				_WB.DoPaint();
			}
			else if (_DH_Client.IsConnected && _DH_Client.isGM == true && _WB.HaveObjectToMove == true)
			{
				foreach (int _key in _WB.IndexOfObjectToMove)
				{
					if (_WB.WB_Objects[_key].GetType() == typeof(WBObject_NPC))
					{
						((WBObject_NPC)_WB.WB_Objects[_key]).opacity = GetOpacity();
						SendNPCPosUpdate(_key);
					}
				}
				_WB.DoPaint();
			}
        }

        public byte GetOpacity()
        {
            // Maps a percentage to a 0..255 byte: 100% gives 255, and 50% gives 127.5, truncated
            // to 127. The text must parse as an integer once "%" is removed, which
            // cmb_Transparency_LostFocus sees to.
            return (byte)(2.55 * Math.Min(100, int.Parse(cmb_Opacity.Text.Replace("%", ""))));//above 100% is opaque
        }

        private void frmMain_Move(object sender, EventArgs e)
        {
            try
            {
                // Updates the stored position only while the saved Left is above -10 and Top above
                // 10. A null ActiveForm throws inside the try and is swallowed, and the settings
                // are saved in every case.
                if (_Settings.Left > -10 && _Settings.Top > 10)
                {
                    _Settings.Left = Form.ActiveForm.Left;
                    _Settings.Top = Form.ActiveForm.Top;
                }
            }
            catch { }
            SaveSettings();
        }

        public void SetRedLabelPositions()
        {
			// The status labels auto-size to their text, so each is placed 10 px after the
			// previous one's right edge.
			lbl_ReceivingImage.Left = lbl_ReceivingObjects.Right + 10;
			lbl_DistibutingImage.Left = lbl_ReceivingImage.Right + 10;
        }

		private void mi_PlayerControledNPCs_Click(object sender, System.EventArgs e)
		{
			frmPlayerControledNPCs _frmPlayerControledNPCs = new frmPlayerControledNPCs(this);
			_frmPlayerControledNPCs.Show();
		}

		private void frmMain_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            // Releasing Alt while the board has focus repaints without the links and re-arms the
            // KeyDown check.
            if (e.KeyCode == Keys.Menu && (panelErsatz1.Focused || pictureBox1.Focused))
            {
				//We do paint to hide the red links... since they appear only when Alt is pressed ;)
				_WB.DoPaint();
				AltKeyIsDown = false;
			}
		}

        private void txt_chat_input_TextChanged(object sender, EventArgs e)
        {
            // The input is multiline, so pasted text can contain newlines; any newline sends the
            // whole trimmed text as one message and clears the box.
            if (txt_chat_input.Text.IndexOf("\n") >= 0)
            {
                if (_DH_Client.IsConnected & (txt_chat_input.Text.TrimEnd(null) != ""))
                {
                    _DH_Client.PreParseChatInputData(txt_chat_input.Text.TrimEnd(null));
                }
                txt_chat_input.Text = "";
            }
        }
	}
}
