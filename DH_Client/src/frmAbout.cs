/*
 * Builds a small fixed dialog in code: one centred label fills the window and shows the main
 * form's caption, and the window's own title is the localized "mi_about" text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DH_Client
{
	/// <summary>
	/// ? > About: the main window's title, which holds the program's name and version.
	/// </summary>
	public class frmAbout : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Label lbl_About;

		public frmAbout(frmMain main)
		{
			this.lbl_About = new System.Windows.Forms.Label();
			this.lbl_About.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbl_About.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lbl_About.Text = main.Text;
			this.ClientSize = new System.Drawing.Size(240, 80);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Controls.Add(this.lbl_About);
			// Menu captions mark their mnemonic with &, and the marker is removed so the title
			// does not show it.
			this.Text = main._L._LS.Read("mi_about").Replace("&", "");
		}
	}
}
