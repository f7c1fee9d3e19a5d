/*
 * Keeps the shared board's drawable objects in a hashtable keyed by integer index, with a parallel
 * index list, and renders them into an off-screen bitmap that GDI BitBlt copies onto the main
 * form's picture box. Local adds, moves and deletes are sent through the client's SendData and
 * applied to the local tables; objects and deletions from the network enter through
 * AddReceivedObject and DeleteReceivedObject. Full paints run at most once per 30 ms, and each
 * throttled burst queues one deferred paint on a one-shot timer that fires on the form's thread;
 * shapes still being drawn use their own 35 ms throttle. Selection state (IndexOfObjectToMove, its
 * parallel start lists, HaveObjectToMove and SelectionRect) is shared by the move, delete and
 * drawing routines, and CreateSelectionRectangle must run before the selection frame is drawn.
 * Fields marked NonSerialized are not restored by binary serialization, so InitWB recreates
 * several of them after the object tables are loaded.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Timers;
using System.Xml.Serialization;
namespace DH_Client
{
	#region WhiteBoard Class

	[Serializable()]
	public class Whiteboard
	{
		/// <summary>
		/// Maps each object index to its WBObject subtype. Every add and remove in this class
		/// updates this table and WB_Objects_Indices together, so the two stay in step.
		/// </summary>
		public Hashtable WB_Objects = new Hashtable();
		/// <summary>
		/// Keys in insertion order. The drawing loops walk this list, so within each drawing group
		/// later objects are painted over earlier ones.
		/// </summary>
		public ArrayList WB_Objects_Indices = new ArrayList();
		[NonSerialized()]
		public System.Collections.ArrayList MoveObjectStartX;//Startpunkt des Mauspfeils beim verschieben
		[NonSerialized()]
		public System.Collections.ArrayList MoveObjectStartY;//Startpunkt des Mauspfeils beim verschieben
		[NonSerialized()]
		public System.Collections.ArrayList IndexOfObjectToMove = new System.Collections.ArrayList();//Index des zu verschiebenden Objekts im Hashtable
		[NonSerialized()]
		public bool HaveObjectToMove;//gibt an ob ein Objekt ausgewählt ist, welches verschoben wird

		[NonSerialized()]
		public DH_Client_Main _DH_Client;
		[NonSerialized()]
		public System.Drawing.Rectangle SelectionRect;//Rechteck, dass vom Auswahlrechteck erstellt wird (auch bei mehreren Objekten)
		[NonSerialized()]
		public byte Paint_Mode = (byte)PaintModes.Player;//zondert die Objekte die haltlich gezeichnet werden
		[NonSerialized()]
		public System.Collections.Hashtable GMPingObjexts = new Hashtable();//Die Objekte die der GM auf dem eigenen Screen als Ping auftauchen lässt, Hashtable eignet sich zur schnellen Suche,IDs Vom Typ WBObject
		[NonSerialized()]
		private System.Timers.Timer PaintTimer;
		[NonSerialized()]
		private double lastPaint = 0;
		[NonSerialized()]
		private PaintTimerTemp PaintTimerTemp;
		[NonSerialized()]
		private double lastPaintTemp = 0;
		[NonSerialized()]
		private Bitmap offScreenBmp;
		[NonSerialized()]
		public Bitmap bmptemp;//Wird zum Anzeigen temporärer Objekte benötigt
		[NonSerialized()]
		public Rectangle TempSelectionRect;//Temporäres Rechteck um eindruck eines auswahlrechtecks zu erzeugen
		[NonSerialized()]
		private Font __f = new Font(FontFamily.GenericSansSerif, 8f);
		[NonSerialized()]
		public Hashtable ImageNotCompleteleyDistributed = new Hashtable();//die Indizes von Bildern die noch nicht komplett vom Server empfangen wurden.
		[NonSerialized()]
		public int ActivePlayerControledNPC;//markiert den NPC, der als letztes einen NPC steuert, der linestyle wird im Bild der NPCs verändert (soll bedeuteten, da ist der Spieler dran)
		
		/// <summary>
		/// Needs the main form and its picture box to exist already, because the off-screen bitmap
		/// takes the picture box's current size.
		/// </summary>
		public Whiteboard(DH_Client_Main _soh)
		{
			_DH_Client = _soh;
			offScreenBmp = new Bitmap(_DH_Client._main_frm.pictureBox1.Width,_DH_Client._main_frm.pictureBox1.Height);
		}
		/// <summary>
		/// Rebuilds the non-serialized state: the client reference, a bitmap sized to the picture
		/// box, the font and empty ping and image tables. Initiative attribute boxes are relinked
		/// to the client, and their position and offset are reset to zero, which pins them to the
		/// board origin.
		/// </summary>
		public void InitWB(DH_Client_Main _soh)
		{
			_DH_Client = _soh;
			offScreenBmp = new Bitmap(_DH_Client._main_frm.pictureBox1.Width, _DH_Client._main_frm.pictureBox1.Height);
			__f = new Font(FontFamily.GenericSansSerif, 8f);
			GMPingObjexts = new Hashtable();
			this.ImageNotCompleteleyDistributed = new Hashtable ();


			foreach (int row in WB_Objects_Indices)
			{
				// Exact type comparison: a subclass of WBObject_AttributeBox would not match.
				// Every type test in this class works the same way.
				if(WB_Objects[row].GetType() == typeof(WBObject_AttributeBox) && ((WBObject_AttributeBox)WB_Objects[row]).isInitiativeBox)
				{
					((WBObject_AttributeBox)WB_Objects[row]).main = _soh;
					((WBObject_AttributeBox)WB_Objects[row])._X = 0;
					((WBObject_AttributeBox)WB_Objects[row])._Y = 0;
					((WBObject_AttributeBox)WB_Objects[row]).OffsetX  = 0;
					((WBObject_AttributeBox)WB_Objects[row]).OffsetY  = 0;
				}
			}
		}
		#region Hinzufügen und Erhalten von Objekten
		/// <summary>
		/// Picks an unused random index, broadcasts the object's send message under it, then stores
		/// it through the same path as objects from the network, and returns the index.
		/// </summary>
		public int AddObject(object _obj)
		{
			int dummy = GetNewIndex();
			this._DH_Client.SendData(((WBObject)_obj).GetSendMsg(dummy));
			AddReceivedObject (_obj, dummy);
			return dummy;
		}
		/// <summary>
		/// The caller chooses the index. If it is already in use, AddReceivedObject's collision
		/// branch moves the old occupant to a new index.
		/// </summary>
		public void AddObject(object _obj,int index)
		{
			this._DH_Client.SendData(((WBObject)_obj).GetSendMsg(index));
			AddReceivedObject (_obj, index);
		}
		#endregion
		#region Empfangene Objekte hinzufügen
		/// <summary>
		/// Computes the object's borders by exact type, inserts it or resolves an index collision,
		/// refreshes the NPC list for players and NPCs, and advances the receive counter kept in
		/// the label's Tag.
		/// </summary>
		public void AddReceivedObject(object _obj,int index)
		{
			//Wenn Bild hinzugefügt wird die Verteilung anfordern
			if(_obj.GetType() == typeof(WBObject_Image))
			{
				// WBGotImage with the index tells the others this client has the image. Until all
				// have, the index can sit in ImageNotCompleteleyDistributed, which blocks moving
				// the image.
				var msg = new NetMsgObj_Send();
				msg.Write((byte)NetMsg.WBGotImage);
				msg.Write(index);
				this._DH_Client.SendData(msg);
			}
			//Wenn Text hinzugefügt wird die Referenzlinien neu berechnen, da hier die Größe ermittelt werden muss
			if(_obj.GetType() == typeof(WBObject_Text))
				((WBObject_Text)_obj).CalculateBorders(this._DH_Client._main_frm.pictureBox1.CreateGraphics());
			else if(_obj.GetType() == typeof(WBObject_Player))
				((WBObject_Player)_obj).CalculateBorders(this._DH_Client.UserIDs,this._DH_Client._main_frm.pictureBox1.CreateGraphics(),this._DH_Client._main_frm);
			else if(_obj.GetType() == typeof(WBObject_NPC))
				((WBObject_NPC)_obj).CalculateBorders(this._DH_Client._main_frm.pictureBox1.CreateGraphics(),this._DH_Client._main_frm);
			else
				((WBObject)_obj).CalculateBorders();
			// The normal case: an unused index is added to both tables, so the object goes to the
			// end of the draw order.
			if(!this.WB_Objects.ContainsKey(index))
			{
				this.WB_Objects.Add(index,_obj);
				this.WB_Objects_Indices.Add(index);
			}
			else //Kann Vorkommen wenn ein Spieler beintritt und die Daten des Server eintreffen die, die Daten des Spielers erreicht haben!
			{
				var remObj = WB_Objects [index];
				WB_Objects.Remove (index);
				WB_Objects_Indices.Remove (index);
				WB_Objects.Add (index, _obj);
				WB_Objects_Indices.Add (index);
				var newIndex = this.GetNewIndex ();
				WB_Objects.Add (newIndex, remObj);
				WB_Objects_Indices.Add (newIndex);
			}
			
			// The list is rebuilt on every add of a player or NPC, and only while the mi_NPCInfo
			// menu item is disabled.
			if(_obj.GetType() == typeof(WBObject_Player) || _obj.GetType() == typeof(WBObject_NPC))
			{
				//einfachste Methode: Npc Liste immer wenn Objekt hinzugefügt wird neu generieren
				if(!this._DH_Client._main_frm.mi_NPCInfo.Enabled)
				{
					this._DH_Client._main_frm._frmNPCInfo.UpdateNPCList ();
				}
			}
			//Wird neues Objekt empfangen wird der Ladebalken erhöht
			var TagSplit = _DH_Client._main_frm.lbl_ReceivingObjects.Tag.ToString().Split(new char[]{' '});
			// Any other shape of Tag leaves counter and label unchanged. So does a first number
			// that already equals or exceeds the second.
			if(TagSplit.Length == 2)//TagSplit.Length ist ungleich 2 wenn auf Text & Ladebalken veraltet ist.
			{
				if(int.Parse(_DH_Client._main_frm.lbl_ReceivingObjects.Tag.ToString().Split(new char[]{' '})[0])< int.Parse(_DH_Client._main_frm.lbl_ReceivingObjects.Tag.ToString().Split(new char[]{' '})[1]))
				{
					_DH_Client._main_frm.lbl_ReceivingObjects.Tag = (int.Parse(_DH_Client._main_frm.lbl_ReceivingObjects.Tag.ToString().Split(new char[]{' '})[0])+1).ToString()+@" "+_DH_Client._main_frm.lbl_ReceivingObjects.Tag.ToString().Split(new char[]{' '})[1];
					if(int.Parse(_DH_Client._main_frm.lbl_ReceivingObjects.Tag.ToString().Split(new char[]{' '})[0]) == int.Parse(_DH_Client._main_frm.lbl_ReceivingObjects.Tag.ToString().Split(new char[]{' '})[1]))
					{
						_DH_Client._main_frm.lbl_ReceivingObjects.Text = "";
						_DH_Client._main_frm.SetRedLabelPositions();
					}
					else
					{
						// The localized text read under the key lbl_ReceivingObjects is formatted
						// with the received and the expected count. SetRedLabelPositions runs
						// after every text change.
						_DH_Client._main_frm.lbl_ReceivingObjects.Text = String.Format(_DH_Client._main_frm._L._LS.Read("lbl_ReceivingObjects"),
							_DH_Client._main_frm.lbl_ReceivingObjects.Tag.ToString().Split(new char[]{' '})[0],_DH_Client._main_frm.lbl_ReceivingObjects.Tag.ToString().Split(new char[]{' '})[1]);
						_DH_Client._main_frm.SetRedLabelPositions();
					}
				}
			}
			
		}
		#endregion

		#region Zeichnung
		#region Bitmap zeichnen & Verschieben von Objekten 

		/// <summary>
		/// Creates a Graphics for the picture box and disposes it after the paint, throttled or
		/// not.
		/// </summary>
		public bool DoPaint()
		{
			using (Graphics g = _DH_Client._main_frm.pictureBox1.CreateGraphics())
				return DoPaint(g);
		}
		/// <summary>
		/// Returns false when the call is throttled and true otherwise, including after a logged
		/// exception. Example: a paint at 1000 ms, a call at 1010 starts a 30 ms timer and returns
		/// false, a call at 1020 finds the timer pending and returns false, and the timer then
		/// paints once.
		/// </summary>
		public bool DoPaint(Graphics __G)
		{
			int debugCounter = 0;
			try
			{
				lock(this)
				{
					// Milliseconds since the Unix epoch; only the difference from lastPaint
					// matters.
					TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
					double timestamp = t.TotalMilliseconds;
					if(timestamp - lastPaint < 30)
					{
						if(PaintTimer != null)
							return false;
						// AutoReset is false, so the timer fires once, and the handler disposes
						// it.
						PaintTimer = new System.Timers.Timer(30);
						PaintTimer.Elapsed += new System.Timers.ElapsedEventHandler(PaintTimer_Elapsed);
						PaintTimer.AutoReset = false;
						PaintTimer.SynchronizingObject = _DH_Client._main_frm;//paints on the window's thread, as its changes are made
						PaintTimer.Start();
						return false;
					}
					lastPaint = timestamp;

					// Monitor locks are reentrant on one thread, so taking the lock again while
					// the outer lock is held does not block.
					lock(this)
					{
						// Rebuilds SelectionRect first so the frame drawn inside DrawOnBitmap
						// matches the current offsets.
						CreateSelectionRectangle();
						// DrawOnBitmap draws into the bitmap it is given and returns that same
						// instance.
						offScreenBmp = DrawOnBitmap(offScreenBmp,ref debugCounter,true);

						Rectangle temprect = new Rectangle((_DH_Client._main_frm.panelErsatz1.XPos*-1),(_DH_Client._main_frm.panelErsatz1.YPos*-1),_DH_Client._main_frm.panelErsatz1.Width-16,_DH_Client._main_frm.panelErsatz1.Height-16);
					
						// GetHbitmap makes a separate GDI bitmap from the managed one. It is
						// selected into a memory DC compatible with the target, and the target's
						// HDC is released before it is requested again.
						IntPtr dest = __G.GetHdc();
						IntPtr hdc = Win32Support.CreateCompatibleDC(dest);
						IntPtr bitmap = offScreenBmp.GetHbitmap();
						Win32Support.SelectObject(hdc, bitmap);
						Graphics tempgraph = Graphics.FromHdc(hdc);
						__G.ReleaseHdc(dest);

						IntPtr dest_dest = __G.GetHdc();
						IntPtr dest_hdc = tempgraph.GetHdc();

						// Copies the whole bitmap to the target's top-left corner with SRCCOPY.
						Win32Support.BitBlt(dest_dest, 0, 0, offScreenBmp.Width, offScreenBmp.Height, dest_hdc, 0, 0,Win32Support.TernaryRasterOperations.SRCCOPY);
						
						// Each HDC is released on the Graphics it came from. DeleteDC and
						// DeleteObject free the DC from CreateCompatibleDC and the bitmap from
						// GetHbitmap, which the garbage collector does not reclaim.
						__G.ReleaseHdc(dest_dest);
						tempgraph.ReleaseHdc(dest_hdc);
						tempgraph.Dispose();
						Win32Support.DeleteDC(hdc);
						Win32Support.DeleteObject(bitmap);
					}
					return true;
				}
			}
			catch(Exception f)
			{
				// DrawOnBitmap sets debugCounter through ref to stage markers from 100 up to 1100,
				// so the log shows the last stage reached before the exception.
				_DH_Client.log.error(this.GetType().ToString(),"DoPaint() - " + debugCounter.ToString() + ":",f);
			}
			return true;
		}
		/// <summary>
		/// Skips the throttle and renders only the unselected objects, with no selection frame and
		/// no Alt links. DrawSelectedObjects can then draw the selected objects over a copy of the
		/// result.
		/// </summary>
		public bool DoPaintWithoutSelectedObjects(Graphics __G)
		{
			int debugCounter = 0;
			try
			{
				lock(this)
				{
						CreateSelectionRectangle();
						offScreenBmp = DrawOnBitmap(offScreenBmp,ref debugCounter,false);
						
						Rectangle temprect = new Rectangle((_DH_Client._main_frm.panelErsatz1.XPos*-1),(_DH_Client._main_frm.panelErsatz1.YPos*-1),_DH_Client._main_frm.panelErsatz1.Width-16,_DH_Client._main_frm.panelErsatz1.Height-16);
					
						IntPtr dest = __G.GetHdc();
						IntPtr hdc = Win32Support.CreateCompatibleDC(dest);
						IntPtr bitmap = offScreenBmp.GetHbitmap();
						Win32Support.SelectObject(hdc, bitmap);
						Graphics tempgraph = Graphics.FromHdc(hdc);
						__G.ReleaseHdc(dest);

						IntPtr dest_dest = __G.GetHdc();
						IntPtr dest_hdc = tempgraph.GetHdc();

						Win32Support.BitBlt(dest_dest, 0, 0, offScreenBmp.Width, offScreenBmp.Height, dest_hdc, 0, 0,Win32Support.TernaryRasterOperations.SRCCOPY);
						
						__G.ReleaseHdc(dest_dest);
						tempgraph.ReleaseHdc(dest_hdc);
						tempgraph.Dispose();
						Win32Support.DeleteDC(hdc);
						Win32Support.DeleteObject(bitmap);
					
					return true;
				}
			}
			catch(Exception f)
			{
				_DH_Client.log.error(this.GetType().ToString(),"DoPaintWithoutSelectedObjects() - " + debugCounter.ToString() + ":",f);
			}
			return true;
		}
		/// <summary>
		/// SynchronizingObject makes this run on the form's thread. The parameterless DoPaint
		/// creates and disposes its own Graphics.
		/// </summary>
		private void PaintTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			PaintTimer.Stop();
			PaintTimer.Dispose();
			// The slot reopens before the deferred DoPaint runs, so a request that comes while it
			// paints, or one that throttles it, gets a timer of its own and is shown.
			PaintTimer = null;
			this.DoPaint ();
		}
		/// <summary>
		/// Draws a shape still being edited over a GDI copy of the last full paint and copies the
		/// visible area to the screen. Because the copy is deleted afterwards, offScreenBmp stays
		/// unchanged and each call starts again from the last full paint.
		/// </summary>
		public void DoPaintTempObj(Graphics __G,object _temp)
		{
			TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
			double timestamp = t.TotalMilliseconds;
			// Within 35 ms of the last temporary paint, the first call queues a deferred paint and
			// any later call returns while it is pending.
			if(timestamp - this.lastPaintTemp < 35)
			{
				if(this.PaintTimerTemp != null)
					return;
				PaintTimerTemp = new PaintTimerTemp(35);
				// Keeps the reference passed to the first throttled call; later calls while the
				// timer is pending do not replace it.
				PaintTimerTemp.o = _temp;
				PaintTimerTemp.Elapsed += new System.Timers.ElapsedEventHandler(PaintTimerTemp_Elapsed);
				PaintTimerTemp.AutoReset = false;
				PaintTimerTemp.SynchronizingObject = _DH_Client._main_frm;
				PaintTimerTemp.Start();
				return;
			}
			lastPaintTemp = timestamp;

			lock(this)
			{
				Graphics __graphics = __G;
				IntPtr dest = __G.GetHdc();
				IntPtr hdc = Win32Support.CreateCompatibleDC(dest);
				IntPtr bitmap = offScreenBmp.GetHbitmap();
				Win32Support.SelectObject(hdc, bitmap);
				__graphics = Graphics.FromHdc(hdc);
				__G.ReleaseHdc(dest);
				// Only lines, polylines, rectangles and circles are drawn here; any other type
				// only refreshes the visible area.
				if(_temp.GetType() == typeof(WBObject_Line))
				{
					__graphics.DrawLine(((WBObject)_temp).pen,
						((WBObject_Line)_temp).StartX + ((WBObject_Line)_temp).OffsetX,
						((WBObject_Line)_temp).StartY + ((WBObject_Line)_temp).OffsetY,
						((WBObject_Line)_temp).EndX + ((WBObject_Line)_temp).OffsetX,
						((WBObject_Line)_temp).EndY + ((WBObject_Line)_temp).OffsetY);
				}
				else if(_temp.GetType() == typeof(WBObject_Lines))
				{
					// The points are drawn as stored, with no offset applied.
					Point[] points = ((WBObject_Lines)_temp).points;
					__graphics.DrawLines(((WBObject)_temp).pen,points);
				}
				else if(_temp.GetType() == typeof(WBObject_Rectangle))
				{
					Rectangle temp =((WBObject_Rectangle)_temp)._rect;
					temp.Offset(((WBObject_Rectangle)_temp).OffsetX,((WBObject_Rectangle)_temp).OffsetY);
					if(((WBObject_Rectangle)_temp).filled)
						__graphics.FillRectangle(((WBObject)_temp).brush,temp);
					else
						__graphics.DrawRectangle(((WBObject)_temp).pen,temp);
				}
				else if(_temp.GetType() == typeof(WBObject_Circle))
				{
					// The circle is drawn around _X, _Y without adding its offset.
					WBObject_Circle c = (WBObject_Circle)_temp;
					if(c.filled)
						__graphics.FillEllipse(((WBObject)_temp).brush,c._X-c.radius,c._Y-c.radius,2*c.radius,2*c.radius);
					else
					{
						__graphics.DrawEllipse(((WBObject)_temp).pen,c._X-c.radius,c._Y-c.radius,2*c.radius,2*c.radius);
						// An unfilled circle gets a 4x4 dot at its centre.
						__graphics.FillEllipse(((WBObject)_temp).brush,c._X-2,c._Y-2,4,4);
					}
				}
				// Visible area in board coordinates: XPos and YPos are negated to give the left
				// and top, and 16 is taken off the panel's width and height. Example: XPos -200,
				// YPos -50 and a 800x600 panel give (200, 50, 784, 584).
				Rectangle temprect = new Rectangle((_DH_Client._main_frm.panelErsatz1.XPos*-1),(_DH_Client._main_frm.panelErsatz1.YPos*-1),_DH_Client._main_frm.panelErsatz1.Width-16,_DH_Client._main_frm.panelErsatz1.Height-16);
			
				IntPtr dest_dest = __G.GetHdc();
				IntPtr dest_hdc = __graphics.GetHdc();

				// Source and destination use the same coordinates, so only the visible part is
				// copied, to the same place.
				Win32Support.BitBlt(dest_dest, temprect.Left, temprect.Top, temprect.Width, temprect.Height, dest_hdc, temprect.Left, temprect.Top,Win32Support.TernaryRasterOperations.SRCCOPY);
			
				__G.ReleaseHdc(dest_dest);
				__graphics.ReleaseHdc(dest_hdc);
			
				Win32Support.DeleteDC(hdc);
				Win32Support.DeleteObject(bitmap);
				__graphics.Dispose();
			}
		}
		/// <summary>
		/// The field is cleared only after the deferred paint, so a temporary paint requested
		/// meanwhile still finds a timer set. Disposing the timer does not clear o, which is read
		/// afterwards.
		/// </summary>
		private void PaintTimerTemp_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			this.PaintTimerTemp.Stop();
			this.PaintTimerTemp.Dispose();
			this.DoPaintTempObj(this._DH_Client._main_frm.pictureBox1.CreateGraphics(),this.PaintTimerTemp.o);
			this.PaintTimerTemp = null;
		}
		#endregion

		#region Verschiebeaktion abschließen

		/// <summary>
		/// Sends the final offset of each selected object other than attribute boxes. It neither
		/// repaints nor clears the selection.
		/// </summary>
		public void UpdateObject()
		{
			for(int i = 0;i<IndexOfObjectToMove.Count;i++)
			{
				if(WB_Objects[(int)IndexOfObjectToMove[i]].GetType() != typeof(WBObject_AttributeBox))
				{
					NetMsgObj_Send msg = new NetMsgObj_Send();
					// Attribute boxes are not sent here. Every other selected object sends
					// WBObjectOffsetUpdate with its index and final OffsetX/OffsetY.
					msg.Write((byte)NetMsg.WBObjectOffsetUpdate);
					msg.Write((int)IndexOfObjectToMove[i]);
					msg.Write(((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]]).OffsetX);
					msg.Write(((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]]).OffsetY);
					this._DH_Client.SendData(msg);
				}
			}
		}
		#endregion

		#region Objekt unter Cursor ermitteln
		/// <summary>
		/// Tests the object's bounds shifted by its offset, with strict inequalities, so the border
		/// pixels do not count. Example: _Left 10, OffsetX 5 and _Right 30 give a rectangle from 15
		/// to 35, which hits x from 16 to 34.
		/// </summary>
		public bool DoesIntersect(int index,int x,int y)
		{
			Rectangle temp = new System.Drawing.Rectangle(((WBObject)WB_Objects[index])._Left + ((WBObject)WB_Objects[index]).OffsetX,((WBObject)WB_Objects[index])._Top + ((WBObject)WB_Objects[index]).OffsetY,((WBObject)WB_Objects[index])._Right - ((WBObject)WB_Objects[index])._Left,((WBObject)WB_Objects[index])._Bottom - ((WBObject)WB_Objects[index])._Top);
			return (x > temp.Left & x < temp.Right & y > temp.Top & y < temp.Bottom);
		}
		/// <summary>
		/// The bool only selects this overload. The object is cast to WBObject_AttributeBox, so any
		/// other type throws InvalidCastException.
		/// </summary>
		public bool DoesIntersect(int index,int x,int y,bool isAttributeBox)
		{
			Rectangle temp = new System.Drawing.Rectangle(((WBObject_AttributeBox)WB_Objects[index])._Left + ((WBObject_AttributeBox)WB_Objects[index]).OffsetX,((WBObject_AttributeBox)WB_Objects[index])._Top + ((WBObject_AttributeBox)WB_Objects[index]).OffsetY,((WBObject_AttributeBox)WB_Objects[index])._Right - ((WBObject_AttributeBox)WB_Objects[index])._Left,((WBObject_AttributeBox)WB_Objects[index])._Bottom - ((WBObject_AttributeBox)WB_Objects[index])._Top);
			return (x > temp.Left & x < temp.Right & y > temp.Top & y < temp.Bottom);
		}
		/// <summary>
		/// The same strict-inequality test against a rectangle the caller supplies.
		/// </summary>
		public bool DoesIntersect(System.Drawing.Rectangle _R,int x,int y)
		{
			return (x > _R.Left & x < _R.Right & y > _R.Top & y < _R.Bottom);
		}
		#endregion

		#region Auswahlrechteck zeichnen
		/// <summary>
		/// Zeroes the rubber band in place; nothing is repainted here.
		/// </summary>
		public void RemoveSelectionRectangle()
		{
			TempSelectionRect.X = 0;TempSelectionRect.Y = 0;TempSelectionRect.Width = 0;TempSelectionRect.Height = 0;
		}

		/// <summary>
		/// Draws a red dash-dot rubber band over a GDI copy of the last full paint and copies the
		/// visible area to the screen. The copy is deleted afterwards, so each call removes the
		/// previous band.
		/// </summary>
		public void DrawSelectionRectangle(int x1, int y1, int x2, int y2) 
		{
				lock(this)
				{
					Graphics __graphics = _DH_Client._main_frm.pictureBox1.CreateGraphics();
					Graphics __G = __graphics;
					IntPtr dest = __graphics.GetHdc();
					IntPtr hdc = Win32Support.CreateCompatibleDC(dest);
					IntPtr bitmap = offScreenBmp.GetHbitmap();
					Win32Support.SelectObject(hdc, bitmap);
					__G = Graphics.FromHdc(hdc);
					__graphics.ReleaseHdc(dest);

					// The corners are normalised whatever their order. Example: x1 50 and x2 20
					// give X 20 and Width 30.
					TempSelectionRect = new Rectangle();
					if(x1<x2)
					{
						TempSelectionRect.X = x1;
						TempSelectionRect.Width = x2-x1;
					}
					else
					{
						TempSelectionRect.X = x2;
						TempSelectionRect.Width = x1-x2;
					}
					if(y1<y2)
					{
						TempSelectionRect.Y = y1;
						TempSelectionRect.Height = y2-y1;
					}
					else
					{
						TempSelectionRect.Y = y2;
						TempSelectionRect.Height = y1-y2;
					}

					using(Pen p = new Pen(Color.Red,2))
					{
						p.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
						__G.DrawRectangle(p,TempSelectionRect);
					}
					Rectangle temprect = new Rectangle((_DH_Client._main_frm.panelErsatz1.XPos*-1),(_DH_Client._main_frm.panelErsatz1.YPos*-1),_DH_Client._main_frm.panelErsatz1.Width-16,_DH_Client._main_frm.panelErsatz1.Height-16);
				
					IntPtr dest_dest = __graphics.GetHdc();
					IntPtr dest_hdc = __G.GetHdc();

					Win32Support.BitBlt(dest_dest, temprect.Left, temprect.Top, temprect.Width, temprect.Height, dest_hdc, temprect.Left, temprect.Top,Win32Support.TernaryRasterOperations.SRCCOPY);
					
					__graphics.ReleaseHdc(dest_dest);
					__G.ReleaseHdc(dest_hdc);
					Win32Support.DeleteDC(hdc);
					Win32Support.DeleteObject(bitmap);
					__G.Dispose();
				}
		}
		#endregion

		/// <summary>
		/// Images never match, so a rubber band cannot select them. Width and height are absolute
		/// differences, and the origin is (x1, y1).
		/// </summary>
		public bool DoesRectangleIntersect(int index,int x1,int y1,int x2,int y2)
		{
			if(WB_Objects[index].GetType() == typeof(WBObject_Image))
				return false;
			Rectangle dummy1 = new Rectangle(x1,y1,(x2>x1?x2-x1:x1-x2),(y2>y1?y2-y1:y1-y2));
			// The object's bounds shifted by its offset, as in DoesIntersect. IntersectsWith
			// reports any overlap, not containment.
			Rectangle dummy2 = new Rectangle(((WBObject)WB_Objects[index])._Left + ((WBObject)WB_Objects[index]).OffsetX,((WBObject)WB_Objects[index])._Top + ((WBObject)WB_Objects[index]).OffsetY,((WBObject)WB_Objects[index])._Right - ((WBObject)WB_Objects[index])._Left,((WBObject)WB_Objects[index])._Bottom - ((WBObject)WB_Objects[index])._Top);
			return dummy1.IntersectsWith(dummy2);
		}
		/// <summary>
		/// Only runs for the GM with a selection. It grows the box from element 0 over every other
		/// selected object, and it passes the indices of the selected NPCs and players to the NPC
		/// info form while mi_NPCInfo is disabled.
		/// </summary>
		public void CreateSelectionRectangle()
		{
			if(!_DH_Client.isGM || !HaveObjectToMove)
				return;
			// The seed from element 0 with its offset. The width and height set here are replaced
			// after the loop from _right and _bottom.
			this.SelectionRect.X = ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]])._Left + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]]).OffsetX;
			this.SelectionRect.Y = ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]])._Top + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]]).OffsetY;
			this.SelectionRect.Width = ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]])._Right - ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]])._Left;
			this.SelectionRect.Height = ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]])._Bottom - ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]])._Top;
			int _right = ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]])._Right + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]]).OffsetX;
			int _bottom = ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]])._Bottom + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[0]]).OffsetY;
			System.Collections.ArrayList allIndecesofNpcs = new ArrayList ();
			if(WB_Objects[(int)IndexOfObjectToMove[0]].GetType() == typeof(WBObject_NPC) || WB_Objects[(int)IndexOfObjectToMove[0]].GetType() == typeof(WBObject_Player))
				allIndecesofNpcs.Add ((int)IndexOfObjectToMove [0]);
			// Element 0 already seeded the box and was already checked for NPC type. Example: A
			// (10,10)-(30,40) plus B (5,20)-(50,30) with OffsetX 10 give X 10, Y 10, right 60,
			// bottom 40, so width 50 and height 30.
			for(int i = 1;i<IndexOfObjectToMove.Count;i++)//muss bei 1 anfangen
			{
				if(((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]])._Left + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]]).OffsetX < this.SelectionRect.Left)
					this.SelectionRect.X = ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]])._Left + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]]).OffsetX;
				if(((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]])._Right + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]]).OffsetX > _right)
					_right = ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]])._Right + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]]).OffsetX;
				if(((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]])._Top + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]]).OffsetY < this.SelectionRect.Top)
					this.SelectionRect.Y  = ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]])._Top + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]]).OffsetY;
				if(((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]])._Bottom + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]]).OffsetY > _bottom)
					_bottom = ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]])._Bottom + ((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]]).OffsetY;

				if(WB_Objects[(int)IndexOfObjectToMove[i]].GetType() == typeof(WBObject_NPC) || WB_Objects[(int)IndexOfObjectToMove[i]].GetType() == typeof(WBObject_Player))
					allIndecesofNpcs.Add ((int)IndexOfObjectToMove [i]);
			}
			//Zu ändernde Selektierte Npcs an die Npc-Steuerung melden
			if(!this._DH_Client._main_frm.mi_NPCInfo.Enabled)
			{
				this._DH_Client._main_frm._frmNPCInfo.SelectNPCs (allIndecesofNpcs);
			}
			this.SelectionRect.Width  = _right - this.SelectionRect.X;
			this.SelectionRect.Height = _bottom - this.SelectionRect.Y;
		}
		#region Objekt/Objekte löschen

		/// <summary>
		/// Deletes every selected object except attribute boxes that are not initiative boxes. Each
		/// deletion is broadcast, then the object is disposed and removed from both tables.
		/// IndexOfObjectToMove keeps its entries; only HaveObjectToMove is cleared before the
		/// repaint.
		/// </summary>
		public void DeleteObjects()
		{
			for(int i = 0;i<IndexOfObjectToMove.Count;i++)
			{
				if(WB_Objects[(int)IndexOfObjectToMove[i]].GetType() != typeof(WBObject_AttributeBox) || ((WBObject_AttributeBox)WB_Objects[(int)IndexOfObjectToMove[i]]).isInitiativeBox)
				{
					NetMsgObj_Send msg = new NetMsgObj_Send();
					// WBObjectDelete with the index deletes the object on the other clients.
					msg.Write((byte)NetMsg.WBObjectDelete);
					msg.Write((int)IndexOfObjectToMove[i]);
					this._DH_Client.SendData(msg);
					((WBObject)WB_Objects[(int)IndexOfObjectToMove[i]]).Dispose();
					WB_Objects.Remove((int)IndexOfObjectToMove[i]);
					WB_Objects_Indices.Remove((int)IndexOfObjectToMove[i]);
				}
			}
			HaveObjectToMove = false;
			DoPaint(_DH_Client._main_frm.pictureBox1.CreateGraphics());
		}
		/// <summary>
		/// Local deletion: nothing is sent. The NPC check is done before removal because it needs
		/// the object's type.
		/// </summary>
		public void DeleteObject(int index)
		{
			bool updatenpc = !this._DH_Client._main_frm.mi_NPCInfo.Enabled  && (WB_Objects[index].GetType() == typeof(WBObject_NPC) ||  WB_Objects[index].GetType() == typeof(WBObject_Player));
			((WBObject)WB_Objects[index]).Dispose();
			WB_Objects.Remove(index);
			WB_Objects_Indices.Remove(index);
			HaveObjectToMove = false;
			// Repaints at once, subject to the 30 ms throttle.
			DoPaint(_DH_Client._main_frm.pictureBox1.CreateGraphics());
			if(updatenpc)
			{
				_DH_Client._main_frm._frmNPCInfo.UpdateNPCList ();
			}
		}
		/// <summary>
		/// Sends the clear request and, while mi_NPCInfo is disabled, rebuilds the NPC list.
		/// </summary>
		public void DeleteAllObjects()
		{
			NetMsgObj_Send msg = new NetMsgObj_Send();
			// WBDeleteAllObjects only asks for a clear. The local collections are not emptied here.
			msg.Write((byte)NetMsg.WBDeleteAllObjects);
			this._DH_Client.SendData(msg);
			if(!this._DH_Client._main_frm.mi_NPCInfo.Enabled )
			{
				_DH_Client._main_frm._frmNPCInfo.UpdateNPCList ();
			}
		}
		/// <summary>
		/// Resends every object under its existing index, in draw order.
		/// </summary>
		public void SendAllObjects()
		{
			for(int i = 0;i<WB_Objects_Indices.Count;i++)
			{
				int tempindex = ((int)WB_Objects_Indices[i]);
				this._DH_Client.SendData(((WBObject)WB_Objects[tempindex]).GetSendMsg(tempindex));
			}
		}
		/// <summary>
		/// Removes an object deleted by another client. It calls neither Dispose nor SendData, and
		/// like DeleteObject it checks the NPC type before removal.
		/// </summary>
		public void DeleteReceivedObject(int index)
		{
			bool updatenpc = !this._DH_Client._main_frm.mi_NPCInfo.Enabled  && (WB_Objects[index].GetType() == typeof(WBObject_NPC) ||  WB_Objects[index].GetType() == typeof(WBObject_Player));
			WB_Objects.Remove(index);
			WB_Objects_Indices.Remove(index);
			HaveObjectToMove = false;
			DoPaint(_DH_Client._main_frm.pictureBox1.CreateGraphics());
			if(updatenpc)
			{
				_DH_Client._main_frm._frmNPCInfo.UpdateNPCList ();
			}
		}
		#endregion

		#region Einzelne Objekte zeichnen
		/// <summary>
		/// Zeichnet einen Punkt des GMs
		/// </summary>
		/// <param name="_G">Graphics auf dem zu Zeichnen ist</param>
		/// <param name="PlayerX">X-Position von dem ausgehend der Ping gemessen wird</param>
		/// <param name="PlayerY">Y-Position von dem ausgehend der Ping gemessen wird</param>
		/// <param name="PingX">X-Endposition anhand der der Abstand in Feldern gemessen wird</param>
		/// <param name="PingY">Y-Endposition anhand der der Abstand in Feldern gemessen wird</param>
		public void DrawPing(Graphics _G,int PlayerX,int PlayerY,int PingX,int PingY)
		{
			// A thin line from the origin to the ping, then a 10x10 red cross centred on the ping.
			using(Pen pen = new Pen(Color.Red,0.5f))
			{
				_G.DrawLine(pen,PlayerX,PlayerY,PingX,PingY);
			}
			using(Pen pen = new Pen(Color.Red,3.0f))
			{
				_G.DrawLine(pen,PingX - 5,PingY-5,PingX + 5,PingY + 5);
				_G.DrawLine(pen,PingX + 5,PingY-5,PingX - 5,PingY + 5);
			}
			if(_DH_Client._main_frm._Settings.ShowDistance)
			{
				// Equal endpoints skip the distance text, which is how the three-argument overload
				// draws only the cross.
				if(!(PlayerX == PingX && PlayerY == PingY))
				{
					// Euclidean pixel distance divided by GridSpacing and multiplied by the
					// Distance setting, rounded to two places. Example: (0,0) to (30,40) is 50 px;
					// with GridSpacing 50 and Distance 1.5 that shows 1.5 and the DistanceString.
					// A GridSpacing of zero makes the result infinite or NaN.
					double distance = Math.Pow((PlayerX-PingX),2) + Math.Pow((PlayerY-PingY),2);
					distance = Math.Sqrt(distance);
					distance = distance / (double)(_DH_Client._main_frm._Settings.GridSpacing);
					distance = distance * (double)(_DH_Client._main_frm._Settings.Distance);
					distance = Math.Round(distance,2);
					string text = distance.ToString() + " " + _DH_Client._main_frm._Settings.DistanceString;
					SizeF size = _G.MeasureString(text,__f);
					int offsetx = 0,offsety = 0;
					// The label goes on the side of the ping that faces the centre of the visible
					// area, 7 px from it. A ping exactly on either centre line matches no branch
					// and keeps offset zero.
					if(PingX + _DH_Client._main_frm.panelErsatz1.XPos < (_DH_Client._main_frm.panelErsatz1.Width - 16)/2 && PingY + _DH_Client._main_frm.panelErsatz1.YPos < (_DH_Client._main_frm.panelErsatz1.Height - 16)/2)
					{
						offsetx = 0 + 7;
						offsety = 0 + 7;
					}
					else if(PingX + _DH_Client._main_frm.panelErsatz1.XPos > (_DH_Client._main_frm.panelErsatz1.Width - 16)/2 && PingY + _DH_Client._main_frm.panelErsatz1.YPos < (_DH_Client._main_frm.panelErsatz1.Height - 16)/2)
					{
						offsetx = 0 - 7 - (int)size.Width;
						offsety = 0 + 7;
					}
					else if(PingX + _DH_Client._main_frm.panelErsatz1.XPos > (_DH_Client._main_frm.panelErsatz1.Width - 16)/2 && PingY + _DH_Client._main_frm.panelErsatz1.YPos > (_DH_Client._main_frm.panelErsatz1.Height - 16)/2)
					{
						offsetx = 0 - 7 - (int)size.Width;
						offsety = 0 - 7 - (int)size.Height;
					}
					else if(PingX + _DH_Client._main_frm.panelErsatz1.XPos < (_DH_Client._main_frm.panelErsatz1.Width - 16)/2 && PingY + _DH_Client._main_frm.panelErsatz1.YPos > (_DH_Client._main_frm.panelErsatz1.Height - 16)/2)
					{
						offsetx = 0 + 7;
						offsety = 0 - 7 - (int)size.Height;
					}
					// A semi-transparent light grey box behind the text keeps it readable on any
					// background.
					using(SolidBrush brush = new SolidBrush(Color.FromArgb(200,210,210,210)))
					{
						_G.FillRectangle(brush,PingX + offsetx,PingY + offsety,size.Width,size.Height);
					}
					using(SolidBrush brush = new SolidBrush(Color.Red))
					{
						_G.DrawString(text,__f,brush,PingX + offsetx,PingY + offsety);
					}
				}
			}
		}
		/// <summary>
		/// Zeichnet einen Punkt des GMs ohne Abstand
		/// </summary>
		/// <param name="_G">Graphics auf dem zu Zeichnen ist</param>
		/// <param name="PingX">X-Position des Punkts</param>
		/// <param name="PingY">Y-Position des Punkts</param>
		public void DrawPing(Graphics _G,int PingX,int PingY)
		{
			// Equal endpoints draw only the cross, with no line and no distance.
			DrawPing(_G,PingX,PingY,PingX,PingY);
		}
		/// <summary>
		/// Draws nothing while the box has no visible attributes. The text sits in a rounded box
		/// with 3 px padding; boxes other than initiative boxes also get a line from their host
		/// towards the nearest corner.
		/// </summary>
		public void DrawAttributeInfoBox(WBObject_AttributeBox AttributeBox,Graphics _G)
		{
			if(AttributeBox.GetVisibleAttributes().Count > 0)
			{
				string text = AttributeBox.GetString();
				SizeF size = _G.MeasureString(text,__f);
				ExtendedGraphics _EG = new ExtendedGraphics(_G);
				using(SolidBrush _whitebrush = new SolidBrush(Color.FromArgb(200,Color.White)))
				{
					_EG.FillRoundRectangle(_whitebrush,AttributeBox._X + AttributeBox.OffsetX - 3 , AttributeBox._Y + AttributeBox.OffsetY - 3,size.Width + 6,size.Height + 6,6);
				}
				using(Pen _blackpen = new Pen(Color.FromArgb(200,Color.Black)))
				{
					_EG.DrawRoundRectangle(_blackpen,AttributeBox._X + AttributeBox.OffsetX - 3 , AttributeBox._Y + AttributeBox.OffsetY - 3,size.Width + 6,size.Height + 6,6);
				}
				// Later drawing goes through the Graphics held by ExtendedGraphics.
				_G = _EG.Graphics;
				using(SolidBrush _blackbrush = new SolidBrush(Color.Black))
				{
					_G.DrawString(text,__f,_blackbrush,AttributeBox._X + AttributeBox.OffsetX , AttributeBox._Y + AttributeBox.OffsetY);
				}
				if(!AttributeBox.isInitiativeBox)
				{
					// The host's position with its offset, compared below with the box's centre.
					int hostposx = AttributeBox.host._X + AttributeBox.host.OffsetX;
					int hostposy = AttributeBox.host._Y + AttributeBox.host.OffsetY;
					int boxposx = 0, boxposy = 0;
					// The corner closest to the host is chosen by comparing the host with the
					// box's centre: host above left gives the top-left corner, and so on. A host
					// exactly on a centre line matches no branch, and the end point stays (0,0).
					if(hostposx<AttributeBox._X + AttributeBox.OffsetX - 3 + size.Width/2 && hostposy<AttributeBox._Y + AttributeBox.OffsetY - 3 + size.Height/2)
					{
						boxposx = AttributeBox._X + AttributeBox.OffsetX - 1;//alle -3 vorher sind die Abstände zum Rand
						boxposy = AttributeBox._Y + AttributeBox.OffsetY - 1;
					}
					else if(hostposx>AttributeBox._X + AttributeBox.OffsetX - 3 + size.Width/2 && hostposy<AttributeBox._Y + AttributeBox.OffsetY - 3 + size.Height/2)
					{
						boxposx = AttributeBox._X + AttributeBox.OffsetX + (int)size.Width + 1;
						boxposy = AttributeBox._Y + AttributeBox.OffsetY - 1;
					}
					else if(hostposx>AttributeBox._X + AttributeBox.OffsetX - 3 + size.Width/2 && hostposy>AttributeBox._Y + AttributeBox.OffsetY - 3 + size.Height/2)
					{
						boxposx = AttributeBox._X + AttributeBox.OffsetX + (int)size.Width + 1;
						boxposy = AttributeBox._Y + AttributeBox.OffsetY + (int)size.Height + 1;
					}
					else if(hostposx<AttributeBox._X + AttributeBox.OffsetX - 3 + size.Width/2 && hostposy>AttributeBox._Y + AttributeBox.OffsetY - 3 + size.Height/2)
					{
						boxposx = AttributeBox._X + AttributeBox.OffsetX - 1;
						boxposy = AttributeBox._Y + AttributeBox.OffsetY + (int)size.Height + 1;
					}

					// How far the line's start is moved from the host's centre. Example:
					// GridSpacing 46 with grid alignment gives 20; without it the distance is 10.
					float gridSpacingToParts;
					if(_DH_Client._main_frm._Settings.AdjustNPCtoGrid)
						gridSpacingToParts = _DH_Client._main_frm._Settings.GridSpacing/(float)(2.3);
					else
						gridSpacingToParts = 10;
					// The start is moved by gridSpacingToParts along the angle
					// Trig.CalculateAngleBetween returns for the vertical through the host and the
					// chosen corner; sine gives the x part and cosine the y part.
					float dummy1 = (float)(Math.Sin(Trig.CalculateAngleBetween(new Point(hostposx,0),new Point(hostposx,hostposy),new Point(boxposx,boxposy)))) * (-1)*gridSpacingToParts;
					float dummy2 = (float)(Math.Cos(Trig.CalculateAngleBetween(new Point(hostposx,0),new Point(hostposx,hostposy),new Point(boxposx,boxposy)))) * (gridSpacingToParts);
					using(Pen _bpen = new Pen(Color.FromArgb(100,Color.Black),1))
					{
							_G.DrawLine(_bpen,hostposx-dummy1,hostposy-dummy2,boxposx,boxposy);
					}
				}
			}
		}
		/// <summary>
		/// Does nothing unless DrawGrid is set. Lines are drawn every GridSpacing pixels over the
		/// picture box, which must be positive or the division throws. Column labels are kept at
		/// the visible top and row labels at the visible left through the panel's YPos and XPos.
		/// </summary>
		public void DrawGrid(Graphics _G)
		{
			if(!this._DH_Client._main_frm._Settings.DrawGrid)
				return;
			Color c = Color.FromArgb(35,Color.Black);
			Color clabels = Color.FromArgb(60,Color.Black);
			int width = _DH_Client._main_frm.pictureBox1.Width;
			int height = _DH_Client._main_frm.pictureBox1.Height;
			int gridspacing = _DH_Client._main_frm._Settings.GridSpacing;
			// Only whole cells count. Example: width 1000 and spacing 50 give 20 vertical lines.
			int numbersofgridh = width/gridspacing;
			int numbersofgridv = height/gridspacing;
			char actualChar = 'A';
			int actualNumber = 1;
			Font font = new Font(FontFamily.GenericSansSerif,8,FontStyle.Bold);
			using(Pen grey10Pen = new Pen(c,.5f))
			{
				using(SolidBrush _br = new SolidBrush(clabels))
				{
					for(int i = 1;i<=numbersofgridh;i++)
					{
						_G.DrawLine(grey10Pen,i*gridspacing,0,i*gridspacing,height);
						// Columns 1 to 26 read A to Z, 27 to 52 read AA to AZ, and from 53 on the
						// prefix is B. Each label is centred in its column: spacing/2 minus half
						// the text width, plus (i-1)*spacing.
						_G.DrawString((i>26?(i>52?"B":"A"):"") + actualChar.ToString(),font,_br,gridspacing/2-_G.MeasureString((i>26?(i>52?"B":"A"):"") + actualChar.ToString(),font).Width/2 + (i-1)*gridspacing,3-this._DH_Client._main_frm.panelErsatz1.YPos);
						// After Z the letter drops 26 to the character before A, and the increment
						// below brings it back to A.
						if(i%26==0)
							actualChar = (char)(actualChar-26);
						actualChar++;

					}
					for(int i = 1;i<=numbersofgridv;i++)
					{
						_G.DrawLine(grey10Pen,0,i*gridspacing,width,i*gridspacing);
						// Row numbers start at 1 and are centred vertically in their row.
						_G.DrawString(actualNumber.ToString(),font,_br,3-this._DH_Client._main_frm.panelErsatz1.XPos,gridspacing/2-_G.MeasureString(actualNumber.ToString(),font).Height/2 + (i-1)*gridspacing);
						actualNumber++;
					}
				}
			}
			font.Dispose();
		}
		#endregion
		#region Sonstige Funktionen
		/// <summary>
		/// A new Random on each call, seeded from the clock. Next returns a non-negative value
		/// below int.MaxValue, and it is drawn again until it is not in WB_Objects_Indices.
		/// </summary>
		public int GetNewIndex()
		{
			Random r = new Random ();
			int neu = r.Next ();
			while (WB_Objects_Indices.Contains (neu)) {
				neu = r.Next ();
			}
			return neu;
		}
		#endregion
		/// <summary>
		/// Images that are still being distributed are refused without notice. The start stored is
		/// the pointer minus the current offset. Example: offset 10 and pointer 110 store 100; a
		/// later pointer at 150 minus 100 gives offset 50, keeping the grab point under the
		/// pointer.
		/// </summary>
		public void AddItemToMove(int index,int x,int y)
		{
			if(WB_Objects[index].GetType() != typeof(WBObject_Image) || this.IsImageCompleteleyDistributed(index))
			{
				IndexOfObjectToMove.Add(index);
				MoveObjectStartX.Add(x  - ((WBObject)WB_Objects[index]).OffsetX);
				MoveObjectStartY.Add(y  - ((WBObject)WB_Objects[index]).OffsetY);
				HaveObjectToMove = true;
			}
		}
		/// <summary>
		/// The bool only selects this overload. The raw coordinates are stored, without the
		/// object's offset taken off.
		/// </summary>
		public void AddItemToMove(int index,int x,int y,bool DontAddOffset)
		{
			if(WB_Objects[index].GetType() != typeof(WBObject_Image) || this.IsImageCompleteleyDistributed(index))
			{
				IndexOfObjectToMove.Add(index);
				MoveObjectStartX.Add(x);
				MoveObjectStartY.Add(y);
				HaveObjectToMove = true;
			}
		}
		public bool IsImageCompleteleyDistributed(int index)
		{
			return !ImageNotCompleteleyDistributed.Contains (index);
		}
		#region Draw on Bitmap
		/// <summary>
		/// Berechnet RefernezLinien für NPCs,Spieler und Attribut Boxen neu (nötig da sich linke & oberen Werte ändern)
		/// </summary>
		public void CalculateNPCandPlayerBorders()
		{
			foreach(int i in this.WB_Objects.Keys)
			{
				if(this.WB_Objects[i].GetType() == typeof(WBObject_NPC))
					((WBObject_NPC)this.WB_Objects[i]).CalculateBorders(this._DH_Client._main_frm.pictureBox1.CreateGraphics(),_DH_Client._main_frm);
				if(this.WB_Objects[i].GetType() == typeof(WBObject_Player))
					((WBObject_Player)this.WB_Objects[i]).CalculateBorders(this._DH_Client.UserIDs, this._DH_Client._main_frm.pictureBox1.CreateGraphics(),_DH_Client._main_frm);
			}
			this.CreateSelectionRectangle();
		}
		/// <summary>
		/// Draws only the selected objects, all GM pings, the selection frame and, with Alt held,
		/// the player links over a GDI copy of offScreenBmp, then copies the visible area to the
		/// screen. Because the copy is deleted, offScreenBmp stays the base built without the
		/// selected objects.
		/// </summary>
		public void DrawSelectedObjects(System.Drawing.Graphics __G)
		{
			lock(this)
			{
				Graphics __graphics = __G;
				IntPtr dest = __G.GetHdc();
				IntPtr hdc = Win32Support.CreateCompatibleDC(dest);
				IntPtr bitmap = offScreenBmp.GetHbitmap();
				Win32Support.SelectObject(hdc, bitmap);
				__graphics = Graphics.FromHdc(hdc);
				__G.ReleaseHdc(dest);

				__graphics.SmoothingMode = SmoothingMode.AntiAlias;
				ArrayList NpcSelectedBitmapsIndizes = new ArrayList();
				ArrayList AttribtueSelectedBitmapsIndizes = new ArrayList();
				ArrayList PingsIndizes = new ArrayList();
				ArrayList OtherObjectsBitmapsIndizes = new ArrayList();
				ArrayList NPCWithFarbeIndizes = new ArrayList();
				for(int i = 0;i<this.WB_Objects_Indices.Count;i++)
				{
					int index = (int)this.WB_Objects_Indices[i];
					if(this.IndexOfObjectToMove.Contains(index))
					{
						// Images are drawn at once in list order. The other groups wait for the
						// loops below, so images sit under them.
						if(typeof(WBObject_Image) == this.WB_Objects[index].GetType())
						{
							Bitmap dummy = new Bitmap(((WBObject_Image)this.WB_Objects[index])._image);
							if(this.WB_Objects[index].GetType() == typeof(WBObject_Image) && ((WBObject_Image)this.WB_Objects[index]).TransparentBackground)
						    {
						        // With TransparentBackground set, the colour of the top-left pixel
						        // becomes transparent on a temporary copy of the image.
						        dummy.MakeTransparent(dummy.GetPixel(0,0));
						    }
							__graphics.DrawImage(dummy,((WBObject_Image)this.WB_Objects[index])._X + ((WBObject_Image)this.WB_Objects[index]).OffsetX, ((WBObject_Image)this.WB_Objects[index])._Y + ((WBObject_Image)this.WB_Objects[index]).OffsetY,((WBObject_Image)this.WB_Objects[index]).width,((WBObject_Image)this.WB_Objects[index]).height);
							dummy.Dispose();
						}
						else if(typeof(WBObject_NPC) == this.WB_Objects[index].GetType() || typeof(WBObject_Player) == this.WB_Objects[index].GetType())
						{
							NpcSelectedBitmapsIndizes.Add(index);
							// The ping is drawn only when both coordinates are nonzero, so a ping
							// at x 0 or y 0 is not shown.
							if(((WBObject_NPC)this.WB_Objects[index]).pingX != 0 && ((WBObject_NPC)this.WB_Objects[index]).pingY != 0)
								PingsIndizes.Add(index);
						}
						else if(typeof(WBObject_AttributeBox) == this.WB_Objects[index].GetType())
						{
							AttribtueSelectedBitmapsIndizes.Add(index);
						}
						else
						{
							OtherObjectsBitmapsIndizes.Add(index);
						}
					}
				}

				for(int i = 0;i<OtherObjectsBitmapsIndizes.Count;i++)
				{
					int index = (int)OtherObjectsBitmapsIndizes[i];
					if(this.WB_Objects[index].GetType() == typeof(WBObject_Line))
					{
						__graphics.DrawLine(((WBObject)this.WB_Objects[index]).pen,
							((WBObject_Line)this.WB_Objects[index]).StartX + ((WBObject_Line)this.WB_Objects[index]).OffsetX,
							((WBObject_Line)this.WB_Objects[index]).StartY + ((WBObject_Line)this.WB_Objects[index]).OffsetY,
							((WBObject_Line)this.WB_Objects[index]).EndX + ((WBObject_Line)this.WB_Objects[index]).OffsetX,
							((WBObject_Line)this.WB_Objects[index]).EndY + ((WBObject_Line)this.WB_Objects[index]).OffsetY);
					}
					else if(this.WB_Objects[index].GetType() == typeof(WBObject_Lines))
					{
						Point[] points = ((WBObject_Lines)this.WB_Objects[index]).points;
						for(int o = 0;o<points.Length;o++)
						{
							points[o].Offset(((WBObject)this.WB_Objects[index]).OffsetX,((WBObject)this.WB_Objects[index]).OffsetY);
						}
						__graphics.DrawLines(((WBObject)this.WB_Objects[index]).pen,points);
					}
					else if(this.WB_Objects[index].GetType() == typeof(WBObject_Rectangle))
					{
						Rectangle temp =((WBObject_Rectangle)this.WB_Objects[index])._rect;
						temp.Offset(((WBObject_Rectangle)this.WB_Objects[index]).OffsetX,((WBObject_Rectangle)this.WB_Objects[index]).OffsetY);
						if(((WBObject_Rectangle)this.WB_Objects[index]).filled)
							__graphics.FillRectangle(((WBObject)this.WB_Objects[index]).brush,temp);
						else
							__graphics.DrawRectangle(((WBObject)this.WB_Objects[index]).pen,temp);
					}
					else if(this.WB_Objects[index].GetType() == typeof(WBObject_Text))
					{
						__graphics.DrawString(((WBObject_Text)this.WB_Objects[index]).text,__f,((WBObject)this.WB_Objects[index]).brush,((WBObject_Text)this.WB_Objects[index])._X + ((WBObject_Text)this.WB_Objects[index]).OffsetX,((WBObject_Text)this.WB_Objects[index])._Y + ((WBObject_Text)this.WB_Objects[index]).OffsetY);
					}
					else if(this.WB_Objects[index].GetType() == typeof(WBObject_Circle))
					{
						WBObject_Circle t = (WBObject_Circle)this.WB_Objects[index];
						if(t.filled)
							__graphics.FillEllipse(((WBObject)this.WB_Objects[index]).brush,t._X-t.radius+t.OffsetX,t._Y-t.radius+t.OffsetY,2*t.radius,2*t.radius);
						else
							__graphics.DrawEllipse(((WBObject)this.WB_Objects[index]).pen,t._X-t.radius+t.OffsetX,t._Y-t.radius+t.OffsetY,2*t.radius,2*t.radius);
					}
				}

				for(int i = 0;i<NpcSelectedBitmapsIndizes.Count;i++)
				{
					int index = (int)NpcSelectedBitmapsIndizes[i];
					WBObject_NPC t = (WBObject_NPC)this.WB_Objects[index];
					//Blickrichtung gerade
					if(this._DH_Client._main_frm._Settings.AdjustNPCtoGrid)
					{
						// With grid alignment the circle's diameter is 0.7 cells and the facing
						// line is 0.43 cells plus drawwidth long. Sine for x and negative cosine
						// for y make a blickrichtung of 0 point up. Example: GridSpacing 50 gives
						// a 35 px circle and a line of 21 plus drawwidth.
						int gridsize = (int)(_DH_Client._main_frm._Settings.GridSpacing*0.7);
						int impact = (int)(_DH_Client._main_frm._Settings.GridSpacing*0.43);
						float linex = (float)(Math.Sin((double)t.blickrichtung))*(impact+t.drawwidth)+ t._X + t.OffsetX;
						float liney = (float)(Math.Cos((double)t.blickrichtung))*(-1)*(impact+t.drawwidth)+ t._Y + t.OffsetY;
						__graphics.DrawEllipse(t.pen,t._X + t.OffsetX - gridsize/2,t._Y + t.OffsetY - gridsize/2,gridsize,gridsize);
						__graphics.DrawLine(t.pen,t._X + t.OffsetX,t._Y + t.OffsetY,linex,liney);
					}
					else
					{
						// Without grid alignment the circle is fixed at 14 px and the line at 8
						// plus drawwidth.
						float linex = (float)(Math.Sin((double)t.blickrichtung))*(8+t.drawwidth)+ t._X + t.OffsetX;
						float liney = (float)(Math.Cos((double)t.blickrichtung))*(-1)*(8+t.drawwidth)+ t._Y + t.OffsetY;
						__graphics.DrawEllipse(t.pen,t._X + t.OffsetX-7,t._Y + t.OffsetY-7,14,14);
						__graphics.DrawLine(t.pen,t._X + t.OffsetX,t._Y + t.OffsetY,linex,liney);
					}
					//Blickrichtung
					SizeF size = __graphics.MeasureString(t.Name,__f);
					int offsetx = 0,offsety = 0, impact2 = 0;
					if(this._DH_Client._main_frm._Settings.AdjustNPCtoGrid)
						impact2 = (int)(_DH_Client._main_frm._Settings.GridSpacing*0.45);
					else
						impact2 = 9;
					// Places the name around the figure at a distance set by impact2. Example:
					// impact2 9 gives (8, 8) for rightbottom, and for bottom x is minus half the
					// text width and y is 13. A position outside the listed values leaves the name
					// at the centre.
					switch((NamePosition)t.position)
					{
						case NamePosition.rightbottom:
							offsetx = impact2 - impact2/9;
							offsety = impact2 - impact2/9;
							break;
						case NamePosition.bottom:
							offsetx = 0 - (int)size.Width/2;
							offsety = impact2 + impact2/2;
							break;
						case NamePosition.leftbottom:
							offsetx = 0 - impact2 - (int)size.Width + impact2/9;
							offsety = impact2 - impact2/9;
							break;
						case NamePosition.left:
							offsetx = 0 - impact2 - (int)size.Width - impact2/2;
							offsety = 0 - (int)size.Height/2;
							break;
						case NamePosition.lefttop:
							offsetx = 0 - impact2 - (int)size.Width + impact2/9;
							offsety = 0 - impact2 - (int)size.Height + impact2/9;
							break;
						case NamePosition.top:
							offsetx = 0 - (int)size.Width/2;
							offsety = 0 - impact2 - (int)size.Height - impact2/2;
							break;
						case NamePosition.righttop:
							offsetx = impact2 - impact2/9;
							offsety = 0 - impact2 - (int)size.Height + impact2/9;
							break;
						case NamePosition.right:
							offsetx = 0 + impact2 + impact2/2;
							offsety = 0 - (int)size.Height/2;
							break;
					}
					//NPC Namen Position Text
					SizeF sizenamestring = __graphics.MeasureString(t.Name,__f);
					// The background alpha is 80 percent of t.opacity. Both alphas go to
					// Color.FromArgb, which throws unless they lie from 0 to 255.
					int opacity = (int)((double)t.opacity*0.8);
					using(SolidBrush br = new SolidBrush(Color.FromArgb(opacity,Color.White)))
					{
						__graphics.FillRectangle(br,t._X + t.OffsetX + offsetx,t._Y + t.OffsetY + offsety,sizenamestring.Width,sizenamestring.Height);
					}
					using(SolidBrush br = new SolidBrush(Color.FromArgb((int)t.opacity,Color.Black)))
					{
						__graphics.DrawString(t.Name,__f,br,t._X + t.OffsetX + offsetx,t._Y + t.OffsetY + offsety);
					}
					// Called once for each selected NPC or player, and each call draws every link
					// again.
					if(frmMain.AltKey)
					{
						this.DrawPlayerControlledNPCLinks (__graphics);
					}
				}
				//Wird als 2. gezeichnet um über den ganzen anderen zu liegen. Muss auch bei nicht ausgewählten Objekten gezeichnet werden
				//AttributeBox.Offsets müssen sich verändert haben
				for(int i = 0;i<AttribtueSelectedBitmapsIndizes.Count;i++)
				{
					// Drawn after all NPCs so the boxes lie over them.
					this.DrawAttributeInfoBox((WBObject_AttributeBox)this.WB_Objects[AttribtueSelectedBitmapsIndizes[i]],__graphics);
				}
				for(int i = 0;i<PingsIndizes.Count;i++)
				{
					int index = (int)PingsIndizes[i];
					WBObject_NPC t = (WBObject_NPC)this.WB_Objects[index];
					this.DrawPing(__graphics,t._X+t.OffsetX,t._Y+t.OffsetY,t.pingX,t.pingY);
				}
				foreach(int o in this.GMPingObjexts.Keys)
				{
					// GM pings use the object's offset as the ping position and are drawn whether
					// or not anything is selected.
					this.DrawPing(__graphics,((WBObject)GMPingObjexts[o]).OffsetX,((WBObject)GMPingObjexts[o]).OffsetY);
				}
				int debug = 0;
				// Rebuilds and draws the frame only for the GM with a selection; the debug value
				// is not read afterwards.
				this.DrawSelectedObjectsRectangle(__graphics,ref debug);
				Rectangle tempa = new Rectangle(-1 * _DH_Client._main_frm.panelErsatz1.XPos, -1 * _DH_Client._main_frm.panelErsatz1.YPos, _DH_Client._main_frm.panelErsatz1.Width - 16, _DH_Client._main_frm.panelErsatz1.Height - 16);

				IntPtr dest_dest = __G.GetHdc();
				IntPtr dest_hdc = __graphics.GetHdc();

				Win32Support.BitBlt(dest_dest, tempa.Left, tempa.Top, tempa.Width, tempa.Height, dest_hdc, tempa.Left, tempa.Top,Win32Support.TernaryRasterOperations.SRCCOPY);
				
				__G.ReleaseHdc(dest_dest);
				__graphics.ReleaseHdc(dest_hdc);
				Win32Support.DeleteDC(hdc);
				Win32Support.DeleteObject(bitmap);
				__graphics.Dispose();
			}
		}
		/// <summary>
		/// Clears the bitmap to white, sorts the objects into drawing groups, and draws images,
		/// shapes, NPCs and players, attribute boxes, NPC pings, GM pings and the grid, in that
		/// order. With DrawSelectedObjects false the selected objects are left out, and so are the
		/// frame and the Alt links.
		/// </summary>
		public Bitmap DrawOnBitmap(Bitmap offScreenBmp,ref int debugCounter,bool DrawSelectedObjects)
		{
			var offScreenBmpGraph = Graphics.FromImage (offScreenBmp);
			offScreenBmpGraph.SmoothingMode = SmoothingMode.AntiAlias;
			offScreenBmpGraph.Clear (Color.White);
				debugCounter = 100;
				ArrayList NpcSelectedBitmapsIndizes = new ArrayList();//Kann immer sein, da man die Npcs die mit Alt verbunden sind sehen will.
				ArrayList AttribtueSelectedBitmapsIndizes = new ArrayList();
				ArrayList PingsIndizes = new ArrayList();
				ArrayList OtherObjectsBitmapsIndizes = new ArrayList();
				ArrayList NPCWithFarbeIndizes = new ArrayList();
				for(int i = 0;i<this.WB_Objects_Indices.Count;i++)
				{
					int index = (int)this.WB_Objects_Indices[i];
					// Only the selected objects are filtered out; their pings and attribute boxes
					// go with them.
					if(DrawSelectedObjects || !this.IndexOfObjectToMove.Contains(index))
					{
						if(typeof(WBObject_Image) == this.WB_Objects[index].GetType())
						{	
							debugCounter = 200;
							Bitmap dummy= new Bitmap(((WBObject_Image)this.WB_Objects[index])._image);
							if(this.WB_Objects[index].GetType() == typeof(WBObject_Image) && ((WBObject_Image)this.WB_Objects[index]).TransparentBackground)
						    {
						        dummy.MakeTransparent(dummy.GetPixel(0,0));
						    }
							offScreenBmpGraph.DrawImage(dummy,((WBObject_Image)this.WB_Objects[index])._X + ((WBObject_Image)this.WB_Objects[index]).OffsetX, ((WBObject_Image)this.WB_Objects[index])._Y + ((WBObject_Image)this.WB_Objects[index]).OffsetY,((WBObject_Image)this.WB_Objects[index]).width,((WBObject_Image)this.WB_Objects[index]).height);
							dummy.Dispose();
						}
						else if(typeof(WBObject_NPC) == this.WB_Objects[index].GetType() || typeof(WBObject_Player) == this.WB_Objects[index].GetType())
						{
							NpcSelectedBitmapsIndizes.Add(index);
							// As in DrawSelectedObjects, a ping with a zero coordinate is not
							// drawn.
							if(((WBObject_NPC)this.WB_Objects[index]).pingX != 0 && ((WBObject_NPC)this.WB_Objects[index]).pingY != 0)
								PingsIndizes.Add(index);
						}
						else if(typeof(WBObject_AttributeBox) == this.WB_Objects[index].GetType())
						{
							AttribtueSelectedBitmapsIndizes.Add(index);
						}
						else
						{
							OtherObjectsBitmapsIndizes.Add(index);
						}
					}
				}
				debugCounter = 300;
				for(int i = 0;i<OtherObjectsBitmapsIndizes.Count;i++)
				{
					int index = (int)OtherObjectsBitmapsIndizes[i];
					if(this.WB_Objects[index].GetType() == typeof(WBObject_Line))
					{
						debugCounter = 400;
						offScreenBmpGraph.DrawLine(((WBObject)this.WB_Objects[index]).pen,
							((WBObject_Line)this.WB_Objects[index]).StartX + ((WBObject_Line)this.WB_Objects[index]).OffsetX,
							((WBObject_Line)this.WB_Objects[index]).StartY + ((WBObject_Line)this.WB_Objects[index]).OffsetY,
							((WBObject_Line)this.WB_Objects[index]).EndX + ((WBObject_Line)this.WB_Objects[index]).OffsetX,
							((WBObject_Line)this.WB_Objects[index]).EndY + ((WBObject_Line)this.WB_Objects[index]).OffsetY);
					}
					else if(this.WB_Objects[index].GetType() == typeof(WBObject_Lines))
					{
						debugCounter = 500;
						Point[] points = ((WBObject_Lines)this.WB_Objects[index]).points;
						for(int o = 0;o<points.Length;o++)
						{
							points[o].Offset(((WBObject)this.WB_Objects[index]).OffsetX,((WBObject)this.WB_Objects[index]).OffsetY);
						}
						offScreenBmpGraph.DrawLines(((WBObject)this.WB_Objects[index]).pen,points);
					}
					else if(this.WB_Objects[index].GetType() == typeof(WBObject_Rectangle))
					{
						debugCounter = 600;
						Rectangle temp =((WBObject_Rectangle)this.WB_Objects[index])._rect;
						temp.Offset(((WBObject_Rectangle)this.WB_Objects[index]).OffsetX,((WBObject_Rectangle)this.WB_Objects[index]).OffsetY);
						if(((WBObject_Rectangle)this.WB_Objects[index]).filled)
							offScreenBmpGraph.FillRectangle(((WBObject)this.WB_Objects[index]).brush,temp);
						else
							offScreenBmpGraph.DrawRectangle(((WBObject)this.WB_Objects[index]).pen,temp);
					}
					else if(this.WB_Objects[index].GetType() == typeof(WBObject_Text))
					{
						debugCounter = 700;
						offScreenBmpGraph.DrawString(((WBObject_Text)this.WB_Objects[index]).text,__f,((WBObject)this.WB_Objects[index]).brush,((WBObject_Text)this.WB_Objects[index])._X + ((WBObject_Text)this.WB_Objects[index]).OffsetX,((WBObject_Text)this.WB_Objects[index])._Y + ((WBObject_Text)this.WB_Objects[index]).OffsetY);
					}
					else if(this.WB_Objects[index].GetType() == typeof(WBObject_Circle))
					{
						WBObject_Circle t = (WBObject_Circle)this.WB_Objects[index];
						if(t.filled)
							offScreenBmpGraph.FillEllipse(((WBObject)this.WB_Objects[index]).brush,t._X-t.radius+t.OffsetX,t._Y-t.radius+t.OffsetY,2*t.radius,2*t.radius);
						else
							offScreenBmpGraph.DrawEllipse(((WBObject)this.WB_Objects[index]).pen,t._X-t.radius+t.OffsetX,t._Y-t.radius+t.OffsetY,2*t.radius,2*t.radius);
					}
				}
				for(int i = 0;i<NpcSelectedBitmapsIndizes.Count;i++)
				{
					debugCounter = 900;
					int index = (int)NpcSelectedBitmapsIndizes[i];
					WBObject_NPC t = (WBObject_NPC)this.WB_Objects[index];

					//Blickrichtung gerade
					if(this._DH_Client._main_frm._Settings.AdjustNPCtoGrid)
					{
						int gridsize = (int)(_DH_Client._main_frm._Settings.GridSpacing*0.7);
						int impact = (int)(_DH_Client._main_frm._Settings.GridSpacing*0.43);
						float linex = (float)(Math.Sin((double)t.blickrichtung))*(impact+t.drawwidth)+ t._X + t.OffsetX;
						float liney = (float)(Math.Cos((double)t.blickrichtung))*(-1)*(impact+t.drawwidth)+ t._Y + t.OffsetY;
						offScreenBmpGraph.DrawEllipse(t.pen,t._X + t.OffsetX - gridsize/2,t._Y + t.OffsetY - gridsize/2,gridsize,gridsize);
						offScreenBmpGraph.DrawLine(t.pen,t._X + t.OffsetX,t._Y + t.OffsetY,linex,liney);
					}
					else
					{
						float linex = (float)(Math.Sin((double)t.blickrichtung))*(8+t.drawwidth)+ t._X + t.OffsetX;
						float liney = (float)(Math.Cos((double)t.blickrichtung))*(-1)*(8+t.drawwidth)+ t._Y + t.OffsetY;
						offScreenBmpGraph.DrawEllipse(t.pen,t._X + t.OffsetX-7,t._Y + t.OffsetY-7,14,14);
						offScreenBmpGraph.DrawLine(t.pen,t._X + t.OffsetX,t._Y + t.OffsetY,linex,liney);
					}
					//Blickrichtung

					//NPC Namen
					SizeF size = offScreenBmpGraph.MeasureString(t.Name,__f);
					int offsetx = 0,offsety = 0, impact2 = 0;
					if(this._DH_Client._main_frm._Settings.AdjustNPCtoGrid)
						impact2 = (int)(_DH_Client._main_frm._Settings.GridSpacing*0.45);
					else
						impact2 = 9;
					switch((NamePosition)t.position)
					{
						case NamePosition.rightbottom:
							offsetx = impact2 - impact2/9;
							offsety = impact2 - impact2/9;
							break;
						case NamePosition.bottom:
							offsetx = 0 - (int)size.Width/2;
							offsety = impact2 + impact2/2;
							break;
						case NamePosition.leftbottom:
							offsetx = 0 - impact2 - (int)size.Width + impact2/9;
							offsety = impact2 - impact2/9;
							break;
						case NamePosition.left:
							offsetx = 0 - impact2 - (int)size.Width - impact2/2;
							offsety = 0 - (int)size.Height/2;
							break;
						case NamePosition.lefttop:
							offsetx = 0 - impact2 - (int)size.Width + impact2/9;
							offsety = 0 - impact2 - (int)size.Height + impact2/9;
							break;
						case NamePosition.top:
							offsetx = 0 - (int)size.Width/2;
							offsety = 0 - impact2 - (int)size.Height - impact2/2;
							break;
						case NamePosition.righttop:
							offsetx = impact2 - impact2/9;
							offsety = 0 - impact2 - (int)size.Height + impact2/9;
							break;
						case NamePosition.right:
							offsetx = 0 + impact2 + impact2/2;
							offsety = 0 - (int)size.Height/2;
							break;
					}
					//NPC Namen Position
					SizeF sizenamestring = offScreenBmpGraph.MeasureString(t.Name,__f);
					// The same opacity rules as in DrawSelectedObjects apply to the name
					// background and text.
					int opacity = (int)((double)t.opacity*0.8);
					using(SolidBrush br = new SolidBrush(Color.FromArgb(opacity,Color.White)))
					{
						offScreenBmpGraph.FillRectangle(br,t._X + t.OffsetX + offsetx,t._Y + t.OffsetY + offsety,sizenamestring.Width,sizenamestring.Height);
					}
					using(SolidBrush br = new SolidBrush(Color.FromArgb((int)t.opacity,Color.Black)))
					{
						offScreenBmpGraph.DrawString(t.Name,__f,br,t._X + t.OffsetX + offsetx,t._Y + t.OffsetY + offsety);
					}
				}
				//AttributeBox
				for(int i = 0;i<AttribtueSelectedBitmapsIndizes.Count;i++)
				{
					this.DrawAttributeInfoBox((WBObject_AttributeBox)this.WB_Objects[AttribtueSelectedBitmapsIndizes[i]],offScreenBmpGraph);
				}
				for(int i = 0;i<PingsIndizes.Count;i++)
				{
					int index = (int)PingsIndizes[i];
					WBObject_NPC t = (WBObject_NPC)this.WB_Objects[index];
					this.DrawPing(offScreenBmpGraph,t._X+t.OffsetX,t._Y+t.OffsetY,t.pingX,t.pingY);
				}
				//GMPings
				debugCounter = 1000;
				foreach(int o in this.GMPingObjexts.Keys)
				{
					this.DrawPing(offScreenBmpGraph,((WBObject)GMPingObjexts[o]).OffsetX,((WBObject)GMPingObjexts[o]).OffsetY);
				}
				debugCounter = 1100;
				// The grid comes after the objects, so its translucent lines lie over them.
				this.DrawGrid(offScreenBmpGraph);
				if(DrawSelectedObjects)
					this.DrawSelectedObjectsRectangle(offScreenBmpGraph,ref debugCounter);
				// Links are drawn only on a full paint with the selected objects, and only while
				// Alt is held.
				if(frmMain.AltKey)
					if(DrawSelectedObjects)
						this.DrawPlayerControlledNPCLinks (offScreenBmpGraph);
				offScreenBmpGraph.Dispose ();
			return offScreenBmp;
		}

		/// <summary>
		/// GM only. Draws a blue dash-dot frame 3 px outside the selection's left and top and 4 px
		/// outside its right and bottom. A single selected image also gets a 16 px handle with a
		/// four-arrow glyph at its bottom-right corner.
		/// </summary>
		public void DrawSelectedObjectsRectangle(Graphics _G,ref int debugcounter)
		{
			if(HaveObjectToMove && _DH_Client.isGM)
			{
				CreateSelectionRectangle();
				//Selection Rectangle um zu verschiebende Objekte zeichnen
				_G.SmoothingMode = SmoothingMode.None;
					Rectangle drawrect;
					drawrect = new Rectangle();
					Point pt1 = new Point(SelectionRect.X - 3,SelectionRect.Y - 3);
					// Example: SelectionRect (10, 20, 100, 50) gives the corners (7, 17) and (114,
					// 74), so the frame is (7, 17, 107, 57). The swaps below only matter if the
					// selection has a negative size.
					Point pt2 = new Point(SelectionRect.Right + 4, SelectionRect.Bottom + 4);
					if(pt1.X<pt2.X)
					{
						drawrect.X = pt1.X;
						drawrect.Width = pt2.X - pt1.X;
					}
					else
					{
						drawrect.X = pt2.X;
						drawrect.Width = pt1.X - pt2.X;
					}
					if(pt1.Y<pt2.Y)
					{
						drawrect.Y = pt1.Y;
						drawrect.Height = pt2.Y - pt1.Y;
					}
					else
					{
						drawrect.Y = pt2.Y;
						drawrect.Height = pt1.Y - pt2.Y;
					}
					using(Pen p = new Pen (Color.Blue,2) )
					{
						p.DashStyle = DashStyle.DashDot; 
						_G.DrawRectangle(p,drawrect);
					}
		
				// The boxed int from the list finds its key because Hashtable compares keys with
				// Equals.
				if(IndexOfObjectToMove.Count ==1 && WB_Objects[IndexOfObjectToMove[0]].GetType() == typeof(WBObject_Image))
				{
					ExtendedGraphics _EG = new ExtendedGraphics (_G);
					using(Pen _p = new Pen (Color.FromArgb(120,Color.Black),1))
					{							
						// The handle is a 16 px rounded square with a translucent outline and a
						// nearly opaque white fill 1 px inside it.
						_EG.DrawRoundRectangle(_p,SelectionRect.Right - 16, SelectionRect.Bottom - 16, 16, 16,3);
					}
					using(SolidBrush _p = new SolidBrush (Color.FromArgb(220,Color.White)))
					{							
						_EG.FillRoundRectangle(_p,SelectionRect.Right - 15, SelectionRect.Bottom - 15, 15, 15,3);
					}
					int RightX = SelectionRect.Right - 15;
					int BottomY = SelectionRect.Bottom - 15;

					using(Pen _p = new Pen (Color.Black,1))
					{
						//vertikal
						_G.DrawLine(_p,RightX + 7, BottomY + 1 , RightX + 7, BottomY + 13);
						//horizontal
						_G.DrawLine(_p,RightX + 1,BottomY + 7 , RightX + 13, BottomY + 7 );
						//Spitzen
						_G.DrawLine(_p,RightX + 6,BottomY + 2 , RightX + 8, BottomY + 2 );
						_G.DrawLine(_p,RightX + 5,BottomY + 3 , RightX + 9, BottomY + 3 );

						_G.DrawLine(_p,RightX + 6,BottomY + 12 , RightX + 8, BottomY + 12 );
						_G.DrawLine(_p,RightX + 5,BottomY + 11 , RightX + 9, BottomY + 11 );

						_G.DrawLine(_p,RightX + 2,BottomY + 6 , RightX + 2, BottomY + 8 );
						_G.DrawLine(_p,RightX + 3,BottomY + 5 , RightX + 3, BottomY + 9 );

						_G.DrawLine(_p,RightX + 12,BottomY + 6 , RightX + 12, BottomY + 8 );
						_G.DrawLine(_p,RightX + 11,BottomY + 5 , RightX + 11, BottomY + 9 );
					}
				}
			}
		}//Rechtseck aus Objekten und Auswahlrechteck zeichnen
		#endregion
		/// <summary>
		/// Saves the last painted off-screen bitmap, chosen by file name ending in any case. Any
		/// name that does not end in jpg, jpeg or gif is written as a bitmap.
		/// </summary>
		public void ExportWB()
		{
			int debugCounter = 0;
			try
			{
				// Saves offScreenBmp as of the last paint. The format comes from the name that was
				// typed, not from the chosen filter, and debugCounter stays 0 in the log.
				SaveFileDialog sfd = new SaveFileDialog();
				sfd.Filter = "JPEG (*.jpg,*.jpeg)|*.jpg;*.jpeg|Gif (*.gif)|*.gif|Bitmap (*.bmp)|*.bmp";
				if(sfd.ShowDialog() == DialogResult.OK)
				{
					string dummy = sfd.FileName;
					if(dummy.ToLower().EndsWith("jpg") || dummy.ToLower().EndsWith("jpeg"))
						offScreenBmp.Save(dummy,System.Drawing.Imaging.ImageFormat.Jpeg);
					else if(dummy.ToLower().EndsWith("gif"))
						offScreenBmp.Save(dummy,System.Drawing.Imaging.ImageFormat.Gif);
					else if(dummy.EndsWith("bmp"))
						offScreenBmp.Save(dummy,System.Drawing.Imaging.ImageFormat.Bmp);
					else
						offScreenBmp.Save(dummy,System.Drawing.Imaging.ImageFormat.Bmp);
				}
			}
			catch(Exception f)
			{
				_DH_Client.log.error(this.GetType().ToString(),"ExportWB() - " + debugCounter.ToString() + ":",f);
			}
		}//Methode zum Exportieren des Whiteboards
		/// <summary>
		/// Disposes every object and the off-screen bitmap, so the board cannot be painted
		/// afterwards. It waits for a paint that a timer runs meanwhile.
		/// </summary>
		public void Dispose()
		{
			lock(this)
			{
			// Objects are disposed in list order but stay in both tables.
			foreach(int i in this.WB_Objects_Indices)
			{
				((WBObject)this.WB_Objects[i]).Dispose();
			}
			offScreenBmp.Dispose();
			}
		}
		/// <summary>
		/// Zeichnet die Grauen gestrichelten Linien zwischen den NPCs die mit dem Spieler verbunden sind.
		/// </summary>
		/// <param name="_G">Grahpics mit welcher gezeichnet werden soll</param>
		public void DrawPlayerControlledNPCLinks(System.Drawing.Graphics _G)
		{
			// Re-entering the lock is allowed, since DrawSelectedObjects calls this while it holds
			// the lock.
			lock (this) {
				_G.SmoothingMode = SmoothingMode.AntiAlias;
				// Nothing is drawn unless MyPlayerIndex returns a non-negative index. That index
				// is used as the key of the player figure every link ends at.
				if (this._DH_Client.MyPlayerIndex () >= 0) {
					for (int i = 0; i < this.WB_Objects_Indices.Count; i++) {
						int objindex = (int)this.WB_Objects_Indices [i];
						if (typeof(WBObject_NPC) == this.WB_Objects [objindex].GetType ()) {
							WBObject_NPC t = (WBObject_NPC)this.WB_Objects [objindex];
							// Only NPCs controlled by this client's player are linked.
							if (t.ControledByPlayerID == this._DH_Client._main_frm.MyPlayerID) {
								using (Pen p = new Pen (Color.FromArgb (100, Color.Black), 1)) {
									// The active NPC's link is drawn solid and all others dashed,
									// 2 px on and 5 px off.
									if (this.ActivePlayerControledNPC != objindex)
										p.DashPattern = new float[]{ 2.0F,5.0F };
									_G.DrawLine (p, t._X + t.OffsetX, t._Y + t.OffsetY, ((WBObject_Player)this.WB_Objects [this._DH_Client.MyPlayerIndex ()])._X + ((WBObject_Player)this.WB_Objects [this._DH_Client.MyPlayerIndex ()]).OffsetX, ((WBObject_Player)this.WB_Objects [this._DH_Client.MyPlayerIndex ()])._Y + ((WBObject_Player)this.WB_Objects [this._DH_Client.MyPlayerIndex ()]).OffsetY);
								}
							}
						}
					}
				}
			}
		}
		#endregion
	}
	#endregion
}
