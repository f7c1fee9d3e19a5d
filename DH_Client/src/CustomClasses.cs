/*
 * Defines the whiteboard object kinds: circles, grid circles, images, single lines, polylines, NPC
 * and player tokens, rectangles and text, plus a name-keyed attribute list for NPCs. Each drawing
 * kind follows the same pattern. A constructor takes local input. A second constructor takes a
 * NetMsgObj_Read and reads fields in the order its GetSendMsg writes them after the type byte and
 * index. A border method fills _Left, _Top, _Right and _Bottom. Images are stored in a cache
 * folder under a name built from an MD5 hash of their bytes. They can be sent as that name only,
 * or with their BZip2-compressed bytes. NPC, player and text borders depend on measured label
 * text, so those methods take a Graphics object.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Collections;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.BZip2;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace DH_Client
{
    /// <summary>
    /// Datenklasse welche die einzelnen Attribute eines NPCs verwaltet. 
    /// </summary>
    [Serializable]
    public class NPC_Info
    {
        /// <summary>
        /// HashTable mit einzelnen Einträgen der Klasse NPC_Info
        /// </summary>
        public Hashtable Entrys = new Hashtable();

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse NPC_Info. 
        /// </summary>
        public NPC_Info()
        {
        }

        /// <summary>
        /// Löschen aller Einträge
        /// </summary>
        public void Clear()
        {
            // Removes every entry together with its Value and Visible settings, so names must be
            // added again before SetAttributeValue or SetAttributeVisible can find them.
            Entrys.Clear();
        }

        /// <summary>
        /// Hinzufügen von einem Infoeintrag der NPC_Info Liste
        /// </summary>
        public void AddAttribute(string AttributeName)
        {
            // The check makes adding an existing name a no-op, so the old entry keeps its Value
            // and Visible flag instead of being replaced, and Hashtable.Add cannot throw for the
            // duplicate key.
            if (!Entrys.ContainsKey(AttributeName))
            {
                Entrys.Add(AttributeName, new NPCInfoEntry(AttributeName));
            }
        }

        /// <summary>
        /// Setzen eines Infoeintrag-Wertes
        /// </summary>
        public void SetAttributeValue(string AttributeName, string Value)
        {
            ((NPCInfoEntry)Entrys[AttributeName]).Value = Value;
        }

        /// <summary>
        /// Setzen der Sichtbarkeit eines Infoeintrages 
        /// </summary>

        public void SetAttributeVisible(string AttributeName, bool Visible)
        {
            ((NPCInfoEntry)Entrys[AttributeName]).Visible = Visible;
        }

        /// <summary>
        /// Entfernen eines Infoeintrages
        /// </summary>
        public void RemoveAttribute(string AttributeName)
        {
            // Hashtable.Remove does nothing for a key that is not present, so removing an unknown
            // name is harmless.
            Entrys.Remove(AttributeName);
        }

        /// <summary>
        /// Init der Infoeinträge 
        /// </summary>
        public void NPC_Info_Init(ArrayList AttributeNames)
        {
            // Clearing first makes this a full replacement: only names in AttributeNames remain
            // afterwards, and all earlier values and visibility flags are lost.
            Entrys.Clear();
            foreach (string S in AttributeNames)
            {
                // Unlike AddAttribute there is no duplicate check, so a name listed twice throws
                // ArgumentException, leaving only the names added before it. Each new entry starts
                // with an empty Value and Visible false.
                Entrys.Add(S, new NPCInfoEntry(S));
            }
        }

    }

    /// <summary>
    /// One attribute row. Name is the same string used as its key in NPC_Info.Entrys, Value starts
    /// as an empty string and Visible starts false.
    /// </summary>
    [Serializable]
    public class NPCInfoEntry {
        public string Name;
        public string Value = "";
        public bool Visible;

        /// <summary>
        /// Leaves Name null; only the other constructor ties the entry to a key name.
        /// </summary>
        public NPCInfoEntry()
        {
        }

        public NPCInfoEntry(string _Name)
        {
            Name = _Name;
        }
    }

    /// <summary>
    /// Datenklasse welche ein Kreisobjekt im Client verwaltet. 
    /// </summary>
    [Serializable]
    public class WBObject_Circle : WBObject {
        /// <summary>
        /// _X and _Y are the centre of the circle in object coordinates; OffsetX and OffsetY move
        /// the whole object.
        /// </summary>
        public int _X;
        public int _Y;
        public float radius;
        public bool filled = false;

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse WB_CircleObject. 
        /// </summary>
        public WBObject_Circle(int x, int y, System.Drawing.Color col, int _drawwidth, byte _opacity)
        {
            // Only the centre is set here, so radius stays 0 and filled stays false until the
            // caller sets them.
            _X = x;
            _Y = y;
            color = col;
            drawwidth = _drawwidth;
            opacity = _opacity;

        }

        /// <summary>
        /// Field order must match GetSendMsg exactly after its type byte and index: colour, width,
        /// offsets, centre, radius, filled, opacity. Changing one side alone shifts every later
        /// field.
        /// </summary>
        public WBObject_Circle(NetMsgObj_Read _msg)
        {
            color = Color.FromArgb(_msg.ReadInt32());
            drawwidth = _msg.ReadInt32();
            OffsetX = _msg.ReadInt32();
            OffsetY = _msg.ReadInt32();
            _X = _msg.ReadInt32();
            _Y = _msg.ReadInt32();
            radius = _msg.ReadFloat();
            filled = _msg.ReadBoolean();
            opacity = _msg.ReadByte();
        }

        /// <summary>
        /// Gibt eine Message vom Typ NetMsgObj_Send zurück, welche Informationen zum Objekt enthält. Damit kann das Objekt an den Server per Socket versendet werden. 
        /// </summary>
        public override NetMsgObj_Send GetSendMsg(int index)
        {
            NetMsgObj_Send _msg = new NetMsgObj_Send();
            // The type byte goes first, then the index, then the fields the reading constructor
            // expects; the colour travels as one ARGB int and comes back through Color.FromArgb.
            _msg.Write((Byte)NetMsg.WBCircle);
           
            _msg.Write(index);
            _msg.Write(color.ToArgb());
            _msg.Write(drawwidth);
            _msg.Write(OffsetX);
            _msg.Write(OffsetY);
            _msg.Write(_X);
            _msg.Write(_Y);
            _msg.Write(radius);
            _msg.Write(filled);
            _msg.Write(opacity);
            return _msg;   
        }


        public override void CalculateBorders()
        {
            // Bounding square of the circle without OffsetX or OffsetY. The cast truncates the
            // radius: centre (100,50) with radius 5.7 gives Left 95, Right 105, Top 45 and Bottom
            // 55.
            _Left = _X - (Int32)radius;
            _Right = _X + (Int32)radius;
            _Top = _Y - (Int32)radius;
            _Bottom = _Y + (Int32)radius;
        }
    }

    [Serializable]
    public class WBObject_GridCircle : WBObject {
        public int _X;
        public int _Y;
        public float radius;
        public bool isIntersection;

        /// <summary>
        /// The integer radius is stored in the float field, so it travels as a float like the
        /// ordinary circle's radius.
        /// </summary>
        public WBObject_GridCircle(int x, int y,int _radius,bool _isIntersection, System.Drawing.Color col)
        {
            _X = x;
            _Y = y;
            radius = _radius;
            isIntersection = _isIntersection;
            color = col;

        }

        public WBObject_GridCircle(NetMsgObj_Read _msg)
        {
            
            // This reader's order differs from WBObject_Circle: offsets come first and the colour
            // comes last, which matches this class's own GetSendMsg.
            OffsetX = _msg.ReadInt32();
            OffsetY = _msg.ReadInt32();
            _X = _msg.ReadInt32();
            _Y = _msg.ReadInt32();
            radius = _msg.ReadFloat();
            isIntersection = _msg.ReadBoolean();
            color = Color.FromArgb(_msg.ReadInt32());
        }

        public override NetMsgObj_Send GetSendMsg(int index)
        {
            NetMsgObj_Send _msg = new NetMsgObj_Send();
            // Written in the order offsets, centre, radius, isIntersection, colour, which the
            // reading constructor above expects.
            _msg.Write((Byte)NetMsg.WBGridCircle);
            _msg.Write(index );
            _msg.Write(OffsetX);
            _msg.Write(OffsetY);
            _msg.Write(_X);
            _msg.Write(_Y);
            _msg.Write(radius);
            _msg.Write(isIntersection);
            _msg.Write(color.ToArgb());
            
            return _msg;
        }

        public override void CalculateBorders()
        {
            // Same truncated bounding square as the circle, e.g. centre (40,40) with radius 10
            // gives Left 30 and Right 50.
            _Left = _X -  (Int32)radius;
            _Right = _X + (Int32)radius;
            _Top = _Y - (Int32)radius;
            _Bottom = _Y + (Int32)radius;
        }
    }

    /// <summary>
    /// Datenklasse welche ein Bildobjekt im Client verwaltet. 
    /// </summary>
    [Serializable]
    public class WBObject_Image : WBObject {
        // Das Bild des Objektes. 
        public System.Drawing.Bitmap _image;

        /// <summary>
        /// Holds the raw encoded file bytes. The hash name, the cache file and the compressed
        /// network payload are all derived from these bytes, while _image is the decoded bitmap.
        /// </summary>
        public System.IO.MemoryStream BildDatei;

        public int _X;
        public int _Y;
        public int width; 
        public int height; 
        public bool TransparentBackground;

        /// <summary>
        /// The ImageFormat GUID as 16 bytes. It picks the file extension of the cache name and
        /// travels with both image messages.
        /// </summary>
        public byte[] ImgFormatGuid;


        /// <summary>
        /// Erstellt eine neue Instanz der Klasse WB_ImageObject. 
        /// </summary>
        public WBObject_Image(int x, int y,  String Filename , ImageFormat _ImgFormat) {
            _X = x;
            _Y = y;
            
           
            // Must be set before SaveImageToCache, because that method rebuilds the ImageFormat
            // from this GUID to choose the extension.
            ImgFormatGuid = _ImgFormat.Guid.ToByteArray();
           
           
            // ReadAllData reads the whole file and closes this stream itself.
            FileStream BildFile = new FileStream (Filename, FileMode.Open, FileAccess.Read);
            // Immer bis zur Länge des gesamten Bildes lesen... 
            byte[] PictureDataArray = ReadAllData(BildFile);
           
            BildDatei = new MemoryStream(PictureDataArray);
            
            // Must run before width and height are taken, because SaveImageToCache is what creates
            // _image.
            SaveImageToCache();
            width = _image.Width;
            height = _image.Height;
        }

        public override void Dispose()
        {
            // Frees the GDI+ bitmap. Every constructor creates _image through SaveImageToCache
            // before returning.
            _image.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// Erstellt eine neue Instanz der Klasse WB_ImageObject.
        /// </summary>
        public WBObject_Image( NetMsgObj_Read _msg ) {
            // Reads the complete-image message written by GetSendMsgComplete. The compressed bytes
            // come first; they are copied into a stream and BZip2-decompressed into BildDatei
            // before the geometry fields are read.
            MemoryStream BildA = new MemoryStream();
            byte[] ZwischenA = _msg.ReadByteArray();
          
            BildA.Write(ZwischenA, 0, ZwischenA.Length);
            BildDatei = DecompressMemoryStream(BildA);
            // Width and height come from the message, not from the decoded bitmap, so the size set
            // by the sender is kept even if it differs from the pixel size.
            width = _msg.ReadInt32();
            height = _msg.ReadInt32();
            OffsetX = _msg.ReadInt32();
            OffsetY = _msg.ReadInt32();
            _X = _msg.ReadInt32();
            _Y = _msg.ReadInt32();
            TransparentBackground = _msg.ReadBoolean();
            ImgFormatGuid = _msg.ReadByteArray();
            
            // Caching and decoding run last, because the extension depends on ImgFormatGuid, which
            // is the final field read.
            SaveImageToCache();
            
            
       
        }

        /// <summary>
        /// Takes the bytes from a local file but the geometry from a message, read in the order
        /// GetSendMsg writes after its index and hash: X, Y, offsets, width, height, transparency
        /// flag, format.
        /// </summary>
        public WBObject_Image(NetMsgObj_Read _msg, string filename) {
            
            FileStream BildFile = new FileStream(filename, FileMode.Open, FileAccess.Read);
            // Immer bis zur Länge des gesamten Bildes lesen... 
            byte[] PictureDataArray = ReadAllData(BildFile);

            BildDatei = new MemoryStream(PictureDataArray);

            // X and Y precede the offsets here, while the complete-image reader takes width,
            // height and offsets first.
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
        /// Gibt eine Message vom Typ NetMsgObj_Send zurück, welche Informationen zum Objekt enthält. Damit kann das Objekt an den Server per Socket versendet werden. 
        /// </summary>
        public override NetMsgObj_Send GetSendMsg(int index) {

            NetMsgObj_Send _msg = new NetMsgObj_Send();
           
            // Info-only message: in place of the pixels it carries the hash name from
            // GetHashFromImage. SaveImageToCache uses the same name for the cache file.
            _msg.Write((Byte)NetMsg.WBImageInfo);
            _msg.Write( index );
            _msg.Write((GetHashFromImage()));
            _msg.Write(_X);
            _msg.Write(_Y);
            _msg.Write(OffsetX);
            _msg.Write(OffsetY);
            _msg.Write(width);
            _msg.Write(height);
            _msg.Write(TransparentBackground);
            _msg.Write(ImgFormatGuid);
            return _msg;
        }

        /// <summary>
        /// Full message: same leading type and index, then the compressed file bytes, then fields
        /// in the order the WBObject_Image(NetMsgObj_Read) constructor reads them.
        /// </summary>
        public  NetMsgObj_Send GetSendMsgComplete(int index) {

            NetMsgObj_Send _msg = new NetMsgObj_Send();
            _msg.Write((Byte)NetMsg.WBImage);
            _msg.Write(index);
            // CompressMemorystream works on a copy of BildDatei, so BildDatei itself is not moved
            // or changed.
            _msg.Write(CompressMemorystream(BildDatei).ToArray());
            _msg.Write(width);
            _msg.Write(height);
            _msg.Write(OffsetX);
            _msg.Write(OffsetY);
            _msg.Write(_X);
            _msg.Write(_Y);
             _msg.Write(TransparentBackground);
            _msg.Write(ImgFormatGuid);
            return _msg;
        }

        /// <summary>
        /// Berechnet die Begrenzungsfläche des Objektes. 
        /// </summary>
        public override void CalculateBorders() {
            // The box spans from the top-left corner by width and height: (10,20) with 100x50
            // gives Right 110 and Bottom 70.
            _Top = _Y;
            _Left = _X;
            _Right = _X + width; 
            _Bottom = _Y + height;
            
        }

        /// <summary>
        /// Prüft ob eine Position X, Y auf der Resizeecke des Bildes liegt. 
        /// </summary>
        public bool isPosOverResizeThing(int x, int y)
        {
            // Tests a 16x16 square just inside the bottom-right corner; bounds are exclusive and
            // CalculateBorders must have run first. The position is shifted back by the offsets
            // because borders are in object coordinates. With _Right 200, _Bottom 100, OffsetX 10
            // and OffsetY 0, x 205 becomes 195, which lies between 184 and 200.
            if (x - OffsetX > _Right - 16 && x - OffsetX < _Right && y - OffsetY > _Bottom - 16 && y - OffsetY < _Bottom)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gibt den eindeutigen Bildnamen zurück. 
        /// </summary>
        private String GetHashFromImage() {
            MD5 md5 = new MD5CryptoServiceProvider();
            // ToArray returns the full buffer regardless of Position, so the hash always covers
            // the whole file.
            byte[] HashBytes = md5.ComputeHash(BildDatei.ToArray());
            String Hash = "";
            for (int i = 0; i < HashBytes.Length; i++) { 
                // Each byte becomes two lowercase hex digits, for example 0x0A becomes "0a". MD5
                // yields 16 bytes, so the result has 32 digits.
                Hash += Convert.ToString(HashBytes[i], 16).PadLeft(2, '0'); 
            }
            String Extension = ""; 
            // Rebuilds the ImageFormat from the stored GUID. Formats other than the four checked
            // get no extension, so their name is the bare hash.
            ImageFormat _format = new ImageFormat(new Guid (ImgFormatGuid));
            if (_format.Equals(ImageFormat.Bmp))
            {
              
                Extension = ".bmp";
                
            }
            else if (_format.Equals(ImageFormat.Gif))
            {
            
                Extension = ".gif";
              
            }
            else if (_format.Equals(ImageFormat.Jpeg))
            {
               
                Extension = ".jpg";
               
            }
            else if (_format.Equals(ImageFormat.Png))
            {
               
                Extension = ".png";
               
            }
            // The padding leaves a 32-digit MD5 string unchanged. The name built here must match
            // the one SaveImageToCache builds, since the receiver gets only this name in the info
            // message.
            return Hash.PadLeft(32, '0') + Extension;
        }

        private void SaveImageToCache() {
            
            // Creates the cache folder under App_Path.AppPath the first time an image is stored.
            if (!Directory.Exists(App_Path.AppPath + "\\cache")) Directory.CreateDirectory(App_Path.AppPath + "\\cache");
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] HashBytes = md5.ComputeHash(BildDatei.ToArray());
            String Hash = "";

            for (int i = 0; i < HashBytes.Length; i++) { 
                // Hash des Bildes immer mit 2 Bytes darstellen. 
                Hash += Convert.ToString(HashBytes[i], 16).PadLeft(2, '0'); 
            }
            String Extension = "";
            ImageFormat _format = new ImageFormat(new Guid(ImgFormatGuid));
            if (_format.Equals(ImageFormat.Bmp)) {
                
                Extension = ".bmp";
               
            } else if (_format.Equals(ImageFormat.Gif)) {
           
                Extension = ".gif"; 

            } else if (_format.Equals(ImageFormat.Jpeg))
            {
               
                Extension = ".jpg";

            } else if (_format.Equals(ImageFormat.Png))
            {
               
                Extension = ".png";

            }
            // The name depends only on content and format, so identical images share one file and
            // an image already cached is not written again. FileMode.CreateNew throws if the file
            // appears between this check and the open.
            if ( !File.Exists(App_Path.AppPath + "\\cache\\" + Hash.PadLeft(32, '0') + Extension)) { // Nur hinzufügen wenn das Bild nicht schon im Zeichenbrett vorhanden ist. 
               
                FileStream fs = new FileStream(  App_Path.AppPath +  "\\cache\\" + Hash.PadLeft(32, '0') + Extension, FileMode.CreateNew);
                // MemoryStream.WriteTo writes the whole buffer regardless of Position.
                BildDatei.WriteTo(fs);
                fs.Flush();
                fs.Close();
            }
            
            // A Bitmap loaded from a file keeps that file open in GDI+. Copying it into a new
            // Bitmap and disposing the first one releases the cache file while _image stays
            // usable.
            Bitmap tmpImageHolder = new Bitmap( App_Path.AppPath + "\\cache\\" + Hash.PadLeft(32, '0') + Extension);
            _image = new Bitmap(tmpImageHolder);
            tmpImageHolder.Dispose();
        }

        #region "Kompression"

        private MemoryStream CompressMemorystream(MemoryStream _mToCompress) {

            // ToArray copies the full content, so the caller's stream and its position are left
            // untouched.
            MemoryStream OriginalStream = new MemoryStream(_mToCompress.ToArray());
            OriginalStream.Position = 0;
            MemoryStream _mAfterCompress = new MemoryStream();
            // Passing false leaves the output stream open, so the returned stream can still be
            // read with ToArray.
            BZip2.Compress(OriginalStream, _mAfterCompress, false, 4096);
            OriginalStream.Close();
            return _mAfterCompress;
        }
        private MemoryStream DecompressMemoryStream(MemoryStream _mToDecompress) {


            // Works on a copy positioned at 0, so the input stream's position does not affect
            // decompression.
            MemoryStream OriginalStream = new MemoryStream(_mToDecompress.ToArray());
            OriginalStream.Position = 0;
            MemoryStream _mAfterDecompress = new MemoryStream();
            BZip2.Decompress(OriginalStream, _mAfterDecompress, false);
            // The returned stream's position is left wherever decompression stopped. Callers use
            // ToArray or WriteTo, which both ignore the position.
            return _mAfterDecompress;

        }
        #endregion

        private byte[] ReadAllData(FileStream fs)
        {
            // The buffer is sized once from the file length when reading starts.
            byte[] Data = new byte[fs.Length];
            int totalPosition = 0;
            int DataLength = Data.Length; // Länge des gesamten Datenarrays
            // ---------------------------------------------------------------
            // Durch den Stream iterieren und einlesen...
            // ---------------------------------------------------------------
            while (DataLength > 0)
            {
                // ---------------------------------------------
                // n Daten vom Stream in das Array einlesen. 
                // ---------------------------------------------
                int ActualReadLength = fs.Read(Data, totalPosition, DataLength);
                
                // ---------------------------------------
                // Anzahl eingelesener Daten summieren. 
                // ---------------------------------------
                if (ActualReadLength > 0)
                {
                    // Stream.Read may return fewer bytes than requested, so the offset advances
                    // and the remaining count shrinks until the whole file is in the buffer.
                    DataLength -= ActualReadLength;
                    totalPosition += ActualReadLength;
                }
            }
            // Closes the stream passed in, so both file-reading constructors leave no open handle.
            fs.Close();
            return Data; 
        }
    }

    

    /// <summary>
    /// Datenklasse welche ein Linienobjekt im Client verwaltet. 
    /// </summary>
    [Serializable]
    public class WBObject_Line : WBObject {
        public int StartX;
        public int StartY;
        public int EndX;
        public int EndY;

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse WB_LineObject. 
        /// </summary>
        public WBObject_Line(int x, int y, System.Drawing.Color col, int _drawwidth, byte _opacity) {
            // Only the start point is set; EndX and EndY stay 0 until the caller sets them.
            StartX = x;
            StartY = y;
            color = col;
            drawwidth = _drawwidth;
            opacity = _opacity;
        }

        /// <summary>
        /// Reads colour, width, offsets, start, end and opacity in the order GetSendMsg writes them
        /// after type and index.
        /// </summary>
        public WBObject_Line(NetMsgObj_Read _msg) {
            color = Color.FromArgb(_msg.ReadInt32());
            drawwidth = _msg.ReadInt32();
            OffsetX = _msg.ReadInt32();
            OffsetY = _msg.ReadInt32();
            StartX = _msg.ReadInt32();
            StartY = _msg.ReadInt32();
            EndX = _msg.ReadInt32();
            EndY = _msg.ReadInt32();
            opacity = _msg.ReadByte();
        }

        /// <summary>
        /// Gibt eine Message vom Typ NetMsgObj_Send zurück, welche Informationen zum Objekt enthält. Damit kann das Objekt an den Server per Socket versendet werden. 
        /// </summary>
        public override NetMsgObj_Send GetSendMsg(int index) {
            NetMsgObj_Send _msg = new NetMsgObj_Send();
            _msg.Write((Byte)NetMsg.WBLine);
            _msg.Write(index);
            _msg.Write(color.ToArgb());
            _msg.Write(drawwidth);
            _msg.Write(OffsetX);
            _msg.Write(OffsetY);
            _msg.Write(StartX);
            _msg.Write(StartY);
            _msg.Write(EndX);
            _msg.Write(EndY);
            _msg.Write(opacity);
            return _msg;
        }
       
        /// <summary>
        /// Berechnung der Auswahlgrenzen. 
        /// </summary>
        public override void CalculateBorders()
        {
            // Min and max normalise the box, so a line drawn right-to-left or upward still gets
            // Left ≤ Right and Top ≤ Bottom. Start (50,10) and end (20,40) give Left 20, Right 50,
            // Top 10 and Bottom 40.
            _Left = StartX < EndX ? StartX : EndX;
            _Right = StartX > EndX ? StartX : EndX;
            _Top = StartY < EndY ? StartY : EndY;
            _Bottom = StartY > EndY ? StartY : EndY;
        }
      
    }

    [Serializable]
    public class WBObject_Lines : WBObject {
        /// <summary>
        /// Holds the vertices as boxed Point values in insertion order; all changes go through
        /// AddPoint or the reading constructor.
        /// </summary>
        private ArrayList _points = new ArrayList();
        public Point[] points
        {
            get
            {
                // Each access allocates a fresh array copy, so writing into the returned array
                // never changes the stored points.
                Point[] _p = new Point[_points.Count];
                _points.CopyTo(_p);
                return _p;

            }

        }



        /// <summary>
        /// Leaves the point list empty; CalculateBorders needs at least one point before it is
        /// called.
        /// </summary>
        public WBObject_Lines() {
        }
        /// <summary>
        /// Erstellt eine neue Instanz der Klasse WB_Lines_Object. 
        /// </summary>
        public WBObject_Lines(int x, int y, Color _col, int _drawwidth, byte _opacity) {
            // Adds the first vertex at once, so an object built this way always has a point for
            // CalculateBorders.
            AddPoint(x,y );
            color = _col;
            drawwidth = _drawwidth;
            opacity = _opacity;
        }


        public WBObject_Lines(NetMsgObj_Read _msg)
        {
            color = Color.FromArgb(_msg.ReadInt32());
            drawwidth = _msg.ReadInt32();
            OffsetX = _msg.ReadInt32();
            OffsetY = _msg.ReadInt32();
            // The point count precedes the coordinate pairs, matching the points.Length that
            // GetSendMsg writes.
            int PointCount = _msg.ReadInt32();

            // The loop runs PointCount times; a counts in steps of two and is not used as an
            // index.
            for (int a = 0; a < PointCount * 2; a += 2)
            {
                // C# evaluates arguments left to right, so X is read before Y, matching the pair
                // order in GetSendMsg.
                Point _p = new Point( _msg.ReadInt32() , _msg.ReadInt32());
                _points.Add(_p);
            }
            opacity = _msg.ReadByte();

        }

        
        public void AddPoint(int x, int y) {
            Point _p = new Point(x, y);
            // Point compares by value, so a point already anywhere in the list is skipped, not
            // only a repeat of the last one. Adding (3,4), (5,6) and then (3,4) keeps two points.
            if (!_points.Contains(_p)) _points.Add(_p);
        }
        /// <summary>
        /// Gibt eine Message vom Typ NetMsgObj_Send zurück, welche Informationen zum Objekt enthält. Damit kann das Objekt an den Server per Socket versendet werden.
        /// </summary>
        public override NetMsgObj_Send GetSendMsg(int index) {
            NetMsgObj_Send _msg = new NetMsgObj_Send();
            _msg.Write((Byte)NetMsg.WBLines);
            _msg.Write(index);
            _msg.Write(color.ToArgb());
            _msg.Write(drawwidth);
            _msg.Write(OffsetX);
            _msg.Write(OffsetY);
            // Writes the count and then each X,Y pair, read directly from _points in stored order.
            _msg.Write(points.Length);
            for (int i = 0; i < points.Length; i++) {
                _msg.Write(((Point)_points[i]).X);
                _msg.Write(((Point)_points[i]).Y);
            }
            _msg.Write(opacity);
            return _msg;
        }
        
        /// <summary>
        /// Berechnung der Auswahlgrenzen. 
        /// </summary>
        public override void CalculateBorders() {
            // All four borders start at the first point, so at least one point must exist.
            _Top = points[0].Y;
            _Bottom = points[0].Y;
            _Left = points[0].X;
            _Right = points[0].X;

            for (int i = 1; i < points.Length; i++) {
                // The else-if is enough: because Top ≤ Bottom always holds, a value below Top
                // cannot also be above Bottom.
                if (points[i].Y < _Top) {
                    _Top = points[i].Y;
                } else if (points[i].Y > _Bottom) {
                    _Bottom = points[i].Y;
                }
                if (points[i].X < _Left) {
                    _Left = points[i].X;
                } else if (points[i].X > _Right) {
                    _Right = points[i].X;
                }
            }
        }
    }

    /// <summary>
    /// Datenklasse welche ein NPC im Client verwaltet. 
    /// </summary>
    [Serializable]
    public class WBObject_NPC : WBObject {
        /// <summary>
        /// _X and _Y are the centre of the token in object coordinates.
        /// </summary>
        public int _X;
        public int _Y;
        public int pingX;
        public int pingY;
        /// <summary>
        /// Holds a NamePosition value as a byte; it chooses the side of the token where the name
        /// label sits, both in IsPosOverName and in CalculateBorders.
        /// </summary>
        public Byte position;
        public float blickrichtung;
        /// <summary>
        /// Not serialized, so after deserialization the box is null and the getter creates a new
        /// one on first access.
        /// </summary>
        [NonSerialized]
        private WBObject_AttributeBox _AttributeBox;

        public WBObject_AttributeBox AttributeBox
        {
            get
            {
                // The box is created lazily on the first get. Later gets return the same instance
                // until the setter replaces it.
                if (_AttributeBox == null)
                {
                    // Takes a fresh index from the whiteboard, so the box is registered as a
                    // separate object under its own index.
                    int index = _WB.GetNewIndex();
                    WBObject_AttributeBox _attr = new WBObject_AttributeBox(this, index, _WB._DH_Client);
                    _attr.CalculateBordersInit();
                    // Places the box 60 pixels left of and 30 pixels below the NPC's drawn
                    // position, which includes the NPC's offsets.
                    _attr.OffsetX = _X + OffsetX - 60;
                    _attr.OffsetY = _Y + OffsetY + 30;
                    // Initialises the attribute rows from the configured names, replacing any rows
                    // the box already had.
                    _attr.NPC_Info_Init(_WB._DH_Client._main_frm._Settings.NPCInfoAttributeNames);
                   
                    _AttributeBox = _attr;
                    // Registers the box with the whiteboard and sets the flag, so other code can
                    // tell the box exists without triggering creation.
                    _WB.AddReceivedObject(_attr, index);
                    AttributeboxIsLoaded = true;
                }
                return _AttributeBox;
            }
            set
            {
                _AttributeBox = value;
            }
        
        }





        /// <summary>
        /// Not serialized. It must be set before AttributeBox or IsPosOverName is used, because
        /// both reach the main form through it.
        /// </summary>
        [NonSerialized]
        public Whiteboard _WB;  
        public String Name = "";
        [NonSerialized]
        public int ControledByPlayerID = -1;
        [NonSerialized]
        public bool AttributeboxIsLoaded;

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse WB_NPC. 
        /// </summary>
        public WBObject_NPC(int x, int y, System.Drawing.Color col, int _drawwidth, Whiteboard w, byte _opacity) {
            _X = x;
            _Y = y;
            color = col;
            drawwidth = _drawwidth;
            _WB = w;
            opacity = _opacity;
        }

        /// <summary>
        /// Leaves _WB null; it must be assigned before any member that reads _WB.
        /// </summary>
        public WBObject_NPC() { 
        }
        /// <summary>
        /// Erstellt eine neue Instanz der Klasse WB_NPC. 
        /// </summary>
        public WBObject_NPC(NetMsgObj_Read _msg , Whiteboard w) {
            // Reads colour, width, offsets, centre, facing, label position, name and opacity in
            // the order GetSendMsg writes them.
            color = Color.FromArgb(_msg.ReadInt32());
            drawwidth = _msg.ReadInt32();
            OffsetX = _msg.ReadInt32();
            OffsetY = _msg.ReadInt32();
            _X = _msg.ReadInt32();
            _Y = _msg.ReadInt32();
            blickrichtung = _msg.ReadFloat();
            position = _msg.ReadByte();
            Name    = _msg.ReadString();
            opacity = _msg.ReadByte() ;
            _WB = w;
          
        }
        
        /// <summary>
        /// Gibt einen Wert zurück, ob die Position X, Y innerhalb des Textrahmens des NPC liegt. 
        /// </summary>
        public Boolean IsPosOverName(int x, int y) {
            int _OffX = 0;
            int _OffY = 0; 
            int HalbObjektSize = 0;
            // Creates a Graphics object of the picture box only to measure the label, then
            // disposes it straight away.
            Graphics _g = _WB._DH_Client._main_frm.pictureBox1.CreateGraphics();
            SizeF StringSize;
            using (Font _f = new Font(FontFamily.GenericSansSerif, 8f)) StringSize = _g.MeasureString(Name, _f);
            _g.Dispose();
            if (_WB._DH_Client._main_frm._Settings.AdjustNPCtoGrid)
            {
                // With grid snapping the half size is 45% of the grid spacing, truncated: spacing
                // 20 gives 9, spacing 30 gives 13.
                HalbObjektSize = (int)(_WB._DH_Client._main_frm._Settings.GridSpacing * 0.45);
            }
            else
            {
                HalbObjektSize = 9;
            }
            // Each case offsets the label's top-left corner from the centre. With half size 9, the
            // rightbottom case gives 9 - 1 = 8 for both X and Y.
            switch ((NamePosition)position)
            {
                case NamePosition.rightbottom :
                {
                    _OffX = HalbObjektSize - (HalbObjektSize / 9);
                    _OffY = HalbObjektSize - (HalbObjektSize / 9);
                    break;
                    }
                   
                case NamePosition.bottom :
                    {
                        
                        _OffX = -((int)StringSize.Width / 2);
                        _OffY = HalbObjektSize + ( HalbObjektSize / 2);
                         break;
                    }
                        

                case NamePosition.leftbottom :
                    {
                   
                    _OffX = -(HalbObjektSize) - (int)StringSize.Width + (HalbObjektSize / 9);
                    _OffY = HalbObjektSize - (HalbObjektSize / 9);
                    break;
                    }
                        
                    
                case NamePosition.left :
                    {
                    
                    _OffX = -HalbObjektSize - (int)StringSize.Width - (HalbObjektSize / 2);
                    _OffY = -((int)StringSize.Height / 2);
                    break;
                    }
                        
                      
                    

                case NamePosition.lefttop :
                    {
                    _OffX = -HalbObjektSize - (int)StringSize.Width + (HalbObjektSize / 9);
                    _OffY = -HalbObjektSize - (int)StringSize.Height + (HalbObjektSize / 9);
                    break;
                    }
                       
                   
                    

                case NamePosition.top :
                    {
                    _OffX = - ((int)StringSize.Width/2);
                    _OffY = - HalbObjektSize - (int)StringSize.Height - (HalbObjektSize / 2);
                    break;
                    }
                        
                   

                case NamePosition.righttop :
                    {
                     
                    _OffX = HalbObjektSize - (HalbObjektSize / 9);
                    _OffY = - HalbObjektSize - (int)StringSize.Height + (HalbObjektSize / 9);
                    break;
                    }
                        
                   

                case NamePosition.right :
                    {
                        
                    _OffX = HalbObjektSize + (HalbObjektSize / 2);
                    _OffY = -((int)StringSize.Height / 2);
                    break;
                    }
                        
                
            }

            // Unlike the borders, this rectangle includes OffsetX and OffsetY, so x and y are
            // screen positions; edges are excluded. For a position value outside the named cases,
            // both offsets stay 0 and the label is tested at the centre.
            Rectangle TextRec = new Rectangle(_X + OffsetX + _OffX, _Y + OffsetY + _OffY, (int)StringSize.Width, (int)StringSize.Height);
            return (x > TextRec.Left && x < TextRec.Right && y > TextRec.Top && y < TextRec.Bottom);
        }

        /// <summary>
        /// Gibt eine Message vom Typ NetMsgObj_Send zurück, welche Informationen zum Objekt enthält. Damit kann das Objekt an den Server per Socket versendet werden.
        /// </summary>
        public override NetMsgObj_Send GetSendMsg(int index)
        {
            NetMsgObj_Send _msg = new NetMsgObj_Send();
            // The name is part of the NPC message, so the receiver gets the label with the token.
            _msg.Write((Byte)NetMsg.WBNPC);
            _msg.Write(index);
            _msg.Write( color.ToArgb());
            _msg.Write(drawwidth);
            _msg.Write(OffsetX);
            _msg.Write(OffsetY);
            _msg.Write(_X);
            _msg.Write(_Y);
            _msg.Write(blickrichtung);
            _msg.Write(position);
            _msg.Write(Name);
            _msg.Write(opacity);
            return _msg;
        }
       

        /// <summary>
        /// Berechnung der Auswahlgrenzen. 
        /// </summary>
        public void CalculateBorders(System.Drawing.Graphics _g , frmMain main ) {
            // Clears the pen and brush fields inherited from WBObject before the borders are
            // recomputed.
            pen = null;
            brush = null;
            SizeF StringSize;
            using (Font _f = new Font(FontFamily.GenericSansSerif, 8f)) StringSize = _g.MeasureString(Name, _f);
            // oy is a fixed 2-pixel gap between the token and its label in the box.
            int oy = 2;
            int HalbObjektSize = 0;
            if (main._Settings.AdjustNPCtoGrid)
            {
                HalbObjektSize = (int)(main._Settings.GridSpacing * 0.45);
            }
            else
            {
                // Without snapping, the half size here grows with drawwidth, while IsPosOverName
                // uses a plain 9.
                HalbObjektSize = 9 + drawwidth;
            }
            // The box covers the token plus the label on the chosen side. A position value outside
            // the named cases leaves the previous borders unchanged.
            switch ((NamePosition)position)
            {
                case NamePosition.rightbottom:
                    // Example with half size 9, drawwidth 2 and a 40x13 label: Top = _Y-11, Left =
                    // _X-11, Right = _X+9+2+(40-1) = _X+50, Bottom = _Y+9+2+(13-1) = _Y+23.
                    _Top = _Y - HalbObjektSize - (this.drawwidth);
                    _Left = _X - HalbObjektSize - (this.drawwidth);

                    _Right = _X + HalbObjektSize + oy + ((int)StringSize.Width - (HalbObjektSize / 9));
                    _Bottom = _Y + HalbObjektSize + oy + ((int)StringSize.Height - (HalbObjektSize / 9));
                    

                    break;
                case NamePosition.bottom:
                    _Top = _Y - HalbObjektSize - (this.drawwidth);
                    _Left = _X - HalbObjektSize - ((int)StringSize.Width / 2) - (this.drawwidth);
                    _Right = _X + HalbObjektSize + ((int)StringSize.Width / 2) + (this.drawwidth);
                    _Bottom = _Y + HalbObjektSize + oy + ((int)StringSize.Height + (HalbObjektSize / 2));
                    break;
                case NamePosition.leftbottom:
                    _Top = _Y - HalbObjektSize - (this.drawwidth);
                    _Left = _X - HalbObjektSize - oy - ((int)StringSize.Width - (HalbObjektSize / 9));
                    _Right = _X + HalbObjektSize + (this.drawwidth);
                    _Bottom = _Y + HalbObjektSize + oy + ((int)StringSize.Height - (HalbObjektSize / 9));
                    break;
                case NamePosition.left:
                    _Top = _Y - HalbObjektSize - (this.drawwidth);
                    _Left = _X - HalbObjektSize - oy - ((int)StringSize.Width + (HalbObjektSize/2));
                    _Right = _X + HalbObjektSize + (this.drawwidth);
                    _Bottom = _Y + HalbObjektSize + (this.drawwidth);
                    break;
                case NamePosition.lefttop:
                    _Top = _Y - HalbObjektSize - oy - ((int)StringSize.Height - (HalbObjektSize / 9));
                    _Left = _X - HalbObjektSize - oy - ((int)StringSize.Width - (HalbObjektSize / 9));
                    _Right = _X + HalbObjektSize + (this.drawwidth);
                    _Bottom = _Y + HalbObjektSize + (this.drawwidth);
                    break;
                case NamePosition.top:
                    _Top = _Y - HalbObjektSize - oy - ((int)StringSize.Height + (HalbObjektSize / 2));
                    _Left = _X - HalbObjektSize - ((int)StringSize.Width / 2) - (this.drawwidth);
                    _Right = _X + HalbObjektSize + ((int)StringSize.Width / 2) + (this.drawwidth);
                    _Bottom = _Y + HalbObjektSize + (this.drawwidth);
                    break;
                case NamePosition.righttop:
                    _Top = _Y - HalbObjektSize - oy - ((int)StringSize.Height + (HalbObjektSize / 9));
                    _Left = _X - HalbObjektSize - (this.drawwidth);
                    _Right = _X + HalbObjektSize + oy + ((int)StringSize.Width - (HalbObjektSize / 9));
                    _Bottom = _Y + HalbObjektSize + (this.drawwidth);
                    break;
                case NamePosition.right:
                    _Top = _Y - HalbObjektSize - (this.drawwidth);
                    _Left = _X - HalbObjektSize - (this.drawwidth);
                    _Right = _X + HalbObjektSize + oy + ((int)StringSize.Width + (HalbObjektSize / 2));
                    _Bottom = _Y + HalbObjektSize + (this.drawwidth);
                    break;
            }
        }
    }

    /// <summary>
    /// A player token uses the NPC geometry but is identified by PlayerID. Its label is looked up
    /// in a user table during CalculateBorders instead of being sent.
    /// </summary>
    public class WBObject_Player : WBObject_NPC {
        public int PlayerID;



        /// <summary>
        /// Passes everything to the NPC constructor; PlayerID stays 0 until the caller sets it.
        /// </summary>
        public WBObject_Player(int x, int y, System.Drawing.Color col, int _drawwidth, Whiteboard _WB, byte _opacity)
            : base( x,  y,  col,  _drawwidth,  _WB,  _opacity) {

        }

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse WB_Player. 
        /// </summary>
        public WBObject_Player(NetMsgObj_Read _msg , Whiteboard WB) {
            // In this reader PlayerID comes before the label position, and the position comes
            // before the facing, matching this class's GetSendMsg, not the NPC order.
            color = Color.FromArgb(_msg.ReadInt32());
            drawwidth = _msg.ReadInt32();
            OffsetX = _msg.ReadInt32();
            OffsetY = _msg.ReadInt32();
            _X = _msg.ReadInt32();
            _Y = _msg.ReadInt32();
            PlayerID = _msg.ReadInt32();
            position = _msg.ReadByte();
            blickrichtung = _msg.ReadFloat();
            opacity = _msg.ReadByte();
            _WB = WB;



         
        }

        /// <summary>
        /// Gibt eine Message vom Typ NetMsgObj_Send zurück, welche Informationen zum Objekt enthält. Damit kann das Objekt an den Server per Socket versendet werden.
        /// </summary>
        public override NetMsgObj_Send GetSendMsg(int index)
        {
            NetMsgObj_Send _msg = new NetMsgObj_Send();
            // No name is written; the receiver gets the label from its own user table through
            // PlayerID.
            _msg.Write((Byte)NetMsg.WBPlayer);
            _msg.Write(index);
            _msg.Write(color.ToArgb());
            _msg.Write(drawwidth);
            _msg.Write(OffsetX);
            _msg.Write(OffsetY);
            _msg.Write(_X);
            _msg.Write(_Y);
            _msg.Write(PlayerID);
            _msg.Write(position);
            _msg.Write(blickrichtung);
            _msg.Write(opacity);
            return _msg;
        }

        /// <summary>
        /// Berechnung der Auswahlgrenzen. 
        /// </summary>
        public void CalculateBorders(Hashtable _Users, System.Drawing.Graphics _g, frmMain main)
        {
            pen = null;
            brush = null;

            String Name = "";

            // Reverse lookup from ID to user name; every value must be a boxed int for the cast.
            // If several names map to the same ID, the last one enumerated wins. With no match the
            // name stays empty.
            foreach (String S in _Users.Keys)
            {
                if (PlayerID == (int)_Users[S])
                {
                    Name = S;
                }
 
            }

            // Stores the resolved name in the inherited field, so IsPosOverName tests the same
            // label that is measured here.
            this.Name = Name;

            SizeF StringSize;
            using (Font _f = new Font(FontFamily.GenericSansSerif, 8f)) StringSize = _g.MeasureString(Name, _f);
            
            int oy = 2;
            int HalbObjektSize = 0;
            if (main._Settings.AdjustNPCtoGrid)
            {
                HalbObjektSize = (int)(main._Settings.GridSpacing * 0.45);
            }
            else {
                // Without snapping the half size is a plain 9 here, with no drawwidth added as in
                // the NPC version.
                HalbObjektSize = 9;
            }
            switch ((NamePosition)position)
            {
                case NamePosition.rightbottom:
                    // Same layout as the NPC cases: half size 9, drawwidth 1 and a 30x13 label
                    // give Top = _Y-10 and Right = _X+9+2+(30-1) = _X+40.
                    _Top = _Y - HalbObjektSize - (this.drawwidth);
                    _Left = _X - HalbObjektSize - (this.drawwidth);
                    _Right = _X + HalbObjektSize + oy + ((int)StringSize.Width - (HalbObjektSize / 9));
                    _Bottom = _Y + HalbObjektSize + oy + ((int)StringSize.Height - (HalbObjektSize / 9));
                    break;
                case NamePosition.bottom:
                    _Top = _Y - HalbObjektSize - (this.drawwidth);
                    _Left = _X - HalbObjektSize - ((int)StringSize.Width / 2) - (this.drawwidth);
                    _Right = _X + HalbObjektSize + ((int)StringSize.Width / 2) + (this.drawwidth);
                    _Bottom = _Y + HalbObjektSize + oy + ((int)StringSize.Height + (HalbObjektSize / 2));
                    break;
                case NamePosition.leftbottom:
                    _Top = _Y - HalbObjektSize - (this.drawwidth);
                    _Left = _X - HalbObjektSize - oy - ((int)StringSize.Width - (HalbObjektSize / 9));
                    _Right = _X + HalbObjektSize + (this.drawwidth);
                    _Bottom = _Y + HalbObjektSize + oy + ((int)StringSize.Height - (HalbObjektSize / 9));
                    break;
                case NamePosition.left:
                    _Top = _Y - HalbObjektSize - (this.drawwidth);
                    _Left = _X - HalbObjektSize - oy - ((int)StringSize.Width + (HalbObjektSize / 2));
                    _Right = _X + HalbObjektSize + (this.drawwidth);
                    _Bottom = _Y + HalbObjektSize + (this.drawwidth);
                    break;
                case NamePosition.lefttop:
                    _Top = _Y - HalbObjektSize - oy - ((int)StringSize.Height - (HalbObjektSize / 9));
                    _Left = _X - HalbObjektSize - oy - ((int)StringSize.Width - (HalbObjektSize / 9));
                    _Right = _X + HalbObjektSize + (this.drawwidth);
                    _Bottom = _Y + HalbObjektSize + (this.drawwidth);
                    break;
                case NamePosition.top:
                    _Top = _Y - HalbObjektSize - oy - ((int)StringSize.Height + (HalbObjektSize / 2));
                    _Left = _X - HalbObjektSize - ((int)StringSize.Width / 2) - (this.drawwidth);
                    _Right = _X + HalbObjektSize + ((int)StringSize.Width / 2) + (this.drawwidth);
                    _Bottom = _Y + HalbObjektSize + (this.drawwidth);
                    break;
                case NamePosition.righttop:
                    _Top = _Y - HalbObjektSize - oy - ((int)StringSize.Height - (HalbObjektSize / 9));
                    _Left = _X - HalbObjektSize - (this.drawwidth);
                    _Right = _X + HalbObjektSize + oy + ((int)StringSize.Width - (HalbObjektSize / 9));
                    _Bottom = _Y + HalbObjektSize + (this.drawwidth);
                    break;
                case NamePosition.right:
                    _Top = _Y - HalbObjektSize - (this.drawwidth);
                    _Left = _X - HalbObjektSize - (this.drawwidth);
                    _Right = _X + HalbObjektSize + oy + ((int)StringSize.Width + (HalbObjektSize / 2));
                    _Bottom = _Y + HalbObjektSize + (this.drawwidth);
                    break;
            }
        }
    }

    /// <summary>
    /// Datenklasse welche ein Rechteckobjekt im Client verwaltet. 
    /// </summary>
    [Serializable]
    public class WBObject_Rectangle : WBObject {
        /// <summary>
        /// _rect is the geometry that is sent and used for borders. StartX and StartY are not
        /// serialized and not part of the message.
        /// </summary>
        public Rectangle _rect;
        [NonSerialized]
        public int StartX;
        [NonSerialized]
        public int StartY;
        public bool filled = false;

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse WB_RecObject. 
        /// </summary>
        public WBObject_Rectangle(int x, int y, System.Drawing.Color col, int _drawwidth, byte _opacity) {
            // Only the start point is set; _rect stays empty until the caller fills it.
            StartX = x;
            StartY = y;
            color = col;
            drawwidth = _drawwidth;
            opacity = _opacity;

        }

        public WBObject_Rectangle(NetMsgObj_Read _msg)
        {
            // Reads colour, width, offsets, the four rectangle fields, filled and opacity in the
            // order GetSendMsg writes them.
            color = Color.FromArgb(_msg.ReadInt32());
            drawwidth = _msg.ReadInt32();
            OffsetX = _msg.ReadInt32();
            OffsetY = _msg.ReadInt32();
            _rect.X = _msg.ReadInt32();
            _rect.Y = _msg.ReadInt32();
            _rect.Width = _msg.ReadInt32();
            _rect.Height = _msg.ReadInt32();
            filled = _msg.ReadBoolean();
            opacity = _msg.ReadByte();
        }

        /// <summary>
        /// Gibt eine Message vom Typ NetMsgObj_Send zurück, welche Informationen zum Objekt enthält. Damit kann das Objekt an den Server per Socket versendet werden.
        /// </summary>
        public override NetMsgObj_Send GetSendMsg(int index)
        {
            NetMsgObj_Send _msg = new NetMsgObj_Send();
            _msg.Write((Byte)NetMsg.WBRectangle);
            _msg.Write(index);
            _msg.Write(color.ToArgb());
            _msg.Write(drawwidth);
            _msg.Write(OffsetX);
            _msg.Write(OffsetY);
            _msg.Write(_rect.X);
            _msg.Write(_rect.Y);
            _msg.Write(_rect.Width);
            _msg.Write(_rect.Height);
            _msg.Write(filled);
            _msg.Write(opacity);
            return _msg;
        }

        
        /// <summary>
        /// Berechnung der Auswahlgrenzen. 
        /// </summary>
        public override void CalculateBorders()
        {
            // Rectangle.Right and Bottom are X+Width and Y+Height: (10,20,30,40) gives Left 10,
            // Top 20, Right 40 and Bottom 60.
            _Top = _rect.Top;
            _Left = _rect.Left;
            _Right = _rect.Right;
            _Bottom = _rect.Bottom;
        }

       
    }

    /// <summary>
    /// Datenklasse welche ein Textobjekt im Client verwaltet. 
    /// </summary>
    [Serializable]
    public class WBObject_Text : WBObject {
        public String text;
        [NonSerialized]
        public int StartX;
        [NonSerialized]
        public int StartY;
        public int _X;
        public int _Y;

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse WB_TextObject. 
        /// </summary>
        public WBObject_Text(int x, int y, System.Drawing.Color col, byte _opacity) {
            // The anchor is stored both in _X/_Y, which is sent, and in StartX/StartY, which is
            // not serialized; text stays null until set.
            _X = x;
            _Y = y;
            StartX = x;
            StartY = y;
            color = col;
            opacity = _opacity;
        }

        public WBObject_Text(NetMsgObj_Read _msg)
        {
            // The text string sits between the offsets and the position, as GetSendMsg writes it;
            // drawwidth travels although this constructor leaves it unset.
            color = Color.FromArgb(_msg.ReadInt32());
            drawwidth = _msg.ReadInt32();
            OffsetX = _msg.ReadInt32();
            OffsetY = _msg.ReadInt32();
            text = _msg.ReadString();
            _X = _msg.ReadInt32();
            _Y = _msg.ReadInt32();
            opacity = _msg.ReadByte();
        }

        /// <summary>
        /// Gibt eine Message vom Typ NetMsgObj_Send zurück, welche Informationen zum Objekt enthält. Damit kann das Objekt an den Server per Socket versendet werden.
        /// </summary>
        public override NetMsgObj_Send GetSendMsg(int index)
        {
            NetMsgObj_Send _msg = new NetMsgObj_Send();
            // The string is written before the position; the reading constructor expects exactly
            // this order.
            _msg.Write((Byte)NetMsg.WBText);
            _msg.Write(index);
            _msg.Write(color.ToArgb());
            _msg.Write(drawwidth);
            _msg.Write(OffsetX);
            _msg.Write(OffsetY);
            _msg.Write(text);
            _msg.Write(_X);
            _msg.Write(_Y);
            _msg.Write(opacity);
            return _msg;
        }

       
        /// <summary>
        /// Berechnung der Auswahlgrenzen. 
        /// </summary>
        public void CalculateBorders(System.Drawing.Graphics _g) {
            // Measured with the same 8-point sans-serif font as the NPC labels. Anchor (5,5) with
            // a 60x13 text gives Right 65 and Bottom 18, before offsets.
            SizeF StringSize;
            using (Font _f = new Font(FontFamily.GenericSansSerif, 8f)) StringSize = _g.MeasureString(text, _f);
            _Top = _Y;
            _Left = _X;
            _Right = _X + (Int32)StringSize.Width;
            _Bottom = _Y + (Int32)StringSize.Height;
        }

       
    }

    
   
    
}
