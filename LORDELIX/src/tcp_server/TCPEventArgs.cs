using System;
using System.Net.Sockets;

namespace tcp_server
{
	public class TCPEventArgs : EventArgs
	{
		private byte[] mstrData;
		private System.Net.EndPoint m_EndPoint;
		private int mintSocket = 0;

		public byte[] message
		{
			get{ return mstrData; }
		}

		public int socket_id
		{
			get{ return mintSocket; }
		}

		public System.Net.EndPoint endpoint
		{
			get { return m_EndPoint; }
		}

		public TCPEventArgs(byte[] message_data,int socket_id, System.Net.EndPoint endpoint)
		{
			mstrData = message_data;
			mintSocket = socket_id;
			m_EndPoint = endpoint;
		}
	}
}
