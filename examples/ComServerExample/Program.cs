using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using LORREVEX.Framework.ComServer;
using LORREVEX.TELNET;

namespace LORREVEX.Examples {
	/// <summary>
	/// Does the COM runtime's and a client's part for the telnet tool's local server, in one
	/// process: starts the server as -Embedding would, gets its class factory from the COM
	/// runtime, creates the server object, logs in to a telnet server, sends a line and reads the
	/// history, then closes the server.
	/// Arguments: host[:port] user password (default 127.0.0.1:2323 tester secret123).
	/// </summary>
	public static class ComServerExample {
		[DllImport("ole32.dll")]
		static extern int CoGetClassObject(ref Guid clsid, CLSCTX context, IntPtr serverInfo, ref Guid iid, out IntPtr classObject);

		public static void Main(string[] args) {
			string host = args.Length > 0 ? args[0] : "127.0.0.1:2323";
			string user = args.Length > 1 ? args[1] : "tester";
			string password = args.Length > 2 ? args[2] : "secret123";

			Thread server = new Thread(() => LORREVEX.Telnet.Main(new[] { "-Embedding" }));
			server.SetApartmentState(ApartmentState.STA);
			server.Start();

			Guid classId = typeof(TelnetComServerInterface).GUID;
			Guid factoryId = typeof(IClassFactory).GUID;
			IntPtr factoryPointer;
			// The server registers its class factory once it has started.
			while (CoGetClassObject(ref classId, CLSCTX.LOCAL_SERVER, IntPtr.Zero, ref factoryId, out factoryPointer) != 0) Thread.Sleep(10);
			var factory = (IClassFactory)Marshal.GetObjectForIUnknown(factoryPointer);
			Guid unknownId = new Guid(NativeMethod.IID_IUNKNOWN);
			IntPtr objectPointer;
			factory.CreateInstance(IntPtr.Zero, ref unknownId, out objectPointer);
			var telnetServer = (ITelnetComServerInterface)Marshal.GetObjectForIUnknown(objectPointer);

			string setup = Path.GetTempFileName();
			File.WriteAllText(setup, "<TelnetOptionsData><TerminalOptions><HostName>" + host + "</HostName><User>" + user + "</User><Password>" + password + "</Password></TerminalOptions></TelnetOptionsData>");
			telnetServer.Init(true, false, true, false, true, false, setup, "com");
			TelnetInterface telnet = telnetServer.TelnetInterface;
			telnet.OpenSession();
			WaitFor(telnet, "$ ");
			telnet.Clear();
			telnet.Send("echo hello from COM");
			WaitFor(telnet, "\r\nhello from COM");
			Console.WriteLine("History:" + Environment.NewLine + telnet.GetHistory());

			telnetServer.Close();
			server.Join();
			File.Delete(setup);
			Console.WriteLine("The server's message loop has ended.");
		}

		static void WaitFor(TelnetInterface telnet, string text) {
			for (int i = 0; i < 500 && !telnet.GetHistory().Contains(text.Replace("\r\n", Environment.NewLine)); i++) Thread.Sleep(20);
		}
	}
}
