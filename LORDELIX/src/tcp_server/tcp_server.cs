/*
 * Listens on one port and accepts connections into a fixed array of slots, whose size is
 * max_connections when start is called. A client's slot index is its id. Client reads and
 * disconnects are passed on as this server's events, and a disconnect frees the slot. A connection
 * that finds no free slot is accepted and closed at once. The accept path and the disconnect path
 * change clients, the connection count and ConnectionIDs under lock(this). Port, address and
 * max_connections must be set before start.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Collections;

namespace tcp_server
{
	public class tcp_server
	{
		public delegate void ReadEventHandler(object sender, TCPEventArgs e);
		public delegate void ConnectEventHandler(object sender, TCPEventArgs e);
		public delegate void DisconnectEventHandler(object sender, TCPEventArgs e);
		public event ReadEventHandler BeginRead;
		public event ConnectEventHandler BeginConnect;
		public event DisconnectEventHandler BeginDisconnect;

		Socket listener;
		/// <summary>
		/// Null until start runs, so Disconnect and the Write methods need start first.
		/// </summary>
		tcp_client[] clients;
        logging log = new logging();

        int mintPort = 0;
        IPAddress mIPAddress = IPAddress.Any;
        int mintMaxConn = 16;
        int mintBuffer = 1024;
        int mintConnections = 0;

        /// <summary>
        /// The ids of occupied slots, in the order they connected.
        /// </summary>
        ArrayList mConnectionIDs = new ArrayList();
		
        public ArrayList ConnectionIDs { get { return mConnectionIDs; } }

        // port = port to listen on...


        public tcp_server(int port)
        {
            mintPort = port;
        }

        public int port{
            get { return mintPort; }
            set{ mintPort = value; }
        }

        
        // max_connections = max connections server will accept	
        public int max_connections {
            get { return mintMaxConn; }
            set { mintMaxConn = value; }
	    }

        // currect_connections = the amount of connections the server currently has.
        public int currect_connections {
            get { return mintConnections; }
            set { mintConnections  = value; }
	    }


        // buffer = server buffer(for client recieve)
        public int buffer
		{
			get{ return mintBuffer; }
			set
			{
				mintBuffer = value;
				// Values below 1 are raised to 1; 0 becomes 1.
				if(mintBuffer < 1) mintBuffer = 1;
			}
		}

        public IPAddress ip_address
		{
			get { return mIPAddress; }
			set	
			{
				mIPAddress = value;
			}
		}

		public tcp_server()
		{

		}


        // start = tells the server to begin accepting connections
        public void start()
        {
            // A second start while the listener exists does nothing.
            if (mintPort < 1) throw new Exception("Invalid port.");
            if (listener != null) return;
            try
            {
                // init client object
                clients = new tcp_client[mintMaxConn];
                // init socket
                listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listener.Bind(new IPEndPoint(mIPAddress, mintPort));
                // The backlog of pending connections equals the slot count.
                listener.Listen(mintMaxConn);
                listener.BeginAccept(new AsyncCallback(this.BeginAccept), listener);
            }
            catch (Exception e)
            {
                log.error(this.GetType().ToString(), "start():", e);
                throw e;
            }
        }
          
        // stop = tells the server to stop accepting connections
		public void stop()
		{
            try
            {
				if(listener != null)
				{
					// Clients are dropped before the listener closes. Closing it ends the pending
					// accept, which lands in the ObjectDisposedException handler.
					Disconnect();
					listener.Close();
					listener = null;
				}
			}
            catch (Exception e)
            {
                log.error(this.GetType().ToString(), "stop():", e);
                throw e;
			}
		}


        // disconnect = used to disconnect a client (by ID)
		public void Disconnect(int socket_id)
		{
            try
            {
                if (socket_id < clients.Length)
				{
					if(clients[socket_id] != null)
					{
						if(clients[socket_id].Connected)
						{
                            Console.WriteLine("Client {0} in slot {1} disconnected.", clients[socket_id].RemoteEndPoint, socket_id);
							// The client raises BeginDisconnect, which reaches DisconnectSocket
							// below and frees the slot.
							clients[socket_id].DisconnectSocket();
						}
					}
				}
			}
            catch (Exception e)
            {
                log.error(this.GetType().ToString(), "Disconnect(int):", e);
                throw e;
			}
		}

        public void Disconnect()
		{
			// Every slot is tried; empty or unconnected slots are passed over.
			for(int x=0; x < clients.Length; x++)
			{
				Disconnect(x);
			}
		}

        private void disconnect_socket(Socket socket)
        {
            try
            {
				// Shutdown is used only on a connected socket.
				if(socket.Connected == false) return;
                //MSDN recommend way to close a socket
				socket.Shutdown(SocketShutdown.Both);
				Thread.Sleep(10);
				socket.Close();
            }
            catch (Exception e)
            {
                log.error(this.GetType().ToString(), "disconnect_socket(Socket):", e);
                throw e;
            }
        }

        // writes data to a connected client (amount of bytes)
        public void Write(int socket_id, string data)
        {
            try
            {
                // The send is skipped, with no error, when the slot is empty or not connected.
                if (socket_id < mintMaxConn)
                {
					if(clients[socket_id] != null)
					{
						if(clients[socket_id].Connected)
						{
                            clients[socket_id].Write(data);
						}
					}
				}
            }
            catch (Exception e)
            {
                log.error(this.GetType().ToString(), "Write(int,string):", e);
                throw e;
			}
		}

        public void Write(int socket_id, byte[] data)
        {
            try
            {
                if (socket_id < mintMaxConn)
                {
					if(clients[socket_id] != null)
					{
						if(clients[socket_id].Connected)
						{
                            clients[socket_id].Write(data);
						}
					}
				}
            }
            catch (Exception e)
            {
                log.error(this.GetType().ToString(), "Write(int,byte[]):", e);
                throw e;
			}
		}

		public void WriteLine(int socket_id, string data)
		{
			Write(socket_id, data + "\r\n");
		}
		
        private void BeginAccept(IAsyncResult ar)
        {
            Socket list = (Socket)ar.AsyncState;
            if (list == null || list.Handle.ToInt32() == -1) return;

            //if were here then it's ok to continue 
            try
            {
                // The lowest free slot wins, so ids are reused. Example: with slots 0 and 1 taken
                // and 2 free, the new client gets id 2.
                for (int x = 0; x < clients.Length; x++)
                {
                    //Search for an open array index for the user
                    if (clients[x] == null)
                    {
                        // EndAccept throws once stop() has closed the listener, so it comes before the count.
                        lock (this)//leaving clients and senders take the same lock
                        {
                            clients[x] = new tcp_client(list.EndAccept(ar), x);
                            mintConnections++;
                            //x is our index
                            mConnectionIDs.Add(x);
                        }

                        // Handlers are attached before StartReceive, and BeginConnect also runs
                        // before it, so a connect handler always sees the client before any of its
                        // reads.
                        clients[x].BeginRead += new tcp_client.ReadEventHandler(ReadSocket);
                        clients[x].BeginDisconnect += new tcp_client.DisconnectEventHandler(DisconnectSocket);

                        if (BeginConnect != null)
                        {
                            BeginConnect(clients[x], new TCPEventArgs(null,x, clients[x].RemoteEndPoint));
                        }
                        clients[x].StartReceive();
                        break;
                    }
                    else
                    {
                        // Only when the last slot is also taken (every slot is full) is the
                        // connection accepted and closed, so the peer sees an immediate close.
                        if (x == clients.Length - 1)
                        {
                            Socket temp = list.EndAccept(ar);
                            disconnect_socket(temp);
                        }
                    }
                }
                // Each callback issues the next accept, which keeps the listener accepting.
                list.BeginAccept(new AsyncCallback(BeginAccept), list);
            }
            catch (ObjectDisposedException)
            {
                // stop() closed the listener; Mono keeps its Handle, so the check above misses it.
            }
            catch (Exception e)
            {
                log.error(this.GetType().ToString(), "BeginAccept(IAsyncResult):", e);
                throw e;
            }
        }

        public void AddByteCache(int SocketID,byte[] _bytes)
        {
            // Replaces any earlier cache for that client. It takes effect on the next chunk
            // received.
            clients[SocketID].CacheByteBuffer = _bytes;
        }

		
        private void ReadSocket(object sender, TCPEventArgs e)
        {
            if (BeginRead != null)
            {
                // Raised again with the server as sender; the arguments are unchanged, so
                // socket_id tells which client sent the data.
                BeginRead(this, e);
            }
        }

        private void DisconnectSocket(object sender, TCPEventArgs e)
        {
            lock (this)
            {
                // The slot becomes free for the next accept, under the same lock the accept uses.
                clients[e.socket_id] = null;
                mintConnections--;

                mConnectionIDs.Remove(e.socket_id);
            }

            if (BeginDisconnect != null)
            {
                BeginDisconnect(this, e);
            }
        }
	}
}
