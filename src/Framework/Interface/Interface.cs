using System;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.Interface
{
	/// <summary>
	/// The public interface of a running program: it holds the program's main form.
	/// </summary>
	public class Interface
	{
		public Interface()
		{
		}

		public Interface(MainForm mainForm)
		{
			Initialize(mainForm);
		}

		public MainForm MainForm { get; private set; }

		public void Initialize(MainForm mainForm)
		{
			MainForm = mainForm;
		}

		/// <summary>
		/// Closes the program's window, which ends the program's thread.
		/// </summary>
		public void Close()
		{
			MainForm.SafeVoidInvoke(MainForm.CloseProgram);
		}
	}

	/// <summary>
	/// The in-process interface: starts the given program type on its own thread.
	/// </summary>
	public class DllInterface : Interface
	{
		public DllInterface(Type programType) : base(((Program)Activator.CreateInstance(programType)).ThreadedMainLoop())
		{
		}
	}
}
