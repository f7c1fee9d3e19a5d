/*
 * Keeps the whiteboard's objects in a hashtable keyed by index, next to a list of those indices in
 * the order they arrived. Each add or delete that changes the collections refreshes the main
 * window's list box, and adding also updates the count label. Adding an index that is already
 * present does nothing, and deleting disposes the object before removing it from both collections.
 * The move-related fields are excluded from serialization.
 */
using System;
using System.Collections;
using System.Drawing;

namespace LORDELIX
{
	/// <summary>
	/// Summary description for Whiteboard.
	/// </summary>
	[Serializable]
	public class Whiteboard
	{
		public ArrayList		WB_Objects_Indices = new ArrayList();
		public Hashtable		WB_Objects = new Hashtable();

		[NonSerialized]
		public ArrayList		MoveObjectStartX;
		[NonSerialized]
		public ArrayList		MoveObjectStartY;
		[NonSerialized]
		public ArrayList		IndexOfObjectToMove;
		[NonSerialized]
		public bool				HaveObjectToMove;

		public byte				Paint_Mode;
		public int				last_Object;
		public Rectangle		SelectionRect;
		public DH_main			mainDH;


		public Whiteboard(DH_main _mainfrm)
		{
			mainDH = _mainfrm;
		}

		public void AddReceivedObject(Object _obj, int index)
		{
			// The duplicate check keeps the list and the hashtable in step; Hashtable.Add would
			// throw on a repeated key.
			if(!WB_Objects_Indices.Contains(index))
			{
				WB_Objects.Add(index, _obj);
				WB_Objects_Indices.Add(index);
				mainDH._main_frm.lbl_WB_Objects.Text = "WB Objects: "+WB_Objects.Count.ToString();
				mainDH.WBObjectsToListbox(WB_Objects);
			}
		}
		public void DeleteObject(int index)
		{
			if(WB_Objects_Indices.Contains(index))
			{
				((LORDELIX.WBObject)WB_Objects[index]).Dispose();
				// The object has already been disposed above, before it leaves both collections.
				WB_Objects.Remove(index);
				WB_Objects_Indices.Remove(index);
				mainDH.WBObjectsToListbox(WB_Objects);
			}
		}
	}
}
