/*
 * Straight line segment on the whiteboard, stored as start and end points. The drawing constructor
 * sets only the start and leaves the end to be set afterwards. The message constructor reads
 * fields in the same order GetSendMsg writes them, so the two must change together.
 * CalculateBorders turns the endpoints into a bounding box whatever the drawing direction.
 */
using System;
using System.Drawing;

using ICSharpCode.SharpZipLib.BZip2;

namespace LORDELIX
{
	/// <summary>
	/// Summary description for WhiteboardObj_Line.
	/// </summary>

	[Serializable]
	public class WBObject_Line : LORDELIX.WBObject
	{
		public int		StartX;
		public int		StartY;
		public int		EndX;
		public int		EndY;

		public WBObject_Line(int x, int y, Color col, int _drawwidth, byte _opacity)
		{
			StartX 		= x;
			StartY		= y;
			this.color		= col;
			this.drawwidth	= _drawwidth;
			this.opacity	= _opacity;
		}
		public WBObject_Line(NetMsgObj_Read _msg)
		{
			// Color travels as a single ARGB int.
			this.color = Color.FromArgb(_msg.ReadInt32());
			drawwidth = _msg.ReadInt32();
			OffsetX = _msg.ReadInt32();
			OffsetY = _msg.ReadInt32();
			StartX = _msg.ReadInt32();
			StartY = _msg.ReadInt32();
			EndX = _msg.ReadInt32();
			EndY = _msg.ReadInt32();
			opacity = _msg.ReadByte();
		}
		public override NetMsgObj_Send GetSendMsg(int index)
		{
			NetMsgObj_Send msg = new NetMsgObj_Send();
			msg.Write((byte)NetMsg.WBLine);
			msg.Write(index);
			msg.Write(this.color.ToArgb());
			msg.Write(drawwidth);
			msg.Write(OffsetX);
			msg.Write(OffsetY);
			msg.Write(StartX);
			msg.Write(StartY);
			msg.Write(EndX);
			msg.Write(EndY);
			msg.Write(opacity);

			return msg;
		}

		public override void CalculateBorders()
		{
			// Takes min and max per axis, e.g. start (50,20) and end (10,40) give left 10, right
			// 50, top 20, bottom 40.
			_Left = (StartX < EndX) ? StartX : EndX;
			_Right = (StartX > EndX) ? StartX : EndX;
			_Top = (StartY < EndY) ? StartY : EndY;
			_Bottom = (StartY > EndY) ? StartY : EndY;
		}
	}
}
