using System;

namespace DH_Client
{
	/// <summary>
	/// A timer for one ping (Key is the pinging NPC's index, or the GM's temporary ping mark's
	/// key with DeleteTempObject set), also used for the delayed send of the grid setting.
	/// </summary>
	public class PingTimer : System.Timers.Timer
	{
		public int Key;
		public bool DeleteTempObject;

		public PingTimer(double interval) : base(interval)
		{
		}
	}

	/// <summary>
	/// The timer of a deferred paint of a temporary object, which it holds in o.
	/// </summary>
	public class PaintTimerTemp : System.Timers.Timer
	{
		public object o;

		public PaintTimerTemp(double interval) : base(interval)
		{
		}
	}
}
