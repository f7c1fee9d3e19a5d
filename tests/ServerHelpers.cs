using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LORDELIX;
using Xunit;

// Both programs share TCP port 24291, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The server program as frmMain starts it: its window object, which listens at once.</summary>
public sealed class RunningServer : IDisposable
{
	public readonly frmMain Form;
	public readonly DH_main DH;

	public RunningServer()
	{
		File.Delete("server_settings.xml");
		Form = new frmMain();
		Assert.Contains("TCP Server Started.", Form.txtStatus.Text);
		// The image cache goes beside the tests, not beside the test host.
		App_Path.AppPath = Environment.CurrentDirectory;
		DH = (DH_main)Field(Form, "_DH");
	}

	public static object Field(object o, string name)
	{
		return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	/// <summary>Runs a form's event handler as a click on that control does.</summary>
	public static void Click(object form, string handler)
	{
		form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
			.Invoke(form, new object[] { null, EventArgs.Empty });
	}

	public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
	{
		DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
		while (!condition())
		{
			if (DateTime.Now > end) return false;
			Application.DoEvents();
			Thread.Sleep(10);
		}
		return true;
	}

	public void Dispose()
	{
		// The test's clients are closed by now; the server takes their leaving first.
		WaitFor(() => DH._Server.currect_connections == 0);
		DH.StopServer();
		Form.Dispose();
		File.Delete("server_settings.xml");
	}
}

/// <summary>A client as a raw socket on loopback, speaking NetMsgObj_Send frames.</summary>
public sealed class RawClient : IDisposable
{
	readonly TcpClient tcp = new TcpClient("127.0.0.1", 24291);
	readonly List<byte> buffer = new List<byte>();
	public int Id;
	public bool Closed;

	public static byte[] Frame(NetMsg type, params object[] fields)
	{
		NetMsgObj_Send msg = new NetMsgObj_Send();
		msg.Write((byte)type);
		foreach (object f in fields)
		{
			if (f is string) msg.Write((string)f);
			else if (f is int) msg.Write((int)f);
			else if (f is bool) msg.Write((bool)f);
			else if (f is byte) msg.Write((byte)f);
			else if (f is float) msg.Write((float)f);
			else msg.Write((byte[])f);
		}
		return msg.ReadAll();
	}

	public void Send(NetMsg type, params object[] fields) { SendRaw(Frame(type, fields)); }

	public void SendRaw(byte[] bytes) { tcp.GetStream().Write(bytes, 0, bytes.Length); }

	/// <summary>The next frame that arrives within the time, or null; its type byte is read off.</summary>
	public NetMsgObj_Read Next(out NetMsg type, int milliseconds = 5000)
	{
		type = 0;
		tcp.ReceiveTimeout = milliseconds;
		byte[] chunk = new byte[65536];
		while (buffer.Count < 8 || buffer.Count < BitConverter.ToInt64(buffer.ToArray(), 0))
		{
			int n;
			try { n = tcp.GetStream().Read(chunk, 0, chunk.Length); }
			catch (IOException) { return null; }
			if (n == 0) { Closed = true; return null; }
			for (int i = 0; i < n; i++) buffer.Add(chunk[i]);
		}
		int length = (int)BitConverter.ToInt64(buffer.ToArray(), 0);
		byte[] frame = buffer.GetRange(0, length).ToArray();
		buffer.RemoveRange(0, length);
		NetMsgObj_Read msg = new NetMsgObj_Read(frame);
		type = (NetMsg)msg.ReadByte();
		return msg;
	}

	/// <summary>Skips other frames until one of the type arrives; fails if none does.</summary>
	public NetMsgObj_Read Expect(NetMsg wanted)
	{
		NetMsg type;
		NetMsgObj_Read msg;
		do
		{
			msg = Next(out type);
			Assert.True(msg != null, "no " + wanted + " arrived");
		} while (type != wanted);
		return msg;
	}

	/// <summary>The types of all frames that arrive within the time.</summary>
	public List<NetMsg> Drain(int milliseconds = 400)
	{
		List<NetMsg> types = new List<NetMsg>();
		NetMsg type;
		while (Next(out type, milliseconds) != null) types.Add(type);
		return types;
	}

	/// <summary>
	/// The handshake a client makes: its version, then its nickname; keeps its id from the nick
	/// list and reads on to the last of what a newcomer is sent.
	/// </summary>
	public RawClient Join(string nick)
	{
		Send(NetMsg.Version, Application.ProductVersion);
		Expect(NetMsg.Version);
		Send(NetMsg.SendNickname, nick);
		NetMsgObj_Read list = Expect(NetMsg.Nicklist);
		int count = list.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			string name = list.ReadString();
			int id = list.ReadInt32();
			list.ReadBoolean();
			if (name.StartsWith(nick)) Id = id;
		}
		// The whiteboard's objects come last.
		int objects = Expect(NetMsg.NumberOfObjects).ReadInt32();
		NetMsg type;
		for (int i = 0; i < objects; i++) Next(out type);
		return this;
	}

	public bool IsClosed()
	{
		NetMsg type;
		while (Next(out type, 2000) != null) { }
		return Closed;
	}

	/// <summary>
	/// Leaves as a client program does, and waits for the server to close its side, so that the
	/// server takes one leaving client at a time.
	/// </summary>
	public void Dispose()
	{
		try
		{
			tcp.Client.Shutdown(SocketShutdown.Send);
			NetMsg type;
			while (Next(out type, 2000) != null) { }
		}
		catch (SocketException) { }
		tcp.Close();
		Thread.Sleep(50);
	}
}
