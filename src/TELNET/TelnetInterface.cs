/*
 * Exposes the telnet terminal to automation clients through COM. Each method passes a delegate to
 * MainForm's SafeVoidInvoke, SafeStringInvoke or SafeBoolInvoke, which forwards the call to the
 * Terminal of the main form cast to TelnetMainForm, so every method needs the main form to be of
 * that type. DllInterface hands the TelnetProgram type to the framework's DLL-side interface.
 */
using LORREVEX.Framework.Interface;
using System.Runtime.InteropServices;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.TELNET {
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class TelnetInterface : LORREVEX.Framework.Interface.Interface {

		/// <summary>
		/// Starts a TelnetProgram of its own with closing disabled and binds this interface to the
		/// main form that ThreadedMainLoop returns.
		/// </summary>
		public TelnetInterface() {
			TelnetProgram program = new TelnetProgram();
			program.CanClose = false;
			Initialize(program.ThreadedMainLoop());
		}

		public MainForm ToolmonitorMainForm { get; set; }

		/// <summary>
		/// Only this constructor sets ToolmonitorMainForm; the parameterless one leaves it null.
		/// </summary>
		public TelnetInterface(MainForm mainForm) : base(mainForm) {
			ToolmonitorMainForm = mainForm;
		}

		public void OpenSession() {
			MainForm.SafeVoidInvoke(new VoidDelegate(delegate() {
				((Forms.TelnetMainForm)MainForm).Terminal.OpenSession();
			}));
		}

		public void CloseSession() {
			MainForm.SafeVoidInvoke(new VoidDelegate(delegate() {
				((Forms.TelnetMainForm)MainForm).Terminal.CloseSession();
			}));
		}

		public void Send(string value) {
			MainForm.SafeVoidInvoke(new VoidDelegate(delegate() {
				((Forms.TelnetMainForm)MainForm).Terminal.Send(value);
			}));
		}

		public void Clear() {
			MainForm.SafeVoidInvoke(new VoidDelegate(delegate() {
				((Forms.TelnetMainForm)MainForm).Terminal.Clear();
			}));
		}

		public string GetHistory() {
			return MainForm.SafeStringInvoke(new StringDelegate(delegate() {
				return ((Forms.TelnetMainForm)MainForm).Terminal.GetHistory();
			}));
		}

		/// <summary>
		/// Forwards count to the Terminal.GetHistory(count) overload rather than to a separate
		/// method.
		/// </summary>
		public string GetHistoryEnd(int count) {
			return MainForm.SafeStringInvoke(new StringDelegate(delegate() {
				return ((Forms.TelnetMainForm)MainForm).Terminal.GetHistory(count);
			}));
		}

		public bool CheckHistoryEnd(string end) {
			return MainForm.SafeBoolInvoke(new BoolDelegate(delegate() {
				return ((Forms.TelnetMainForm)MainForm).Terminal.CheckHistoryEnd(end);
			}));
		}

		public void SetHostName(string value) {
			MainForm.SafeVoidInvoke(new VoidDelegate(delegate() {
				((Forms.TelnetMainForm)MainForm).Terminal.SetHostName(value);
			}));
		}

		public void SetHistoryBufferSize(int value) {
			MainForm.SafeVoidInvoke(new VoidDelegate(delegate() {
				((Forms.TelnetMainForm)MainForm).Terminal.SetHistoryBufferSize(value);
			}));
		}

	}

	[ComVisible(true)]
	public class DllInterface : LORREVEX.Framework.Interface.DllInterface {
		public DllInterface() : base(typeof(TelnetProgram)) {
		}
	}
}
