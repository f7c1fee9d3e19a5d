/*
 * Carries what read, connect and disconnect handlers need: the received bytes (null for connect
 * and disconnect), the client's slot id and its remote endpoint.
 */
using System;
using System.Net.Sockets;

namespace tcp_server
{
	public class TCPEventArgs : EventArgs
	{
		private byte[] mbytData;
		private System.Net.EndPoint m_EndPoint;
		private int mintSocket = 0;

		public byte[] message
		{
			get{ return mbytData; }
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
			mbytData = message_data;
			mintSocket = socket_id;
			m_EndPoint = endpoint;
		}
	}
}
