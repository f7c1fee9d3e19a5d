/*
 * Shows the board's NPC and player objects in a multi-select list and lets the user edit named
 * attributes on the selected ones. GetNPCs fills the list and NPCIndices side by side, so row i
 * stands for board key NPCIndices[i]. Every per-selection method maps rows back to board objects
 * through that list and skips keys no longer on the board. A click on the list marks the selected
 * objects for moving and calls GetAttributesOfSelectedNPCsandPlayers, which merges their attribute
 * values into NPCIA. Attribute names live in main._Settings.NPCInfoAttributeNames, which is
 * re-sorted before use and saved after each add or remove.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;


namespace DH_Client
{
	public class frmNPCInfo : System.Windows.Forms.Form
	{
        public frmMain main;

		public System.Windows.Forms.ListBox lst_NPCs;
		private System.Windows.Forms.PageSetupDialog pageSetupDialog1;
		public System.Windows.Forms.GroupBox grp_NewAttribute;
		private System.Windows.Forms.TextBox txt_AddAttribute;
		private System.Windows.Forms.Button btn_AddAttribute;
		public GUI_NPCInfoAttribute NPCIA;
		public System.Windows.Forms.Button btn_RefreshNPCs;
		/// <summary>
		/// Board key for each list row, by position; it must change in step with lst_NPCs.Items, as
		/// GetNPCs and the Refresh handler do.
		/// </summary>
		public ArrayList NPCIndices = new ArrayList();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        public frmNPCInfo(frmMain _main)
		{
            main = _main;
			InitializeComponent();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmNPCInfo));
			this.lst_NPCs = new System.Windows.Forms.ListBox();
			this.pageSetupDialog1 = new System.Windows.Forms.PageSetupDialog();
			this.grp_NewAttribute = new System.Windows.Forms.GroupBox();
			this.btn_AddAttribute = new System.Windows.Forms.Button();
			this.txt_AddAttribute = new System.Windows.Forms.TextBox();
			this.btn_RefreshNPCs = new System.Windows.Forms.Button();
			this.grp_NewAttribute.SuspendLayout();
			this.SuspendLayout();
			// 
			// lst_NPCs
			// 
			this.lst_NPCs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.lst_NPCs.Location = new System.Drawing.Point(8, 32);
			this.lst_NPCs.Name = "lst_NPCs";
			this.lst_NPCs.Size = new System.Drawing.Size(128, 186);
			this.lst_NPCs.TabIndex = 0;
			this.lst_NPCs.Click += new System.EventHandler(this.lst_NPCs_Click);
			// 
			// grp_NewAttribute
			// 
			this.grp_NewAttribute.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grp_NewAttribute.Controls.Add(this.btn_AddAttribute);
			this.grp_NewAttribute.Controls.Add(this.txt_AddAttribute);
			this.grp_NewAttribute.Location = new System.Drawing.Point(144, 176);
			this.grp_NewAttribute.Name = "grp_NewAttribute";
			this.grp_NewAttribute.Size = new System.Drawing.Size(272, 44);
			this.grp_NewAttribute.TabIndex = 4;
			this.grp_NewAttribute.TabStop = false;
			this.grp_NewAttribute.Text = "Add New Attribute";
			// 
			// btn_AddAttribute
			// 
			this.btn_AddAttribute.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btn_AddAttribute.Location = new System.Drawing.Point(240, 16);
			this.btn_AddAttribute.Name = "btn_AddAttribute";
			this.btn_AddAttribute.Size = new System.Drawing.Size(24, 20);
			this.btn_AddAttribute.TabIndex = 1;
			this.btn_AddAttribute.Text = "+";
			this.btn_AddAttribute.Click += new System.EventHandler(this.btn_AddAttribute_Click);
			// 
			// txt_AddAttribute
			// 
			this.txt_AddAttribute.Location = new System.Drawing.Point(8, 16);
			this.txt_AddAttribute.Name = "txt_AddAttribute";
			this.txt_AddAttribute.Size = new System.Drawing.Size(224, 20);
			this.txt_AddAttribute.TabIndex = 0;
			this.txt_AddAttribute.Text = "";
			// 
			// btn_RefreshNPCs
			// 
			this.btn_RefreshNPCs.Enabled = false;
			this.btn_RefreshNPCs.Location = new System.Drawing.Point(8, 8);
			this.btn_RefreshNPCs.Name = "btn_RefreshNPCs";
			this.btn_RefreshNPCs.Size = new System.Drawing.Size(128, 24);
			this.btn_RefreshNPCs.TabIndex = 5;
			this.btn_RefreshNPCs.Text = "Refresh";
			this.btn_RefreshNPCs.Click += new System.EventHandler(this.btn_RefreshNPCs_Click);
			// 
			// frmNPCInfo
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(424, 231);
			this.Controls.Add(this.btn_RefreshNPCs);
			this.Controls.Add(this.grp_NewAttribute);
			this.Controls.Add(this.lst_NPCs);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(408, 256);
			this.Name = "frmNPCInfo";
			this.Text = "frmNPCInfo";
			this.Load += new System.EventHandler(this.frmNPCInfo_Load);
			this.Closed += new System.EventHandler(this.frmNPCInfo_Closed);
			this.grp_NewAttribute.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        private void frmNPCInfo_Load(object sender, System.EventArgs e)
		{
            // NPCIA is built before the list is filled and attributes are added, since the later
            // calls use it; multi-extended mode lets Shift and Ctrl pick several rows, which the
            // per-selection methods all loop over.
            NPCIA = new GUI_NPCInfoAttribute(this);
            lst_NPCs.SelectionMode = SelectionMode.MultiExtended;
			GetNPCs();
            main._Settings.NPCInfoAttributeNames.Sort();
			NPCIA.AddNewAttribute();
            main._WB.CreateSelectionRectangle();

            // Captions come from the language strings; the menu text has its '&' access-key
            // markers removed for use as the title.
            this.Text = main._L._LS.Read("mi_NPCInfo").Replace("&","");
            grp_NewAttribute.Text = main._L._LS.Read("grp_AddNewAttribute");
            btn_RefreshNPCs.Text = main._L._LS.Read("btn_Refresh");
		}

		public void GetNPCs()
		{
            foreach (int i in main._WB.WB_Objects.Keys)
			{
                // Players are listed too, but their name is read through the WBObject_NPC cast; an
                // empty name shows as "---".
                if (main._WB.WB_Objects[i].GetType() == typeof(WBObject_NPC) ||
                    main._WB.WB_Objects[i].GetType() == typeof(WBObject_Player))
				{
                    lst_NPCs.Items.Add(((WBObject_NPC)main._WB.WB_Objects[i]).Name == "" ? "---" : ((WBObject_NPC)main._WB.WB_Objects[i]).Name);
					NPCIndices.Add(i);
				}
			}
		}

		private void lst_NPCs_Click(object sender, System.EventArgs e)
		{
			RefreshSelectedNPCs();
		}

		public void RefreshSelectedNPCs()
		{
            // The move selection is rebuilt from scratch as three parallel lists, with one entry
            // in each (key, start X 0, start Y 0) per selected object still on the board.
            main._WB.IndexOfObjectToMove = new ArrayList();
            main._WB.MoveObjectStartX = new ArrayList();
            main._WB.MoveObjectStartY = new ArrayList();
            main._WB.HaveObjectToMove = false;
			GetAttributesOfSelectedNPCsandPlayers();
			foreach (int i in lst_NPCs.SelectedIndices)
			{
                if (main._WB.WB_Objects.ContainsKey((int)NPCIndices[i]))
				{
                    main._WB.IndexOfObjectToMove.Add((int)NPCIndices[i]);
                    main._WB.MoveObjectStartX.Add(0);
                    main._WB.MoveObjectStartY.Add(0);
                    main._WB.HaveObjectToMove = true;
				}
			}
            // Repaints only when at least one selected object was found on the board.
            if (main._WB.HaveObjectToMove) 
				main._WB.DoPaint();
		}

		public void RemoveAttribute(string AttributeName)
		{
            // The board is locked while its objects are walked; only objects whose attribute box
            // is already loaded are touched.
            lock (main._WB)
            {
                foreach (int _index in main._WB.WB_Objects_Indices)
                {
                    if (main._WB.WB_Objects[_index].GetType() == typeof(WBObject_NPC) ||
                        main._WB.WB_Objects[_index].GetType() == typeof(WBObject_Player))
                    {
                        if (((WBObject_NPC)main._WB.WB_Objects[_index]).AttributeboxIsLoaded)
                        {
                            ((WBObject_NPC)main._WB.WB_Objects[_index]).AttributeBox.RemoveAttribute(AttributeName);
                        }
                    }
                }
            }
            // After the boxes, the name leaves the settings list, the list is re-sorted, the board
            // is repainted and the settings are saved.
            main._Settings.NPCInfoAttributeNames.Remove(AttributeName);
            main._Settings.NPCInfoAttributeNames.Sort();
            main._WB.DoPaint();
			main.SaveSettings();
		}

		private void btn_AddAttribute_Click(object sender, System.EventArgs e)
		{
			// Input is trimmed in place, so " HP " becomes "HP"; an empty result adds nothing, and
			// a name already in NPCIA.Keys clears the box and adds nothing.
			txt_AddAttribute.Text = txt_AddAttribute.Text.Trim();
			if (txt_AddAttribute.Text == "") return;
			foreach (string s in NPCIA.Keys)
			{
				if (s == txt_AddAttribute.Text)
				{
					txt_AddAttribute.Text = "";
					return;
				}
			}

            // Settings are updated and saved before the boxes change, and txt_AddAttribute is
            // cleared only at the end because the loop below still reads it.
            main._Settings.NPCInfoAttributeNames.Add(txt_AddAttribute.Text);
            main._Settings.NPCInfoAttributeNames.Sort();
			main.SaveSettings();
			NPCIA.AddNewAttribute();
            lock (main._WB)
            {
                foreach (int _index in main._WB.WB_Objects_Indices)
                {
                    if (main._WB.WB_Objects[_index].GetType() == typeof(WBObject_NPC) ||
                        main._WB.WB_Objects[_index].GetType() == typeof(WBObject_Player))
                    {
                        if (((WBObject_NPC)main._WB.WB_Objects[_index]).AttributeboxIsLoaded)
                        {
                            ((WBObject_NPC)main._WB.WB_Objects[_index]).AttributeBox.AddAttribute(txt_AddAttribute.Text);
                        }
                    }
                }
            }
            txt_AddAttribute.Text = "";
		}

		public void SetNewValue(string AttributeName, string NewValue)
		{
			// Writes to every selected row whose object is still on the board, then repaints once.
			foreach (int i in lst_NPCs.SelectedIndices)
			{
                if (main._WB.WB_Objects.ContainsKey((int)NPCIndices[i]))
				{
                    ((WBObject_NPC)main._WB.WB_Objects[(int)NPCIndices[i]]).AttributeBox.SetAttributeValue(AttributeName, NewValue);
				}
			}
            main._WB.DoPaint();
        }

		public void SetVisible(string AttributeName, bool Visible)
		{
			// Same walk as SetNewValue, but it sets visibility instead of the value.
			foreach (int i in lst_NPCs.SelectedIndices)
			{
                if (main._WB.WB_Objects.ContainsKey((int)NPCIndices[i]))
				{
                    ((WBObject_NPC)main._WB.WB_Objects[(int)NPCIndices[i]]).AttributeBox.SetAttributeVisible(AttributeName, Visible);
				}
			}
            main._WB.DoPaint();
        }

		private void btn_RefreshNPCs_Click(object sender, System.EventArgs e)
		{
			// The button stays disabled until UpdateNPCList enables it again. The list and
			// NPCIndices are cleared together and rebuilt, which drops the selection, so each
			// attribute field is then reset to unused and empty to match.
			btn_RefreshNPCs.Enabled = false;
			lst_NPCs.Items.Clear();
			NPCIndices = new ArrayList();
			GetNPCs();
            main._Settings.NPCInfoAttributeNames.Sort();
			foreach (string AttributeName in main._Settings.NPCInfoAttributeNames)
			{
				NPCIA[AttributeName].Use = false;
				NPCIA[AttributeName].Value = "";
			}
		}

		private void frmNPCInfo_Closed(object sender, System.EventArgs e)
		{
            // Re-enables the main form's menu item for this dialog once it closes.
            main.mi_NPCInfo.Enabled = true;
        }

		public void UpdateNPCList()
		{
			// A refresh rebuilds the list and drops the selection, so while the dialog or one of
			// its controls has focus it only enables the Refresh button and leaves the rebuild to
			// the user.
			if (!this.ContainsFocus)
			{
				btn_RefreshNPCs_Click(btn_RefreshNPCs, new EventArgs());
				return;
			}
			btn_RefreshNPCs.Enabled = true;
		}

		public void SelectNPCs(ArrayList _NPCIndices)
		{
			// Clears the selection, then selects the row of each given board key, found by its
			// position in NPCIndices; unlike a click, this refreshes only the attribute fields,
			// not the move selection.
			lst_NPCs.SelectedIndex = -1;
			foreach (int index in _NPCIndices)
			{
				lst_NPCs.SetSelected(NPCIndices.IndexOf(index), true);
			}
			GetAttributesOfSelectedNPCsandPlayers();
        }

		/// <summary>
		/// For each attribute name, merges the selected objects' entries into NPCIA: a value is
		/// shown only if all of them agree, and Use is ticked only if the attribute is visible on
		/// all of them. With nothing selected, the fields are left as they are.
		/// </summary>
		public void GetAttributesOfSelectedNPCsandPlayers()
		{
            main._Settings.NPCInfoAttributeNames.Sort();
			foreach (string AttributeName in main._Settings.NPCInfoAttributeNames)
			{
                if (lst_NPCs.SelectedItems.Count > 0)
				{
					// "_NOINIT_" marks that no value was read yet; the first object sets it and
					// any later mismatch turns it to "", so "5","5" gives "5" but "5","7" gives
					// "".
					string AttributeValue = "_NOINIT_";
					int NoOfVisibles = 0;
					foreach (int i in lst_NPCs.SelectedIndices)
					{
                        if (main._WB.WB_Objects.ContainsKey((int)NPCIndices[i]))
						{
							if (AttributeValue == "_NOINIT_")
							{
                                AttributeValue = ((WBObject_NPC)main._WB.WB_Objects[(int)NPCIndices[i]]).AttributeBox.GetAttributeEntry(AttributeName).Value;
							}
							else
							{
                                if (AttributeValue != ((WBObject_NPC)main._WB.WB_Objects[(int)NPCIndices[i]]).AttributeBox.GetAttributeEntry(AttributeName).Value)
								{
									AttributeValue = "";
								}
							}
                            if (((WBObject_NPC)main._WB.WB_Objects[(int)NPCIndices[i]]).AttributeBox.GetAttributeEntry(AttributeName).Visible)
							{
								NoOfVisibles++;
							}
						}
					}
					// With no selected rows still on the board, there is no value to show.
					NPCIA[AttributeName].Value = AttributeValue == "_NOINIT_" ? "" : AttributeValue;
					if (NoOfVisibles == 0)
					{
						NPCIA[AttributeName].Use = false;
					}
					else
					{
                        // The count of visibles is compared with every selected row, including
                        // rows whose object is gone, so 2 visible of 3 selected leaves Use off.
                        if (NoOfVisibles == lst_NPCs.SelectedItems.Count)
						{
							NPCIA[AttributeName].Use = true;
						}
						else
						{
							NPCIA[AttributeName].Use = false;
						}
					}
				}
			}
		}
	}
}
