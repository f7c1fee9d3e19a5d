/*
 * Shows the localized "lbl_HelpText" string in a read-only, vertically scrolling text box that
 * fills a 480 by 320 window, with the title taken from the localized help menu text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DH_Client
{
	/// <summary>
	/// ? > Help: the localized help text.
	/// </summary>
	public class frmHelp : System.Windows.Forms.Form
	{
		public System.Windows.Forms.TextBox txt_HelpText;

		public frmHelp(frmMain main)
		{
			this.txt_HelpText = new System.Windows.Forms.TextBox();
			this.txt_HelpText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txt_HelpText.Multiline = true;
			this.txt_HelpText.ReadOnly = true;
			this.txt_HelpText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txt_HelpText.Text = main._L._LS.Read("lbl_HelpText");
			this.ClientSize = new System.Drawing.Size(480, 320);
			this.Controls.Add(this.txt_HelpText);
			this.Text = main._L._LS.Read("mi_Help").Replace("&", "");
		}
	}
}
