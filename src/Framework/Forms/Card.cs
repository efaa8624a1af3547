using System.Collections.Generic;
using System.Windows.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.WinFormsUI.Docking;

namespace LORREVEX.Framework.Forms
{
	/// <summary>
	/// A window that is shown as a page of the main window's dock panel.
	/// </summary>
	public class DockForm : Form
	{
		public void Show(DockPanel dockPanel)
		{
			dockPanel.Add(this);
		}

		public virtual void Deinitialize()
		{
		}
	}

	/// <summary>
	/// A part of the program with a virtual interface: values, events and streams reached by name.
	/// Each call returns how many names it answered (0 or 1); with query set it only tells whether
	/// it answers the name.
	/// </summary>
	public class Card : DockForm
	{
		private readonly List<string> virtualInterfaceNames = new List<string>();

		public Card()
		{
		}

		public Card(Logger logger, Trace trace, string name, CardParameter cardParameter)
		{
			Logger = logger;
			Trace = trace;
			Name = name;
			Text = cardParameter.DefaultName ?? name;
		}

		public Logger Logger { get; }
		public Trace Trace { get; }
		public IList<string> VirtualInterfaceNames => virtualInterfaceNames.AsReadOnly();

		/// <summary>
		/// Splits an attribute off a name of the form "Name[attribute]", e.g. "HistoryEnd[10]":
		/// name becomes "HistoryEnd" and "10" is returned. The attribute runs from the first '['
		/// to the closing ']' at the end, so it may hold brackets itself. Without one, name stays
		/// and the result is empty.
		/// </summary>
		public static string GetAttribute(ref string name)
		{
			int start = name.IndexOf('[');
			if (start < 0 || !name.EndsWith("]")) return string.Empty;
			string attribute = name.Substring(start + 1, name.Length - start - 2);
			name = name.Substring(0, start);
			return attribute;
		}

		public virtual int GetValue(string name, out string value, bool query, bool stored)
		{
			value = string.Empty;
			return 0;
		}

		public virtual int GetValue(string name, out double value, bool query, bool stored)
		{
			value = -999999999;
			return 0;
		}

		public virtual int GetStream(string name, out double[] value, bool query, bool stored)
		{
			value = new double[0];
			return 0;
		}

		public virtual int GetStream(string name, out string[] value, bool query, bool stored)
		{
			value = new string[0];
			return 0;
		}

		public virtual int SetValue(string name, string value, bool query, bool store)
		{
			return 0;
		}

		public virtual int SetStream(string name, double[] value, bool query, bool store)
		{
			return 0;
		}

		public virtual int SetStream(string name, string[] value, bool query, bool store)
		{
			return 0;
		}

		public virtual int SetEvent(string name, bool query, bool store)
		{
			return 0;
		}

		/// <summary>
		/// Lists the names the card answers; the main form calls it when the card is added.
		/// </summary>
		public virtual void RegisterVirtualInterface()
		{
			virtualInterfaceNames.Clear();
		}

		protected void RegisterVirtualInterfaceName(string name)
		{
			virtualInterfaceNames.Add(name);
		}
	}
}
