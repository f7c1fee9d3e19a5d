/*
 * Fills or strokes a rounded rectangle on the wrapped Graphics. Both public methods build the
 * outline with RoundRectangle and dispose of the path after drawing with it once.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DH_Client
{
	/// <summary>
	/// Rounded rectangles on a Graphics (attribute boxes, the image resize grip).
	/// </summary>
	public class ExtendedGraphics
	{
		private Graphics _graphics;

		public Graphics Graphics
		{
			get { return _graphics; }
		}

		public ExtendedGraphics(Graphics graphics)
		{
			_graphics = graphics;
		}

		public void FillRoundRectangle(Brush brush, float x, float y, float width, float height, float radius)
		{
			using (GraphicsPath path = RoundRectangle(x, y, width, height, radius))
				_graphics.FillPath(brush, path);
		}

		public void DrawRoundRectangle(Pen pen, float x, float y, float width, float height, float radius)
		{
			using (GraphicsPath path = RoundRectangle(x, y, width, height, radius))
				_graphics.DrawPath(pen, path);
		}

		private GraphicsPath RoundRectangle(float x, float y, float width, float height, float radius)
		{
			// d is the diameter of each corner arc. The four arcs run clockwise from the top-left
			// corner, and AddArc joins each arc to the one before with a straight edge, so
			// CloseFigure only adds the left edge. For example, x 10, y 10, width 100, height 40
			// and radius 5 give d 10 and a top-right arc box at x 100.
			float d = radius * 2;
			GraphicsPath path = new GraphicsPath();
			path.AddArc(x, y, d, d, 180, 90);
			path.AddArc(x + width - d, y, d, d, 270, 90);
			path.AddArc(x + width - d, y + height - d, d, d, 0, 90);
			path.AddArc(x, y + height - d, d, d, 90, 90);
			path.CloseFigure();
			return path;
		}
	}
}
