/*
 * Runs a TCP server for a shared whiteboard, chat and dice table, all driven from the main form.
 * DH_main hooks tcp_server's connect, read and disconnect events and moves each onto the form's UI
 * thread. It splits or caches received byte blocks into single messages and dispatches each one by
 * its leading NetMsg byte. Users, keyed by socket slot, holds each client's name and GM flag. Only
 * slots that have sent a nickname get most messages handled, and broadcasts reach only users with
 * a name. Most whiteboard messages first update _WB and are then relayed to the other clients.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing.Imaging;
using System.Drawing;

namespace LORDELIX
{
	public class DH_main
	{
		/// <summary>
		/// Per-slot entry in Users; a user with a null Name is left out of broadcasts and the nick
		/// list.
		/// </summary>
		public class User
		{
			public string Name;
			public bool IsGm;

			public User()
			{}
		}

		public frmMain  _main_frm;
		public Whiteboard _WB;
		/// <summary>
		/// Listens on port 24291; it is started from the constructor, not at field initialisation.
		/// </summary>
		public tcp_server.tcp_server _Server = new tcp_server.tcp_server(24291);
		/// <summary>
		/// Maps socket slot (int) to User; entries are added only by SendNickname and removed on
		/// disconnect.
		/// </summary>
		public Hashtable Users = new Hashtable();
		public Settings _Settings = new Settings();
		/// <summary>
		/// Raised by a granted IWantToBeGM and lowered when a GM disconnects; reaching zero
		/// triggers a grid-settings reset to the other clients.
		/// </summary>
		public int NumberOfGMs = 0;

		public DH_main(frmMain _main )
		{
			_main_frm = _main;
			// Handlers are attached before StartServer runs, so no event raised after the server
			// starts lacks a handler.
			_Server.BeginRead += new tcp_server.tcp_server.ReadEventHandler(Read);
			_Server.BeginConnect += new tcp_server.tcp_server.ConnectEventHandler(Connect);
			_Server.BeginDisconnect += new tcp_server.tcp_server.DisconnectEventHandler(Disconnect);
			_WB = new Whiteboard(this);
			StartServer();
		}
		/// <summary>
		/// The buttons are toggled only when start succeeds; on an exception they keep their state
		/// and the error text is logged.
		/// </summary>
		public void StartServer()
		{
			try
			{
				_Server.start();
				_main_frm.btnStart.Enabled = false;
				_main_frm.btnStop.Enabled = true;
				_main_frm.txtStatus.AppendText("TCP Server Started.\r\n");
			}
			catch(Exception e)
			{
				_main_frm.txtStatus.AppendText("Could not start TCP Server\r\n" + e.Message + "\r\n");
			}
		}
		public void StopServer()
		{
			try
			{
				_Server.stop();
				_main_frm.btnStart.Enabled = true;
				_main_frm.btnStop.Enabled = false;
				_main_frm.txtStatus.AppendText("TCP Server Stopped.\r\n");
			}
			catch(Exception e)
			{
				_main_frm.txtStatus.AppendText("Could not stop TCP Server\r\n" + e.Message + "\r\n");
			}
		}
		public void Connect(object sender, tcp_server.TCPEventArgs e)
		{
			if (_main_frm.InvokeRequired)//socket threads hand their events to the window's thread
			{
				// Invoke runs this same handler synchronously on the UI thread with the same
				// arguments, and the return keeps the body from running twice.
				_main_frm.Invoke(new tcp_server.tcp_server.ConnectEventHandler(Connect), new object[] {sender, e});
				return;
			}
			_main_frm.txtStatus.AppendText("Client " + e.endpoint.ToString() + " in slot " + e.socket_id + " connected.\r\n");
			_main_frm.txtConnections.Text = _Server.currect_connections.ToString();
		}
		public void Disconnect(object sender, tcp_server.TCPEventArgs e)
		{
			if (_main_frm.InvokeRequired)
			{
				_main_frm.Invoke(new tcp_server.tcp_server.DisconnectEventHandler(Disconnect), new object[] {sender, e});
				return;
			}
			_main_frm.txtStatus.AppendText("Client " + e.endpoint.ToString() + " in slot " + e.socket_id + " disconnected.\r\n");
			_main_frm.txtConnections.Text = _Server.currect_connections.ToString();

			NetMsgObj_Send msg = new NetMsgObj_Send();

			if (Users.ContainsKey(e.socket_id))
			{
				if (((User)Users[e.socket_id]).IsGm)
				{
					NumberOfGMs--;
					_main_frm.lbl_connectedGMs.Text = "Connected GM's: " + NumberOfGMs.ToString();
					// When the last GM leaves, every other named client gets SendGridSettings
					// followed by the int 0.
					if (NumberOfGMs == 0)
					{
						msg.Write((byte)NetMsg.SendGridSettings);
						msg.Write((int)0);
						SendDataToAllEcxept(msg.ReadAll(), e.socket_id);
					}
				}

				if (((User)Users[e.socket_id]).Name != null)//Only write if user had entered name on whiteboard
				{
				//write "Playerquit message to all other players"
				
					msg = new NetMsgObj_Send();
					msg.Write((byte)NetMsg.PlayerQuit);
					msg.Write(((User)Users[e.socket_id]).Name);
					msg.Write(e.socket_id);

					if (((User)Users[e.socket_id]).Name != null)
					{
						SendDataToAllEcxept(msg.ReadAll(), e.socket_id);
					}


					//Remove the Player object from WB_Objects, and write WBObjectDeleteMsg if User was in Whiteboard
				
					msg = new NetMsgObj_Send();
					msg.Write((byte)NetMsg.WBObjectDelete);
					// Scans for the first object whose exact type is WBObject_Player and whose
					// PlayerID is this slot; if none matches, index stays -1 and no delete message
					// is sent.
					int index = -1;
					foreach (int key in _WB.WB_Objects.Keys)
					{
						if (typeof(WBObject_Player) == _WB.WB_Objects[key].GetType() && ((WBObject_Player)_WB.WB_Objects[key]).PlayerID == e.socket_id)
						{
							index = key;
							break;
						}
					}
					if (index >= 0)
					{
						msg.Write(index);
						_WB.DeleteObject(index);
						_main_frm.lbl_WB_Objects.Text = "WB Objects: " + _WB.WB_Objects.Count.ToString();
						SendDataToAllEcxept(msg.ReadAll(), e.socket_id);
					}
				}
				// The entry is removed only after the quit and delete broadcasts, and before
				// SendNickList, so the new list no longer holds the leaver.
				Users.Remove(e.socket_id);
				SendNickList();
			}
		}
		public void Read(object sender, tcp_server.TCPEventArgs e)
		{
			if (_main_frm.InvokeRequired)
			{
				_main_frm.Invoke(new tcp_server.tcp_server.ReadEventHandler(Read), new object[] {sender, e});
				return;
			}
			PreProcessMsg(e.message, e.socket_id);
		}
		public void PreProcessMsg(byte[] _receivedmsg, int SocketID)
		{
			// Example: a 30-byte block whose first message reports length 12 is TooLong; bytes
			// 0–11 are processed and the other 18 go back through this method. A block shorter
			// than its message is handed to AddByteCache for that slot.
			NetMsgObj_Read msg = new NetMsgObj_Read(_receivedmsg);

			if (msg.NotComplete)
			{
				if (msg.TooLong)
				{
					byte[] single_msg = new byte[msg.length];
					Array.Copy(_receivedmsg, 0, single_msg, 0, msg.length);
					ProcessMsg(new NetMsgObj_Read(single_msg), SocketID);

					byte[] rest_msg = new byte[_receivedmsg.Length - msg.length];
					Array.Copy(_receivedmsg, msg.length, rest_msg, 0, rest_msg.Length);
					PreProcessMsg(rest_msg, SocketID);
				}
				else
				{
					_Server.AddByteCache(SocketID, _receivedmsg);
				}
			}
			else
				ProcessMsg(msg, SocketID);
		}
		public void ProcessMsg(NetMsgObj_Read _msg, int socketID)
		{
			// Every later Read call consumes the next field, so each case must read fields in the
			// order the client wrote them.
			NetMsg _type = (NetMsg)_msg.ReadByte();
			
			// Before a slot has sent its nickname, only SendNickname and Version get through;
			// everything else is dropped silently.
			if(!Users.Contains(socketID) && _type != NetMsg.SendNickname && _type != NetMsg.Version)
			{
				return;
			}
			switch (_type)
			{
				case NetMsg.RollShadowrun:
				{
					int num = _msg.ReadInt32();
					int target = _msg.ReadInt32();

					NetMsgObj_Send msg = new NetMsgObj_Send();
					msg.Write((byte)NetMsg.RollShadowrun);
					msg.Write(((User)Users[socketID]).Name);
					msg.Write(num);
					msg.Write(target);

					// Each die that shows 6 is rolled again and added on while the new roll is
					// also 6. Example: 6, 6, 2 writes 14. One total per die follows the header.
					Random r = new Random();
					for (int i = 0; i < num; i++)
					{
						int var = r.Next(6)+1;
						int erg = var;
						while (var == 6)
						{
							var = r.Next(6) + 1;
							erg += var;
						}
						msg.Write(erg);
					}
					SendDataToAll(msg.ReadAll());
					break;
				}
				case NetMsg.Roll:
				{
					// Fields arrive as max, num, target, but the reply writes num before max.
					int max = _msg.ReadInt32();
					int num = _msg.ReadInt32();
					int target = _msg.ReadInt32();

					NetMsgObj_Send msg = new NetMsgObj_Send();
					msg.Write((byte)NetMsg.Roll);
					msg.Write(((User)Users[socketID]).Name);
					msg.Write(num);
					msg.Write(max);
					msg.Write(target);

					Random r = new Random();
					for (int i = 0; i < num; i++)
					{
						// r.Next(max)+1 yields 1..max; a negative max makes Next throw.
						int erg = r.Next(max)+1;
						msg.Write(erg);
					}
					
					SendDataToAll(msg.ReadAll());
					break;
				}
                case NetMsg.RollHidden:
                {
                    int max = _msg.ReadInt32();
                    int num = _msg.ReadInt32();
                    int target = _msg.ReadInt32();

                    NetMsgObj_Send msg = new NetMsgObj_Send();
                    // The hidden roll is replied with the NetMsg.Roll type byte and goes only to
                    // the requesting slot.
                    msg.Write((byte)NetMsg.Roll);
                    msg.Write(((User)Users[socketID]).Name);
                    msg.Write(num);
                    msg.Write(max);
                    msg.Write(target);

                    Random r = new Random();
                    for (int i = 0; i < num; i++)
                    {
                        int erg = r.Next(max) + 1;
                        msg.Write(erg);
                    }
                    
                    SendData(msg.ReadAll(), socketID);
                    break;
                }
				case NetMsg.IWantToBeGM:
				{
					// A slot that is already GM gets no reply, and its password string is not
					// read.
					if (!((User)Users[socketID]).IsGm)
					{
						NetMsgObj_Send msg = new NetMsgObj_Send();
						msg.Write((byte)NetMsg.IWantToBeGM);
						if (_main_frm.txt_GM_Password.Text == _msg.ReadString())
						{
							// Granted when there is no GM yet, or when AllowMultipleGMs is set.
							if (NumberOfGMs == 0 || (NumberOfGMs >= 0 && _Settings.AllowMultipleGMs))
							{
								msg.Write(true);

								NumberOfGMs++;
								_main_frm.lbl_connectedGMs.Text = "Connected GM's: " + NumberOfGMs.ToString();
								((User)Users[socketID]).IsGm = true;
								NetMsgObj_Send msg2 = new NetMsgObj_Send();
								msg2.Write((byte)NetMsg.HaveNewGM);
								msg2.Write(((User)Users[socketID]).Name);
								// The other clients hear of the new GM and get the updated nick
								// list before the requester gets its true reply at the SendData
								// below.
								SendDataToAllEcxept(msg2.ReadAll(), socketID);
								SendNickList();
							}
							else
								msg.Write(false);
						}
						else
							msg.Write(false);

						SendData(msg.ReadAll(), socketID);
					}
					break;
				}
				case NetMsg.WBObjectDelete:
				{
					// The server's copy is changed first, then the message goes to every other
					// named client.
					_WB.DeleteObject(_msg.ReadInt32());
					_main_frm.lbl_WB_Objects.Text = "WB Objects: " + _WB.WB_Objects.Count.ToString();
					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBPlayerPosUpdate:
				{
					int index = _msg.ReadInt32();
					// The casts assume the object at this index is a player; fields are read as X,
					// Y, ARGB colour, width, float, byte.
					if (!_WB.WB_Objects.ContainsKey(index)) break;//deleted by another client meanwhile
					
					((WBObject_Player)_WB.WB_Objects[index]).OffsetX = _msg.ReadInt32();
					((WBObject_Player)_WB.WB_Objects[index]).OffsetY = _msg.ReadInt32();
					((WBObject_Player)_WB.WB_Objects[index]).color = Color.FromArgb(_msg.ReadInt32());
					((WBObject_Player)_WB.WB_Objects[index]).drawwidth = _msg.ReadInt32();
					((WBObject_Player)_WB.WB_Objects[index]).blickrichtung = _msg.ReadFloat();
					((WBObject_Player)_WB.WB_Objects[index]).opacity = _msg.ReadByte();

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBNPCPosUpdate:
				{
					int index = _msg.ReadInt32();
					// Same field order as the player update, applied to an NPC.
					if (!_WB.WB_Objects.ContainsKey(index)) break;//deleted by another client meanwhile

					((WBObject_NPC)_WB.WB_Objects[index]).OffsetX = _msg.ReadInt32();
					((WBObject_NPC)_WB.WB_Objects[index]).OffsetY = _msg.ReadInt32();
					((WBObject_NPC)_WB.WB_Objects[index]).color = Color.FromArgb(_msg.ReadInt32());
					((WBObject_NPC)_WB.WB_Objects[index]).drawwidth = _msg.ReadInt32();
					((WBObject_NPC)_WB.WB_Objects[index]).blickrichtung = _msg.ReadFloat();
					((WBObject_NPC)_WB.WB_Objects[index]).opacity = _msg.ReadByte();

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBPlayerModeUpdate:
				{
					int index = _msg.ReadInt32();
					// A single byte sets the player's position field.
					if (!_WB.WB_Objects.ContainsKey(index)) break;
					((WBObject_Player)_WB.WB_Objects[index]).position = _msg.ReadByte();

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.SendNPCNameChange:
				{
					int index = _msg.ReadInt32();
					if (!_WB.WB_Objects.ContainsKey(index)) break;
					((WBObject_NPC)_WB.WB_Objects[index]).Name = _msg.ReadString();

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBNPCModeUpdate:
				{
					int index = _msg.ReadInt32();
					if (!_WB.WB_Objects.ContainsKey(index)) break;
					((WBObject_NPC)_WB.WB_Objects[index]).position = _msg.ReadByte();

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBObjectOffsetUpdate:
				{
					int index = _msg.ReadInt32();
					// Works on any WBObject, since only the offsets are set.
					if (!_WB.WB_Objects.ContainsKey(index)) break;
					((WBObject)_WB.WB_Objects[index]).OffsetX = _msg.ReadInt32();
					((WBObject)_WB.WB_Objects[index]).OffsetY = _msg.ReadInt32();
					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBPlayer:
				{
					// The index comes first; the object constructor then reads its own fields from
					// the same message. AddReceivedObject stores it under the sender's index.
					int index = _msg.ReadInt32();
					WBObject_Player wbobj = new WBObject_Player(_msg);

					_WB.AddReceivedObject(wbobj, index);

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBNPC:
				{
					int index = _msg.ReadInt32();
					WBObject_NPC wbobj = new WBObject_NPC(_msg);

					_WB.AddReceivedObject(wbobj, index);

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBLine:
				{
					int index = _msg.ReadInt32();
					WBObject_Line wbobj = new WBObject_Line(_msg);

					_WB.AddReceivedObject(wbobj, index);

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBLines:
				{
					int index = _msg.ReadInt32();
					WBObject_Lines wbobj = new WBObject_Lines(_msg);

					_WB.AddReceivedObject(wbobj, index);

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBRectangle:
				{
					int index = _msg.ReadInt32();
					WBObject_Rectangle wbobj = new WBObject_Rectangle(_msg);

					_WB.AddReceivedObject(wbobj, index);

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBInitiativeBox:
				{
					int index = _msg.ReadInt32();
					WBObject_AttributeBox wbobj = new WBObject_AttributeBox(_msg);

					_WB.AddReceivedObject(wbobj, index);

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBCircle:
				{
					int index = _msg.ReadInt32();
					WBObject_Circle wbobj = new WBObject_Circle(_msg);

					_WB.AddReceivedObject(wbobj, index);

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBText:
				{
					int index = _msg.ReadInt32();
					WBObject_Text wbobj = new WBObject_Text(_msg);

					_WB.AddReceivedObject(wbobj, index);

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBImage:
				{
					int index = _msg.ReadInt32();
					WBObject_Image wbobj = new WBObject_Image(_msg);

					_WB.AddReceivedObject(wbobj, index);

					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBImageInfo:
				{
					int index = _msg.ReadInt32();
					string path = Path.GetFileName(_msg.ReadString());//a bare name, kept inside the cache folder
					// If a cached file of that name exists, the image is built from it and
					// relayed; otherwise the sender is asked with NeedImage for the full image
					// data.
					if (File.Exists(App_Path.AppPath + "\\cache\\" + path))
					{
						WBObject_Image wbobj = new WBObject_Image(_msg, App_Path.AppPath + "\\cache\\" + path);
						_WB.AddReceivedObject(wbobj, index);

						SendDataToAllEcxept(_msg.ReadAll(), socketID);
					}
					else
					{
						NetMsgObj_Send msg = new NetMsgObj_Send();
						msg.Write((byte)NetMsg.NeedImage);
						msg.Write(index);
						SendData(msg.ReadAll(), socketID);
					}
					break;
				}
				case NetMsg.NeedImage:
				{
					int index = _msg.ReadInt32();
					if (!_WB.WB_Objects.ContainsKey(index)) break;
					// Answers with the full image message of the object at that index, sent only
					// to the asking slot.
					SendData(((WBObject_Image)_WB.WB_Objects[index]).GetSendMsgComplete(index).ReadAll(), socketID);
					break;
				}
				case NetMsg.Chat:
				case NetMsg.ChatAction:
				{
					// Chat and action text are relayed to the other clients unchanged.
					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.SendNickname:
				{
					bool newPlayer = true;
					string name = _msg.ReadString();
					//is there already another player with that name?
					foreach (int i in _Server.ConnectionIDs)
					{
						if (Users.Contains(i) && socketID != i && ((User)Users[i]).Name == name)
						{
							//add (2) at the end
							name += "(2)";
							//send override name msg
							NetMsgObj_Send msg = new NetMsgObj_Send();
							msg.Write((byte)NetMsg.OverrideNickname);
							SendData(msg.ReadAll(), socketID);
						}
					}
					// A known slot is treated as a rename and broadcast as Nickchange; an unknown
					// slot gets a new User.
					if (Users.Contains(socketID))
					{
						newPlayer = false;
						SendNickChangedMsg(((User)Users[socketID]).Name, name);
					}
					else
					{
						User usr = new User();
						Users.Add(socketID, usr);
					}
					((User)Users[socketID]).Name = name;
					SendNickList();
					// Only a first nickname triggers the join notice to others, the GM list and a
					// full whiteboard snapshot for the newcomer.
					if (newPlayer)
					{
						SendJoinedMsg(socketID, name);
						SendGMs(socketID);
						SendWBObjects(socketID);
					}

					break;
				}
				case NetMsg.ChatWhisper:
				{
					NetMsgObj_Send msg = new NetMsgObj_Send();
					msg.Write((byte)NetMsg.ChatWhisper);
					msg.Write(_msg.ReadString());
					msg.Write(_msg.ReadString());

					//send to target
					SendData(msg.ReadAll(), _msg.ReadInt32());
					break;
				}
				case NetMsg.SendGridSettings:
				{
					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.SendAdjustNPCtoGridSetting:
				{
					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBDeleteAllObjects:
				{
					// The whole whiteboard is replaced with an empty one, and the form's object
					// list and counter are reset.
					_WB = null;
					_WB = new Whiteboard(this);
					_main_frm.lstWBObjects.Items.Clear();
					_main_frm.lbl_WB_Objects.Text = "WB Objects: 0";
					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBSendPing:
				{
					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.Version:
				{
					// The server always answers with its own version and disconnects the slot when
					// the two strings differ.
					string version = _msg.ReadString();

					NetMsgObj_Send msg = new NetMsgObj_Send();
					msg.Write((byte)NetMsg.Version);
					msg.Write(_main_frm._ProductVersion);
					SendData(msg.ReadAll(), socketID);

					if (version != _main_frm._ProductVersion)
					{
						_Server.Disconnect(socketID);
					}
					break;
				}
				case NetMsg.InitiativeBoxUpdate:
				{
					// A missing key gives null from the Hashtable, which the null check catches;
					// the two strings are passed in the order read.
					WBObject_AttributeBox box = (WBObject_AttributeBox)_WB.WB_Objects[_msg.ReadInt32()];
					if (box == null) break;
					box.SetAttributeValue(_msg.ReadString(), _msg.ReadString());
					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.SendImageResize:
				{
					int index = _msg.ReadInt32();
					if (!_WB.WB_Objects.ContainsKey(index)) break;
					((WBObject_Image)_WB.WB_Objects[index]).width = _msg.ReadInt32();
					((WBObject_Image)_WB.WB_Objects[index]).height = _msg.ReadInt32();
					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.WBGotImage:
				{
					// Sent to everyone, the sender too, with the received int and the sender's
					// slot appended.
					NetMsgObj_Send msg = new NetMsgObj_Send();
					msg.Write((byte)NetMsg.WBGotImage);
					msg.Write(_msg.ReadInt32());
					msg.Write(socketID);
					SendDataToAll(msg.ReadAll());
					break;
				}
				case NetMsg.WBStartDistributingImage:
				{
					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
				case NetMsg.PlayerControledNPCs:
				{
					SendDataToAllEcxept(_msg.ReadAll(), socketID);
					break;
				}
			}
		}
		public void SendData(byte[] msg, int ID)
		{
			// Writes to one slot with no check on Users, so unnamed or unknown slots can be
			// reached.
			_Server.Write(ID,msg);
 		}
		public void SendDataToAll(byte[] msg)
		{
			// Both broadcast methods lock on _Server while walking ConnectionIDs and skip slots
			// with no User or a null Name.
			lock (_Server)
			{
				foreach (int i in _Server.ConnectionIDs)
					if (Users.Contains(i) && ((User)Users[i]).Name != null)
						SendData(msg, i);
			}
		}
		public void SendDataToAllEcxept(byte[] msg, int ID_to_exlude)
		{
			lock (_Server)
			{
				foreach (int i in _Server.ConnectionIDs)
					if (Users.Contains(i) && ((User)Users[i]).Name != null && i != ID_to_exlude)
						SendData(msg, i);
			}
			
		}
		public void SendNickList()
		{
			if (Users.Count > 0)
			{
				NetMsgObj_Send msg = new NetMsgObj_Send();
				int playercount;
				// The count must equal the entries written after it. Example: three users, one
				// with no name, give count 2 and then two name, slot, IsGm triples.
				lock(this)
				{
					playercount = 0;
					foreach (int i in Users.Keys)
						if (((User)Users[i]).Name != null)
							 playercount++;
					msg.Write((byte)NetMsg.Nicklist);
					msg.Write(playercount);
					foreach (int i in Users.Keys)
					{
						if (((User)Users[i]).Name != null)
						{
							msg.Write(((User)Users[i]).Name);
							msg.Write(i);
							msg.Write(((User)Users[i]).IsGm);
						}
					}
				}
				SendDataToAll(msg.ReadAll());
			}
		}
		public void SendWBObjects(int ID)
		{
			// Sends NumberOfObjects with the count of WB_Objects_Indices, then one message per
			// object in that list's order, all to the one slot.
			lock (_WB.WB_Objects)
			{
				NetMsgObj_Send msg = new NetMsgObj_Send();
				msg.Write((byte)NetMsg.NumberOfObjects);
				msg.Write(_WB.WB_Objects_Indices.Count);
				SendData(msg.ReadAll(), ID);
				for (int i = 0; i < _WB.WB_Objects_Indices.Count; i++)
				{
					int index = (int)_WB.WB_Objects_Indices[i];
					SendData(((WBObject)_WB.WB_Objects[index]).GetSendMsg(index).ReadAll(), ID);
				}
			}
		}
		public void SendNickChangedMsg(string oldnick, string newnick)
		{
			NetMsgObj_Send msg = new NetMsgObj_Send();
			// Goes to all named clients, the renamed one included.
			msg.Write((byte)NetMsg.Nickchange);
			msg.Write(oldnick);
			msg.Write(newnick);
			SendDataToAll(msg.ReadAll());
		}
		public void SendJoinedMsg(int ExceptSocketID, string newnick)
		{
			NetMsgObj_Send msg = new NetMsgObj_Send();
			msg.Write((byte)NetMsg.PlayerJoined);
			msg.Write(newnick);
			// Everyone except the newcomer is told of the join.
			SendDataToAllEcxept(msg.ReadAll(), ExceptSocketID);
		}
		public void SaveSettings()
		{
			ObjectXMLSerializer obj_xml_s = new ObjectXMLSerializer();
			// A relative file name, so it resolves against the process's current directory.
			obj_xml_s.Save(_Settings, "server_settings.xml");
		}
		/// <summary>
		/// Matches exact types only; an object of any type not listed adds no row.
		/// </summary>
		public void WBObjectsToListbox(Hashtable _tbl)
		{
			_main_frm.lstWBObjects.Items.Clear();
			foreach (int i in _tbl.Keys)
			{
				if (typeof(WBObject_Circle) == _tbl[i].GetType())
					_main_frm.lstWBObjects.Items.Add("Circle");
				else if (typeof(WBObject_NPC) == _tbl[i].GetType())
					_main_frm.lstWBObjects.Items.Add("NPC");
				else if (typeof(WBObject_Player) == _tbl[i].GetType())
					_main_frm.lstWBObjects.Items.Add("Player");
				else if (typeof(WBObject_Image) == _tbl[i].GetType())
					_main_frm.lstWBObjects.Items.Add("Image");
				else if (typeof(WBObject_Line) == _tbl[i].GetType())
					_main_frm.lstWBObjects.Items.Add("Line");
				else if (typeof(WBObject_Lines) == _tbl[i].GetType())
					_main_frm.lstWBObjects.Items.Add("Lines (" + ((WBObject_Lines)_tbl[i]).points.Length.ToString() + " Points)");
				else if (typeof(WBObject_Rectangle) == _tbl[i].GetType())
					_main_frm.lstWBObjects.Items.Add("Rectangle");
				else if (typeof(WBObject_Text) == _tbl[i].GetType())
					_main_frm.lstWBObjects.Items.Add("Text");
				else if (typeof(WBObject_AttributeBox) == _tbl[i].GetType())
					_main_frm.lstWBObjects.Items.Add("InitiativeBox");
			}
		}
		/// <summary>
		/// Sends one HaveNewGM per current GM, only to the given slot.
		/// </summary>
		public void SendGMs(int socketID)
		{
			foreach (int i in Users.Keys)
			{
				NetMsgObj_Send msg = new NetMsgObj_Send();
				if (((User)Users[i]).IsGm)
				{
					msg.Write((byte)NetMsg.HaveNewGM);
					msg.Write(((User)Users[i]).Name);
					SendData(msg.ReadAll(), socketID);
				}
			}
		}
	}
	/// <summary>
	/// Values start at 1 and rise by one in declaration order, and that value is the type byte on
	/// the wire (Chat = 1, ChatAction = 2, SendNickname = 3). Inserting or reordering members
	/// changes every later code.
	/// </summary>
	public enum NetMsg
	{
		Chat = 1,
		ChatAction,
		SendNickname,
		Nicklist,
		ChatWhisper,
		WBLine,
		WBLines,
		WBRectangle,
		WBObjectOffsetUpdate,
		WBObjectDelete,
		WBText,
		WBImage,
		IWantToBeGM,
		WBNPC,
		WBPlayer,
		WBPlayerModeUpdate,
		WBPlayerPosUpdate,
		Roll,
		RollShadowrun,
		WBCircle,
		OverrideNickname,
		SendGridSettings,
		WBNPCPosUpdate,
		WBNPCModeUpdate,
		WBDeleteAllObjects,
		WBSendPing,
		HaveNewGM,
		Version,
		RollHidden,
		SendAdjustNPCtoGridSetting,
		PlayerJoined,
		WBInitiativeBox,
		InitiativeBoxUpdate,
		SendNPCNameChange,
		SendImageResize,
		WBImageInfo,
		NeedImage,
		NumberOfObjects,
		WBGridCircle,
		WBGotImage,
        WBStartDistributingImage,
        PlayerQuit,
        PlayerControledNPCs,
		Nickchange,
	}
	/// <summary>
	/// Numbered from 0 (rightbottom) upward in declaration order.
	/// </summary>
	public enum NamePosition
	{
		rightbottom,
		bottom,
		leftbottom,
		left,
		lefttop,
		top,
		righttop,
		right,
	}
	/// <summary>
	/// Numbered from 1 (Line) upward in declaration order.
	/// </summary>
	public enum PaintModes
	{
		Line = 1,
		Lines,
		Rectangle,
		Move,
		Select,
		MoveDoIt,
		Text,
		Image,
		NPC,
		Player,
		RectangleFilled,
		Circle
	}
	public enum SerializedFormatType
	{
		Binary,
		Document,
	}
}
