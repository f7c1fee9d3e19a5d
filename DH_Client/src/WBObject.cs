using System;
using System.Collections;
using System.Drawing;

namespace DH_Client
{
    /// <summary>
    /// Base of every whiteboard object; the client's counterpart of the server's LORDELIX.WBObject.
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
                if (_Right == 0)
                {
                    //CalculateBorders hasn't been called for this object yet
                    _OffsetX = value;
                }
                else if ((_Left + 10 + value) > 1400)// 1400 horizontal (picture is 1400/1050)
                {
                    _OffsetX = 1400 - _Left - 10;
                }
                else if ((_Right + value - 10) < 0)
                {
                    _OffsetX = 10 - _Right;
                }
                else
                {
                    _OffsetX = value;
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
                if (_Bottom == 0)
                {
                    //CalculateBorders hasn't been called for this object yet
                    _OffsetY = value;
                }
                else if ((_Top + 10 + value) > 1050)// 1050 vertical (picture is 1400/1050)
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
        public virtual NetMsgObj_Send GetSendMsg(int index) { return null; }
        public virtual void CalculateBorders() { }
        public virtual void Dispose() { }
    }

    /// <summary>
    /// An NPC's or player's attribute box (kept on this client only), or an initiative box that
    /// every client and the server keep.
    /// </summary>
    [Serializable]
    public class WBObject_AttributeBox : WBObject
    {
        public int _X;
        public int _Y;

        public int index;
        public WBObject_NPC host;

        public bool isInitiativeBox;
        private NPC_Info NPCInfo = new NPC_Info();

        [NonSerialized]
        public DH_Client_Main main;

        public WBObject_AttributeBox(WBObject_NPC _host, int _index, DH_Client_Main _main)
        {
            host = _host;
            //This is to keep track of which index this object has in the Hashtable owned by the WhiteBoard Instance
            index = _index;
            main = _main;
        }

        public WBObject_AttributeBox(NetMsgObj_Read msg, DH_Client_Main _main)
        {
            isInitiativeBox = true;
            main = _main;
            int EntryCount = msg.ReadInt32();
            for (int l = 0; l < EntryCount; l++)
            {
                NPCInfoEntry Entry = new NPCInfoEntry(msg.ReadString());
                Entry.Value = msg.ReadString();
                Entry.Visible = true;
                NPCInfo.Entrys.Add(Entry.Name, Entry);
            }
        }

        public override NetMsgObj_Send GetSendMsg(int index)
        {
            NetMsgObj_Send _msg = new NetMsgObj_Send();
            _msg.Write((Byte)NetMsg.WBInitiativeBox);
            _msg.Write(index);
            _msg.Write(NPCInfo.Entrys.Count);
            foreach (string key in NPCInfo.Entrys.Keys)
            {
                _msg.Write(key);
                _msg.Write(((NPCInfoEntry)NPCInfo.Entrys[key]).Value);
            }
            return _msg;
        }

        /// <summary>
        /// The box of a new, still empty box: its offsets are kept on the board from the start.
        /// </summary>
        public void CalculateBordersInit()
        {
            _Left = _X - 3;
            _Top = _Y - 3;
            _Right = _X + 3;
            _Bottom = _Y + 3;
        }

        /// <summary>
        /// The visible text, measured in the board's font, with 3 px around it.
        /// </summary>
        public override void CalculateBorders()
        {
            Graphics _g = main._main_frm.pictureBox1.CreateGraphics();
            SizeF StringSize;
            using (Font _f = new Font(FontFamily.GenericSansSerif, 8f)) StringSize = _g.MeasureString(GetString(), _f);
            _g.Dispose();
            _Left = _X - 3;
            _Top = _Y - 3;
            _Right = _X + (int)StringSize.Width + 3;
            _Bottom = _Y + (int)StringSize.Height + 3;
        }

        public string GetString()
        {
            string Text = "";
            foreach (NPCInfoEntry Entry in GetVisibleAttributes())
            {
                Text = Text + Entry.Name + ": " + Entry.Value + "\n";
            }
            return Text.Trim();
        }

        /// <summary>
        /// The name of the attribute on the line at x,y (relative to the box's text): one line
        /// every 12 px after a 3 px margin; "" below the last one.
        /// </summary>
        public string GetAttributeNameByCoords(int x, int y)
        {
            int HitAttributeIndex = (y - 3) / 12;
            ArrayList Attributes = GetVisibleAttributes();
            if (HitAttributeIndex >= Attributes.Count)
            {
                return "";
            }
            return ((NPCInfoEntry)Attributes[HitAttributeIndex]).Name;
        }

        public void AddAttribute(string AttributeName)
        {
            NPCInfo.AddAttribute(AttributeName);
        }
        public void SetAttributeValue(string AttributeName, string Value)
        {
            NPCInfo.SetAttributeValue(AttributeName, Value);
            CalculateBorders();
        }
        public void SetAttributeVisible(string AttributeName, bool Visible)
        {
            NPCInfo.SetAttributeVisible(AttributeName, Visible);
            CalculateBorders();
        }
        public void RemoveAttribute(string AttributeName)
        {
            NPCInfo.RemoveAttribute(AttributeName);
            CalculateBorders();
        }
        public void NPC_Info_Init(ArrayList AttributeNames)
        {
            NPCInfo.NPC_Info_Init(AttributeNames);
        }
        public NPCInfoEntry GetAttributeEntry(string AttributeName)
        {
            return (NPCInfoEntry)NPCInfo.Entrys[AttributeName];
        }

        /// <summary>
        /// The visible entries, sorted by name.
        /// </summary>
        public ArrayList GetVisibleAttributes()
        {
            ArrayList Visibles = new ArrayList();
            ArrayList Sorted = new ArrayList(NPCInfo.Entrys.Keys);
            Sorted.Sort();
            foreach (string EntryName in Sorted)
            {
                if (((NPCInfoEntry)NPCInfo.Entrys[EntryName]).Visible)
                {
                    Visibles.Add(NPCInfo.Entrys[EntryName]);
                }
            }
            return Visibles;
        }
    }
}
