using System.Windows.Forms;

namespace LORREVEX.Framework.Logging
{
	/// <summary>
	/// A traced line: the text as a script would write it and what kind of call it is
	/// (a Designer.FunctionType).
	/// </summary>
	public class TraceBoxMessage
	{
		public TraceBoxMessage(string text, object tag)
		{
			Text = text;
			Tag = tag;
		}

		public string Text { get; }
		public object Tag { get; }
	}

	/// <summary>
	/// A list of lines, the newest in view.
	/// </summary>
	public class TraceBox : ListBox
	{
		public void AddLogLine(string line)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(() => AddLogLine(line)));
				return;
			}
			Items.Add(line);
			TopIndex = Items.Count - 1;
		}
	}
}
