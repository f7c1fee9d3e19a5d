using System;
using System.IO;
using System.Reflection;

public class logging
{
	public long StartTicks = DateTime.Now.Ticks;

	public logging()
	{
	}

	public void warn(string application, string message)
	{
	  write_log(application, message, "Warning");
	}

	public void info(string application, string message)
	{
	  write_log(application, message, "Info");
	}

	public void error(string application, string message, Exception e)
	{
	  write_log(application, message +" " + e.Message+ "\n\n" + e.StackTrace + "\n", "Error");
	}

	public void write_log(string application,string message,string type_name)
	{
	  string text_output = "{0}, {1}, {2}, {3}, {4}";
	  // get this to log a nice time since the app started
	  Console.WriteLine(text_output, DateTime.Now, (DateTime.Now.Ticks - StartTicks), type_name, application, message);
	  string log_file = Assembly.GetCallingAssembly().GetName().Name.ToString() + ".log";
	  lock (typeof(logging))//one writer at a time: a second one is refused the open file
	    using (StreamWriter sw = File.AppendText(log_file))
	      sw.WriteLine("{0}, {1}, {2}, {3}, {4}", DateTime.Now, (DateTime.Now.Ticks - StartTicks), type_name, application, message);
	}

}
