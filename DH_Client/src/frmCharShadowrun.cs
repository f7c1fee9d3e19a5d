/*
 * Lays out a fixed character window in code: one label per LB_Attributes value goes inside a group
 * box, then the two attribute editors are created and each receives this form. The title reuses
 * the text of the main form's menu item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DH_Client
{
	/// <summary>
	/// Edit > View/Edit Char: the six attributes of LB_Attributes, each with the two number boxes
	/// of listbox_Attribute1 and listbox_Attribute2.
	/// </summary>
	public class frmCharShadowrun : System.Windows.Forms.Form
	{
		public System.Windows.Forms.GroupBox grp_Attributes;
		public listbox_Attribute1 LBA1;
		public listbox_Attribute2 LBA2;

		public frmCharShadowrun(frmMain main)
		{
			this.grp_Attributes = new System.Windows.Forms.GroupBox();
			this.grp_Attributes.Location = new System.Drawing.Point(8, 8);
			this.grp_Attributes.Size = new System.Drawing.Size(176, 164);
			this.grp_Attributes.Text = "Attributes";
			this.Controls.Add(this.grp_Attributes);

			foreach (LB_Attributes attribute in Enum.GetValues(typeof(LB_Attributes)))
			{
				Label lbl = new Label();
				// Each label sits 22 px lower per enum value and starts one row down: value 0
				// gives y = 26 and value 1 gives y = 48.
				lbl.Location = new System.Drawing.Point(8, ((int)attribute + 1) * 22 + 4);
				lbl.Size = new System.Drawing.Size(72, 16);
				lbl.Text = attribute.ToString();
				grp_Attributes.Controls.Add(lbl);
			}
			LBA1 = new listbox_Attribute1(this);
			LBA2 = new listbox_Attribute2(this);

			this.ClientSize = new System.Drawing.Size(192, 180);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			// The & mnemonic marker of the menu text is stripped for the caption.
			this.Text = main.mi_vieweditchar.Text.Replace("&", "");
		}
	}
}
