using System;
using System.Drawing;

namespace DH_Client {
	/// <summary>
	/// Summary description for Trig.
	/// </summary>
	public class Trig
	{
		/// <summary>
		/// Returns the signed angle at b between the rays to a and c, in the range -PI to PI; the
		/// sign follows the cross product, so swapping a and c flips it.
		/// </summary>
		public static double CalculateAngleBetween (Point a, Point b, Point c)
		{
			double dotProd  = Dot   (a, b, c);
			double crossProd= Cross (a, b, c);
			return ATan2 (crossProd, dotProd); // this works out -PI < x < PI
		}

		private static double Dot (Point a, Point b, Point c)
		{
			// Both vectors point into b (b minus a, b minus c), and Cross uses the same
			// orientation so the two results agree on sign.
			double ab = b.X - a.X;
			double aby = b.Y - a.Y;
			double bc  = b.X - c.X;
			double bcy = b.Y - c.Y;
			return (ab * bc + aby * bcy);
		}

		private static double Cross (Point a, Point b, Point c)
		{
			double ab = b.X - a.X;
			double aby = b.Y - a.Y;
			double bc  = b.X - c.X;
			double bcy = b.Y - c.Y;
			return (ab * bcy - aby * bc);
		}

		// calculate the arc tangent from the given opposite and adjacent values.
		// This method has two advantages over standard Atan:
		// 1) you can handle a zero adjacent (returns PI/2)
		// 2) you get an angle between -PI and PI rather than -PI/2 and PI/2
		private static double ATan2 (double opp, double adj)
		{
			double atan;
			// A zero adjacent would divide by zero, so the angle is set to PI/2 and the sign is
			// restored below.
			if (Math.Abs(adj) < double.Epsilon)
				atan = Math.PI/2.0;
			else
				atan = Math.Abs(Math.Atan (opp / adj));
			// A negative adjacent puts the angle in the left half-plane; for example opp 1, adj -1
			// gives PI - PI/4 = 3PI/4.
			if (adj < 0.0) atan = Math.PI - atan;
			// correct for lost sign
			if (opp < 0.0) atan = -atan;
			return atan;
		}

		/// <summary>
		/// Maps an angle in radians to a quadrant number from 1 to 4, with positive angles counted
		/// above the x axis.
		/// </summary>
		public static int QuadrantFor (double angle)
		{
			double abs = Math.Abs (angle);
			if (abs < Math.PI/2.0) {
				// Because abs is below PI/2 here, the upper bound 3PI/4 is always met, so any
				// positive angle gives 1 and zero or a negative angle gives 4.
				if (angle > 0.0 && angle <= 3.0*Math.PI/4.0) {
					return 1;
				} else {
					return 4;
				}
			} else {
				// in quadrants 2 or 3
				if (angle < 0.0) {
					// Angles arriving from CalculateAngleBetween never reach PI in magnitude, so
					// this test always passes and negative angles give 3.
					if (angle < Math.PI)
						return 3;
					else
						return 2;
				} else {
					if (angle < Math.PI)
						return 2;
					else
						return 3;
				}
			}
		}
	}
}
