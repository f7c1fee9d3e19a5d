/*
 * Declares gdi32 entry points for a memory device context, selecting an object into it, a block
 * copy, and releasing the context and GDI objects.
 */
using System;
using System.Runtime.InteropServices;

namespace DH_Client
{
	/// <summary>
	/// The gdi32 calls that copy the off-screen whiteboard to the screen.
	/// </summary>
	public class Win32Support
	{
		public enum TernaryRasterOperations : uint
		{
			/// <summary>
			/// Raster operation for BitBlt: the destination takes the source pixels unchanged.
			/// </summary>
			SRCCOPY = 0x00CC0020
		}

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteDC(IntPtr hdc);

		/// <summary>
		/// A context from CreateCompatibleDC is freed with DeleteDC, and other GDI objects are
		/// freed with DeleteObject.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);
	}
}
