/*
 * Defines whiteboard shapes that share a pen and brush built on first use from color, opacity and
 * drawwidth. They also share X/Y offsets that are kept inside a 1400×1050 area once
 * CalculateBorders has set the edges. Each subclass computes its own edges and turns itself into a
 * NetMsgObj_Send of type byte, index and fields. Its reading constructor takes the same fields
 * back, so the caller must already have read the type byte and index. The attribute box keeps
 * named NPC_Info entries; its text, measured size and click hit test all use the visible entries
 * sorted by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LORDELIX
{
    /// <summary>
    /// After deserialization _pen and _brush are null, and the getters rebuild them from the stored
    /// color, opacity and width.
    /// </summary>
    [Serializable]
    public class WBObject
    {
        private int _OffsetX;
        private int _OffsetY;

        // We can't store these attributes, so we'll store their related attributes
        [NonSerialized]
        private Pen _pen;

        [NonSerialized]
        private SolidBrush _brush;

        public int _Top;
        public int _Left;
        public int _Right;
        public int _Bottom;
        public int drawwidth;
        public Color color = new Color();
        public byte opacity;

        public Pen pen
        {
            get
            {

                if (_pen == null)
                {
                    // Alpha comes from opacity, so 128 draws at about half strength. The pen is
                    // cached, so later changes to color, opacity or drawwidth do not show until
                    // the setter stores null or a new pen.
                    _pen = new Pen(Color.FromArgb((int)opacity, color), (float)drawwidth);
                }

                return _pen;
            }
            set
            {
                _pen = value;
            }
        }
        public SolidBrush brush
        {
            get
            {
                if (_brush == null)
                {
                    // Cached the same way as the pen, with the same alpha, but no width.
                    _brush = new SolidBrush(Color.FromArgb((int)opacity, color));
                }
                return _brush;
            }
            set
            {
                _brush = value;
            }
        }

        public virtual int OffsetX
        {
            get
            {
                return _OffsetX;
            }
            set
            {
                // While _Right is 0 any value is stored unclamped; this is how the reading
                // constructors can set offsets before the edges exist.
                if (_Right == 0)
                {
                    //Special Case because _Right = 0
                    //This means that Calculate borders hasn't been called for this object yet
                    _OffsetX = value;
                }
                else
                {
                    //Enforce X Offset Boundaries Here
                    if ((_Left + 10 + value) > 1400)// 1400 horizontal (picture is 1400/1050)
                    {
                        // Example: _Left 1350 and value 100 give 1460 > 1400, so the offset
                        // becomes 40 and the shape starts 10 pixels inside the right edge.
                        _OffsetX = 1400 - _Left - 10;
                    }
                    else if ((_Right + value - 10) < 0)
                    {
                        // Example: _Right 30 and value -50 give -30 < 0, so the offset becomes -20
                        // and the right edge lands at 10, leaving 10 pixels visible.
                        _OffsetX = 10 - _Right;
                    }
                    else
                    {
                        _OffsetX = value;
                    }
                }
            }
        }
        public virtual int OffsetY
        {
            get
            {
                return _OffsetY;
            }
            set
            {
                // Same rule as OffsetX, with _Top and _Bottom against a height of 1050.
                if (_Bottom == 0)
                {
                    //Special Case because _Bottom = 0
                    //This means that Calculate borders hasn't been called for this object yet
                    _OffsetY = value;
                }
                else
                {
                    //Enforce Y Offset Boundaries Here
                    if ((_Top + 10 + value) > 1050)// 1050 vertical (picture is 1400/1050)
                    {
                        _OffsetY = 1050 - _Top - 10;
                    }
                    else if ((_Bottom + value - 10) < 0)
                    {
                        _OffsetY = 10 - _Bottom;
                    }
                    else
                    {
                        _OffsetY = value;
                    }
                }
            }
        }
        /// <summary>
        /// The base shape sends nothing and has no edges; subclasses override all three members.
        /// </summary>
        public virtual NetMsgObj_Send GetSendMsg(int index) { return null; }
        public virtual void CalculateBorders() { }
        public virtual void Dispose() { }

    }//end of class

    //the Attribute Box Class
    public class WBObject_AttributeBox : WBObject
    {
        public int _X;
        public int _Y;

        public int index;
        public WBObject_NPC host;

        public bool isInitiativeBox;
        private NPC_Info NPCInfo = new NPC_Info();

        public WBObject_AttributeBox(WBObject_NPC _host, int _index)
        {
            //DEFINES the host
            host = _host;

            //This is to keep track of which index this object has in the ArrayList owned by the WhiteBoard Instance
            index = _index;
        }

        /// <summary>
        /// The edges are the text box plus 3 pixels of padding on each side. The text is measured
        /// in an 8-point sans-serif font on a Graphics taken from a throwaway PictureBox, so that
        /// no form has to be on screen.
        /// </summary>
        public override void CalculateBorders()
        {
            //we always start from 00
            _Left = _X - 3;
            _Top = _Y - 3;
            //but we need to figure out how BIG our object is

            //We measure the string by making a fake pictureboxes Graphic Object
            PictureBox pb = new PictureBox();
            Graphics tempgrp = pb.CreateGraphics();
            string temp = "";

            foreach (NPCInfoEntry NPCEntry in GetVisibleAttributes())
            {
                temp = temp + NPCEntry.Name + ": " + NPCEntry.Value + "\n";
            }

            Font font = new Font(FontFamily.GenericSansSerif, 8);
            SizeF StringSize = tempgrp.MeasureString(temp, font);
            font.Dispose();
            tempgrp.Dispose();
            pb.Dispose();

            // Truncating the float size can cut up to one pixel off before the padding is added.
            _Bottom = _Y + (int)StringSize.Height + 3;
            _Right = _X + (int)StringSize.Width + 3;
        }


        //This function is as easy as that
        public string GetString()
        {
            string Text = "";

            // Display all the visible elements in the attribute box
            foreach (NPCInfoEntry NPCEntry in GetVisibleAttributes())
            {
                Text = Text + NPCEntry.Name + ": " + NPCEntry.Value + "\n";
            }
            return Text.Trim();
        }


        //This function is used to return the "Name" that the parameter's X,Y coordinates
        //point to...
        public string GetAttributeNameByCoords(int x, int y)
        {
            // Treats y as measured from the top edge: the text starts 3 pixels down and each line
            // is 12 pixels tall. Example: y 30 gives 27/12 = 2, the third visible attribute in
            // name order.
            int RelativeYOffset = y - 3;
            int HitAttributeIndex = RelativeYOffset / 12;

            ArrayList Attributes = GetVisibleAttributes();

            // Clicks below the last visible line return an empty string.
            if (HitAttributeIndex >= Attributes.Count)
            {
                return "";
            }
            return ((NPCInfoEntry)Attributes[HitAttributeIndex]).Name;
        }


        //This function adds an attribute onto the NPCInfo class
        public void AddAttribute( string AttributeName)
        {
            // New entries start hidden, so the size does not change and the edges are not
            // recomputed.
            NPCInfo.AddAttribute(AttributeName);
        }
        public void SetAttributeValue( string AttributeName,  string Value)
        {
            // The value changes the text width, so the edges are measured again. An unknown name
            // finds no entry and throws a NullReferenceException.
            NPCInfo.SetAttributeValue(AttributeName, Value);
            CalculateBorders();
        }
        public void SetAttributeVisible( string AttributeName,  bool Visible)
        {
            NPCInfo.SetAttributeVisible(AttributeName, Visible);
            CalculateBorders();
        }
        public void RemoveAttribute( string AttributeName)
        {
            // Removing a missing name does nothing in Hashtable, but the edges are still
            // recomputed.
            NPCInfo.RemoveAttribute(AttributeName);
            CalculateBorders();
        }

        public void NPC_Info_Init( ArrayList AttributeNames)
        {
            // Replaces every entry with new hidden ones and does not recompute the edges.
            NPCInfo.NPC_Info_Init(AttributeNames);
        }
        public NPCInfoEntry GetAttributeEntry( string AttributeName)
        {
            // Returns null for an unknown name.
            return (NPCInfoEntry)NPCInfo.Entrys[AttributeName];
        }

        //This gets only the visible Entry's ArrayList
        public ArrayList GetVisibleAttributes()
        {
            if (NPCInfo == null)
            {
                //Failsafe for weird DeSerialization Issues
                NPCInfo = new NPC_Info();
                return null;
            }
            ArrayList Visibles = new ArrayList();
            // Hashtable order is not fixed, so the names are sorted with the default comparer.
            // This keeps the display, the measurement and the hit test on the same line order.
            ArrayList Sorted = new ArrayList(NPCInfo.Entrys.Keys);
            Sorted.Sort();

            foreach (string EntryName in Sorted)
            {
                if (((NPCInfoEntry)NPCInfo.Entrys[EntryName]).Visible == true)
                {
                    Visibles.Add(((NPCInfoEntry)NPCInfo.Entrys[EntryName]));
                }
            }
            return Visibles;
        }
        public override NetMsgObj_Send GetSendMsg( int index)
        {
            NetMsgObj_Send nmo_s = new NetMsgObj_Send();
            // Layout: type byte, index, entry count, then a name/value pair per entry. Visibility
            // is not sent, and entries go out in Hashtable order.
            nmo_s.Write((byte)NetMsg.WBInitiativeBox);

            nmo_s.Write(index);
            nmo_s.Write(NPCInfo.Entrys.Count);
            foreach (string key in NPCInfo.Entrys.Keys)
            {
                nmo_s.Write(key);
                nmo_s.Write(((NPCInfoEntry)NPCInfo.Entrys[key]).Value);
            }
            return nmo_s;
        }

        public WBObject_AttributeBox(NetMsgObj_Read msg)
        {
            // Reads the layout GetSendMsg writes after the index. Every received entry is made
            // visible, so hidden attributes appear on the receiving side. host and index are not
            // set here.
            int EntryCount = msg.ReadInt32();
            for (int l = 0; l < EntryCount; l++)
            {
                string EntryName = msg.ReadString();
                NPCInfoEntry NmoNPCInfoEntry = new NPCInfoEntry(EntryName);
                NmoNPCInfoEntry.Value = msg.ReadString();
                NmoNPCInfoEntry.Visible = true;

                // A repeated name in the message makes Hashtable.Add throw, which ends
                // construction.
                NPCInfo.Entrys.Add(EntryName, NmoNPCInfoEntry);
            }
        }
    }
    //NPC Stuff!
    public class NPC_Info
    {
        /// <summary>
        /// Keyed by attribute name, with an NPCInfoEntry as each value.
        /// </summary>
        public Hashtable Entrys = new Hashtable();

        public NPC_Info()
        {
        }


        public void Clear()
        {
            Entrys.Clear();
        }
        public void AddAttribute( string AttributeName)
        {
            // Hashtable.Add throws on a name that is already present.
            Entrys.Add(AttributeName, new NPCInfoEntry(AttributeName));
        }

        public void SetAttributeValue( string AttributeName, string Value)
        {
            ((NPCInfoEntry)Entrys[AttributeName]).Value = Value;
        }

        public void SetAttributeVisible( string AttributeName,  bool Visible)
        {
            ((NPCInfoEntry)Entrys[AttributeName]).Visible = Visible;
        }

        public void RemoveAttribute( string AttributeName)
        {
            Entrys.Remove(AttributeName);
        }

        public void NPC_Info_Init( ArrayList AttributeNames)
        {
            // The clear comes first, so a list without repeats cannot collide with old entries. A
            // repeated name in the list still throws.
            Entrys.Clear();
            foreach (string AttributeName in AttributeNames)
            {
                Entrys.Add(AttributeName, new NPCInfoEntry(AttributeName));
            }
        }

    }



    public class NPCInfoEntry
    {
        public string Value = "";
        public string Name;
        /// <summary>
        /// Defaults to false, so added or initialised attributes stay hidden until
        /// SetAttributeVisible is called.
        /// </summary>
        public bool Visible;

        public NPCInfoEntry() { }
        public NPCInfoEntry( string _Name)
        {
            Name = _Name;
        }
    }
    [Serializable]
    public class WBObject_Circle : WBObject
    {
        public int _X;
        public int _Y;
        public float radius;
        public bool filled = false;
        /// <summary>
        /// radius starts at 0 and the edges stay 0 until CalculateBorders runs.
        /// </summary>
        public WBObject_Circle(int x, int y, Color col, int _drawwidth, byte _opacity)
        {
            _X = x;
            _Y = y;
            color = col;
            drawwidth = _drawwidth;
            opacity = _opacity;
        }

        /// <summary>
        /// Reads the fields in the order GetSendMsg writes them after the index. _Right is still 0
        /// here, so the offsets are stored without clamping.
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

        public override NetMsgObj_Send GetSendMsg(int index)
        {
            NetMsgObj_Send nmo_s = new NetMsgObj_Send();
            nmo_s.Write((byte)NetMsg.WBCircle);

            // The index comes before the fields, so the receiver can tell which object is meant
            // before building the shape.
            nmo_s.Write(index);
            nmo_s.Write(color.ToArgb());
            nmo_s.Write(drawwidth);
            nmo_s.Write(OffsetX);
            nmo_s.Write(OffsetY);
            nmo_s.Write(_X);
            nmo_s.Write(_Y);
            nmo_s.Write(radius);
            nmo_s.Write(filled);
            nmo_s.Write(opacity);
            return nmo_s;
        }

        public override void CalculateBorders()
        {
            // The bounding square is cut to whole pixels. Example: _X 100 and radius 25.7 give
            // _Left 75 and _Right 125.
            _Left = _X - (int)radius;
            _Right = _X + (int)radius;
            _Top = _Y - (int)radius;
            _Bottom = _Y + (int)radius;
        }    
    }
}
