/*
 * Holds one process-wide path string, which frmMain sets at startup.
 */
namespace LORDELIX
{
	public class App_Path
	{
		public static string AppPath = "";
	}
}
