/*
 * Test helpers that run a telnet program against a loopback server. TestTelnetServer accepts one
 * client on a background thread and sends a negotiation opening and then the greeting. It then
 * reads incoming bytes, counting each 255 and the two bytes after it as negotiation and appending
 * the rest to Received. RunningProgram starts TelnetProgram with a temporary setup file and reads,
 * sets and raises values on its main form, asserting each call returns 1. Wait.Until polls a
 * condition for up to ten seconds. Parallel test runs are disabled for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LORREVEX.Forms;
using LORREVEX.Framework.Interface;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LORREVEX.Tests {
	/// <summary>
	/// A telnet server on a loopback port for one client: it opens with option negotiation, then
	/// sends what a test gives it and keeps what arrives, the client's negotiation apart.
	/// </summary>
	public sealed class TestTelnetServer : IDisposable {
		/// <summary>
		/// Port 0 lets the system pick a free port, which HostName reads back from the started
		/// listener.
		/// </summary>
		readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		readonly StringBuilder received = new StringBuilder();
		readonly List<byte> negotiation = new List<byte>();
		/// <summary>
		/// Assigned on the serving thread once a client connects; Send and Dispose go through it.
		/// </summary>
		TcpClient client;

		public TestTelnetServer(string greeting) {
			listener.Start();
			new Thread(() => Serve(greeting)) { IsBackground = true }.Start();
		}

		public string HostName => "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
		/// <summary>
		/// Both getters lock on received, the same lock the read loop holds, so a read never sees a
		/// half-applied buffer.
		/// </summary>
		public string Received { get { lock (received) return received.ToString(); } }
		public byte[] Negotiation { get { lock (received) return negotiation.ToArray(); } }

		void Serve(string greeting) {
			client = listener.AcceptTcpClient();
			// DO terminal type, WILL echo: a real server's opening.
			Send(new byte[] { 255, 253, 24, 255, 251, 1 });
			Send(greeting);
			NetworkStream stream = client.GetStream();
			byte[] buffer = new byte[1024];
			// command tracks the position inside a three-byte command. For 255 251 1 65, the bytes
			// move it to 1, 2 and 0, and 65 is appended as 'A'.
			int count, command = 0;
			try {
				// The loop ends when Read returns 0 at end of stream; an IOException, as when
				// Dispose closes the socket, ends it silently.
				while ((count = stream.Read(buffer, 0, buffer.Length)) > 0) {
					lock (received) {
						for (int i = 0; i < count; i++) {
							// Each plain byte becomes one char, so text is not decoded as UTF-8.
							if (buffer[i] == 255 || command > 0) {
								negotiation.Add(buffer[i]);
								command = (command + 1) % 3;
							} else received.Append((char)buffer[i]);
						}
					}
				}
			} catch (IOException) {
			}
		}

		public void Send(string text) {
			Send(Encoding.UTF8.GetBytes(text));
		}

		public void Send(byte[] data) {
			client.GetStream().Write(data, 0, data.Length);
		}

		public void WaitFor(string text) {
			Wait.Until(() => Received.Contains(text), "the server to receive " + text);
		}

		public void Dispose() {
			if (client != null) client.Close();
			listener.Stop();
		}
	}

	public static class Ui {
		/// <summary>
		/// Depth first: a control is added before its descendants.
		/// </summary>
		public static List<T> All<T>(Control parent) where T : Control {
			var found = new List<T>();
			foreach (Control control in parent.Controls) {
				if (control is T) found.Add((T)control);
				found.AddRange(All<T>(control));
			}
			return found;
		}

		/// <summary>
		/// Searches only the direct drop-down items of each top-level menu, and throws with the
		/// text when nothing matches.
		/// </summary>
		public static ToolStripItem MenuItem(Form form, string text) {
			foreach (ToolStripMenuItem menu in form.MainMenuStrip.Items)
				foreach (ToolStripItem item in menu.DropDownItems)
					if (item.Text == text) return item;
			throw new ArgumentException(text);
		}
	}

	public static class Wait {
		public static void Until(Func<bool> condition, string what) {
			// The condition is evaluated at least once and is checked every 20 ms before the
			// deadline throws.
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!condition()) {
				if (DateTime.Now > end) throw new TimeoutException("Waited in vain for " + what);
				Thread.Sleep(20);
			}
		}
	}

	/// <summary>
	/// A telnet program started as TelnetInterface starts it, on its own thread, with a setup
	/// file made from the given options text; closed at the end.
	/// </summary>
	public sealed class RunningProgram : IDisposable {
		public readonly TelnetMainForm MainForm;
		public readonly string SetupFile = Path.GetTempFileName();

		public RunningProgram(string instance, string terminalOptions = null, bool broken = false) {
			// With no options the program gets an empty setup argument, though the file is still
			// written. broken writes truncated XML.
			string setup = terminalOptions == null ? string.Empty : SetupFile;
			File.WriteAllText(SetupFile, broken ? "<TelnetOptionsData><Broken" : "<TelnetOptionsData><TerminalOptions>" + terminalOptions + "</TerminalOptions></TelnetOptionsData>");
			var program = new TelnetProgram(new[] { instance, setup, "-NOCONFIRM" });
			MainForm = (TelnetMainForm)program.ThreadedMainLoop();
		}

		public string LogFile => MainForm.Logger.FileName;

		public string Read(string name) {
			string value;
			Assert.Equal(1, MainForm.GetValue(name, out value, false, "GetValue"));
			return value;
		}

		public double ReadDouble(string name) {
			double value;
			Assert.Equal(1, MainForm.GetValue(name, out value, false, "GetValue"));
			return value;
		}

		public void Set(string name, string value) {
			Assert.Equal(1, MainForm.SetValue(name, value, false, "SetValue"));
		}

		public void Raise(string name) {
			Assert.Equal(1, MainForm.SetEvent(name, false, "SetEvent"));
		}

		public void WaitForHistory(string text) {
			Wait.Until(() => Read("History").Contains(text), "the history to show " + text);
		}

		public void Dispose() {
			new Interface(MainForm).Close();
			File.Delete(SetupFile);
		}
	}
}
