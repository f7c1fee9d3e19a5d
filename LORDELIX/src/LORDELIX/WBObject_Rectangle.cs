/*
 * Rectangle shape, optionally filled. The drawing constructor records only an anchor point in
 * StartX/StartY, which are not serialized. The shape itself lives in _rect, which travels as X, Y,
 * Width, Height in the order GetSendMsg and the message constructor share. CalculateBorders copies
 * _rect's edges.
 */
using System;
using System.Drawing;

using ICSharpCode.SharpZipLib.BZip2;

namespace LORDELIX
{
	/// <summary>
	/// Summary description for WhiteboardObj_Rectangle.
	/// </summary>
	[Serializable]
	public class WBObject_Rectangle : LORDELIX.WBObject
	{
		public Rectangle	_rect;
		public bool			filled = false;
		/// <summary>
		/// Anchor used while drawing only; neither serialized nor sent, so it is 0 on a received
		/// copy.
		/// </summary>
		[NonSerialized]
		public int			StartX;
		[NonSerialized]
		public int			StartY;

		public WBObject_Rectangle(int x, int y, Color col, int _drawwidth, byte _opacity)
		{
			StartX 		= x;
			StartY		= y;
			this.color		= col;
			this.drawwidth	= _drawwidth;
			this.opacity	= _opacity;
		}

		public WBObject_Rectangle(NetMsgObj_Read _msg)
		{
			this.color = Color.FromArgb(_msg.ReadInt32());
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
		public override NetMsgObj_Send GetSendMsg(int index)
		{
			NetMsgObj_Send msg = new NetMsgObj_Send();
			msg.Write((byte)NetMsg.WBRectangle);
			msg.Write(index);
			msg.Write(this.color.ToArgb());
			msg.Write(drawwidth);
			msg.Write(OffsetX);
			msg.Write(OffsetY);
			msg.Write(_rect.X);
			msg.Write(_rect.Y);
			msg.Write(_rect.Width);
			msg.Write(_rect.Height);
			msg.Write(filled);
			msg.Write(opacity);

			return msg;
		}

		public override void CalculateBorders()
		{
			// Right and Bottom are X+Width and Y+Height, e.g. X=10 and Width=30 give a right edge
			// of 40.
			this._Top = _rect.Top;
			this._Left = _rect.Left;
			this._Right = _rect.Right;
			this._Bottom = _rect.Bottom;
		}
	}
}
