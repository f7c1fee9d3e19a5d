/*
 * Builds one initiative box from the NPCs and players on the board. On load, their names go in
 * sorted order into GUI_InitiativeBoxEntry. Each change of the text field is passed on to it. OK
 * copies every row marked for use into a new attribute box, adds the box to the board under a
 * fresh index, repaints, and disposes of the form.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace DH_Client
{
	/// <summary>
	/// Tools > Initiative Box: a checked row with a value for every NPC and player on the board;
	/// OK puts the checked rows on every board as one initiative box.
	/// </summary>
	public class frmInitiativeBox : System.Windows.Forms.Form
	{
		public frmMain main;
		public GUI_InitiativeBoxEntry IBE;
		public System.Windows.Forms.GroupBox grp_TextToAdd;
		public System.Windows.Forms.TextBox txt_TextToAdd;
		public System.Windows.Forms.Button btn_OK;
		public System.Windows.Forms.Button btn_Cancel;

		public frmInitiativeBox(frmMain _main)
		{
			main = _main;
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.grp_TextToAdd = new System.Windows.Forms.GroupBox();
			this.txt_TextToAdd = new System.Windows.Forms.TextBox();
			this.btn_OK = new System.Windows.Forms.Button();
			this.btn_Cancel = new System.Windows.Forms.Button();
			this.grp_TextToAdd.SuspendLayout();
			this.SuspendLayout();
			// 
			// grp_TextToAdd
			// 
			this.grp_TextToAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.grp_TextToAdd.Controls.Add(this.txt_TextToAdd);
			this.grp_TextToAdd.Location = new System.Drawing.Point(8, 8);
			this.grp_TextToAdd.Name = "grp_TextToAdd";
			this.grp_TextToAdd.Size = new System.Drawing.Size(200, 44);
			this.grp_TextToAdd.Text = "Text to Add";
			// 
			// txt_TextToAdd
			// 
			this.txt_TextToAdd.Location = new System.Drawing.Point(8, 16);
			this.txt_TextToAdd.Name = "txt_TextToAdd";
			this.txt_TextToAdd.Size = new System.Drawing.Size(184, 20);
			this.txt_TextToAdd.TextChanged += new System.EventHandler(this.txt_TextToAdd_TextChanged);
			// 
			// btn_OK
			// 
			this.btn_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btn_OK.Location = new System.Drawing.Point(216, 24);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new System.Drawing.Size(80, 24);
			this.btn_OK.Text = "OK";
			this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btn_Cancel.Location = new System.Drawing.Point(304, 24);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(80, 24);
			this.btn_Cancel.Text = "Cancel";
			this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
			// 
			// frmInitiativeBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(400, 58);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.btn_OK);
			this.Controls.Add(this.grp_TextToAdd);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmInitiativeBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.frmInitiativeBox_Load);
			this.grp_TextToAdd.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void frmInitiativeBox_Load(object sender, System.EventArgs e)
		{
			IBE = new GUI_InitiativeBoxEntry(this);

			ArrayList Names = new ArrayList();
			foreach (int _index in main._WB.WB_Objects_Indices)
			{
				// The type is compared exactly, so other subclasses are skipped. The cast below
				// relies on WBObject_Player deriving from WBObject_NPC.
				if (main._WB.WB_Objects[_index].GetType() == typeof(WBObject_NPC) ||
					main._WB.WB_Objects[_index].GetType() == typeof(WBObject_Player))
				{
					Names.Add(((WBObject_NPC)main._WB.WB_Objects[_index]).Name);
				}
			}
			// Rows are added in sorted order, so names such as "Pia" and "1" appear as 1, Pia.
			Names.Sort();
			foreach (string Name in Names)
			{
				IBE.AddNewNPCorPlayer(Name);
			}

			this.Text = main._L._LS.Read("mi_AddInitiativeBox");
			grp_TextToAdd.Text = main._L._LS.Read("grp_TextToAdd");
			btn_OK.Text = main._L._LS.Read("btn_OK");
			btn_Cancel.Text = main._L._LS.Read("btn_Cancel");
		}

		private void txt_TextToAdd_TextChanged(object sender, System.EventArgs e)
		{
			IBE.SetTextToAdd(txt_TextToAdd.Text);
		}

		private void btn_OK_Click(object sender, System.EventArgs e)
		{
			// The box has no host. Its index comes from the board first, so AddObject stores the
			// box under that same key.
			WBObject_AttributeBox InitiativeBox = new WBObject_AttributeBox(null, main._WB.GetNewIndex(), main._DH_Client);
			InitiativeBox.isInitiativeBox = true;
			foreach (string zikey in IBE.Keys)
			{
				if (IBE[zikey].Use)
				{
					InitiativeBox.AddAttribute(IBE[zikey].Name);
					// A row's Name can differ from its key: as the tests show, with the text R1,
					// Pia's row is named "Pia: R1".
					InitiativeBox.SetAttributeValue(IBE[zikey].Name, IBE[zikey].Value);
					InitiativeBox.SetAttributeVisible(IBE[zikey].Name, true);
				}
			}
			main._WB.AddObject(InitiativeBox, InitiativeBox.index);
			main._WB.DoPaint();
			// Both buttons close the form by disposing of it rather than by setting a
			// DialogResult.
			Dispose();
		}

		private void btn_Cancel_Click(object sender, System.EventArgs e)
		{
			Dispose();
		}
	}
}
