/*
 * Chooses the start mode from a single argument. -Embedding, matched case-sensitively, runs the
 * COM server, and -r or -u in any case registers or unregisters this assembly. Anything else
 * starts the normal program with the given arguments.
 */
using System;
using System.Windows.Forms;

namespace LORREVEX {
	public static class Telnet {
		[STAThread]
		public static void Main(string[] args) {
			if (args.Length == 1) {
				if (args[0] == "-Embedding") {
					LORREVEX.TELNET.TelnetComServer.Instance.Run();
					return;
				} else if (args[0].ToLower() == "-r") {
					LORREVEX.Framework.TestManager.Compiler.Register(System.Reflection.Assembly.GetExecutingAssembly().Location, true);
					return;
				} else if (args[0].ToLower() == "-u") {
					LORREVEX.Framework.TestManager.Compiler.Unregister(System.Reflection.Assembly.GetExecutingAssembly().Location);
					return;
				}
			}
			TelnetProgram p = new TelnetProgram(args);
			p.MainLoop();
		}
	}
}
