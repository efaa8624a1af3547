using System;
using System.IO;

namespace LORREVEX.Framework.Forms
{
	public delegate void VoidDelegate();
	public delegate string StringDelegate();
	public delegate bool BoolDelegate();

	public enum LogLevel
	{
		Info,
		Error,
		ErrorTrace
	}

	/// <summary>
	/// Writes what the cards log to a file, one line an entry: time, level, source and message.
	/// </summary>
	public class Logger
	{
		private readonly object syncRoot = new object();

		public string FileName { get; }

		public Logger(string fileName)
		{
			FileName = fileName;
		}

		public void Log(string source, LogLevel level, object message)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}{4}", DateTime.Now, level, source, message, Environment.NewLine);
			lock (syncRoot)
			{
				File.AppendAllText(FileName, line);
			}
		}
	}

	/// <summary>
	/// Handed to every card beside the Logger: it passes on each call that the main form's
	/// routing carries, as the line a script would write for it, with the title of the card that
	/// answered.
	/// </summary>
	public class Trace
	{
		public event Action<LORREVEX.Framework.Logging.TraceBoxMessage, string> Traced;

		public void Add(LORREVEX.Framework.Logging.TraceBoxMessage message, string rootFormTitle)
		{
			if (Traced != null) Traced(message, rootFormTitle);
		}
	}
}
