/*
 * Text label placed at _X/_Y. The drawing constructor sets both the position and the StartX/StartY
 * anchor, which is not serialized. The message carries color, width, offsets, text, position and
 * opacity in one order shared by GetSendMsg and the message constructor. The border calculation
 * needs a Graphics because the box is measured from the rendered string.
 */
using System;
using System.Drawing;

using ICSharpCode.SharpZipLib.BZip2;

namespace LORDELIX
{
	/// <summary>
	/// Summary description for WhiteboardObj_Text.
	/// </summary>
	[Serializable]
	public class WBObject_Text : LORDELIX.WBObject
	{
		public string		text;
		[NonSerialized]
		public int			StartX;
		[NonSerialized]
		public int			StartY;
		public int			_X;
		public int			_Y;

		public WBObject_Text(int x, int y, Color col, byte _opacity)
		{
			_X			= x;
			_Y			= y;

			StartX		= x;
			StartY		= y;

			this.color		= col;
			this.opacity	= _opacity;
		}
		public WBObject_Text(NetMsgObj_Read _msg)
		{
			this.color = Color.FromArgb(_msg.ReadInt32());
			drawwidth = _msg.ReadInt32();
			OffsetX = _msg.ReadInt32();
			OffsetY = _msg.ReadInt32();
			text = _msg.ReadString();
			_X = _msg.ReadInt32();
			_Y = _msg.ReadInt32();
			opacity = _msg.ReadByte();
		}
		public override NetMsgObj_Send GetSendMsg(int index)
		{
			NetMsgObj_Send msg = new NetMsgObj_Send();
			msg.Write((byte)NetMsg.WBText);
			msg.Write(index);
			msg.Write(this.color.ToArgb());
			msg.Write(drawwidth);
			msg.Write(OffsetX);
			msg.Write(OffsetY);
			msg.Write(text);
			msg.Write(_X);
			msg.Write(_Y);
			msg.Write(opacity);
			return msg;
		}

		public void CalculateBorders(Graphics _g)
		{
			// Measured with an 8-point generic sans-serif font, so the box fits only text drawn in
			// that font; the size is truncated to whole pixels, e.g. a width of 42.7 becomes 42.
			Font _tmpfont = new Font(FontFamily.GenericSansSerif, 8);
			SizeF textsize = _g.MeasureString(text, _tmpfont);
			_tmpfont.Dispose();
			this._Top = this._Y;
			this._Left = this._X;
			this._Right = this._X + (int)textsize.Width;
			this._Bottom = this._Y + (int)textsize.Height;

		}

	}
}
