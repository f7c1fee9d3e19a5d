/*
 * An XML-serializable record of client settings whose public fields carry the defaults used when
 * no saved file provides a value.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace DH_Client {
/// <remarks/>
    [System.Xml.Serialization.XmlRootAttribute("Settings", Namespace="", IsNullable=false)]
	public class Settings {
		public string Nickname;
		public string Server_Hostname = "gameserver.example";
		public string Language = "English";
		public int Left = 10;
		public int Top = 10;
		public int Width = 712;
		public int Height = 580;
		public bool Maximized = false;
        public bool DrawGrid = true;
        public int GridSpacing = 40;
        public System.Collections.ArrayList NPCInfoAttributeNames = new ArrayList();
        public bool AdjustNPCtoGrid = false;
        public bool AutoSaveWB = true;
        public bool ShowDistance = true;
        public double Distance = 5;
        public string DistanceString = "ft";

        /// <summary>
        /// Each new instance gets a random nickname from Player0 to Player998; XmlSerializer runs
        /// this constructor and then overwrites Nickname if the file contains one.
        /// </summary>
        public Settings() {
			//generate and set random nickname

			Random rnd = new Random();			
			Nickname = "Player" + rnd.Next(999).ToString();
		}
	}
}
