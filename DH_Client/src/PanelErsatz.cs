using System;
using System.Windows.Forms;

namespace DH_Client
{
	/// <summary>
	/// The whiteboard's scrolling panel: pictureBox1 with a scroll bar 16 px wide at the right and
	/// at the bottom, whose ranges follow the panel's size.
	/// </summary>
	public class PanelErsatz : UserControl
	{
		public PictureBox pictureBox1 = new FocusablePictureBox();
		private HScrollBar hScrollBar = new HScrollBar();
		private VScrollBar vScrollBar = new VScrollBar();

		public event ScrollEventHandler HorzScrollValueChanged;
		public event ScrollEventHandler VertScrollValueChanged;

		/// <summary>
		/// The picture's left edge: 0, or negative as it is scrolled to the right.
		/// </summary>
		public int XPos
		{
			get { return pictureBox1.Left; }
		}

		/// <summary>
		/// The picture's top edge: 0, or negative as it is scrolled down.
		/// </summary>
		public int YPos
		{
			get { return pictureBox1.Top; }
		}

		public PanelErsatz()
		{
			hScrollBar.Scroll += new ScrollEventHandler(hScrollBar_Scroll);
			vScrollBar.Scroll += new ScrollEventHandler(vScrollBar_Scroll);
			pictureBox1.SizeChanged += new EventHandler(pictureBox1_SizeChanged);
			Controls.Add(hScrollBar);
			Controls.Add(vScrollBar);
			Controls.Add(pictureBox1);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			SetScrollRanges();
		}

		private void pictureBox1_SizeChanged(object sender, EventArgs e)
		{
			SetScrollRanges();
		}

		private void SetScrollRanges()
		{
			int visibleWidth = Math.Max(Width - 16, 1);
			int visibleHeight = Math.Max(Height - 16, 1);
			hScrollBar.SetBounds(0, Height - 16, visibleWidth, 16);
			vScrollBar.SetBounds(Width - 16, 0, 16, visibleHeight);

			hScrollBar.Maximum = Math.Max(pictureBox1.Width - 1, 0);
			hScrollBar.LargeChange = Math.Min(visibleWidth, pictureBox1.Width);
			hScrollBar.SmallChange = 20;
			hScrollBar.Value = Math.Min(hScrollBar.Value, Math.Max(pictureBox1.Width - visibleWidth, 0));
			vScrollBar.Maximum = Math.Max(pictureBox1.Height - 1, 0);
			vScrollBar.LargeChange = Math.Min(visibleHeight, pictureBox1.Height);
			vScrollBar.SmallChange = 20;
			vScrollBar.Value = Math.Min(vScrollBar.Value, Math.Max(pictureBox1.Height - visibleHeight, 0));
			pictureBox1.Location = new System.Drawing.Point(-hScrollBar.Value, -vScrollBar.Value);
		}

		private void hScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			pictureBox1.Left = -e.NewValue;
			if (HorzScrollValueChanged != null)
				HorzScrollValueChanged(this, e);
		}

		private void vScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			pictureBox1.Top = -e.NewValue;
			if (VertScrollValueChanged != null)
				VertScrollValueChanged(this, e);
		}

		/// <summary>
		/// frmMain gives the picture the focus on a click, so that Delete and Alt reach the board.
		/// </summary>
		private class FocusablePictureBox : PictureBox
		{
			public FocusablePictureBox()
			{
				SetStyle(ControlStyles.Selectable, true);
			}
		}
	}
}
