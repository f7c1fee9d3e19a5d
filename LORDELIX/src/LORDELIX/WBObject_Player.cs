/*
 * Player variant of the NPC marker that adds a PlayerID and uses its own message type. Its wire
 * order differs from the base class: PlayerID follows _Y, position comes before blickrichtung, and
 * no Name is sent. GetSendMsg and the message constructor here therefore must stay in step with
 * each other, not with WBObject_NPC.
 */
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.BZip2;


namespace LORDELIX
{
	/// <summary>
	/// Summary description for WhiteboardObj_Player.
	/// </summary>
	public class WBObject_Player : LORDELIX.WBObject_NPC
	{
		public int		PlayerID;

		/// <summary>
		/// Reuses the NPC drawing constructor; PlayerID stays 0 until it is set.
		/// </summary>
		public WBObject_Player(int x, int y, Color col, int _drawwidth, byte _opacity) : base(x, y, col, _drawwidth, _opacity)
		{
		}
		public WBObject_Player(NetMsgObj_Read _msg)
		{
			color = Color.FromArgb(_msg.ReadInt32());
			drawwidth = _msg.ReadInt32();
			OffsetX = _msg.ReadInt32();
			OffsetY = _msg.ReadInt32();
			_X = _msg.ReadInt32();
			_Y = _msg.ReadInt32();
			PlayerID = _msg.ReadInt32();
			position = _msg.ReadByte();
			blickrichtung = _msg.ReadFloat();
			opacity = _msg.ReadByte();
		}
		public override NetMsgObj_Send GetSendMsg(int index)
		{
			NetMsgObj_Send msg = new NetMsgObj_Send();
			msg.Write((byte)NetMsg.WBPlayer);
			msg.Write(index);
			msg.Write(color.ToArgb());
			msg.Write(drawwidth);
			msg.Write(OffsetX);
			msg.Write(OffsetY);
			msg.Write(_X);
			msg.Write(_Y);
			msg.Write(PlayerID);
			msg.Write(position);
			msg.Write(blickrichtung);
			msg.Write(opacity);

			return msg;
		}
		public void CalculateBorders(Hashtable _Users, ListBox _lb, Graphics _g, frmMain main)
		{

		}
	}
}
