/*
 * Stores UI strings by key as LSE entries, with umlauts written out as two letters, and turns
 * those pairs back into umlauts on Read; XmlSerializer needs LSE's public fields and parameterless
 * constructor.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace DH_Client
{	
	public class LocalizationSettings
	{
		public Hashtable Setting = new Hashtable();

		public LocalizationSettings()
		{
		}

		public void Add(string index, string str) 
		{ 
			if (Setting.ContainsKey(index))
				Setting.Remove(index);
			Setting.Add(index, new LSE(index,str.Replace("ü","ue").Replace("ö","oe").Replace("ä","ae").
				Replace("Ö","OE").Replace("Ü","UE").Replace("Ä","AE"))); 

		}
		public string Read(string index) 
		{
			// Every ae, oe and ue pair is turned back into an umlaut, so "Gruen" comes back as
			// "Grün"; a missing key throws.
			return ((LSE)Setting[index]).s.Replace("oe","ö").Replace("ue","ü").Replace("ae","ä").
				Replace("OE","Ö").Replace("UE","Ü").Replace("AE","Ä").Replace("\n","\r\n")
				.Replace("§§","");	
		}		
	}

	[XmlRoot("LSE", Namespace="", IsNullable=false)]
	public class LSE
	{
		
		public string i,s;
		public LSE(string index, string str)
		{
			i = index; s = str;
		}
		public LSE()
		{
		}
	}			
}
