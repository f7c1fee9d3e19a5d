/*
 * Connects the whiteboard form to a TCP client. Socket events arrive at Read, Connect and
 * Disconnect, and incoming buffers are split into whole messages by PreProcessMsg. ProcessMsg then
 * reads a leading NetMsg type byte and the fields in a fixed order, updating the whiteboard, the
 * chat log and the form controls. Outgoing traffic starts as typed chat lines, which are parsed
 * into chat, whisper, action and dice messages and passed to the SendData overloads. The handshake
 * has an order: on connect only the version is sent, and the nickname follows only after a
 * matching Version reply. Shared state lives here and on the form: UserIDs maps nicknames to
 * player IDs, isGM decides which tools are enabled, and PingTimers tracks pings until their timers
 * clear them.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Timers;

namespace DH_Client
{
	public class DH_Client_Main
	{
		public frmMain _main_frm;
		/// <summary>
		/// Socket wrapper whose DataArrival, ConnectSuccess and Closed events are bound to Read,
		/// Connect and Disconnect in the constructor.
		/// </summary>
		public tcp_client.ClientSocket _Client;
		/// <summary>
		/// Reads the form's field on every access, so once ProcessMsg or Disconnect assigns a new
		/// Whiteboard to the form, every later use of _WB here sees the new board.
		/// </summary>
		public Whiteboard _WB { get { return _main_frm._WB; } }
	
		public logging log = new logging();
	
		/// <summary>
		/// Holds each PingTimer that is still running; InitPing adds timers and Timer_Elapsed
		/// removes them when they fire.
		/// </summary>
		public ArrayList PingTimers = new System.Collections.ArrayList();
		/// <summary>
		/// Filled from Nicklist and HaveNewGM messages; nothing in this class removes names from
		/// it.
		/// </summary>
		public ArrayList GMNames = new System.Collections.ArrayList();	
		/// <summary>
		/// Rebuilt from every Nicklist message and emptied on disconnect; /w matches whisper
		/// targets against its keys, and player borders are computed with it.
		/// </summary>
		public Hashtable UserIDs = new System.Collections.Hashtable();	//nickname, playerID
		/// <summary>
		/// Set by Connect and cleared by Disconnect; SetControlsFromGM reads it to decide whether
		/// the grid controls follow the GM flag.
		/// </summary>
		public bool IsConnected;
	
	#region Netconnection
		/// <summary>
		/// The events are subscribed once here; StartConnect reuses the same ClientSocket for every
		/// later connection.
		/// </summary>
		public DH_Client_Main(frmMain _main)
		{
			this._main_frm = _main;
			this._Client = new tcp_client.ClientSocket(this);
			_Client.DataArrival += new EventHandler(Read);
			_Client.ConnectSuccess += new EventHandler(Connect);
			_Client.Closed += new EventHandler(Disconnect);
		}
		
		public void Read(object sender, EventArgs e)
		{
			byte[] _receivedmsg = _Client.GetArrivedData();
			PreProcessMsg(_receivedmsg);
		}
		
		/// <summary>
		/// Turns a raw buffer into whole messages. A complete buffer goes straight to ProcessMsg.
		/// If it holds more than one message (TooLong), the first length bytes are processed as one
		/// message and the rest is fed back in recursively; e.g. messages of 10 and 6 bytes in a
		/// 16-byte buffer give one call for bytes 0-9 and a recursive call on the last 6. Any other
		/// incomplete buffer is stored in CacheByteBuffer.
		/// </summary>
		public void PreProcessMsg(byte[] _receivedmsg)
		{
			// An empty buffer, which the recursion produces after the last message, ends
			// processing.
			if(_receivedmsg.Length == 0)
				return;

			NetMsgObj_Read _msg_buffer = new NetMsgObj_Read(_receivedmsg);
			
			if(_msg_buffer.NotComplete)
			{
				if(_msg_buffer.TooLong)
				{
					byte[] temp2 = new byte[_msg_buffer.length];
					Array.Copy(_receivedmsg, 0, temp2, 0, _msg_buffer.length);
					NetMsgObj_Read _msg = new NetMsgObj_Read(temp2);
					ProcessMsg(_msg);
									
					byte[] temp = new byte[_receivedmsg.Length-_msg_buffer.length];
					Array.Copy(_receivedmsg, _msg_buffer.length, temp, 0, temp.Length);
					PreProcessMsg(temp);
				}
				else
				{
					byte msg_type;
					
					// The type byte is read only to drive the image progress label; this buffer
					// object is then discarded, so the stored bytes still begin with the type.
					msg_type = _msg_buffer.ReadByte();
					
					if((NetMsg)msg_type == NetMsg.WBImage)
					{
						// The label's Tag holds a tick count, and the text is refreshed only after
						// the current time has passed it, which limits how often the label is
						// redrawn across many partial chunks.
						if(long.Parse(_main_frm.lbl_ReceivingImage.Tag.ToString()) < DateTime.Now.Ticks)
						{
							_main_frm.lbl_ReceivingImage.Tag = DateTime.Now.Ticks+200;
							// Share of the announced length received so far, e.g. 5000 of 20000
							// bytes gives 25.
							double prozent = Math.Round((double)_receivedmsg.Length/(double)_msg_buffer.length * 100, 0);
							_main_frm.lbl_ReceivingImage.Text = string.Format(_main_frm._L._LS.Read("lbl_ReceivingImage"),prozent.ToString());
							_main_frm.SetRedLabelPositions();
						}
					}	
					
					
					// The incomplete bytes are handed back to the socket object so they can be
					// joined with data that arrives later.
					_Client.CacheByteBuffer = _receivedmsg;
				}
				
			}
			else
			{
				ProcessMsg(_msg_buffer);
			}
		}
		
		/// <summary>
		/// Dispatches one complete message by its leading type byte and reads the remaining fields
		/// in the exact order the sender wrote them; reading one field too many or too few shifts
		/// every later value. Any exception, such as a missing whiteboard index, a wrong cast or a
		/// duplicate hashtable key, is caught and logged, so the rest of that message is dropped
		/// while the connection keeps running.
		/// </summary>
		public void ProcessMsg(NetMsgObj_Read _msg)
		{
			try
			{
				NetMsg Type = (NetMsg)_msg.ReadByte();
				
				switch (Type)
				{
					// The rolled values arrive with the message: nickname, anzahl, target, then
					// anzahl values, which are sorted for display. A value counts as a success
					// when it is at least the target, e.g. 6, 2, 5 against 5 show "(2) (5) (6)"
					// with 2 successes.
					case NetMsg.RollShadowrun:
					{
						string nickname = _msg.ReadString();
						int anzahl = _msg.ReadInt32();
						int target = _msg.ReadInt32();
						int successes = 0;
						System.Collections.ArrayList temp_result = new ArrayList();
						for(int i = 0; i< anzahl; i++)
						{
							temp_result.Add(_msg.ReadInt32());
						}
						temp_result.Sort();
						string temp_ergebnis = "";
						for(int i = 0; i < anzahl; i++)
						{
							if(((int)temp_result[i]) >= target)
								successes++;
							temp_ergebnis += "("+temp_result[i].ToString()+") ";
						}
						temp_ergebnis = temp_ergebnis.Trim();
						AddChatMsg(string.Format(_main_frm._L._LS.Read("str_RollShadowrun"),nickname, target.ToString(), temp_ergebnis, successes.ToString()));
					}
					break;
					
					// Shows the sorted values and their sum. A nonzero adder has its minus
					// stripped and written as the operator, e.g. sum 9 and adder -2 display "9 - 2
					// = 7".
					case NetMsg.Roll:
					{
						string nickname = _msg.ReadString();
						int anzahl = _msg.ReadInt32();
						int max = _msg.ReadInt32();
						int adder = _msg.ReadInt32();
						int result = 0;
						System.Collections.ArrayList temp_result = new ArrayList();
						for(int i = 0; i< anzahl; i++)
						{
							temp_result.Add(_msg.ReadInt32());
						}
						temp_result.Sort();
						string temp_ergebnis = "";
						for(int i = 0; i < anzahl; i = i+1)
						{
							result += ((int)temp_result[i]);
							temp_ergebnis += "("+temp_result[i].ToString()+") ";
						}
						string temp_gesamt = result.ToString();
						if(adder != 0)
							temp_gesamt = temp_gesamt + " " + (adder>0?"+":"-") + " " + adder.ToString().Replace("-","") + " = " + (result+adder).ToString();
						temp_ergebnis = temp_ergebnis.Trim();
						AddChatMsg(string.Format(_main_frm._L._LS.Read("str_Roll"),nickname, anzahl, max, temp_ergebnis, temp_gesamt));
					}
					break;
					
					// Overwrites position, color, width, blickrichtung and opacity of the existing
					// player at that index, in the order written, then recomputes its borders with
					// UserIDs before repainting.
					case NetMsg.WBPlayerPosUpdate:
					{
						int index = _msg.ReadInt32();
						WBObject_Player obj = (WBObject_Player)_WB.WB_Objects[index];
						
						obj.OffsetX = _msg.ReadInt32();
						obj.OffsetY = _msg.ReadInt32();
						obj.color = Color.FromArgb(_msg.ReadInt32());
						obj.drawwidth = _msg.ReadInt32();
						obj.blickrichtung = _msg.ReadFloat();
						obj.opacity = _msg.ReadByte();
						
						obj.CalculateBorders(UserIDs,_main_frm.pictureBox1.CreateGraphics(),_main_frm);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
														
					// Same field order as the player update, but NPC borders are computed without
					// UserIDs and the board is repainted through the parameterless DoPaint.
					case NetMsg.WBNPCPosUpdate:
					{
						int index = _msg.ReadInt32();
						WBObject_NPC obj = (WBObject_NPC)_WB.WB_Objects[index];
						
						obj.OffsetX = _msg.ReadInt32();
						obj.OffsetY = _msg.ReadInt32();
						obj.color = Color.FromArgb(_msg.ReadInt32());
						obj.drawwidth = _msg.ReadInt32();
						obj.blickrichtung = _msg.ReadFloat();
						obj.opacity = _msg.ReadByte();
						
						obj.CalculateBorders(_main_frm.pictureBox1.CreateGraphics(),_main_frm);
						
						_WB.DoPaint();
					}
					break;
					
					// Mode updates for players and NPCs carry just the index and one position
					// byte; borders are recomputed before the repaint.
					case NetMsg.WBPlayerModeUpdate:
					{
						int index = _msg.ReadInt32();
						WBObject_Player obj = (WBObject_Player)_WB.WB_Objects[index];
	
						obj.position = _msg.ReadByte();
						
						obj.CalculateBorders(UserIDs,_main_frm.pictureBox1.CreateGraphics(),_main_frm);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
					
					case NetMsg.WBNPCModeUpdate:
					{
						int index = _msg.ReadInt32();
						WBObject_NPC obj = (WBObject_NPC)_WB.WB_Objects[index];

						obj.position = _msg.ReadByte();
						
						obj.CalculateBorders(_main_frm.pictureBox1.CreateGraphics(),_main_frm);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
					
					case NetMsg.SendNPCNameChange:
					{
						int index = _msg.ReadInt32();
						WBObject_NPC obj = (WBObject_NPC)_WB.WB_Objects[index];
						obj.Name = _msg.ReadString();						
						obj.CalculateBorders(_main_frm.pictureBox1.CreateGraphics(),_main_frm);
						
						_WB.DoPaint();
					}
					break;
					
					// Reply to this client's GM request. On success this client becomes GM and at
					// once pushes its grid spacing and NPC grid setting to the others. On failure
					// the flag is cleared, and through the isGM setter that also disables the GM
					// tools.
					case NetMsg.IWantToBeGM:
					{
						bool bHaveGM=_msg.ReadBoolean();
						if(bHaveGM)
						{
							isGM = true;
							AddChatMsg(_main_frm._L._LS.Read("str_GM_PW_Right"));
							_main_frm.SendGridSettings();
							_main_frm.SendAdjustNPCtoGridSetting();
						}
						else
						{
							isGM = false;
							AddChatMsg(_main_frm._L._LS.Read("str_GM_PW_Wrong"));
						}
					}
					break;
					
					case NetMsg.WBObjectDelete:
					{
						_WB.DeleteReceivedObject(_msg.ReadInt32());
					}
					break;
					
					// Works for any object type; only the offsets are set, and no borders are
					// recomputed.
					case NetMsg.WBObjectOffsetUpdate:
					{
						int index = _msg.ReadInt32();
						WBObject obj = (WBObject)_WB.WB_Objects[index];
						obj.OffsetX = _msg.ReadInt32();
						obj.OffsetY = _msg.ReadInt32();
					
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
										
					// Text is shown as received; ParseChatInputData builds the same "<nick>" and
					// "* nick" prefixes before it sends.
					case NetMsg.Chat:
					case NetMsg.ChatAction:
					{
						string text = _msg.ReadString();
						AddChatMsg(text);
					}
					break;
					
					// Replaces the list as a whole: each entry is a nickname, an ID and a GM flag.
					// GM names get a "(GM) " prefix in the list box and are added to GMNames once.
					// A repeated nickname makes UserIDs.Add throw into the catch below, leaving
					// the list only partly filled. The entry equal to MyNickname sets MyPlayerID.
					case NetMsg.Nicklist:
					{
						_main_frm.list_Nicknames.Items.Clear();
						UserIDs.Clear();
							
						int anzahl_players = _msg.ReadInt32();
						string Nickname_buffer = "";
						int ID_buffer = 0;
						for(int i=0;i < anzahl_players; i = i + 1)
						{
							Nickname_buffer = _msg.ReadString();
							ID_buffer = _msg.ReadInt32();
							if(_msg.ReadBoolean())
							{
								if(!GMNames.Contains(Nickname_buffer))
								{
									GMNames.Add(Nickname_buffer);
								}
								_main_frm.list_Nicknames.Items.Add("(GM) " + Nickname_buffer);
							}
							else
							{
								_main_frm.list_Nicknames.Items.Add(Nickname_buffer);
							}
							
							UserIDs.Add(Nickname_buffer, ID_buffer);
							
							if(Nickname_buffer == _main_frm.MyNickname)
							{
								_main_frm.MyPlayerID = ID_buffer;
							}
						}	
					}
					break;
					
					case NetMsg.ChatWhisper:
					{
						string nick,text;
						nick = _msg.ReadString();
						text = _msg.ReadString();
						AddChatMsg(string.Format(_main_frm._L._LS.Read("str_Whisper_From"),nick, text));
					}
					break;
					
					// Object creation messages share one layout: the whiteboard index comes first,
					// then the object's own fields, which its constructor reads from the same
					// message before the object is added under that index and painted.
					case NetMsg.WBPlayer:
					{
						int index = _msg.ReadInt32();
	
						WBObject_Player obj = new WBObject_Player(_msg,_WB);
						
						_WB.AddReceivedObject(obj, index);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
					
					case NetMsg.WBNPC:
					{
						int index = _msg.ReadInt32();
	
						WBObject_NPC obj = new WBObject_NPC(_msg,_WB);
						
						_WB.AddReceivedObject(obj, index);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
					
					case NetMsg.WBLine:
					{
						int index = _msg.ReadInt32();
						WBObject_Line obj = new WBObject_Line(_msg);
						
						_WB.AddReceivedObject(obj, index);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
					
					case NetMsg.WBLines:
					{
						int index = _msg.ReadInt32();
						WBObject_Lines obj = new WBObject_Lines(_msg);

						_WB.AddReceivedObject(obj, index);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
					
					case NetMsg.WBRectangle:
					{
						int index = _msg.ReadInt32();
						WBObject_Rectangle obj = new WBObject_Rectangle(_msg);

						_WB.AddReceivedObject(obj, index);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
					
					case NetMsg.WBCircle:
					{
						int index = _msg.ReadInt32();
						WBObject_Circle obj = new WBObject_Circle(_msg);
			
						_WB.AddReceivedObject(obj, index);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
					
					case NetMsg.WBText:
					{
						int index = _msg.ReadInt32();
						WBObject_Text obj = new WBObject_Text(_msg);
						
						_WB.AddReceivedObject(obj, index);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
					
					case NetMsg.WBImage:
					{
						// The whole image has arrived, so the progress label set in PreProcessMsg
						// is cleared before the object is built.
						_main_frm.lbl_ReceivingImage.Text = "";
						_main_frm.SetRedLabelPositions();
						int index = _msg.ReadInt32();
						WBObject_Image obj = new WBObject_Image(_msg);
						
						_WB.AddReceivedObject(obj, index);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;

					case NetMsg.WBInitiativeBox:
					{
						int index = _msg.ReadInt32();
						// This constructor receives this class rather than the whiteboard.
						WBObject_AttributeBox obj = new WBObject_AttributeBox(_msg,this);
						
						_WB.AddReceivedObject(obj, index);
						
						_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
					}
					break;
										
					case NetMsg.OverrideNickname:
					{
						// Appends "(2)" to the own nickname, e.g. Ann becomes Ann(2); the chat
						// line is formatted with the new name before MyNickname itself changes.
						AddChatMsg(string.Format(_main_frm._L._LS.Read("str_NickOverride"),(_main_frm.MyNickname+"(2)")));
						_main_frm.MyNickname += "(2)";
					}
					break;
					
					case NetMsg.SendGridSettings:
					{
						// A spacing above zero is applied locally, and the trackbar's Tag is set
						// to DontSend before its Value changes. Non-GM clients then lock the grid
						// controls, while the GM recalculates NPC and player borders for the new
						// spacing. Zero or less unlocks grid spacing and NPC grid adjustment.
						int _grid = _msg.ReadInt32();
						
						if(_grid>0)
						{
							_main_frm._Settings.GridSpacing = _grid;
							_main_frm.trckbar_GridSpacing.Tag="DontSend";
							_main_frm.trckbar_GridSpacing.Value = _grid;
							_WB.DoPaint(_main_frm.pictureBox1.CreateGraphics());
							
							//gm has fixed settings
							if(!isGM)
							{
								_main_frm.DisableGridSettings=true;
								_main_frm.trckbar_GridSpacing.Enabled=false;
							}
							else
							{
								_WB.CalculateNPCandPlayerBorders();
							}
						}
						else
						{
							_main_frm.DisableGridSettings=false;
							_main_frm.DisableAdjustNPCtoGrid=false;
							_main_frm.trckbar_GridSpacing.Enabled=true;
						}
					}
					break;
										
					case NetMsg.SendAdjustNPCtoGridSetting:
					{
						// Follows the GM's setting: when it is on, the local control is locked,
						// and when it is off, the control is unlocked.
						_main_frm._Settings.AdjustNPCtoGrid = _msg.ReadBoolean();
						if(_main_frm._Settings.AdjustNPCtoGrid)
						{
							_main_frm.DisableAdjustNPCtoGrid=true;
						} 
						else
						{
							_main_frm.DisableAdjustNPCtoGrid=false;
						}
					}
					break;
					
					case NetMsg.WBDeleteAllObjects:
					{
						// Clearing means replacing the Whiteboard object; the paint mode is saved
						// first and set on the new board, so the current mode survives the reset.
						byte mode = _WB.Paint_Mode;
						_WB.Dispose();
						_main_frm._WB = null;
						_main_frm._WB = new Whiteboard(this);
						_WB.Paint_Mode = mode;
						_WB.DoPaint();
						
					}
					break;
					
					case NetMsg.WBSendPing:
					{
						// An index of -1 marks a ping on a free spot with x and y following; C#
						// evaluates arguments left to right, so x is read before y. Otherwise the
						// NPC at that index stores the ping position and its timer starts again.
						int npcindex = _msg.ReadInt32();
						if(npcindex==-1)
						{
							InitPing(_msg.ReadInt32(),_msg.ReadInt32());
						}
						else
						{
							WBObject_NPC obj = (WBObject_NPC)_WB.WB_Objects[npcindex];
							obj.pingX = _msg.ReadInt32();
							obj.pingY = _msg.ReadInt32();
							InitPing(npcindex);
						}
					}
					break;			
					
					case NetMsg.HaveNewGM:
					{
						string text = _msg.ReadString();
						AddChatMsg(string.Format(_main_frm._L._LS.Read("str_HaveNewGM"),text));
						GMNames.Add(text);
					}
					break;
					
					case NetMsg.Version:
					{
						// Second step of the handshake begun in Connect: an equal version makes
						// this client send its nickname and enable the controls, and any other
						// string goes to ServerHasOtherVersion.
						string version = _msg.ReadString();
						if(version == _main_frm._ProductVersion)
						{
							SendNickName(_main_frm.MyNickname);
							EnableControlsOnConnect(true);
						}
						else
						{
							_main_frm.ServerHasOtherVersion(version);
						}
					}
					break;
											
					case NetMsg.PlayerJoined:
					{
						string nick = _msg.ReadString();
						AddChatMsg(string.Format(_main_frm._L._LS.Read("str_JoinMsg"), nick));
						
						// A GM resends the grid settings so the newcomer receives them.
						if(isGM)
						{
							_main_frm.SendGridSettings();
							_main_frm.SendAdjustNPCtoGridSetting();
						}
					}
					break;
										
					case NetMsg.InitiativeBoxUpdate:
					{
						int inobj_index = _msg.ReadInt32();
						WBObject_AttributeBox _obj = (WBObject_AttributeBox)_WB.WB_Objects[inobj_index];
						
						// The two strings are passed in the order they are read, the first as the
						// first argument.
						_obj.SetAttributeValue(_msg.ReadString(),_msg.ReadString());
						_obj.CalculateBorders();
						
						_WB.DoPaint();
					}
					break;
								
					case NetMsg.SendImageResize:
					{
						int inobj_index = _msg.ReadInt32();
						WBObject_Image _obj = (WBObject_Image)_WB.WB_Objects[inobj_index];
						_obj.width = _msg.ReadInt32();
						_obj.height = _msg.ReadInt32();
						_obj.CalculateBorders();
						
						
						 _WB.DoPaint();
					}
					break;
					
					// Answers a NeedImage request, like the one the WBImageInfo branch sends when
					// the file is missing, with the complete image message for that key.
					case NetMsg.NeedImage:
					{
						int _ikey = _msg.ReadInt32();
						SendData(((WBObject_Image)_WB.WB_Objects[_ikey]).GetSendMsgComplete(_ikey));
					
					}
					break;
					
					case NetMsg.WBImageInfo:

					{
						// Only the file name part is kept, e.g. "sub\pic.png" becomes "pic.png". A
						// cached file builds the image from that file and the rest of this
						// message; otherwise a NeedImage request with the key asks for the full
						// image.
						int _ikey = _msg.ReadInt32();
						
						string _temp_pathfile = Path.GetFileName(_msg.ReadString());//a bare name, kept inside the cache folder

						if(File.Exists(App_Path.AppPath+"\\cache\\"+_temp_pathfile))
						{
							WBObject_Image obj = new WBObject_Image(_msg,App_Path.AppPath+"\\cache\\"+_temp_pathfile);
							_WB.AddReceivedObject(obj, _ikey);
							
							_WB.DoPaint();
						}
						else
						{
							NetMsgObj_Send msg = new NetMsgObj_Send();
							msg.Write((byte)NetMsg.NeedImage);
							msg.Write(_ikey);
							SendData(msg);
						}
					}
					break;
					
					case NetMsg.NumberOfObjects:
					{
						// The Tag becomes the string "0 " followed by the announced object count.
						_main_frm.lbl_ReceivingObjects.Tag = "0 " + _msg.ReadInt32().ToString();
					}
					break;
					
					case NetMsg.WBGotImage:
					{
						// One client confirmed image index: its ID leaves the pending list. An
						// empty list removes the entry and clears the label; otherwise the label
						// shows the remaining count against the total kept in the label's Tag.
						int index = _msg.ReadInt32();
						int clientid = _msg.ReadInt32();
							
						if(_WB.ImageNotCompleteleyDistributed.ContainsKey(index))
						{
							if(((ArrayList)_WB.ImageNotCompleteleyDistributed[index]).Contains(clientid))
							{
								((ArrayList)_WB.ImageNotCompleteleyDistributed[index]).Remove(clientid);
							}
							
							if(((ArrayList)_WB.ImageNotCompleteleyDistributed[index]).Count == 0)
							{
								_WB.ImageNotCompleteleyDistributed.Remove(index);
								_main_frm.lbl_DistibutingImage.Text = "";
								_main_frm.SetRedLabelPositions();
							}
							else
							{
								_main_frm.lbl_DistibutingImage.Text = string.Format(_main_frm._L._LS.Read("lbl_DistibutingImage"),
									((ArrayList)_WB.ImageNotCompleteleyDistributed[index]).Count, 
									_main_frm.lbl_DistibutingImage.Tag.ToString()
								);
								_main_frm.SetRedLabelPositions();
							}
						}
					}
					break;
					
					case NetMsg.WBStartDistributingImage:
					{
						// Starts tracking which clients still need image index; c client IDs
						// follow. The total goes into the label's Tag for the later WBGotImage
						// updates, and the label starts at 0 of that total.
						ArrayList clients = new ArrayList();
						int index = _msg.ReadInt32();
						int c = _msg.ReadInt32();
						for(int i = 0; i < c; i = i+1)
						{
							clients.Add(_msg.ReadInt32());
						}
						
						_WB.ImageNotCompleteleyDistributed.Add(index, clients);
						
						_main_frm.lbl_DistibutingImage.Tag = clients.Count;
						
						_main_frm.lbl_DistibutingImage.Text = string.Format(_main_frm._L._LS.Read("lbl_DistibutingImage"),
							"0",
							clients.Count
						);
						_main_frm.SetRedLabelPositions();
					}
					break;
					
					case NetMsg.PlayerQuit:
					{
						string nick = _msg.ReadString();
						int id = _msg.ReadInt32();
								
						// A player who has left cannot confirm any image, so their ID is dropped
						// from every pending list and lists that become empty are removed.
						AddChatMsg(string.Format(_main_frm._L._LS.Read("str_QuitMsg"), nick));
						
						// Keys are copied first, because removing entries from the Hashtable while
						// enumerating its own Keys would throw.
						ArrayList temp_key_array_x = new ArrayList(_WB.ImageNotCompleteleyDistributed.Keys); 
						foreach(int temp_key in temp_key_array_x)
						{
							if(((ArrayList)_WB.ImageNotCompleteleyDistributed[temp_key]).Contains(id))
							{
								((ArrayList)_WB.ImageNotCompleteleyDistributed[temp_key]).Remove(id);
							}
								
							if(((ArrayList)_WB.ImageNotCompleteleyDistributed[temp_key]).Count == 0)
							{
								_WB.ImageNotCompleteleyDistributed.Remove(temp_key);
								_main_frm.lbl_DistibutingImage.Text = "";
								_main_frm.SetRedLabelPositions();
							}
							else
							{
								
								_main_frm.lbl_DistibutingImage.Text = string.Format(_main_frm._L._LS.Read("lbl_DistibutingImage"),
									((ArrayList)_WB.ImageNotCompleteleyDistributed[temp_key]).Count,
									_main_frm.lbl_DistibutingImage.Tag.ToString()
								);
								_main_frm.SetRedLabelPositions();
							}
						}
					}
					break;
					
					case NetMsg.PlayerControledNPCs:
					{
						// Receives pairs of NPC index and controlling player ID. A non-GM client
						// compares each new owner with the NPC's current ControledByPlayerID to
						// announce gained or lost control, and a gained NPC becomes the active
						// one. The stored owner is overwritten only after that comparison, which
						// needs the old value.
						Hashtable NPCs_PlayerID = new Hashtable();
						
						
						int Anz_Controls = _msg.ReadInt32();
						for(int i=0; i<Anz_Controls; i++)
						{
							NPCs_PlayerID.Add(_msg.ReadInt32(), _msg.ReadInt32());
						}
						
						foreach(int index in NPCs_PlayerID.Keys)
						{
							if(!isGM)
							{
								if((int)NPCs_PlayerID[index] == _main_frm.MyPlayerID && ((WBObject_NPC)_WB.WB_Objects[index]).ControledByPlayerID != _main_frm.MyPlayerID)
								{
									AddChatMsg(string.Format(_main_frm._L._LS.Read("str_GotNPCControl"), ((WBObject_NPC)_WB.WB_Objects[index]).Name));

									_WB.ActivePlayerControledNPC = index;
								}
								else if((int)NPCs_PlayerID[index] != _main_frm.MyPlayerID && ((WBObject_NPC)_WB.WB_Objects[index]).ControledByPlayerID == _main_frm.MyPlayerID)
								{
									AddChatMsg(string.Format(_main_frm._L._LS.Read("str_LostNPCControl"), ((WBObject_NPC)_WB.WB_Objects[index]).Name));
								}
							}
							((WBObject_NPC)_WB.WB_Objects[index]).ControledByPlayerID = (int)NPCs_PlayerID[index];
						}
					}
					break;
					
					case NetMsg.Nickchange:
					{
						string oldname = _msg.ReadString();
						string newname = _msg.ReadString();
						
						AddChatMsg(string.Format(_main_frm._L._LS.Read("str_Nickchange"),oldname, newname));
					}
					break;
				}
			}
			catch (Exception e)
			{
				log.error(this.GetType().ToString(),"ProcessMsg(NetMsgObj_Read):",e);
			}
		}
		
		//server is completely connected
		public void Connect(object sender, EventArgs e)
		{
			// First step of the handshake: the connection state and button are updated and only
			// the version is sent; nickname and controls wait for the Version reply. Autosave
			// starts only when it is enabled in the settings.
			IsConnected = true;
			AddChatMsg(string.Format(_main_frm._L._LS.Read("str_Connected"),_Client.RemoteHost));
			_main_frm.btn_connect.Text = _main_frm._L._LS.Read("btn_disconnect");
			
			if(_main_frm._Settings.AutoSaveWB)
				_main_frm.timer_AutoSaveWB.Enabled = true;
			
			NetMsgObj_Send _version;
			_version = new NetMsgObj_Send();
			_version.Write((byte)NetMsg.Version);
			_version.Write(_main_frm._ProductVersion);
			SendData(_version);
		}
		
		//cleanup
		public void Disconnect(object sender, EventArgs e)
		{
			// Resets everything tied to the session: nicknames, the board, the tool bar and the GM
			// state.
			_main_frm.list_Nicknames.Items.Clear();			
			UserIDs.Clear();
			
			_main_frm.btn_connect.Text = _main_frm._L._LS.Read("btn_connect");
			
			_main_frm.pictureBox1.CreateGraphics().Clear(Color.White);

			_WB.Dispose();
			_main_frm._WB = new Whiteboard(this);

			// The new board always starts in Player mode, whatever the mode was before.
			_WB.Paint_Mode = (byte)PaintModes.Player;
			
			_WB.DoPaint();
			
			_main_frm.ResetToolBar();
			
			// IsConnected is cleared before isGM is assigned, so SetControlsFromGM takes its
			// disconnected path and unlocks the grid settings.
			IsConnected = false;
			isGM = false;
			AddChatMsg("*** Disconnected!");
			
			_main_frm.timer_AutoSaveWB.Enabled = false;
			EnableControlsOnConnect(false);
		}
	#endregion
		
	#region DH_Client sending
		public void StartConnect(string hostname)
		{
			// Close runs before every Connect, so starting a connection first ends any current
			// one; the port argument is fixed.
			_Client.Close();
			_Client.Connect(hostname, 24291);
		}
		
		public void SendData(string Data)
		{
			// All three overloads drop the data without notice while the socket is not connected;
			// this string form appends a newline.
			if (_Client.Connected)
				_Client.SendText(Data + "\n");
		}

		
		public void SendData(byte[] _byte)
		{
			if (_Client.Connected)
				_Client.SendData(_byte);
		}

		
		public void SendData(NetMsgObj_Send _msg)
		{
			if (_Client.Connected)
				_Client.SendData(_msg.ReadAll());
		}


		
	#endregion
	
	#region chat & commands & rolls
		public void PreParseChatInputData(string text)
		{
			// A pasted block is split into lines, and each trimmed line is handled as a separate
			// input.
			string[] temp_preprocessing = text.Split('\n');
			foreach(string temp in temp_preprocessing)
			{
				ParseChatInputData(temp.Trim());
			}
		}
				
		public void ParseChatInputData(string text)
		{
			// Lines starting with / are commands; anything else is sent as "<nick> text" and also
			// added to the local log. Exceptions from any branch, including number parsing in
			// rolls, are logged and the line is dropped.
			try
			{
				if(text.Length == 0)
					return;
				
				NetMsgObj_Send _msg;
				
				if(text.IndexOf('/') == 0)
				{
					// The switch handles /help, /?, /me and /w; dice commands land in the default
					// case and are picked up after the switch.
					switch(text.Split(' ')[0])
					{
						case "/help":
						case "/?":
						{
							AddChatMsg(_main_frm._L._LS.Read("str_Helptext"));
						}
						break;
						
						case "/me":
						{
							// The text after the first space becomes the action, e.g. "/me waves"
							// sends "* Ann waves". With no space, IndexOf gives -1 and the whole
							// "/me" is used.
							_msg = new NetMsgObj_Send();
							_msg.Write((byte)NetMsg.ChatAction);
							_msg.Write("* "+_main_frm.MyNickname +" " +text.Substring(text.IndexOf(' ')+1));
							SendData(_msg);
							AddChatMsg("* "+_main_frm.MyNickname +" " +text.Substring(text.IndexOf(' ')+1));
						}
						break;
						
						case "/w":
						{
							// Syntax is "/w nick text": the first three characters are removed,
							// and the rest must start with a known nickname followed by a space.
							// E.g. "/w Bob hi there" leaves "Bob hi there", matches Bob and sends
							// "hi there" with Bob's ID. An unknown nickname sends and shows
							// nothing.
							int ziel = -1;
							string tempnick = "";
							string temptext = "";
							foreach(string tempkey in UserIDs.Keys)
							{
								tempnick = tempkey;
								temptext = text.Remove(0,3);
								if(temptext.StartsWith(tempnick+" "))
								{
									ziel = (int)UserIDs[tempkey];
									break;
								}
							}
							if(ziel>=0)
							{
								_msg = new NetMsgObj_Send();
								_msg.Write((byte)NetMsg.ChatWhisper);
								string the_text = temptext.Substring(tempnick.Length + 1);
								the_text = the_text.Trim();
								_msg.Write(_main_frm.MyNickname);
								_msg.Write(the_text);
								_msg.Write(ziel);
								SendData(_msg);
								AddChatMsg(string.Format(_main_frm._L._LS.Read("str_Whisper_To"), tempnick, the_text));
							}
						}
						break;

						default:
						
						break;
					}
					
					// Runs after the switch, so every line starting with /d or /hd reaches DoRoll.
					if(text.StartsWith("/d")||text.StartsWith("/hd"))
					{
						DoRoll(text);
					}
				}
				else
				{
					_msg = new NetMsgObj_Send();
					_msg.Write((byte)NetMsg.Chat);
					_msg.Write("<"+_main_frm.MyNickname+"> "+text);
					SendData(_msg);
					AddChatMsg("<" + _main_frm.MyNickname + "> " + text);
				}
			}
			catch (Exception e)
			{
				log.error(this.GetType().ToString(),"ParseChatInputData(string):",e);
			}
		}


		public void DoRoll(string text)
		{
			// Picks the roll by prefix in this order: "/d ", "/ds ", "/dN" and "/hdN". Modifiers
			// are removed by GetAdjust before the count is read, and the count stays 1 when it is
			// missing or not numeric.
			NetMsgObj_Send _msg;
			
			//simpleroll
			if(text.StartsWith("/d "))
			{
				// E.g. "/d 3 +2" gives adder 2, leaves text "/d 3" and sets anzahl to 3; counts
				// above 200 are capped.
				int anzahl = 1;
				int adder = GetAdjust(ref text);
				
				if(text.Split(' ').Length==2)
				{
					if(IsNumeric(text.Split(' ')[1]))
					{
						anzahl = int.Parse(text.Split(' ')[1]);
					}
				}
				if(anzahl>200)
					anzahl = 200;
				
				_msg = new NetMsgObj_Send();
				_msg.Write((byte)NetMsg.Roll);
				// A fixed 6 goes where the "/dN" branch writes N.
				_msg.Write(6);
				_msg.Write(anzahl);
				_msg.Write(adder);
				SendData(_msg);
			}
			//srroll
			else if(text.StartsWith("/ds "))
			{
				// Both the second and the third word must be numeric; with fewer words the index
				// throws, and the catch in ParseChatInputData logs it.
				if(IsNumeric(text.Split(' ')[1])&&IsNumeric(text.Split(' ')[2]))
				{
					_msg = new NetMsgObj_Send();
					_msg.Write((byte)NetMsg.RollShadowrun);
					_msg.Write(int.Parse(text.Split(' ')[1]));
					_msg.Write(int.Parse(text.Split(' ')[2]));
					SendData(_msg);
				}
			}
			//normalroll
			else if(text.Split(' ')[0].StartsWith("/d")&&IsNumeric(text.Split(' ')[0].Remove(0,2)))
			{
				// E.g. "/d20 2 +3": the first word gives 20, GetAdjust returns 3 and leaves "/d20
				// 2", so anzahl is 2; counts above 1000 are capped. A bare "/d" leaves an empty
				// remainder, which IsNumeric rejects, so nothing is sent.
				int anzahl = 1;
				int adder = GetAdjust(ref text);
				if(text.Split(' ').Length==2)
				{
					if(IsNumeric(text.Split(' ')[1]))
					{
						anzahl = int.Parse(text.Split(' ')[1]);
					}
				}
				if(anzahl>1000)
					anzahl = 1000;
				
				_msg = new NetMsgObj_Send();
				_msg.Write((byte)NetMsg.Roll);
				_msg.Write(int.Parse(text.Split(' ')[0].Remove(0,2)));
				_msg.Write(anzahl);
				_msg.Write(adder);
				SendData(_msg);
			}
			//hiddenroll
			else if(text.Split(' ')[0].StartsWith("/hd")&&IsNumeric(text.Split(' ')[0].Remove(0,3)))
			{
				// Parsed like the visible roll, but the number is taken after the three-character
				// "/hd" prefix and the message is sent as RollHidden.
				int anzahl = 1;
				int adder = GetAdjust(ref text);
				if(text.Split(' ').Length==2)
				{
					if(IsNumeric(text.Split(' ')[1]))
					{
						anzahl = int.Parse(text.Split(' ')[1]);
					}
				}
				if(anzahl>1000)
					anzahl = 1000;
					
				_msg = new NetMsgObj_Send();
				_msg.Write((byte)NetMsg.RollHidden);
				_msg.Write(int.Parse(text.Split(' ')[0].Remove(0,3)));
				_msg.Write(anzahl);
				_msg.Write(adder);
				SendData(_msg);
			}
		}
		
		/// <summary>
		/// Sums every word made of a sign and a number, rebuilds text from the other words and
		/// passes it back through ref. E.g. "/d 3 +2 -1" returns 1 and leaves "/d 3"; int.Parse
		/// keeps the sign, so "-1" subtracts.
		/// </summary>
		public int GetAdjust(ref string text)
		{
			int adder=0;
			string temptext="";
			foreach(string word in text.Split(' '))
			{
				if((word.StartsWith("+")||word.StartsWith("-")) && IsNumeric(word.Substring(1)))
				{
					adder+=int.Parse(word);
				}
				else
				{
					temptext = temptext + " " + word;
				}
			}
			text = temptext.Trim();
			return adder;
		}
	
		public void AddChatMsg(string text)
		{
			// While the log is longer than 20000 characters, its first line is cut off; the
			// message is then appended with the current long time, and only an empty log gets no
			// leading line break.
			while(_main_frm.txt_chat_log.Text.Length > 20000 && _main_frm.txt_chat_log.Text.IndexOf("\n") >= 0)//a last line alone stays
			{
				_main_frm.txt_chat_log.Text = _main_frm.txt_chat_log.Text.Substring(_main_frm.txt_chat_log.Text.IndexOf("\n") + 1);
			}
			
			if(_main_frm.txt_chat_log.Text == "")
				_main_frm.txt_chat_log.AppendText("[" + DateTime.Now.ToLongTimeString() + "] " + text);
			else
				_main_frm.txt_chat_log.AppendText("\r\n[" + DateTime.Now.ToLongTimeString() + "] " + text);
		}
	#endregion
	
	#region Set/Get Values
		/// <summary>
		/// Called when the Version reply matches.
		/// </summary>
		public void SendNickName(string nick)
		{
			NetMsgObj_Send _msg = new NetMsgObj_Send();
			_msg.Write((byte)NetMsg.SendNickname);
			_msg.Write(nick);
			SendData(_msg);
		}
		
		private bool _isGM = false;
		public bool isGM
		{
			get
			{
				return _isGM;
			}
			// Every assignment runs SetControlsFromGM with the new value, even when the value does
			// not change, before the backing field is stored.
			set
			{				
				if(value)
				{
					SetControlsFromGM(true);
				}
				else
				{
					SetControlsFromGM(false);
				}
				
				_isGM = value;
			}
		}
		
		
		public void SetControlsFromGM(bool val)
		{		
			// Drawing tools and GM menu items follow val, and GM registration is offered only when
			// val is false. While connected, the grid controls and loading a whiteboard also
			// follow val. When disconnected and val is false, grid settings are unlocked while
			// loading stays off; when disconnected and val is true, the grid controls are left as
			// they are.
			_main_frm.btn_NPC.Enabled = val;
			_main_frm.btn_Image.Enabled = val;
			_main_frm.btn_Line.Enabled = val;
			_main_frm.btn_Lines.Enabled = val;
			_main_frm.btn_Rectangle.Enabled = val;			
			_main_frm.btn_RectangleFilled.Enabled = val;
			_main_frm.btn_Text.Enabled = val;
			_main_frm.btn_Circle.Enabled = val;
			_main_frm.btn_CircleFilled.Enabled = val;
			_main_frm.btn_Select.Enabled = val;
			_main_frm.mi_ClearWB.Enabled = val;
			_main_frm.mi_RegisterGM.Enabled = !val;
			_main_frm.mi_PlayerControledNPCs.Enabled = val;
			
			if(IsConnected)
			{
				_main_frm.DisableGridSettings=!val;
				_main_frm.DisableAdjustNPCtoGrid=!val;
				
				_main_frm.trckbar_GridSpacing.Enabled=val;
				_main_frm.mi_LoadWB.Enabled=val;
			}
			else if(!IsConnected && !val)
			{
				//Gridsettings, when disconnected, can be set by everybody
				_main_frm.DisableGridSettings=false;
				_main_frm.DisableAdjustNPCtoGrid=false;
				
				_main_frm.trckbar_GridSpacing.Enabled=true;
				_main_frm.mi_LoadWB.Enabled=false;
			}
			
			_main_frm.mi_AddInitiativeBox.Enabled=val;
		}
		
		public void EnableControlsOnConnect(bool _value)
		{
			_main_frm.toolBar1.Enabled = _value;
			_main_frm.scrl_Drawwidth.Enabled = _value;
			_main_frm.pict_color_pick.Enabled = _value;
			_main_frm.mi_NPCInfo.Enabled = _value;		
			// On disconnect the three status labels are also blanked and repositioned.
			if(!_value)
			{
				_main_frm.lbl_ReceivingObjects.Text = "";
				_main_frm.lbl_ReceivingImage.Text = "";
				_main_frm.lbl_DistibutingImage.Text = "";
				_main_frm.SetRedLabelPositions();
			}
		}
		
		public static bool IsNumeric(object value)
		{	
			// True when the text form of value converts to a double, so "2.5" and "-3" pass while
			// "" and "x" fail; only FormatException is caught.
			try
			{
				Convert.ToDouble(value.ToString());
				return true;
			}
			catch(FormatException)
			{
				return false;
			}
		}

	#endregion	
		
	#region Pings
		/// <summary>
		/// Pings a free spot: a temporary object at x, y is stored in GMPingObjexts under a new
		/// whiteboard index, and its timer is marked DeleteTempObject so that it removes the object
		/// when it fires.
		/// </summary>
		public void InitPing(int x, int y)
		{
			PingTimer temptimer = new PingTimer(1500);
			temptimer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
			temptimer.Key = _WB.GetNewIndex();
			temptimer.DeleteTempObject = true;

			WBObject temp = new WBObject();
			
			_WB.GMPingObjexts.Add(temptimer.Key, temp);
			
			temp.OffsetX = x;
			temp.OffsetY = y;
			temptimer.Start();
			
			PingTimers.Add(temptimer);
			
			_WB.DoPaint();
			
		}
		
		/// <summary>
		/// Pings an NPC whose pingX and pingY the caller has already set. Running timers with this
		/// key are stopped and dropped so the ping's time starts again, then a new timer without
		/// DeleteTempObject is started.
		/// </summary>
		public void InitPing(int _key)
		{
			//delete older ping
			for(int i = 0; i < PingTimers.Count; i++)
			{
				PingTimer _tempT = (PingTimer)PingTimers[i];
				if(_tempT.Key == _key)
				{
					PingTimers.RemoveAt(i);
					_tempT.Stop();
					_tempT.Dispose();
				}
			}
			
			
			PingTimer temptimer = new PingTimer(1500);
			temptimer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
			temptimer.Key = _key;
			temptimer.Start();
			
			PingTimers.Add(temptimer);
			
			_WB.DoPaint();
			
		}
		
		void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// A temporary spot is removed, while an NPC ping is cleared by zeroing its pingX and
			// pingY; after the repaint the timer is removed from PingTimers, stopped and disposed.
			if(((PingTimer)sender).DeleteTempObject)
			{
				_WB.GMPingObjexts.Remove(((PingTimer)sender).Key);
			}
			else
			{
				((WBObject_NPC)_WB.WB_Objects[((PingTimer)sender).Key]).pingX = 0;
				((WBObject_NPC)_WB.WB_Objects[((PingTimer)sender).Key]).pingY = 0;
			}
			_WB.DoPaint();
			PingTimers.Remove(sender);
			((PingTimer)sender).Stop();
			((PingTimer)sender).Dispose();
		}
	#endregion
	

		/// <summary>
		/// Finds the whiteboard index of this client's own player by exact type and PlayerID,
		/// returning -1 when there is none.
		/// </summary>
		public int MyPlayerIndex()
		{
			foreach(int index in _WB.WB_Objects.Keys)
			{
				if(typeof(WBObject_Player) == _WB.WB_Objects[index].GetType() && ((WBObject_Player)_WB.WB_Objects[index]).PlayerID == _main_frm.MyPlayerID)
				{
					return index;
				}
			}
			return -1;
		}
	}
}
