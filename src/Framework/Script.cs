using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework
{
	/// <summary>
	/// The base of the user scripts that the script engine compiles: the script reaches the main
	/// form's virtual interface, writes Debug lines to the script engine's trace box, and finds the
	/// controls of the user screens.
	/// </summary>
	public class Script
	{
		private readonly Dictionary<string, Thread> threads = new Dictionary<string, Thread>();
		private ScriptEngine scriptEngine;
		private MainForm mainForm;

		internal void Initialize(MainForm mainForm, ScriptEngine engine)
		{
			this.mainForm = mainForm;
			scriptEngine = engine;
		}

		public int SetValue(string name, string value)
		{
			return mainForm.SetValue(name, value, false, "SetValue");
		}

		public int SetEvent(string name)
		{
			return mainForm.SetEvent(name, false, "SetEvent");
		}

		public string GetValue(string name)
		{
			string value;
			if (mainForm.GetValue(name, out value, false, "GetValue") > 0) return value;
			double number;
			return mainForm.GetValue(name, out number, false, "GetValue") > 0 ? number.ToString() : value;
		}

		public void Debug(string text)
		{
			scriptEngine.AddDebugLine(text);
		}

		/// <summary>
		/// Whether the method of that name still runs on a thread of its own.
		/// </summary>
		public bool IsAlive(string name)
		{
			Thread thread;
			lock (threads)
			{
				return threads.TryGetValue(name, out thread) && thread.IsAlive;
			}
		}

		/// <summary>
		/// Runs before the script engine stops the script.
		/// </summary>
		public virtual void Deinitialize()
		{
		}

		/// <summary>
		/// The generated UserScreenControls region gives the script its screens here.
		/// </summary>
		public virtual void InitializeUserScreenControls()
		{
		}

		/// <summary>
		/// A control of a user screen by its name as the generated code writes it, or the screen
		/// itself for "Form".
		/// </summary>
		public object GetUserScreenControl(string userScreenName, string controlName)
		{
			foreach (UserScreenControls screen in mainForm.GetUserScreenControls())
			{
				if (screen.UserScreenName != userScreenName) continue;
				if (controlName == "Form") return screen.Form;
				foreach (Control control in screen.Controls)
				{
					if (StringTools.MakeNameCSharpConform(control.Name) == controlName) return control;
				}
			}
			return null;
		}

		internal void Start(string name, MethodInfo method, object[] arguments, Action<Exception> onError)
		{
			Thread thread = new Thread(delegate()
			{
				try
				{
					method.Invoke(this, arguments);
				}
				catch (TargetInvocationException ex)
				{
					if (!(ex.InnerException is ThreadAbortException)) onError(ex);
				}
			}) { IsBackground = true, Name = name };
			lock (threads)
			{
				threads[name] = thread;
			}
			thread.Start();
		}

		internal void Stop()
		{
			lock (threads)
			{
				foreach (Thread thread in threads.Values)
				{
					if (thread.IsAlive) thread.Abort();
				}
				threads.Clear();
			}
		}
	}
}
