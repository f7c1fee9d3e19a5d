/*
 * Drives the client program end to end through RunningClient and, where a server is needed, a
 * RunningServer on loopback, then checks what shows in its chat log, nick list, toolbar and
 * settings files. Each test makes its server before its clients in nested using blocks, so the
 * clients are disposed first and the server's Dispose can wait for them to leave. Keys reach the
 * chat box either as posted window messages through the message loop or by calling its protected
 * OnKeyDown. One test acts as the server itself with a TcpListener, so it can feed the client
 * hand-cut frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DH_Client;
using Xunit;

public class ClientTests
{
	[Fact]
	public void StartWritesLangEnglish_SettingsKeepPlaceSizeNicknameAndHost()
	{
		// With the language file gone, starting the client writes it anew, which the first
		// assertion checks.
		File.Delete("langEnglish.xml");
		using (RunningClient first = new RunningClient("Ann"))
		{
			Assert.True(File.Exists("langEnglish.xml"));
			Assert.Equal("&File", first.Form.mi_File.Text);
			// Typed but never used to connect: the settings file read after the block shows that
			// disposing the form saves the box's text as Server_Hostname.
			first.Form.txt_server.Text = "dm.example";
		}
		Settings saved = (Settings)new ObjectXMLSerializer().Load(new Settings(), "settings.xml");
		Assert.Equal("dm.example", saved.Server_Hostname);

		saved.Nickname = "Bea";
		saved.Left = 40;
		saved.Width = 800;
		new ObjectXMLSerializer().Save(saved, "settings.xml");
		// The language file is XML, so the menu's access-key ampersand is stored as &amp;.
		// Replacing that text changes only the File menu's caption, which the next form must show
		// as "&Board".
		File.WriteAllText("langEnglish.xml", File.ReadAllText("langEnglish.xml").Replace(">&amp;File<", ">&amp;Board<"));
		// Made without RunningClient, so settings.xml is kept and the form starts from the edited
		// nickname, host, left edge and width.
		using (frmMain next = new frmMain())
		{
			Assert.Equal(new object[] { "Bea", "dm.example", 40, 800, "&Board" },
				new object[] { next.MyNickname, next.txt_server.Text, next.Left, next.Width, next.mi_File.Text });
		}
		// Deleted so that a later client writes a fresh English file and does not read the edited
		// one with its "&Board" caption.
		File.Delete("langEnglish.xml");
	}

	[Fact]
	public void ConnectShowsTheNickList_DisconnectEmptiesItAndResetsTheBoard()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient client = new RunningClient("Ann").Connect())
		{
			Assert.True(client.Sees("*** Successfully connected to 127.0.0.1"));
			Assert.Contains("Ann", client.Form.list_Nicknames.Items.Cast<object>());
			Assert.True(client.Form.toolBar1.Enabled);
			Whiteboard board = client.WB;

			// The Connect button toggles: pressed while connected, it disconnects and its caption
			// goes back to "Connect".
			client.Form.btn_connect.PerformClick();
			Assert.False(client.DH.IsConnected);
			Assert.Empty(client.Form.list_Nicknames.Items);
			// Disconnecting puts a new whiteboard in place, in Player paint mode, so the reference
			// taken before it still points at the old board.
			Assert.NotSame(board, client.WB);
			Assert.Equal((byte)PaintModes.Player, client.WB.Paint_Mode);
			Assert.True(client.Sees("*** Disconnected!"));
			Assert.Equal("Connect", client.Form.btn_connect.Text);
		}
	}

	[Fact]
	public void AHostWhereNoServerListensGivesCouldNotConnect()
	{
		// No RunningServer is made here, so nothing listens on loopback and the connect fails.
		using (RunningClient client = new RunningClient("Ann"))
		{
			client.Form.txt_server.Text = "127.0.0.1";
			client.Form.btn_connect.PerformClick();
			Assert.True(client.Sees("* Could not connect to Server!"));
			Assert.False(client.DH.IsConnected);
		}
	}

	[Fact]
	public void AServerOfAnotherVersionGivesAMessageAndTheClientDisconnects()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient client = new RunningClient("Ann"))
		{
			string caption = null;
			client.Form._ProductVersion = "0.0.1";
			// Armed before the click, so its timer is already ticking when the version mismatch
			// opens the modal box. The delegate records the box's caption and closes it; WaitFor
			// pumps messages, which lets the tick run.
			RunningClient.AnswerDialog(delegate (Form box) { caption = box.Text; box.Close(); });
			client.Form.txt_server.Text = "127.0.0.1";
			client.Form.btn_connect.PerformClick();
			Assert.True(RunningServer.WaitFor(() => caption != null));
			Assert.Equal("Error!", caption);
			Assert.False(client.DH.IsConnected);
		}
	}

	[Fact]
	public void ChatActionsWhispersJoinsQuitsAndATakenNickname()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient ann = new RunningClient("Ann").Connect())
		using (RunningClient bob = new RunningClient("Bob").Connect())
		{
			Assert.True(ann.Sees("* Joins: Bob"));
			ann.Type("hello");
			Assert.True(bob.Sees("<Ann> hello"));
			ann.Type("/me waves");
			Assert.True(bob.Sees("* Ann waves"));
			bob.Type("/w Ann psst");
			Assert.True(ann.Sees("*whipser from Bob*: psst"));
			Assert.True(bob.Sees("*whipser to Ann*: psst"));
			ann.Type("/help");
			Assert.True(ann.Sees("The following commands are available:"));
			// a line longer than the log keeps is let go when the next one comes
			bob.Type(new string('x', 20001));
			Assert.True(ann.Sees(new string('x', 20001)));
			bob.Type("after");
			Assert.True(ann.Sees("<Bob> after"));

			// A third client asks for the taken nickname Ann and is renamed Ann(2) by the server.
			// Renaming it to Cid is announced to Bob, and leaving the block disconnects it, so Bob
			// sees Cid quit.
			using (RunningClient twin = new RunningClient("Ann").Connect())
			{
				Assert.True(twin.Sees("*** Your Nick is already taken! You're now known as Ann(2)"));
				Assert.Equal("Ann(2)", twin.Form.MyNickname);
				twin.Form.ChangeNickName("Cid");
				Assert.True(bob.Sees("* Ann(2) is now known as Cid"));
			}
			Assert.True(bob.Sees("* Quit: Cid"));
		}
	}

	[Fact]
	public void TabCompletesNicknames_UpAndDownRecallEarlierLines()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient ann = new RunningClient("Annabel").Connect())
		{
			ann.Form.txt_chat_input.Text = "hi ann";
			// Puts the cursor at the end of "hi ann", so Tab completes the word before it. The
			// lower-case "ann" becomes the connected nickname "Annabel".
			ann.Form.txt_chat_input.SelectionStart = 6;
			PressTab(ann.Form.txt_chat_input);
			Assert.Equal("hi Annabel", ann.Form.txt_chat_input.Text);

			// Return stores each line in the box's history. Up steps back from the newest line and
			// Down steps forward: after "first" and "second", Up, Up, Down gives "second",
			// "first", "second".
			ChatInputWithHistory input = ann.Form.txt_chat_input;
			foreach (string line in new[] { "first", "second" })
			{
				input.Text = line;
				Key(input, Keys.Return);
			}
			input.Text = "";
			Key(input, Keys.Up);
			Assert.Equal("second", input.Text);
			Key(input, Keys.Up);
			Assert.Equal("first", input.Text);
			Key(input, Keys.Down);
			Assert.Equal("second", input.Text);
		}
	}

	/// <summary>Tab as Mono's X driver hands a key in: WM_KEYDOWN, then WM_CHAR, through the message loop.</summary>
	static void PressTab(Control control)
	{
		Type xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
		Type msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
		// PostMessage is internal to Mono's Windows Forms, so it is found by reflection with its
		// exact parameter types. Posting, rather than calling OnKeyDown as Key does, sends Tab
		// through the message loop the way a real key press comes.
		System.Reflection.MethodInfo post = xplatUI.GetMethod("PostMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static,
			null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
		post.Invoke(null, new object[] { control.Handle, Enum.ToObject(msg, 0x100), (IntPtr)Keys.Tab, IntPtr.Zero });
		post.Invoke(null, new object[] { control.Handle, Enum.ToObject(msg, 0x102), (IntPtr)'\t', IntPtr.Zero });
		// Dispatches both posted messages before the caller reads the text back.
		Application.DoEvents();
	}

	static void Key(Control control, Keys key)
	{
		// Raises KeyDown on the control straight away, with no message loop involved. This is
		// enough for Return, Up and Down.
		typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.Invoke(control, new object[] { new KeyEventArgs(key) });
	}

	[Fact]
	public void DiceResultsShowInEveryChat_HiddenRollsOnlyInTheRollers()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient ann = new RunningClient("Ann").Connect())
		using (RunningClient bob = new RunningClient("Bob").Connect())
		{
			ann.Type("/d10 3 +2");
			Assert.True(bob.Sees("# Ann rolls with 3 D10: "));
			// Three ten-sided dice plus 2: the groups are each die, their sum and the total. For
			// example, (4) (7) (1) gives "Result: 12 + 2 = 14".
			Match roll = Regex.Match(bob.Form.txt_chat_log.Text, @"D10: \((\d+)\) \((\d+)\) \((\d+)\) - Result: (\d+) \+ 2 = (\d+)");
			Assert.True(roll.Success);
			int sum = int.Parse(roll.Groups[1].Value) + int.Parse(roll.Groups[2].Value) + int.Parse(roll.Groups[3].Value);
			Assert.Equal(sum, int.Parse(roll.Groups[4].Value));
			Assert.Equal(sum + 2, int.Parse(roll.Groups[5].Value));

			// With no size after /d, the dice are D6.
			ann.Type("/d 2 -1");
			Assert.True(bob.Sees("# Ann rolls with 2 D6: "));
			Assert.Matches(@"Result: \d+ - 1 = ", bob.Form.txt_chat_log.Text);
			// Asking for 500 dice rolls 200.
			ann.Type("/d 500");
			Assert.True(bob.Sees("# Ann rolls with 200 D6"));

			ann.Type("/ds 4 5");
			Assert.True(bob.Sees("# Ann rolls against 5: "));

			// The hidden /hd20 roll shows in Ann's log only. The visible D4 roll after it proves
			// Bob's log is up to date, so the missing D20 was never sent to him, not merely late.
			ann.Type("/hd20 2");
			Assert.True(ann.Sees("# Ann rolls with 2 D20"));
			ann.Type("/d4 1");
			Assert.True(bob.Sees("# Ann rolls with 1 D4"));
			Assert.DoesNotContain("D20", bob.Form.txt_chat_log.Text);
		}
	}

	[Fact]
	public void RegisterAsGM_RightAndWrongPassword()
	{
		using (RunningServer server = new RunningServer())
		using (RunningClient ann = new RunningClient("Ann").Connect())
		using (RunningClient bob = new RunningClient("Bob").Connect())
		{
			// The handler opens a modal input box for the password; the answer is armed first so
			// the box gets "nope", and after it the server's password.
			RunningClient.AnswerInputBox("nope");
			ann.Handler("mi_RegisterGM_Click", EventArgs.Empty);
			Assert.True(ann.Sees("*** GM Password wrong!"));
			Assert.False(ann.DH.isGM);

			RunningClient.AnswerInputBox("defaultpass");
			ann.Handler("mi_RegisterGM_Click", EventArgs.Empty);
			Assert.True(ann.Sees("*** You are now a GameMaster!"));
			Assert.True(bob.Sees("*** Ann is now GameMaster!"));
			Assert.True(ann.DH.isGM);
			// Only the GM gets drawing tools such as the Line button.
			Assert.True(ann.Form.btn_Line.Enabled);
			Assert.False(bob.Form.btn_Line.Enabled);
		}
	}

	[Fact]
	public void AFrameSplitOverTwoReadsOrTwoInOneReadAreEachTaken()
	{
		// Port 0 takes a free port. The client's socket connects straight to it, skipping the
		// Connect button and the handshake, so each write goes directly to the client's read path.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		using (RunningClient client = new RunningClient("Ann"))
		{
			client.DH._Client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
			using (TcpClient server = listener.AcceptTcpClient())
			{
				NetworkStream stream = server.GetStream();
				byte[] split = ChatFrame("one split line");
				// Twelve bytes: the 8-byte length prefix, the type byte and three bytes after it.
				stream.Write(split, 0, 12);
				stream.Flush();
				// Waiting until the client holds those bytes in its cache makes the rest arrive in
				// a separate read.
				Assert.True(RunningServer.WaitFor(() => client.DH._Client.CacheByteBuffer.Length == 12));
				stream.Write(split, 12, split.Length - 12);
				Assert.True(client.Sees("one split line"));
				// a read that ends inside the length prefix
				split = ChatFrame("split in its length");
				stream.Write(split, 0, 4);
				stream.Flush();
				Assert.True(RunningServer.WaitFor(() => client.DH._Client.CacheByteBuffer.Length == 4));
				stream.Write(split, 4, split.Length - 4);
				Assert.True(client.Sees("split in its length"));

				byte[] first = ChatFrame("two");
				byte[] second = ChatFrame("three");
				byte[] joined = new byte[first.Length + second.Length];
				first.CopyTo(joined, 0);
				second.CopyTo(joined, first.Length);
				// Both frames go in one write, and the client must split them by their length
				// prefixes.
				stream.Write(joined, 0, joined.Length);
				Assert.True(client.Sees("three"));
				Assert.True(client.Sees("two"));

				// the first tenth of a large image shows as the image's progress
				byte[] image = new byte[1000];
				// The prefix says 1000 bytes and byte 8 is the WBImage type. Only 100 are sent, so
				// 100 of 1000 shows as 10%.
				BitConverter.GetBytes(1000L).CopyTo(image, 0);
				image[8] = (byte)NetMsg.WBImage;
				stream.Write(image, 0, 100);
				Assert.True(RunningServer.WaitFor(() => client.Form.lbl_ReceivingImage.Text == "Receiving image - 10%"));
			}
			// Leaving the inner block closes the server side of the socket.
			Assert.True(client.Sees("*** Disconnected!"));
		}
		listener.Stop();
	}

	static byte[] ChatFrame(string text)
	{
		// Built as RawClient.Frame builds one: a type byte, then the text. ReadAll returns the
		// whole frame, whose first 8 bytes give its full length.
		NetMsgObj_Send msg = new NetMsgObj_Send();
		msg.Write((byte)NetMsg.Chat);
		msg.Write(text);
		return msg.ReadAll();
	}
}
