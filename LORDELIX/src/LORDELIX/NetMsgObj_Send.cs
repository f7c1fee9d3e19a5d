using System.IO;

namespace LORDELIX
{
    public class NetMsgObj_Send
    {
        private MemoryStream _ms;
        private BinaryWriter _bw;

        //These are the Constructor's

        public NetMsgObj_Send()
        {
            _ms = new MemoryStream();
            _bw = new BinaryWriter(_ms);
        }

        //This puts all the bytes from our NetMsgObj_Send into 1 byte Array
        //And returns the length as it's first part
        public byte[] ReadAll()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // Length is a long, so the prefix takes 8 bytes, and the +8 counts those bytes too: a
            // 12 byte body gives a prefix of 20 and a 20 byte array.
            bw.Write(_ms.Length + 8);
            _ms.WriteTo(ms);

            return ms.ToArray();
        }

        //Functions to write data into our _ms MemoryStreamer

        public void Write( string data)
        {
            // A null string writes nothing at all, not even an empty length.
            if (data != null)
            {
                _bw.Write(data);
            }
        }
        public void Write( byte[] data)
        {
            // Array length goes first as a 4 byte int.
            _bw.Write(data.Length);
            _bw.Write(data);
        }
        public void Write( int data)
        {
            _bw.Write(data);
        }
        public void Write( char data)
        {
            _bw.Write(data);
        }
        public void Write( byte data)
        {
            _bw.Write(data);
        }
        public void Write( bool data)
        {
            _bw.Write(data);
        }
        public void Write( float data)
        {
            _bw.Write(data);
        }
    }
}
