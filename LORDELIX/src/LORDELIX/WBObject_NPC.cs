/*
 * Figure marker on the whiteboard with a name, position, blickrichtung and position byte, sent and
 * received as one message. GetSendMsg and the message constructor share one field order: color,
 * width, offsets, _X, _Y, blickrichtung, position, Name, opacity. _WB and AttributeboxIsLoaded are
 * excluded from binary serialization, so a deserialized copy has them at their defaults.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.BZip2;

namespace LORDELIX
{
	/// <summary>
	/// Summary description for WhiteboardObj_NPC.
	/// </summary>
	[Serializable]
	public class WBObject_NPC : LORDELIX.WBObject
	{
		public String	Name = "";
		public int		_X;
		public int		_Y;
		public int		pingX;
		public int		pingY;
		public byte		position;
		public float	blickrichtung;

		/// <summary>
		/// Not serialized; null after deserialization until assigned again.
		/// </summary>
		[NonSerialized]
		public Whiteboard	_WB;
		[NonSerialized]
		public bool			AttributeboxIsLoaded = false;

		public WBObject_NPC(int x, int y, Color col, int _drawwidth, byte _opacity)
		{
			_X			= x;
			_Y			= y;
			this.color	= col;
			this.drawwidth = _drawwidth;
			this.opacity = _opacity;
		}
		/// <summary>
		/// WBObject_Player's message constructor chains to this one implicitly.
		/// </summary>
		public WBObject_NPC() : base()
		{
		}
		public WBObject_NPC(NetMsgObj_Read _msg)
		{
			color = Color.FromArgb(_msg.ReadInt32());
			drawwidth = _msg.ReadInt32();
			OffsetX = _msg.ReadInt32();
			OffsetY = _msg.ReadInt32();
			_X = _msg.ReadInt32();
			_Y = _msg.ReadInt32();
			// blickrichtung is read before position here; WBObject_Player uses the opposite order.
			blickrichtung = _msg.ReadFloat();
			position = _msg.ReadByte();
			Name = _msg.ReadString();
			opacity = _msg.ReadByte();
		}
		public override NetMsgObj_Send GetSendMsg(int index)
		{
			NetMsgObj_Send msg = new NetMsgObj_Send();
			msg.Write((byte)NetMsg.WBNPC);
			msg.Write(index);
			msg.Write(this.color.ToArgb());
			msg.Write(drawwidth);
			msg.Write(OffsetX);
			msg.Write(OffsetY);
			msg.Write(_X);
			msg.Write(_Y);
			msg.Write(this.blickrichtung);
			msg.Write(this.position);
			msg.Write(Name);
			msg.Write(opacity);

			return msg;
		}
		public void CalculateBorders(Graphics _g, frmMain main)
		{

		}
	}
}
