/*
 * Wraps one received buffer for reading. The constructor reads the 8-byte length that
 * NetMsgObj_Send.ReadAll puts first, a count that includes those 8 bytes, and compares it with the
 * buffer size. The typed reads then take the payload in the order the sender wrote it.
 */
using System.IO;

namespace LORDELIX
{
    public class NetMsgObj_Read
    {
        private MemoryStream _ms;
        private BinaryReader _br;

        public long length;
        public bool NotComplete = false;
        public bool TooLong = false;

        public NetMsgObj_Read(byte[] _byte)
        {
            _ms = new MemoryStream(_byte,false);
            _br = new BinaryReader(_ms);
            //THIS IS WHERE THE MEAT IS!
            if (_byte.Length < 8)//the length itself is still on its way
            {
                // length stays 0 and nothing has been read, so the caller should wait for more
                // bytes before using this object.
                NotComplete = true;
                return;
            }
            // Example: a 20-byte payload arrives as 28 bytes with prefix 28, so both flags stay
            // false. A 20-byte buffer gives NotComplete only. A 40-byte buffer gives NotComplete
            // and TooLong, meaning bytes of a further message follow.
            long lastlength = _br.ReadInt64();
            if (_byte.Length != lastlength)
            {
                NotComplete = true;
            }
            if (_byte.Length > lastlength)
            {
                TooLong = true;
            }
            length = lastlength;
            
        }


        public string ReadString()
        {
            return _br.ReadString();
        }

        public int ReadInt32()
        {
            return _br.ReadInt32();
        }

        public byte ReadByte()
        {
            return _br.ReadByte();
        }

        public byte[] ReadByteArray()
        {
            // Matches NetMsgObj_Send.Write(byte[]), which writes an Int32 count and then the
            // bytes. A count of 100 with 30 bytes left returns those 30.
            int length = _br.ReadInt32();
            long remaining = _ms.Length - _ms.Position;
            if (length > remaining)
            {
                length = (int)remaining;
            }
            return _br.ReadBytes(length);
        }

        public char ReadChar()
        {
            return _br.ReadChar();
        }

        public bool ReadBoolean()
        {
            return _br.ReadBoolean();
        }

        public float ReadFloat()
        {
            return _br.ReadSingle();
        }

        public byte[] ReadAll()
        {
            // Returns the whole buffer, length prefix included, whatever has already been read.
            return _ms.ToArray();
        }

    }
}
