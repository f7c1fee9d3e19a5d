/*
 * Freehand stroke kept as an ordered list of points. AddPoint appends a point only if it is not
 * already anywhere in the list, so a stroke that returns to an earlier pixel does not record it
 * twice. On the wire the point count comes first, followed by X,Y pairs; GetSendMsg writes this
 * and the message constructor reads it in the same order. CalculateBorders scans the points for
 * the bounding box.
 */
using System;
using System.Drawing;
using System.Collections;

using ICSharpCode.SharpZipLib.BZip2;

namespace LORDELIX
{
	/// <summary>
	/// Summary description for WhiteboardObj_Lines.
	/// </summary>

	[Serializable]
	public class WBObject_Lines : LORDELIX.WBObject
	{
		/// <summary>
		/// Returns a fresh copy on each access, so editing the array does not change the stroke,
		/// and loops that read points repeatedly copy it each time.
		/// </summary>
		public Point[] points
		{ get {   Point[] pt = new Point[_points.Count];
				  _points.CopyTo(pt);
				  return pt;
			  }
		}
		private ArrayList _points = new ArrayList();

		public WBObject_Lines() : base()
		{
		}
		public WBObject_Lines(int x, int y, Color _col, int _drawwidth, byte _opacity)
		{
			this.AddPoint(x, y);
			this.color		= _col;
			this.drawwidth	= _drawwidth;
			this.opacity	= _opacity;
		}
		public WBObject_Lines(NetMsgObj_Read _msg)
		{
			this.color = Color.FromArgb(_msg.ReadInt32());
			drawwidth = _msg.ReadInt32();
			OffsetX = _msg.ReadInt32();
			OffsetY = _msg.ReadInt32();

			int count = _msg.ReadInt32();
			// i steps by 2 up to count*2, so exactly count points are read, each as X then Y.
			for (int i=0; i<(count*2); i+=2)
			{
				Point val = new Point(_msg.ReadInt32(),
					_msg.ReadInt32());
				this._points.Add(val);
			}
			
			opacity = _msg.ReadByte();
			
		}
		public void AddPoint(int x, int y)
		{
			Point p = new Point(x, y);
			// Contains compares against every stored point, so the cost grows with the stroke
			// length.
			if(!_points.Contains(p))
			{
				_points.Add(p);
			}
		}

		public override NetMsgObj_Send GetSendMsg(int index)
		{
			//0 = Identier
			//1-4 = index
			//5-9 = Farbe Folgende Zahl
			//10-13 = Breite des Pinsels für diese Linie
			//14-17 = OffsetX (für die PixBox)
			//18-21 = OffsetY (für die PixBox)
			//22-25 = Num der Punkte
			//26 - ... = Punkte

			NetMsgObj_Send msg = new NetMsgObj_Send();
			msg.Write((byte)NetMsg.WBLines);
			msg.Write(index);
			msg.Write(this.color.ToArgb());
			msg.Write(drawwidth);
			msg.Write(OffsetX);
			msg.Write(OffsetY);
			msg.Write(points.Length);
			// Values come from _points directly; points.Length only supplies the count.
			for(int i=0; i<points.Length; i++) 
			{
				msg.Write(((Point)_points[i]).X);
				msg.Write(((Point)_points[i]).Y);
			}
			msg.Write(opacity);

			return msg;
		}
		

		public override void CalculateBorders()
		{
			// Needs at least one point. Starting all four edges at point 0 makes the else-if
			// branches correct, since one value cannot be both below the current minimum and above
			// the current maximum.
			this._Top = this.points[0].Y;
			this._Bottom = this.points[0].Y;
			this._Left = this.points[0].X;
			this._Right = this.points[0].X;
			
			for(int i=1; i < points.Length; i++)
			{
				if( this.points[i].Y < this._Top)
				{
					this._Top = this.points[i].Y;
				}
				else if( this.points[i].Y > this._Bottom )
				{
					this._Bottom = this.points[i].Y;
				}
				
				if( this.points[i].X < this._Left)
				{
					this._Left = this.points[i].X;
				}
				else if( this.points[i].X > this._Right)
				{
					this._Right = this.points[i].X;
				}
			}

		}
	}
}
