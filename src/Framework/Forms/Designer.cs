using System.Collections.Generic;
using System.Windows.Forms;

namespace LORREVEX.Framework.Forms
{
	public class Designer
	{
		/// <summary>
		/// The kinds of code that the script engine adds for a traced call or a script node.
		/// </summary>
		public enum FunctionType
		{
			RemoteEvent,
			SetValue,
			SetEvent,
			GetValue,
			Script1Node,
			Script2Node,
			Script4Node
		}
	}

	/// <summary>
	/// A screen of the program and its named controls, for the generated UserScreenControls code.
	/// </summary>
	public class UserScreenControls
	{
		public UserScreenControls(string userScreenName, Form form, List<Control> controls)
		{
			UserScreenName = userScreenName;
			Form = form;
			Controls = controls;
		}

		public string UserScreenName { get; }
		public Form Form { get; }
		public List<Control> Controls { get; }
	}
}
