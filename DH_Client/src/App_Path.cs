using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.IsolatedStorage;

namespace DH_Client {
	/// <summary>
	/// Summary description for App_Path.
	/// </summary>
	public class App_Path
	{
		/// <summary>
		/// Empty until something assigns it; nothing shown here sets it.
		/// </summary>
		public static string AppPath = "";

		public App_Path()
		{
		}
	}
}
