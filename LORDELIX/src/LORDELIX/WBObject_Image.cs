/*
 * Holds a whiteboard picture as BZip2-compressed file bytes and mirrors it, decompressed, into a
 * cache folder. The cache file is named by the MD5 of the image bytes plus an extension chosen
 * from the image format. Each constructor fills the compressed bytes and the format GUID first,
 * then calls SaveImageToCache, which writes the cache file if it is absent and loads the drawable
 * bitmap from it. GetSendMsg carries only the hash and placement, matching the constructor that
 * takes the bytes from a local file plus a message. GetSendMsgComplete also carries the compressed
 * bytes, matching the constructor that reads everything from the message.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;

using ICSharpCode.SharpZipLib.BZip2;



namespace LORDELIX
{
	/// <summary>
	/// Summary description for WBObject_Image.
	/// </summary>
	/// 
	[Serializable]
	public class WBObject_Image : LORDELIX.WBObject
	{
		/// <summary>
		/// Decoded copy loaded from the cache file; released in Dispose.
		/// </summary>
		public System.Drawing.Bitmap	_image;
		/// <summary>
		/// Holds the BZip2-compressed file bytes, not the raw image; every reader goes through
		/// ToArray, so its Position does not matter.
		/// </summary>
		public System.IO.MemoryStream	BildDatei;
		public int		_X;
		public int		_Y;
		public int		width;
		public int		height;
		public bool		TransparentBackground;
		/// <summary>
		/// GUID of the ImageFormat as 16 bytes; it decides the cache file extension, so it must be
		/// set before SaveImageToCache runs.
		/// </summary>
		public byte[]	ImgFormatGuid;

		/// <summary>
		/// Cache name of 32 hex digits plus extension, filled lazily by whichever of
		/// GetHashFromImage or SaveImageToCache runs first.
		/// </summary>
		public string	hash = null;

		public WBObject_Image(int x, int y, string Filename, ImageFormat _ImgFormat)
		{
			_X = x;
			_Y = y;

			// Must come before SaveImageToCache, which derives the file extension from this GUID.
			ImgFormatGuid = _ImgFormat.Guid.ToByteArray();
            FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read);
            byte[] bytes = ReadAllData(fs);
            // Compressed at once; SaveImageToCache decompresses it again to hash the bytes and
            // write the cache file.
            BildDatei = CompressMemorystream(new MemoryStream(bytes));

			SaveImageToCache();
			
			// The size comes from the bitmap that SaveImageToCache loaded, so these lines must
			// follow that call.
			width = _image.Width;
			height = _image.Height;
		}
		public override void Dispose()
		{
			_image.Dispose();
			base.Dispose ();
		}



		public WBObject_Image(NetMsgObj_Read _msg)
		{
			// The received bytes are already compressed, because GetSendMsgComplete writes
			// BildDatei as is, so they are stored without recompressing; Position stays at the
			// end, which is harmless because readers use ToArray.
			MemoryStream ms = new MemoryStream();
			byte[] temp = _msg.ReadByteArray();
			ms.Write( temp,0,temp.Length );

			BildDatei = ms;
			// Reads in the exact order GetSendMsgComplete writes: width, height, OffsetX, OffsetY,
			// _X, _Y, transparency, format GUID.
			width = _msg.ReadInt32();
			height = _msg.ReadInt32();
			OffsetX = _msg.ReadInt32();
			OffsetY = _msg.ReadInt32();
			_X = _msg.ReadInt32();
			_Y = _msg.ReadInt32();
			TransparentBackground = _msg.ReadBoolean();
			ImgFormatGuid = _msg.ReadByteArray();

			SaveImageToCache();
		}

		/// <summary>
		/// Takes the image bytes from a local file and the placement from the message, in
		/// GetSendMsg's order after the hash string (_X and _Y first, size last). The hash string
		/// is not read here; SaveImageToCache recomputes it from the file.
		/// </summary>
		public WBObject_Image(NetMsgObj_Read _msg, string filename)  //Schritt 3
		{
			FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
			byte[] bytes = ReadAllData(fs);
			BildDatei = CompressMemorystream(new MemoryStream(bytes));

			_X = _msg.ReadInt32();
			_Y = _msg.ReadInt32();
			OffsetX = _msg.ReadInt32();
			OffsetY = _msg.ReadInt32();
			width = _msg.ReadInt32();
			height = _msg.ReadInt32();
			TransparentBackground = _msg.ReadBoolean();
			ImgFormatGuid = _msg.ReadByteArray();

			SaveImageToCache();

		}
		/// <summary>
		/// Sends the cache name instead of the pixels; the reading side must match the (message,
		/// filename) constructor's field order.
		/// </summary>
		public override NetMsgObj_Send GetSendMsg(int index)
		{
			NetMsgObj_Send msg = new NetMsgObj_Send();
			msg.Write((byte)NetMsg.WBImageInfo);
			msg.Write(index);
			msg.Write(GetHashFromImage());
			msg.Write(_X);
			msg.Write(_Y);
			msg.Write(OffsetX);
			msg.Write(OffsetY);
			msg.Write(width);
			msg.Write(height);
			msg.Write(TransparentBackground);
			msg.Write(ImgFormatGuid);

			return msg;
		}
        public NetMsgObj_Send GetSendMsgComplete(int index)
        {
            //0 = Identier
            //1-4 = index
            //5-8  = Länge des bytearrays
            //9 - n entsprechendes bytearray
            //n+1 - n+4 = Bildbreite
            //n+5 - n+8 = Bildhöhe
            //n+9 - n+12 = OffsetX
            //n+13 - n+16 = OffsetY
            //n+17 - n+20 = Bild X
            //n+21 - n+24 = Bild Y
            //n+25 = BackGroundTransparent
            //n+26 - n+34 ImageFormat
            NetMsgObj_Send msg = new NetMsgObj_Send();
            // Field order differs from GetSendMsg, with size before position, and must match the
            // single-message constructor.
            msg.Write((byte)NetMsg.WBImage);
            msg.Write(index);
            msg.Write(BildDatei.ToArray());
            msg.Write(width);
            msg.Write(height);
            msg.Write(OffsetX);
            msg.Write(OffsetY);
            msg.Write(_X);
            msg.Write(_Y);
            msg.Write(TransparentBackground);
            msg.Write(ImgFormatGuid);

            return msg;
        }
		public override void CalculateBorders()
		{
			// The box spans from the top-left corner by the stored size, e.g. _X=10 and width=50
			// give _Left 10 and _Right 60.
			_Top = _Y;
			_Left = _X;
			_Right = _X + width;
			_Bottom = _Y + height;
		}
        public bool isPosOverResizeThing(int x, int y)
        {
            // True inside a 16-pixel handle at the bottom-right corner after removing the view
            // offset. Bounds are exclusive and come from CalculateBorders, which must run first.
            // Example: _Right=100 and OffsetX=5 accept x from 90 to 104.
            return((x-OffsetX)>(_Right-16) && (x-OffsetX)<(_Right) && (y-OffsetY)>(_Bottom-16) && (y-OffsetY)<_Bottom);
        }
		
		private string GetHashFromImage()
		{
			// Computed once and then reused; the result is the same name SaveImageToCache derives.
			if(hash==null)
			{
					MD5 md5 = new MD5CryptoServiceProvider();
					// Hashes the decompressed bytes, so the name follows the cache file's content.
					byte[] b = md5.ComputeHash(DecompressMemoryStream(BildDatei).ToArray());
					string result = "";
					// Each MD5 byte becomes two lowercase hex digits, e.g. 10 gives "a" and then
					// "0a", so 16 bytes give 32 characters.
					for (int i=0; i < b.Length; i++)
						result += System.Convert.ToString(b[i], 16).PadLeft(2, '0');

					string fe = "";
					// Formats other than BMP, GIF, JPEG and PNG leave the extension empty.
					ImageFormat format = new ImageFormat(new Guid(this.ImgFormatGuid));
					if (format.Equals(ImageFormat.Bmp)) 			{ fe = ".bmp";    }
					else if (format.Equals(ImageFormat.Gif)) 		{ fe = ".gif";    }
					else if (format.Equals(ImageFormat.Jpeg)) 		{ fe = ".jpg";    }
					else if (format.Equals(ImageFormat.Png)) 		{ fe = ".png";    }

					hash = result.PadLeft(32, '0')+fe;
			}
			return hash;	//32 mit nullen auffüllen, da dies die standard länge eines hash werts ist
		}
		private void SaveImageToCache()
		{
			// The cache folder sits under the application path and is created on first use.
			if (!Directory.Exists(App_Path.AppPath+"\\cache"))
			{
				Directory.CreateDirectory(App_Path.AppPath+"\\cache");
			}
				
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] b = md5.ComputeHash(DecompressMemoryStream(BildDatei).ToArray());
			string result = "";
			int i;
			for (i=0; i < b.Length; i++)
				result += System.Convert.ToString(b[i], 16).PadLeft(2, '0');

			string fe = "";
			ImageFormat format = new ImageFormat(new Guid(this.ImgFormatGuid));
			if (format.Equals(ImageFormat.Bmp)) 			{ fe = ".bmp";    }
			else if (format.Equals(ImageFormat.Gif)) 		{ fe = ".gif";    }
			else if (format.Equals(ImageFormat.Jpeg)) 		{ fe = ".jpg";    }
			else if (format.Equals(ImageFormat.Png)) 		{ fe = ".png";    }

			// Fills hash only if GetHashFromImage has not already done so; both produce the same
			// string.
			if(this.hash==null)
			{
				hash = result.PadLeft(32, '0')+fe;
			}
			
				
			// An existing file with this name is reused and not rewritten, since the name already
			// encodes the content hash.
			if(!File.Exists(App_Path.AppPath+"\\cache\\"+result.PadLeft(32, '0')+fe))
			{
				FileStream fs = new FileStream(App_Path.AppPath+"\\cache\\"+result.PadLeft(32, '0')+fe, FileMode.CreateNew);
				// Writes the decompressed bytes, i.e. the original file, not the compressed form.
				DecompressMemoryStream(BildDatei).WriteTo(fs);
				fs.Flush();
				fs.Close();
			}
			// The bitmap opened from the file is copied into a new one and then disposed, so
			// _image does not keep the cache file open.
			Bitmap bm2 = new Bitmap(App_Path.AppPath+"\\cache\\"+result.PadLeft(32, '0')+fe);
				
			_image = new Bitmap(bm2);
			bm2.Dispose();
		}



		private System.IO.MemoryStream CompressMemorystream( System.IO.MemoryStream _mToCompress )
		{
			// Works on a copy starting at position 0, so the caller's stream position does not
			// matter and is left untouched.
			MemoryStream newms = new MemoryStream( _mToCompress.ToArray() );
			newms.Position = 0;
			MemoryStream compressedStream = new MemoryStream();
			// Passing false keeps compressedStream open so it can be returned.
			BZip2.Compress( newms, compressedStream, false, 4096 );
			newms.Close();
			return compressedStream;
		}

		private System.IO.MemoryStream DecompressMemoryStream( System.IO.MemoryStream _mToDecompress )
		{
			MemoryStream newms = new MemoryStream( _mToDecompress.ToArray() );
			newms.Position = 0;
			MemoryStream decompressedStream = new MemoryStream();
			// Passing false keeps decompressedStream open for the caller.
			BZip2.Decompress( newms, decompressedStream, false );
			return decompressedStream;
		}

		private byte[] ReadAllData( FileStream fs )
		{
			// Reads exactly fs.Length bytes, looping because Read may return fewer than requested,
			// then closes the stream it was given.
			byte[] data = new byte[ fs.Length ];

			int offset = 0;
			int toRead = data.Length;

			while( toRead > 0 )
			{
				int read = fs.Read( data, offset, toRead );

				if( read > 0 )
				{
					toRead -= read;
					offset += read;
				}
			}

			fs.Close();
			return data;
		}
	}
}
