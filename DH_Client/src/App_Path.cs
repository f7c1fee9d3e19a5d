/*
 * Holds one process-wide static string, AppPath, which starts empty and is not set here.
 */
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
		public static string AppPath = "";

		public App_Path()
		{
		}
	}
}
