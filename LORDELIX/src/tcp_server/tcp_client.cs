/*
 * Serves one accepted socket. After StartReceive, each chunk that arrives is joined after any
 * cached bytes and raised as BeginRead. The next receive is issued only after the handlers return.
 * A zero-byte read or an error calls DisconnectSocket, which closes the socket and raises
 * BeginDisconnect. Sends are synchronous and are skipped when the socket is not connected.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;

namespace tcp_server
{
	public class tcp_client
	{		
		public delegate void ReadEventHandler(object sender, TCPEventArgs e);
		public delegate void DisconnectEventHandler(object sender, TCPEventArgs e);
		public event ReadEventHandler BeginRead;
		public event DisconnectEventHandler BeginDisconnect;
		
		private Socket msockClient;
		/// <summary>
		/// Read only in the constructor, so setting buffer afterwards does not resize the receive
		/// buffer.
		/// </summary>
		private int mintBuffer = 4096;
		private int mintID = 0;
        /// <summary>
        /// Set by tcp_server.AddByteCache. It is placed before the next chunk received and then
        /// emptied, which lets a handler hand back the tail of a message that is not yet complete.
        /// </summary>
        public byte[] CacheByteBuffer = new byte[0];
        logging log = new logging();
		private byte[] mbytBuffer;
		/// <summary>
		/// Emptied after every BeginRead, so each event carries only the cache and one chunk.
		/// </summary>
		private byte[] mbytMessage = new byte[0];
		// Kept from the start: Mono asks the socket each time, which fails once the peer has reset it.
		private System.Net.EndPoint mRemoteEndPoint;

		public int id
		{
			get{ return mintID; }
		}

		public int buffer
		{
			get{ return mintBuffer; }
            set { mintBuffer = value; }
		}

		public bool Connected
		{
			get
			{
				if(msockClient == null)
					return false;
				else
					return msockClient.Connected;
			}
		}

		public System.Net.EndPoint RemoteEndPoint
		{
			get
			{
				return mRemoteEndPoint;
			}
		}

		public tcp_client(Socket client,int id)
		{
			msockClient = client;
			mintID = id;
			mRemoteEndPoint = client.RemoteEndPoint;

			mbytBuffer = new byte[mintBuffer];
		}

		// Called once BeginRead has a handler: bytes read before that would be lost.
		public void StartReceive()
		{
			msockClient.BeginReceive(mbytBuffer, 0, mbytBuffer.Length, SocketFlags.None, new AsyncCallback(this.BeginReceive), msockClient);
		}

		public void Write(string value)
		{
            try
            {
				if(msockClient != null)
				{
					if(msockClient.Connected)
					{
						// Encoding.ASCII turns each non-ASCII character into '?'.
						byte[] data = Encoding.ASCII.GetBytes(value.ToCharArray());
						msockClient.Send(data,data.Length,SocketFlags.None);
					}
				}
			}
			catch(Exception e)
			{
				log.error(this.GetType().ToString(), "Write(string):",e);
                throw e;
			}
		}
		
		public void Write(byte[] byte_data)
		{
            try
            {
				if(msockClient != null)
				{
					if(msockClient.Connected == true)
					{
						msockClient.Send(byte_data,byte_data.Length,SocketFlags.None);
					}
				}
			}
			catch(Exception e)
			{
				log.error(this.GetType().ToString(), "Write(byte[]):", e);
				throw e;
            }
		}

		public void WriteLine(string value)
		{
			Write(value + "\r\n");
		}

		public void DisconnectSocket()
		{
			if(msockClient == null)
				return;
			
			// The arguments are built before the id is reset, so disconnect handlers still get the
			// original slot id.
			TCPEventArgs tcpe = new TCPEventArgs(null,mintID,mRemoteEndPoint);
			try
			{
				// A negative id makes any receive callback still pending return at once instead of
				// reading a closed socket.
				mintID = -1;
				if(msockClient.Connected)
				{
					//MSDN Website recommended way to close a socket
					msockClient.Shutdown(SocketShutdown.Both);
					Thread.Sleep(10);
				}
				msockClient.Close();
				msockClient = null;
			}
			catch(Exception e)
			{
                log.error(this.GetType().ToString(), "DisconnectSocket():", e);
                throw e;
			}

			// Raised only when the close succeeded; if it threw, the exception leaves before this
			// point.
			if( BeginDisconnect != null )
			{
					BeginDisconnect(this, tcpe);
			}
		}
		
		private void BeginReceive(IAsyncResult ar)
		{
			// x records the last step reached, and the error log shows it.
			int x = 0;
			try
			{
				Socket sock = (Socket)ar.AsyncState;
				if(mintID < 0) return;
				// A return of 0 means the peer closed the connection in an orderly way.
				int bytes = sock.EndReceive(ar);//returns # of bytes, or 0
				if(bytes > 0)
				{
                    x = 0;
                    if (CacheByteBuffer.Length > 0)
                    {
                        //if we have stuff in our cache let's add it
						x=100;
                        // Example: 5 cached bytes and a 10-byte chunk give a 15-byte message, with
                        // the cached bytes first.
                        byte[] array = new byte[mbytMessage.Length + bytes + CacheByteBuffer.Length];
						x=200;
                        Array.Copy(CacheByteBuffer, array, CacheByteBuffer.Length);
						x=300;
                        Array.Copy(mbytMessage, 0, array, CacheByteBuffer.Length, mbytMessage.Length);
						x=400;
                        Array.Copy(mbytBuffer, 0, array, mbytMessage.Length + CacheByteBuffer.Length, bytes);
						x=500;
                        mbytMessage = new byte[array.Length];
						x=600;
                        Array.Copy(array, mbytMessage, array.Length);
						x=700;
                        CacheByteBuffer = new byte[0];
                    }
                    else
                    {
						x=800;
                        byte[] array = new byte[mbytMessage.Length + bytes];
						x=900;
                        Array.Copy(mbytMessage, array, mbytMessage.Length);
						x=1000;
                        Array.Copy(mbytBuffer, 0, array, mbytMessage.Length, bytes);
						x=1100;
                        mbytMessage = new byte[array.Length];
						x=1200;
                        Array.Copy(array, mbytMessage, array.Length);
                    }


					// Handlers run on this callback thread before the next receive is issued. A
					// slow handler delays reading, and a handler that calls AddByteCache affects
					// the very next chunk.
					if(BeginRead != null)
						BeginRead(this, new TCPEventArgs(mbytMessage,mintID,sock.RemoteEndPoint));
					mbytMessage = new byte[0];
					// The receive is issued again only while the socket reports connected.
					// Otherwise no further reads occur.
					if(sock.Connected == true)
						sock.BeginReceive(mbytBuffer, 0, mbytBuffer.Length, SocketFlags.None, new AsyncCallback(this.BeginReceive), sock);
				}
				else
				{
					DisconnectSocket();
				}
			}
			catch(SocketException se)
			{
				// A reset by the peer counts as a normal disconnect and is not logged.
				if(se.NativeErrorCode == (int)SocketError.ConnectionReset)
					DisconnectSocket();
				else
				{
                    log.error(this.GetType().ToString(), "BeginReceive(IAsyncResult) "+x.ToString()+":", se);
                    DisconnectSocket();
				}
			}
			catch(Exception e)//a handler's error, or the socket closed meanwhile: no exception may leave the callback
			{
				log.error(this.GetType().ToString(), "BeginReceive(IAsyncResult) "+x.ToString()+":", e);
				DisconnectSocket();
			}
		}
	}
}
