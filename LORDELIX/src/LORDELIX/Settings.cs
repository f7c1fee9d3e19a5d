/*
 * Server options saved as XML; each public field becomes an element under a Settings root.
 */
using System.Xml.Serialization;
using System.IO.IsolatedStorage;

namespace LORDELIX
{
	[XmlRoot("Settings", Namespace="", IsNullable=false)]
	public class Settings
	{
		public string GM_Password = "defaultpass";

		public bool AllowMultipleGMs = false;

		public Settings()
		{
			
		}
	}
}
