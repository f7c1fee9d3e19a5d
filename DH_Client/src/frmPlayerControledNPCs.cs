/*
 * Lets the user assign each NPC on the board to a player, or to none, and sends the result as one
 * message through main._DH_Client. On Load it builds two lookups between player names and IDs from
 * main._DH_Client.UserIDs, with "---" meaning ID -1. It then gives PCNPCS the names that can be
 * picked and adds one row per NPC, sorted by name, showing its current controller. OK reads each
 * row's chosen name back through Players, updates the local NPC and sends all assignments; Cancel
 * closes without sending.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DH_Client
{
	public class frmPlayerControledNPCs : System.Windows.Forms.Form
	{
		public GUI_PlayerControlledNPCs PCNPCS;
        public frmMain main;
        public System.Windows.Forms.Button btn_OK;
        public System.Windows.Forms.Button btn_Cancel;
        /// <summary>
        /// Player name to ID and ID to name; both are filled on Load and hold "---" for -1, meaning
        /// no player.
        /// </summary>
        private Hashtable Players = new Hashtable();
        private Hashtable PlayersReverse = new Hashtable();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        public frmPlayerControledNPCs(frmMain _main)
		{
			InitializeComponent();
			main = _main;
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmPlayerControledNPCs));
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btn_OK
            // 
            this.btn_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.btn_OK.Location = new System.Drawing.Point(76, 8);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(80, 24);
            this.btn_OK.TabIndex = 0;
            this.btn_OK.Text = "OK";
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.btn_Cancel.Location = new System.Drawing.Point(236, 8);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(80, 24);
            this.btn_Cancel.TabIndex = 1;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // frmPlayerControledNPCs
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(392, 39);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPlayerControledNPCs";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.frmPlayerControledNPCs_Load);
            this.ResumeLayout(false);

		}
		#endregion

        private void frmPlayerControledNPCs_Load(object sender, System.EventArgs e)
        {
            PCNPCS = new GUI_PlayerControlledNPCs(this);
            Hashtable NPCsWithPlayerControledIndex = new Hashtable();
            Hashtable NPCsNamesWithIndex = new Hashtable();

            Players.Add("---", -1);
            PlayersReverse.Add(-1, "---");
            foreach (string UserName in main._DH_Client.UserIDs.Keys)
            {
                Players.Add(UserName, (int)main._DH_Client.UserIDs[UserName]);
                PlayersReverse.Add((int)main._DH_Client.UserIDs[UserName], UserName);
            }

            // The choices leave out the user's own nickname and anyone listed as "(GM) name" in
            // the main nickname list, but keep "---".
            ArrayList PlayerEntries = new ArrayList(Players.Keys);
            PlayerEntries.Remove(main.MyNickname);
            foreach (string UserName in main._DH_Client.UserIDs.Keys)
            {
                if (main.list_Nicknames.Items.Contains("(GM) " + UserName))
                {
                    PlayerEntries.Remove(UserName);
                }
            }
            PlayerEntries.Sort();
            PCNPCS.AddPlayers(PlayerEntries);

            foreach (int _index in main._WB.WB_Objects.Keys)
            {
                if (main._WB.WB_Objects[_index].GetType() == typeof(WBObject_NPC))
                {
                    // NPCs are keyed by board index, so two NPCs may share a name. Players are left
                    // out because the test is on the exact type.
                    NPCsNamesWithIndex.Add(_index, ((WBObject_NPC)main._WB.WB_Objects[_index]).Name);
                    // An NPC whose controller ID belongs to no listed user shows as "---".
                    if (PlayersReverse.ContainsKey(((WBObject_NPC)main._WB.WB_Objects[_index]).ControledByPlayerID))
                    {
                        NPCsWithPlayerControledIndex.Add(_index, PlayersReverse[((WBObject_NPC)main._WB.WB_Objects[_index]).ControledByPlayerID].ToString());
                    }
                    else
                    {
                        NPCsWithPlayerControledIndex.Add(_index, "---");
                    }
                }
            }

            // listed by name: the indices are sorted along with their names
            string[] NPCNames = new string[NPCsNamesWithIndex.Count];
            int[] NPCIndices = new int[NPCsNamesWithIndex.Count];
            // Keys and Values of one Hashtable enumerate in matching order, so position i pairs a
            // name with its key before the sort.
            NPCsNamesWithIndex.Values.CopyTo(NPCNames, 0);
            NPCsNamesWithIndex.Keys.CopyTo(NPCIndices, 0);
            Array.Sort(NPCNames, NPCIndices);
            for (int i = 0; i < NPCNames.Length; i++)
            {
                PCNPCS.AddNewNPC(NPCNames[i], NPCIndices[i], NPCsWithPlayerControledIndex[NPCIndices[i]].ToString());
            }
            PCNPCS.ApplySize();

            this.Text = main._L._LS.Read("mi_PlayerControledNPCs").Replace("&", "");
            btn_Cancel.Text = main._L._LS.Read("btn_Cancel");
            btn_OK.Text = main._L._LS.Read("btn_OK");
        }

        private void btn_Cancel_Click(object sender, System.EventArgs e)
        {
            // Disposing the form closes it without sending anything.
            base.Dispose();
        }

        private void btn_OK_Click(object sender, System.EventArgs e)
        {
            Hashtable NetMsg_AssignedTo = new Hashtable();
            foreach (int _index in PCNPCS.Keys)
            {
                // Choosing one's own nickname sends -1 and leaves the local ControledByPlayerID as
                // it was. Any other name, "---" included, is looked up in Players ("---" gives
                // -1), then stored locally and sent.
                if (((GUI_PlayerControlledNPCs_Store)PCNPCS[_index]).PlayerName == main.MyNickname)
                {
                    NetMsg_AssignedTo.Add(_index, -1);
                }
                else
                {
                    int AssignID = (int)Players[((GUI_PlayerControlledNPCs_Store)PCNPCS[_index]).PlayerName];
                    ((WBObject_NPC)main._WB.WB_Objects[_index]).ControledByPlayerID = AssignID;
                    NetMsg_AssignedTo.Add(_index, AssignID);
                }
            }

            NetMsgObj_Send _NetMsg = new NetMsgObj_Send();
            // Message layout: type byte PlayerControledNPCs, then the count, then a pair of ints
            // (board key, player ID) for each NPC. ID -1 means unassigned.
            _NetMsg.Write((byte)NetMsg.PlayerControledNPCs);
            _NetMsg.Write(NetMsg_AssignedTo.Count);
            // Pairs go out in Hashtable enumeration order, not sorted by key.
            foreach (int _index in NetMsg_AssignedTo.Keys)
            {
                _NetMsg.Write(_index);
                _NetMsg.Write((int)NetMsg_AssignedTo[_index]);
            }
            main._DH_Client.SendData(_NetMsg);
            // The form is disposed once the message is handed to SendData.
            base.Dispose();
            return;
        }
	}
}
