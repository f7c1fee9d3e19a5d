using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DH_Client;
using Xunit;

/// <summary>The client program as frmMain starts it, its window shown, under a nickname of the test's.</summary>
public sealed class RunningClient : IDisposable
{
	public readonly frmMain Form;

	public RunningClient(string nick)
	{
		File.Delete("settings.xml");
		Form = new frmMain();
		// The image cache goes beside the tests, not beside the test host.
		App_Path.AppPath = Environment.CurrentDirectory;
		Form.ChangeNickName(nick);
		Form.Show();
	}

	public DH_Client_Main DH { get { return Form._DH_Client; } }
	public Whiteboard WB { get { return Form._WB; } }

	/// <summary>Connects as the Connect button does, and waits for the nick list.</summary>
	public RunningClient Connect()
	{
		Form.txt_server.Text = "127.0.0.1";
		Form.btn_connect.PerformClick();
		Assert.True(RunningServer.WaitFor(() => DH.UserIDs.ContainsKey(Form.MyNickname)), "not connected");
		return this;
	}

	/// <summary>File > Register as GM with the server's password.</summary>
	public RunningClient BecomeGM()
	{
		AnswerInputBox("defaultpass");
		Handler("mi_RegisterGM_Click", EventArgs.Empty);
		Assert.True(RunningServer.WaitFor(() => DH.isGM), "not GM: " + Form.txt_chat_log.Text);
		return this;
	}

	/// <summary>Types a line into the chat box and presses Enter.</summary>
	public void Type(string line)
	{
		Form.txt_chat_input.Text = line;
		Handler("txt_chat_input_KeyPress", new KeyPressEventArgs('\r'));
	}

	public bool Sees(string text)
	{
		return RunningServer.WaitFor(() => Form.txt_chat_log.Text.Contains(text));
	}

	/// <summary>Runs one of frmMain's private event handlers, as the control it is wired to does.</summary>
	public void Handler(string name, EventArgs e)
	{
		typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { null, e });
	}

	/// <summary>A mouse button pressed, and let go, at x,y on the board.</summary>
	public void Click(MouseButtons button, int x, int y)
	{
		// a click on a window brings it to the front
		Form.Activate();
		Handler("pictureBox1_MouseDown", new MouseEventArgs(button, 1, x, y, 0));
		Handler("pictureBox1_MouseUp", new MouseEventArgs(button, 1, x, y, 0));
	}

	/// <summary>A left drag on the board from one point to another.</summary>
	public void Drag(int x1, int y1, int x2, int y2)
	{
		Form.Activate();
		Handler("pictureBox1_MouseDown", new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
		Handler("pictureBox1_MouseMove", new MouseEventArgs(MouseButtons.Left, 0, (x1 + x2) / 2, (y1 + y2) / 2, 0));
		Handler("pictureBox1_MouseMove", new MouseEventArgs(MouseButtons.Left, 0, x2, y2, 0));
		Handler("pictureBox1_MouseUp", new MouseEventArgs(MouseButtons.Left, 1, x2, y2, 0));
	}

	/// <summary>Picks a tool of the toolbar (0 select, 1 line, ... 9 NPC, 10 player).</summary>
	public void Tool(int index)
	{
		ToolBarButton button = Form.toolBar1.Buttons[index];
		typeof(frmMain).GetMethod("toolBar1_ButtonClick", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(Form, new object[] { null, new ToolBarButtonClickEventArgs(button) });
	}

	/// <summary>The board's objects of one type.</summary>
	public ArrayList Objects(Type type)
	{
		ArrayList found = new ArrayList();
		foreach (int key in WB.WB_Objects_Indices)
			if (WB.WB_Objects[key].GetType() == type) found.Add(WB.WB_Objects[key]);
		return found;
	}

	/// <summary>Answers the next modal dialog (an input box, a message box) when it opens.</summary>
	public static void AnswerDialog(Action<System.Windows.Forms.Form> answer)
	{
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 50;
		timer.Tick += delegate
		{
			foreach (System.Windows.Forms.Form f in new ArrayList(Application.OpenForms))
			{
				if (f.Modal)
				{
					timer.Dispose();
					answer(f);
					return;
				}
			}
		};
		timer.Start();
	}

	/// <summary>Types the text into the next input box and presses OK.</summary>
	public static void AnswerInputBox(string text)
	{
		AnswerDialog(delegate (System.Windows.Forms.Form f)
		{
			foreach (Control c in f.Controls)
				if (c is TextBox) c.Text = text;
			f.DialogResult = DialogResult.OK;
		});
	}

	/// <summary>Types a path into the next file dialog and presses its Save or Open button.</summary>
	public static void AnswerFileDialog(string path)
	{
		AnswerDialog(delegate (System.Windows.Forms.Form f)
		{
			foreach (Control c in f.Controls)
				if (c is ComboBox && !c.Text.Contains("(*.")) c.Text = path;
			foreach (Control c in f.Controls)
				if (c is Button && (c.Text == "Save" || c.Text == "Open")) ((Button)c).PerformClick();
		});
	}

	/// <summary>The board painted as the program paints it, read back as a bitmap.</summary>
	public System.Drawing.Bitmap Paint()
	{
		System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(1400, 1050);
		using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
		{
			// DoPaint leaves out a paint that comes within 30 ms of the last one, and paints 30 ms
			// later instead
			Assert.True(RunningServer.WaitFor(() => { Thread.Sleep(100); return WB.DoPaint(g); }));
		}
		return bitmap;
	}

	public void Dispose()
	{
		if (DH.IsConnected)
			Form.btn_connect.PerformClick();
		Form.Dispose();
		// the server takes one leaving client at a time
		Thread.Sleep(50);
	}
}
