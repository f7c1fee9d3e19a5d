/*
 * Builds rows of WinForms controls at runtime for several dialogs (an initiative list, an NPC
 * attribute editor, NPC-to-player assignment and two columns of attribute spinners), plus a
 * length-prefixed binary message writer and reader and a chat box with a twenty-line history. Each
 * collection holds one store per row, and each store's constructor adds its controls to the host
 * form at a position computed from the row number it is given, which is the collection's Count
 * before the new entry is added. Events from row controls go back to the collection, which passes
 * them to the host form with the control's Tag as the key. NetMsgObj_Send buffers values and
 * ReadAll prefixes an 8-byte total length, which NetMsgObj_Read checks before the values are read
 * back in the same order they were written.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.IO;

namespace DH_Client
{
    #region GUI_Managers

    #region InitiativeBox
    /// <summary>
    /// Summary description for GUI_InitiativeBoxEntry.
    /// </summary>
    public class GUI_InitiativeBoxEntry : System.Collections.Hashtable
    {
        private frmInitiativeBox HostForm;

        /// <summary>
        /// Looks the name up in a shallow copy of the table; a name with no entry yields null.
        /// </summary>
        public GUI_InitiativeBoxEntry_Store this[string Name]
        {
            get
            {
                System.Collections.Hashtable tmpcol = (System.Collections.Hashtable)Clone();
                return (GUI_InitiativeBoxEntry_Store)tmpcol[Name];
            }
        }

        public GUI_InitiativeBoxEntry(frmInitiativeBox _HostForm)
        {
            HostForm = _HostForm;
        }

        /// <summary>
        /// Count is read before Add, so the first entry lands on row 0. A name already in the table
        /// makes Add throw ArgumentException.
        /// </summary>
        public void AddNewNPCorPlayer(string Name)
        {
            GUI_InitiativeBoxEntry_Store a = new GUI_InitiativeBoxEntry_Store(Count, Name, HostForm, this);
            Add(Name, a);
            ApplySize();
        }

        private void ApplySize()
        {
            // 25 pixels per row plus 85 for the rest of the form, so three entries give a height
            // of 160.
            HostForm.Height = (Count * 25) + 85;
        }

        public void SetTextToAdd(string text)
        {
            foreach (string zikey in Keys)
            {
                this[zikey].SetTextToAdd(text);
            }
        }
    }

    public class GUI_InitiativeBoxEntry_Store
    {
        private System.Windows.Forms.CheckBox chk = new CheckBox();
        private System.Windows.Forms.TextBox txt = new TextBox();
        private GUI_InitiativeBoxEntry Host;

        /// <summary>
        /// Returns the shown text, so after SetTextToAdd this includes the ": text" suffix and no
        /// longer equals the table key.
        /// </summary>
        public string Name
        {
            get
            {
                return chk.Text;
            }
        }

        public void SetTextToAdd(string text)
        {
            // Tag keeps the bare name, so calls do not stack suffixes: Tag "Orc" with text "12"
            // shows "Orc: 12", and an empty text restores "Orc".
            chk.Text = (string)chk.Tag + ((text.Length == 0) ? "" : ": " + text);
        }

        public string Value
        {
            get
            {
                return txt.Text;
            }
            set
            {
                txt.Text = value;
            }
        }

        public bool Use
        {
            get
            {
                return chk.Checked;
            }
            set
            {
                chk.Checked = value;
            }
        }

        /// <summary>
        /// Rows are 25 pixels apart; the text box sits 2 pixels above the check box so both line
        /// up. New rows start checked with an empty value.
        /// </summary>
        public GUI_InitiativeBoxEntry_Store(int Count, string Name, frmInitiativeBox HostForm, GUI_InitiativeBoxEntry _Host)
        {
            Host = _Host;

            #region setup checkbox
            HostForm.Controls.Add(chk);
            HostForm.Controls.Add(txt);
            chk.Top = 10 + (Count * 25);
            chk.Left = 10;
            chk.Width = 200;
            chk.Height = 16;
            chk.Tag = Name;
            chk.Text = Name;
            chk.Checked = true;

            txt.Top = 8 + (Count * 25);
            txt.Left = 210;
            txt.Width = 180;
            txt.Height = 20;
            txt.Tag = Name;
            txt.Text = "";
            #endregion
        }

        /// <summary>
        /// Disposing the controls takes them off the form; the entry itself stays in the table
        /// until the caller removes it.
        /// </summary>
        public void Remove()
        {
            chk.Dispose();
            txt.Dispose();
        }
    }
    #endregion
    #region NPC Info
    /// <summary>
    /// Summary description for GUI_NPCInfoAttribute.
    /// </summary>
    public class GUI_NPCInfoAttribute : System.Collections.Hashtable
    {
        private frmNPCInfo HostForm;
        public GUI_NPCInfoAttribute_Store this[string AttributeName]
        {
            get
            {
                System.Collections.Hashtable tmpcol = (System.Collections.Hashtable)Clone();
                return (GUI_NPCInfoAttribute_Store)tmpcol[AttributeName];
            }
        }

        public GUI_NPCInfoAttribute(frmNPCInfo _HostForm)
        {
            HostForm = _HostForm;
        }

        /// <summary>
        /// Rebuilds every row from the settings list. Old rows are disposed and the table cleared
        /// first, so Count restarts at 0 and rows are placed again from the top. Sorting gives
        /// alphabetical rows. New rows start with empty text, and a name listed twice makes Add
        /// throw.
        /// </summary>
        public void AddNewAttribute()
        {
            foreach (string zikey in Keys)
            {
                this[zikey].Remove();
            }
            Clear();

            HostForm.main._Settings.NPCInfoAttributeNames.Sort();
            foreach (string zi in HostForm.main._Settings.NPCInfoAttributeNames)
            {
                GUI_NPCInfoAttribute_Store a = new GUI_NPCInfoAttribute_Store(Count, zi, HostForm, this);
                Add(zi, a);
            }

            ApplySize();
        }

        /// <summary>
        /// The button's Tag holds its attribute name, which the host removes from the settings
        /// list. AddNewAttribute repeats the dispose, clear and sort, so the rows are rebuilt from
        /// the list as RemoveAttribute left it, and then the host refreshes the selected NPCs.
        /// </summary>
        public void btn_Click(object sender, System.EventArgs e)
        {
            HostForm.RemoveAttribute(((Button)sender).Tag.ToString());
            foreach (string zikey in Keys)
            {
                this[zikey].Remove();
            }
            Clear();

            HostForm.main._Settings.NPCInfoAttributeNames.Sort();
            AddNewAttribute();

            HostForm.RefreshSelectedNPCs();
        }

        private void ApplySize()
        {
            // Mono does not raise the height to the form's MinimumSize itself.
            HostForm.Height = Math.Max((Count * 25) + 85, HostForm.MinimumSize.Height);
            // From seven rows up the NPC list grows with the rows: eight rows give a list height
            // of 244 and a form height of at least 285. Below seven the list keeps its height.
            if (Count >= 7)
            {
                HostForm.lst_NPCs.Height = (Count * 25) + 44;
            }
        }

        /// <summary>
        /// Subscribed to KeyUp, so it runs once per released key. Setting Value from code does not
        /// call it.
        /// </summary>
        public void txt_TextChanged(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            HostForm.SetNewValue(((TextBox)sender).Tag.ToString(), ((TextBox)sender).Text);
        }

        /// <summary>
        /// Subscribed to Click, which a check box raises after toggling itself, so Checked already
        /// holds the new state. Setting Use from code does not call it.
        /// </summary>
        public void chk_CheckedChanged(object sender, System.EventArgs e)
        {
            HostForm.SetVisible(((CheckBox)sender).Tag.ToString(), ((CheckBox)sender).Checked);
        }
    }

    public class GUI_NPCInfoAttribute_Store
    {
        private System.Windows.Forms.CheckBox chk = new CheckBox();
        private System.Windows.Forms.TextBox txt = new TextBox();
        private System.Windows.Forms.Button btn = new Button();
        private GUI_NPCInfoAttribute Host;

        public string AttributeName
        {
            get
            {
                return chk.Text;
            }
        }

        public string Value
        {
            get
            {
                return txt.Text;
            }
            set
            {
                txt.Text = value;
            }
        }

        public bool Use
        {
            get
            {
                return chk.Checked;
            }
            set
            {
                chk.Checked = value;
            }
        }

        /// <summary>
        /// Columns sit at 144, 272 and 400. All three controls carry the attribute name in Tag, and
        /// the handlers pass it on to the host.
        /// </summary>
        public GUI_NPCInfoAttribute_Store(int Count, string AttributeName, frmNPCInfo HostForm, GUI_NPCInfoAttribute _Host)
        {
            Host = _Host;

            #region setup checkbox
            HostForm.Controls.Add(chk);
            HostForm.Controls.Add(txt);
            HostForm.Controls.Add(btn);
            chk.Top = 10 + (Count * 25);
            chk.Left = 144;
            chk.Width = 104;
            chk.Height = 16;
            chk.Tag = AttributeName;
            chk.Text = AttributeName;
            // The handlers live on Host, which must be assigned above before these subscriptions.
            chk.Click += new System.EventHandler(Host.chk_CheckedChanged);

            txt.Top = 8 + (Count * 25);
            txt.Left = 272;
            txt.Width = 128;
            txt.Height = 20;
            txt.Tag = AttributeName;
            txt.Text = "";
            txt.KeyUp += new KeyEventHandler(Host.txt_TextChanged);

            btn.Top = 8 + (Count * 25);
            btn.Left = 400;
            btn.Width = 24;
            btn.Height = 20;
            btn.Tag = AttributeName;
            btn.Font = new Font("Microsoft Sans Serif", 16);
            btn.Text = "-";
            btn.Click += new System.EventHandler(Host.btn_Click);
            #endregion
        }

        /// <summary>
        /// Disposing the three controls takes them off the form, along with their event
        /// subscriptions.
        /// </summary>
        public void Remove()
        {
            chk.Dispose();
            txt.Dispose();
            btn.Dispose();
        }
    }

    #endregion
    #region Player Controlled NPCs
    public class GUI_PlayerControlledNPCs : System.Collections.Hashtable
    {
        private frmPlayerControledNPCs HostForm;
        public string this[string index]
        {
            get
            {
                // Text that is not an integer makes int.Parse throw FormatException before any
                // lookup.
                System.Collections.Hashtable tmpcol = (System.Collections.Hashtable)Clone();
                // The entries are keyed by the NPC's board index as an int, so the text is read as
                // one. A key with no entry yields null, and reading PlayerName then throws
                // NullReferenceException.
                return ((GUI_PlayerControlledNPCs_Store)tmpcol[int.Parse(index)]).PlayerName;
            }
        }

        /// <summary>
        /// Offered in each new row's combo box. AddPlayers stores the caller's list itself, so it
        /// must run before AddNewNPC. Combo boxes that already exist keep the items they copied.
        /// </summary>
        private System.Collections.ArrayList PlayerNames = new System.Collections.ArrayList();

        public GUI_PlayerControlledNPCs(frmPlayerControledNPCs _HostForm)
        {
            HostForm = _HostForm;
        }

        public void AddPlayers(System.Collections.ArrayList Players)
        {
            PlayerNames = Players;
        }

        /// <summary>
        /// 25 pixels per row plus 70, so four rows give 170. AddNewNPC does not call this, so the
        /// host calls it after adding rows.
        /// </summary>
        public void ApplySize()
        {
            HostForm.Height = (Count * 25) + 70;
        }

        /// <summary>
        /// Entries are keyed by the NPC index as an int, not by name, and a repeated index makes
        /// Add throw. Count before Add gives the row.
        /// </summary>
        public void AddNewNPC(string NPCName, int NPCIndex, string ControledBy)
        {
            GUI_PlayerControlledNPCs_Store a = new GUI_PlayerControlledNPCs_Store(Count, NPCName, HostForm, this,
              PlayerNames, NPCIndex, ControledBy);
            Add(NPCIndex, a);
        }
    }
    #endregion

    #endregion
    #region listbox_Attributeclass
    /// <summary>
    /// Six spinners from 1 to 15 at left 80 in grp_Attributes. Raising one lifts the spinner with
    /// the same index in HostForm.LBA2 to match.
    /// </summary>
    public class listbox_Attribute1 : System.Collections.CollectionBase
    {
        private readonly frmCharShadowrun HostForm;

        //Constructor
        public listbox_Attribute1(frmCharShadowrun _host)
        {
            HostForm = _host;

            //Perform any initialization
            for (int i = 0; i < 6; i++)
            {
                AddNewButton();
            }
        }

        //Create the indexer
        public NumericUpDown this[int Index]
        {
            get
            {
                // Indexes 0 to 5 exist after construction; any other index throws
                // ArgumentOutOfRangeException.
                return (NumericUpDown)List[Index];
            }
        }

        //Create a method to respond to any of the buttons value changes
        public void ClickHandler(Object sender, System.EventArgs e)
        {
            // Tag is the row index. The LBA2 spinner is only ever raised: with this one at 5 and
            // LBA2 at 3, LBA2 becomes 5, but lowering this one leaves LBA2 alone. LBA2's maximum
            // of 20 covers this one's 15, so the copy stays in range.
            if (HostForm.LBA2[(int)((NumericUpDown)sender).Tag].Value < ((NumericUpDown)sender).Value)
            {
                HostForm.LBA2[(int)((NumericUpDown)sender).Tag].Value = ((NumericUpDown)sender).Value;
            }
        }

        //Methods that can be called by class user
        public void AddNewButton()
        {
            NumericUpDown numupdown = new NumericUpDown();

            List.Add(numupdown);

            //Add the button control to the collection's parents controls collecion
            HostForm.grp_Attributes.Controls.Add(numupdown);

            //Set new button Top position
            numupdown.Top = ((Count * 22) + 2);

            //Set new button Left position
            numupdown.Left = 80;

            //Set size
            numupdown.Width = 40;
            numupdown.Height = 17;

            //Other properties
            numupdown.Minimum = 1;
            numupdown.Maximum = 15;
            // List.Add already ran, so Count - 1 gives tags 0 to 5, while Top uses the new Count,
            // putting the first spinner at 24. Setting Minimum to 1 above lifts Value from 0
            // before the handler is attached below, so setup raises no ClickHandler.
            numupdown.Tag = Count - 1;
            numupdown.TextAlign = HorizontalAlignment.Center;
            numupdown.BorderStyle = BorderStyle.FixedSingle;

            //Add an event handler for the buttons value changed event
            numupdown.ValueChanged += new System.EventHandler(ClickHandler);

            #region setup numeric_updown
            //properties
            numupdown.BringToFront();
            #endregion
        }
    }
    #endregion
    #region listbox_AttributeclassV2
    /// <summary>
    /// The second column, at left 128 with a range of 1 to 20 and no handler of its own. Its values
    /// are raised by listbox_Attribute1.
    /// </summary>
    public class listbox_Attribute2 : System.Collections.CollectionBase
    {
        private readonly frmCharShadowrun HostForm;

        //Constructor
        public listbox_Attribute2(frmCharShadowrun _host)
        {
            HostForm = _host;

            //Perform any initialization
            for (int i = 0; i < 6; i++)
            {
                AddNewButton();
            }
        }

        //Create the indexer
        public NumericUpDown this[int Index]
        {
            get
            {
                return (NumericUpDown)List[Index];
            }
        }

        //Methods that can be called by class user
        public void AddNewButton()
        {
            NumericUpDown numupdown = new NumericUpDown();

            List.Add(numupdown);

            //Add the button control to the collection's parents controls collecion
            HostForm.grp_Attributes.Controls.Add(numupdown);

            //Set new button Top position
            numupdown.Top = ((Count * 22) + 2);

            //Set new button Left position
            numupdown.Left = 128;

            //Set size
            numupdown.Width = 40;
            numupdown.Height = 17;

            //Other properties
            numupdown.Minimum = 1;
            numupdown.Maximum = 20;
            numupdown.TextAlign = HorizontalAlignment.Center;
            numupdown.BorderStyle = BorderStyle.FixedSingle;
            // Count is read after Add, so these tags run from 1 to 6, unlike the 0 to 5 in
            // listbox_Attribute1.
            numupdown.Tag = Count;

            #region setup numeric_updown
            //properties
            numupdown.BringToFront();
            #endregion
        }
    }
    #endregion
    #region login instance class
    public class NetMsgObj_Send
    {
        private System.IO.MemoryStream _ms;
        private System.IO.BinaryWriter _bw;

        public NetMsgObj_Send()
        {
            _ms = new System.IO.MemoryStream();
            _bw = new System.IO.BinaryWriter(_ms);
        }

        /// <summary>
        /// _ms.Length is a long, so the prefix is 8 bytes and counts itself: a single Write(int)
        /// gives 12 bytes starting with 12. The buffer is not cleared, so a later call repeats
        /// earlier values.
        /// </summary>
        public byte[] ReadAll()
        {
            System.IO.MemoryStream tmp = new System.IO.MemoryStream();
            System.IO.BinaryWriter _bw = new System.IO.BinaryWriter(tmp);
            _bw.Write(_ms.Length + 8);
            _ms.WriteTo(tmp);
            return tmp.ToArray();
        }

        public void Write(string data)
        {
            // BinaryWriter puts a 7-bit encoded length before the UTF-8 bytes, which ReadString
            // expects.
            _bw.Write(data);
        }

        public void Write(byte[] data)
        {
            // An Int32 count comes first, matching ReadByteArray. A null array throws at
            // data.Length.
            _bw.Write(data.Length);
            _bw.Write(data);
        }

        public void Write(int data)
        {
            _bw.Write(data);
        }

        public void Write(char data)
        {
            // Written in the writer's UTF-8 encoding, so its size depends on the character.
            _bw.Write(data);
        }

        public void Write(byte data)
        {
            _bw.Write(data);
        }

        public void Write(bool data)
        {
            _bw.Write(data);
        }

        public void Write(float data)
        {
            _bw.Write(data);
        }
    }

    public class NetMsgObj_Read
    {
        private System.IO.BinaryReader _br;
        private System.IO.MemoryStream _ms;

        public long length;
        public bool NotComplete = false;
        public bool TooLong = false;

        /// <summary>
        /// No type markers are written, so values must be read in exactly the order they were sent.
        /// </summary>
        public NetMsgObj_Read(byte[] _byte)
        {
            _ms = new System.IO.MemoryStream(_byte, false);
            _br = new System.IO.BinaryReader(_ms);
            // The first 8 bytes hold the total length written by NetMsgObj_Send.ReadAll. An array
            // shorter than 8 bytes is NotComplete: the rest of the length is still on its way.
            // Later reads start right after this prefix.
            if (_byte.Length < 8)
            {
                NotComplete = true;
                return;
            }
            long l = _br.ReadInt64();
            // A mismatch sets NotComplete, and a longer array also sets TooLong: a prefix of 12 on
            // a 20-byte array sets both flags, on a 10-byte array only NotComplete. length keeps
            // the prefix value either way.
            if (_byte.Length != l)
            {
                NotComplete = true;
            }
            if (_byte.Length > l)
            {
                TooLong = true;
            }
            length = l;
        }

        public string ReadString()
        {
            return _br.ReadString();
        }

        public int ReadInt32()
        {
            return _br.ReadInt32();
        }

        public byte ReadByte()
        {
            return _br.ReadByte();
        }

        /// <summary>
        /// The Int32 count comes from Write(byte[]). ReadBytes returns fewer bytes if the stream
        /// ends first.
        /// </summary>
        public byte[] ReadByteArray()
        {
            int length;
            length = _br.ReadInt32();
            return _br.ReadBytes(length);
        }

        public char ReadChar()
        {
            return _br.ReadChar();
        }

        public bool ReadBoolean()
        {
            return _br.ReadBoolean();
        }

        public float ReadFloat()
        {
            return _br.ReadSingle(); ;
        }
    }
    #endregion
    #region AttribChange Textbox definition
    public class AttribChangeTextbox : TextBox
    {
        /// <summary>
        /// Plain fields for whoever creates the box; this class never reads them.
        /// </summary>
        public int Key;
        public string AttributeName;
    }

    public class ChatInputWithHistory : System.Windows.Forms.TextBox
    {
        /// <summary>
        /// Oldest line at index 0, newest at 19. Empty strings mark slots not used yet.
        /// </summary>
        System.Collections.ArrayList _history = new System.Collections.ArrayList(
          new string[] {
                         "","","","","","","","","","",
                         "","","","","","","","","","",
                      });

        /// <summary>
        /// 20 means the user is not browsing history and sees the line being typed.
        /// </summary>
        private int actualposition = 20;

        /// <summary>
        /// The line being typed, shown again when browsing moves past the newest entry.
        /// </summary>
        private string _lastline = "";

        /// <summary>
        /// Set by KeyDown for ordinary keys so that KeyPress records the typed character.
        /// </summary>
        private bool AddCharToLastLine = false;

        public ChatInputWithHistory() : base()
        {
            KeyDown += new KeyEventHandler(this.ChatInputWithHistory_KeyDown);
            KeyPress += new KeyPressEventHandler(this.ChatInputWithHistory_KeyPress);
        }

        /// <summary>
        /// Resets browsing and slides the window: the oldest line drops out and the new one goes to
        /// slot 19. Sending the same line twice in a row stores it once.
        /// </summary>
        void AddToHistory(string text)
        {
            actualposition = 20;
            if ((string)_history[19] != text)
            {
                _history.RemoveAt(0);
                _history.Add(text);
            }
        }

        void GetOlderHistory()
        {
            // Stops at the first empty slot: with lines only in 18 and 19, Up goes from 20 to 19
            // to 18 and then stays. At 0 it shows the oldest line again.
            if (actualposition > 0 && (string)_history[actualposition - 1] == "") return;
            if (actualposition == 0)
            {
                Text = (string)_history[0];
            }
            else
            {
                actualposition--;
                Text = (string)_history[actualposition];
            }
        }

        void GetNewerHistory()
        {
            if (actualposition == 20) return;
            // Moving past slot 19 brings back the unsent line from _lastline.
            actualposition++;
            if (actualposition == 20) Text = _lastline; else
                Text = (string)_history[actualposition];
        }


        private void ChatInputWithHistory_KeyDown(object sender, KeyEventArgs e)
        {
            ChatInputWithHistory CIWH = (ChatInputWithHistory)sender;

            if (e.KeyCode == Keys.Return)
            {
                if (CIWH.Text.Trim() == "")
                {
                    CIWH.Text = "";
                    CIWH._lastline = "";
                    return;
                }

                // The box's text is not cleared here; only the saved line is reset before the text
                // joins the history.
                CIWH._lastline = "";
                e.Handled = true;
                CIWH.AddToHistory(CIWH.Text);
            }
            else if (e.KeyCode == Keys.Up)
            {
                CIWH.GetOlderHistory();
                // Puts the caret after the recalled text.
                CIWH.SelectionStart = CIWH.Text.Length;
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Down)
            {
                CIWH.GetNewerHistory();
                CIWH.SelectionStart = CIWH.Text.Length;
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Tab)
            {
                // Mono's text box puts the tab in on key down; frmMain completes nicknames on KeyPress.
                e.Handled = true;
            }
            else
                AddCharToLastLine = true;
        }

        private void ChatInputWithHistory_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (AddCharToLastLine)
            {
                ChatInputWithHistory CIWH = (ChatInputWithHistory)sender;

                // KeyPress comes before the character is inserted, so Text is still the old line.
                // Backspace (8) drops its last character and any other key is appended.
                if (e.KeyChar == 8) CIWH._lastline = CIWH.Text.Length > 0 ? CIWH.Text.Substring(0, CIWH.Text.Length - 1) : "";
                else
                {
                    CIWH._lastline = CIWH.Text + e.KeyChar;
                }
                AddCharToLastLine = false;
            }
        }
    }

    public class GUI_PlayerControlledNPCs_Store
    {
        private System.Windows.Forms.Label lbl = new Label();
        private ComboBox cmb = new ComboBox();
        private GUI_PlayerControlledNPCs Host;
        private int NPCIndex;

        public int key
        {
            get
            {
                return NPCIndex;
            }
        }

        public string PlayerName
        {
            get
            {
                return cmb.Text;
            }
        }

        public GUI_PlayerControlledNPCs_Store(int Count, string NPCName, frmPlayerControledNPCs HostForm, GUI_PlayerControlledNPCs _Host, System.Collections.ArrayList PlayerNames, int _NPCIndex, string ControledBy)
        {
            NPCIndex = _NPCIndex;
            Host = _Host;
            #region setup label and combobox
            HostForm.Controls.Add(cmb);
            HostForm.Controls.Add(lbl);

            lbl.Top = 10 + (Count * 25);
            lbl.Left = 10;
            lbl.Width = 120;
            lbl.Height = 22;
            lbl.Text = NPCName;

            cmb.Top = 8 + (Count * 25);
            cmb.Left = 124;
            cmb.Width = 240;
            cmb.Height = 20;
            // The label's right edge at 130 overlaps the combo box at 124, so the combo box is
            // brought to the front.
            cmb.BringToFront();

            // Selects the player named by ControledBy. With no match nothing is selected and
            // PlayerName is empty; if a name repeats, the last match wins. The combo keeps its
            // default editable style, so typed text also comes back as PlayerName.
            int a = 0;
            foreach (string zi in PlayerNames)
            {
                cmb.Items.Add(zi);
                if (zi == ControledBy)
                {
                    cmb.SelectedIndex = a;
                }
                a++;
            }
            #endregion
        }
    }
    #endregion

}
