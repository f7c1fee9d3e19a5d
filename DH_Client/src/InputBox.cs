/*
 * Builds a fixed-size modal prompt in code with one text box and OK and Cancel, shows it, disposes
 * of it, and returns the closing button together with the typed text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DH_Client
{
	/// <summary>
	/// Result of Show: the dialog's closing code, and the entered text, which is "" unless the
	/// dialog ended with OK.
	/// </summary>
	public class InputBoxResult
	{
		public DialogResult ReturnCode;
		public string Text;
	}

	/// <summary>
	/// A small modal dialog that asks for one line of text.
	/// </summary>
	public class InputBox
	{
		public static InputBoxResult Show(string prompt)
		{
			// The short form passes an empty title and an empty default text.
			return Show(prompt, "", "");
		}

		public static InputBoxResult Show(string prompt, string title, string defaultText)
		{
			Form form = new Form();
			Label lbl_Prompt = new Label();
			TextBox txt_Input = new TextBox();
			Button btn_OK = new Button();
			Button btn_Cancel = new Button();

			lbl_Prompt.SetBounds(8, 8, 264, 32);
			lbl_Prompt.Text = prompt;
			txt_Input.SetBounds(8, 44, 264, 20);
			txt_Input.Text = defaultText;
			btn_OK.SetBounds(112, 72, 76, 24);
			btn_OK.Text = "OK";
			btn_OK.DialogResult = DialogResult.OK;
			btn_Cancel.SetBounds(196, 72, 76, 24);
			btn_Cancel.Text = "Cancel";
			btn_Cancel.DialogResult = DialogResult.Cancel;

			form.Text = title;
			form.ClientSize = new Size(280, 104);
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.StartPosition = FormStartPosition.CenterParent;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			form.Controls.AddRange(new Control[] { lbl_Prompt, txt_Input, btn_OK, btn_Cancel });
			// Enter presses OK and Escape presses Cancel, and each button's DialogResult ends the
			// modal loop with that value.
			form.AcceptButton = btn_OK;
			form.CancelButton = btn_Cancel;

			InputBoxResult result = new InputBoxResult();
			result.ReturnCode = form.ShowDialog();
			// The text is read before Dispose, because the controls are released with the form.
			// Closing the window from the title bar gives Cancel, so Text is "" in that case too.
			result.Text = result.ReturnCode == DialogResult.OK ? txt_Input.Text : "";
			form.Dispose();
			return result;
		}
	}
}
