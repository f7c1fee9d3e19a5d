using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Writes each message to the console and appends it to a log file named after the calling
/// assembly.
/// </summary>
public class logging
{
    /// <summary>
    /// Taken when the logger is created; each line shows the ticks since then, 10,000 ticks per
    /// millisecond.
    /// </summary>
    public long StartTicks = DateTime.Now.Ticks;

    public logging() { }

	// these are very general methods
	// application can be something like "chat"
	// string should be a english description as others might read this line
	// exceptionmessge should be the message of the error message (exception.message)
	// streamtrace should be the stacktrace (exception.stracktrace)

	public void warn(string application, string message) {
		write_log(application, message, "Warning");
	}
	public void info(string application, string message) {
		write_log(application, message, "Info");
	}
	public void error(string application, string message, Exception e) {
		write_log(application, message+ " " +e.Message +"\n\n"+e.StackTrace+"\n", "Error");
	}

	// internal function - the three above calls this
    public void write_log(string application, string message, string type_name) {
        
        Console.WriteLine("{0}, {1}, {2}, {3}, {4}",
            DateTime.Now, DateTime.Now.Ticks - StartTicks, type_name, application, message);

		// GetCallingAssembly names the assembly that called write_log, so calls from another
		// assembly go to a different log file.
		string exeName = System.Reflection.Assembly.GetCallingAssembly().GetName().Name.ToString();
		// The file is opened and closed on every call, so each line is on disk right away at the
		// cost of one open per message; one thread at a time, as a second writer is refused it.
		lock (typeof(logging))
			using (StreamWriter log = File.AppendText(exeName+ ".log"))
				log.WriteLine(string.Format(
					"{0}, {1}, {2}, {3}, {4}",
					DateTime.Now, DateTime.Now.Ticks - StartTicks, type_name, application, message));
        
    }
}
