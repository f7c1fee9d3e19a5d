using System;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace tcp_client
{
	/// <summary>
	/// The client's connection to the server. Its events run on the main form's thread, since
	/// every handler touches controls.
	/// </summary>
	public class ClientSocket
	{
		public event EventHandler DataArrival;
		public event EventHandler ConnectSuccess;
		public event EventHandler Closed;

		/// <summary>
		/// An incomplete message kept by PreProcessMsg; it goes in front of the next bytes that arrive.
		/// </summary>
		public byte[] CacheByteBuffer = new byte[0];

		private DH_Client.DH_Client_Main _main;
		private Socket _socket;
		private string _host = "";
		private byte[] _buffer = new byte[4096];
		private byte[] _arrived = new byte[0];

		public ClientSocket(DH_Client.DH_Client_Main main)
		{
			_main = main;
		}

		public bool Connected
		{
			get { return _socket != null && _socket.Connected; }
		}

		public string RemoteHost
		{
			get { return _host; }
		}

		public byte[] GetArrivedData()
		{
			return _arrived;
		}

		public void Connect(string host, int port)
		{
			_host = host;
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				_socket.BeginConnect(host, port, new AsyncCallback(OnConnect), _socket);
			}
			catch (SocketException)
			{
				CouldNotConnect();
			}
		}

		private void OnConnect(IAsyncResult ar)
		{
			Socket socket = (Socket)ar.AsyncState;
			try
			{
				socket.EndConnect(ar);
			}
			catch (Exception)
			{
				OnFormThread(new MethodInvoker(CouldNotConnect));
				return;
			}
			OnFormThread(new MethodInvoker(RaiseConnectSuccess));
			Receive(socket);
		}

		private void CouldNotConnect()
		{
			_socket = null;
			_main.AddChatMsg(_main._main_frm._L._LS.Read("str_CouldNotConnect"));
		}

		private void RaiseConnectSuccess()
		{
			if (ConnectSuccess != null)
				ConnectSuccess(this, EventArgs.Empty);
		}

		private void Receive(Socket socket)
		{
			try
			{
				socket.BeginReceive(_buffer, 0, _buffer.Length, SocketFlags.None, new AsyncCallback(OnReceive), socket);
			}
			catch (Exception)
			{
				ClosedByServer(socket);
			}
		}

		private void OnReceive(IAsyncResult ar)
		{
			Socket socket = (Socket)ar.AsyncState;
			int bytes;
			try
			{
				bytes = socket.EndReceive(ar);
			}
			catch (Exception)
			{
				bytes = 0;
			}
			if (bytes <= 0)
			{
				ClosedByServer(socket);
				return;
			}

			byte[] arrived = new byte[CacheByteBuffer.Length + bytes];
			Array.Copy(CacheByteBuffer, arrived, CacheByteBuffer.Length);
			Array.Copy(_buffer, 0, arrived, CacheByteBuffer.Length, bytes);
			CacheByteBuffer = new byte[0];
			_arrived = arrived;
			OnFormThread(new MethodInvoker(RaiseDataArrival));

			if (socket == _socket)
				Receive(socket);
		}

		private void RaiseDataArrival()
		{
			if (DataArrival != null)
				DataArrival(this, EventArgs.Empty);
		}

		private void ClosedByServer(Socket socket)
		{
			OnFormThread(delegate
			{
				if (socket == _socket)
					Close(true);
			});
		}

		/// <summary>
		/// Waits until the form has run the call, so that messages are taken in the order they
		/// came; not once the form is closed.
		/// </summary>
		private void OnFormThread(MethodInvoker call)
		{
			Form form = _main._main_frm;
			try
			{
				IAsyncResult result = form.BeginInvoke(call);
				while (!result.AsyncWaitHandle.WaitOne(100))
				{
					if (form.IsDisposed)
						return;
				}
				form.EndInvoke(result);
			}
			catch (Exception e)
			{
				_main.log.error(this.GetType().ToString(), "OnFormThread(MethodInvoker):", e);
			}
		}

		public void SendText(string text)
		{
			SendData(Encoding.ASCII.GetBytes(text));
		}

		public void SendData(byte[] data)
		{
			_socket.Send(data, data.Length, SocketFlags.None);
		}

		public void Close()
		{
			Close(false);
		}

		/// <summary>
		/// Ends the connection; with raiseClosed the Closed event runs. A socket that is not open
		/// is left as it is.
		/// </summary>
		public void Close(bool raiseClosed)
		{
			Socket socket = _socket;
			if (socket == null)
				return;
			_socket = null;
			try
			{
				socket.Shutdown(SocketShutdown.Both);
			}
			catch (SocketException)
			{
			}
			socket.Close();
			if (raiseClosed && Closed != null)
				Closed(this, EventArgs.Empty);
		}
	}
}
