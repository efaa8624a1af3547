/*
 * Declares a COM-visible contract, pinned to a fixed GUID so COM clients can bind to it, through
 * which a caller initializes the server, reads its telnet and framework interface objects, and
 * closes it.
 */
using System;
using LORREVEX.Framework.Interface;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LORREVEX.TELNET
{
	// Server Interface - Provides remote call in/out capabilities to the application
	[Guid("5ee8894f-c55e-4ac0-bc35-ca9896b88a11"), ComVisible(true)]
	public interface ITelnetComServerInterface
	{
		TelnetInterface TelnetInterface { get; }
		LORREVEX.Framework.Interface.Interface Interface { get; }

		void Init(bool canClose, bool hideOnExit, bool showInTaskBar, bool toolWindow, bool hideOnStartup, bool showSplashScreen, string setup, string instance);
		/// <summary>
		/// Takes Init's eight parameters in the same order, followed by seven more.
		/// </summary>
		void InitEx(bool canClose, bool hideOnExit, bool showInTaskBar, bool toolWindow, bool hideOnStartup, bool showSplashScreen, string setup, string instance, bool keepWindowPositions, bool res1, bool testManagerPresent, bool hardwareDisabled, string hostSystem, string sres2, string sres3);
		void Close();
	}
}
