/*
 * Starts the whole telnet program with a given setup and checks its main window, cards and
 * options. It then connects the program to a local test telnet server and drives the terminal card
 * through buttons, key presses, the main form's by-name interface and the TelnetInterface wrapper.
 * Each case creates its own program and server in using blocks, so both are shut down even when an
 * assertion fails. Calls that touch controls run on the main form's UI thread, while waiting and
 * asserting happen on the test thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LORREVEX.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Options;
using LORREVEX.TELNET;
using Xunit;

namespace LORREVEX.Tests {
	public class TelnetProgramTests {
		/// <summary>
		/// The main form's options belong to the telnet program, so this cast exposes the terminal
		/// and combo box settings.
		/// </summary>
		static TelnetOptionsData Options(RunningProgram p) => (TelnetOptionsData)p.MainForm.Options;

		/// <summary>
		/// SafeVoidInvoke returns nothing, so the result is captured in a local and returned after
		/// the call on the UI thread has run.
		/// </summary>
		static T OnUiThread<T>(MainForm form, Func<T> function) {
			T result = default(T);
			form.SafeVoidInvoke(() => result = function());
			return result;
		}

		/// <summary>
		/// Searches nested controls as well and demands exactly one match.
		/// </summary>
		static Control Find(Terminal terminal, string name) => terminal.Controls.Find(name, true).Single();

		/// <summary>
		/// Binding to port 0 lets the system choose a free port, and stopping the listener frees it
		/// again, so a later connect finds nobody listening.
		/// </summary>
		static int UnusedPort() {
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void StartsWithTheDefaultPresetInTheTerminalCard() {
			using (var p = new RunningProgram("start")) {
				// The program opens with exactly the terminal and script engine cards, in that
				// order, with the default host and NoConfirm set.
				Assert.Equal(new Card[] { p.MainForm.Terminal, p.MainForm.ScriptEngine }, p.MainForm.Cards);
				Assert.Equal("localhost", Options(p).TerminalOptions.HostName);
				Assert.True(p.MainForm.Program.NoConfirm);
				Assert.True(OnUiThread(p.MainForm, () => p.MainForm.Visible && p.MainForm.Terminal.Visible));
			}
		}

		[Fact]
		public void SetupFileOnTheCommandLineIsLoaded() {
			// The setup's HostName replaces the default, and its SendTermination is read back as
			// EndOfString.
			using (var p = new RunningProgram("start", "<HostName>example:2323</HostName><SendTermination>LF</SendTermination>")) {
				Assert.Equal("example:2323", Options(p).TerminalOptions.HostName);
				Assert.Equal("LF", p.Read("EndOfString"));
			}
		}

		[Fact]
		public void BrokenSetupFallsBackLogsAndDisablesTheInterface() {
			// The broken flag makes the setup unreadable. The program falls back to its defaults,
			// logs an error, and its by-name interface refuses calls with a message saying it is
			// disabled.
			using (var p = new RunningProgram("brokensetup", "", broken: true)) {
				Assert.Equal("localhost", Options(p).TerminalOptions.HostName);
				string value;
				var error = Assert.Throws<InvalidOperationException>(() => p.MainForm.GetValue("History", out value, false, "GetValue"));
				Assert.Contains("disabled", error.Message);
				Assert.Contains("Error", File.ReadAllText(p.LogFile));
			}
		}

		[Fact]
		public void AMainFormThatCannotBeMadeEndsTheWaitForIt() {
			// Form has no constructor taking a Program, so MainLoop fails before there is a main form.
			var program = new TelnetProgram { MainFormType = typeof(Form) };
			// The loop runs on a pool thread because it waits for the main form; the error dialog
			// it shows must be closed before that wait ends with an ApplicationException.
			var start = System.Threading.Tasks.Task.Run(() => program.ThreadedMainLoop());
			UnhandledExceptions dialog = null;
			Wait.Until(() => (dialog = Application.OpenForms.OfType<UnhandledExceptions>().FirstOrDefault()) != null, "the error dialog");
			// The dialog belongs to another thread, so it is closed through Invoke.
			dialog.Invoke(new Action(dialog.Close));
			Assert.IsType<ApplicationException>(Assert.Throws<AggregateException>(() => start.Wait(10000)).InnerException);
		}

		[Fact]
		public void ProgramFlagsShapeTheMainWindow() {
			// Each flag maps onto one property of the main form that is checked below.
			var program = new TelnetProgram { CanClose = false, HideOnStartup = true, TopMost = true, ToolWindow = true, ShowInTaskBar = false, ShowSplashScreen = false };
			MainForm form = program.ThreadedMainLoop();
			Assert.False(OnUiThread(form, () => form.Visible));
			Assert.True(form.TopMost);
			Assert.False(form.ShowInTaskbar);
			Assert.Equal(FormBorderStyle.SizableToolWindow, form.FormBorderStyle);
			// With CanClose off, a normal Close leaves the form alive; only Interface.Close
			// disposes of it.
			form.SafeVoidInvoke(form.Close);
			Assert.False(form.IsDisposed);
			new LORREVEX.Framework.Interface.Interface(form).Close();
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void AutoOpenConnectsAndAnswersTheNegotiation() {
			using (var server = new TestTelnetServer("Welcome\r\n$ "))
			using (var p = new RunningProgram("open", "<HostName>" + server.HostName + "</HostName><AutoOpen>true</AutoOpen>")) {
				// AutoOpen connects at startup, so the server's greeting reaches the history
				// without any Open call.
				p.WaitForHistory("Welcome" + Environment.NewLine + "$ ");
				Assert.Equal(1, p.ReadDouble("IsOpen"));
				// WONT terminal type, DO echo.
				Wait.Until(() => server.Negotiation.Length == 6, "the negotiation's answer");
				Assert.Equal(new byte[] { 255, 252, 24, 255, 253, 1 }, server.Negotiation);
			}
		}

		[Fact]
		public void UnreachableHostGivesConnectTimeout() {
			using (var p = new RunningProgram("open", "<HostName>127.0.0.1:" + UnusedPort() + "</HostName>")) {
				// Nothing listens on the chosen port, so opening puts "Connect timeout..." in the
				// history and leaves no session open.
				p.MainForm.SafeVoidInvoke(((Button)Find(p.MainForm.Terminal, "openButton")).PerformClick);
				Assert.Contains("Connect timeout...", p.Read("History"));
				Assert.Equal(0, p.ReadDouble("IsOpen"));
			}
		}

		[Fact]
		public void LogsInWithUserAndPassword() {
			using (var server = new TestTelnetServer("Debian\r\nlogin: "))
			using (var p = new RunningProgram("login", "<HostName>" + server.HostName + "</HostName><User>tester</User><Password>secret</Password>")) {
				// The program answers the login prompt with the user name and, only after
				// "Password: " arrives, with the password, each ended by CR LF.
				p.Raise("Open");
				server.WaitFor("tester\r\n");
				server.Send("Password: ");
				server.WaitFor("secret\r\n");
				Assert.Equal("tester\r\nsecret\r\n", server.Received);
			}
		}

		[Fact]
		public void SendsWithTheEndOfStringAndRemembersTheInput() {
			using (var server = new TestTelnetServer("$ "))
			using (var p = new RunningProgram("send", "<HostName>" + server.HostName + "</HostName>")) {
				p.Raise("Open");
				p.WaitForHistory("$ ");
				// Write sends "echo hello" with the default CR LF; after switching to "cr", the
				// next Write ends with a CR alone.
				p.Set("Write", "echo hello");
				p.Set("EndOfString", "cr");
				p.Set("Write", "a");
				// The end-of-string name is matched regardless of case and stored as "LF"; an
				// unknown name throws and the option keeps LF.
				p.Set("EndOfString", "Lf");
				Assert.Equal("LF", p.Read("EndOfString"));
				Assert.Throws<Exception>(() => p.Set("EndOfString", "CRCR"));
				Assert.Equal("LF", Options(p).TerminalOptions.SendTermination);

				var input = (ComboBox)Find(p.MainForm.Terminal, "inputLorrevexRememberingComboBox");
				// OnKeyPress is protected, so reflection raises an Enter key press in the input
				// box, which sends the box's text and clears it.
				MethodInfo keyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
				foreach (string line in new[] { "ls", "pwd", "ls" }) {
					p.MainForm.SafeVoidInvoke(() => {
						input.Text = line;
						keyPress.Invoke(input, new object[] { new KeyPressEventArgs('\r') });
					});
				}
				// The expected stream traces each step: CR LF after "echo hello", CR after "a",
				// and LF after each typed line.
				server.WaitFor("echo hello\r\na\rls\npwd\nls\n");
				Assert.Equal(string.Empty, input.Text);
				// The remembered items hold "ls" and "pwd" once each, even though "ls" was sent
				// twice.
				Assert.Equal(new[] { "ls", "pwd" }, Options(p).RememberingComboBoxOptions.Items);
			}
		}

		[Fact]
		public void HistoryShowsTextWithoutBackspacesColoursAndOddLineEnds() {
			// The greeting mixes a backspace, colour escape sequences, an LF CR line end and a
			// trailing null character.
			using (var server = new TestTelnetServer("abc\bd\r\n\x1B[01;34mblue\x1B[0m\n\rend\0"))
			using (var p = new RunningProgram("history", "<HostName>" + server.HostName + "</HostName>")) {
				p.Raise("Open");
				string nl = Environment.NewLine;
				p.WaitForHistory("end" + nl);
				// The backspace removes the c, the escape sequences vanish, and every line,
				// including the last, ends with the system line end.
				Assert.Equal("abd" + nl + "blue" + nl + "end" + nl, p.Read("History"));
				Assert.Equal(1, p.ReadDouble("DataAvailable"));
				// BytesAvailable counts the cleaned text, not the raw bytes that were received.
				Assert.Equal(("abd" + nl + "blue" + nl + "end" + nl).Length, p.ReadDouble("BytesAvailable"));

				// A smaller buffer drops whole lines from the front into the logging.
				p.Set("HistoryBufferSize", "12");
				// With the two-character Windows line end, the three lines take 5 + 6 + 5 = 16
				// characters, which is over 12; dropping "abd" leaves 11, which fits.
				Assert.Equal("blue" + nl + "end" + nl, p.Read("History"));
				Assert.Equal("abd" + nl, p.Read("GetLogging"));

				p.Set("HistoryBufferSize", "20000");
				// Closing the server ends the session from the far side, and "Disconnected"
				// appears only once in the history, even after an extra UpdateHistory.
				server.Dispose();
				p.WaitForHistory("Disconnected");
				Assert.Equal(0, p.ReadDouble("IsOpen"));
				p.Raise("UpdateHistory");
				Assert.Single(Regex.Matches(p.Read("History"), "Disconnected"));
			}
		}

		[Fact]
		public void ClearMovesTheHistoryToTheLoggingAndCloseEndsTheSession() {
			using (var server = new TestTelnetServer("hello\r\n"))
			using (var p = new RunningProgram("clearclose", "<HostName>" + server.HostName + "</HostName>")) {
				p.Raise("Open");
				p.WaitForHistory("hello");
				// Clear moves the history into the logging instead of discarding it.
				p.MainForm.SafeVoidInvoke(((Button)Find(p.MainForm.Terminal, "clearButton")).PerformClick);
				Assert.Equal(string.Empty, p.Read("History"));
				Assert.Equal("hello" + Environment.NewLine, p.Read("GetLogging"));
				p.Raise("ClearLogging");
				Assert.Equal(string.Empty, p.Read("GetLogging"));

				p.MainForm.SafeVoidInvoke(((Button)Find(p.MainForm.Terminal, "closeButton")).PerformClick);
				Wait.Until(() => p.ReadDouble("IsOpen") == 0, "the session to end");
			}
		}

		[Fact]
		public void VirtualInterfaceByNameThroughTheMainForm() {
			using (var server = new TestTelnetServer("$ ls\r\nfile\r\n$ "))
			using (var p = new RunningProgram("routing", "<HostName>" + server.HostName + "</HostName>")) {
				// The by-name interface lists its names in this fixed order, and an unknown name
				// is refused with 0.
				Assert.Equal(new[] { "Open", "Close", "Clear", "UpdateHistory", "ClearLogging", "Keyword", "KeywordTimeout", "EndOfString", "Write", "HostName", "HistoryBufferSize", "SaveLogging", "Read", "History", "ReadToKeyword", "HistoryEnd", "GetLogging", "CheckHistoryEnd", "DataAvailable", "BytesAvailable", "IsOpen" }, p.MainForm.Terminal.VirtualInterfaceNames);
				Assert.Equal(0, p.MainForm.SetValue("NoSuchName", "1", false, "SetValue"));
				// ReadToKeyword throws "No keyword defined" when no keyword has been set.
				var noKeyword = Assert.Throws<Exception>(() => p.ReadDouble("ReadToKeyword"));
				Assert.Equal("No keyword defined", noKeyword.Message);

				p.Raise("Open");
				// The ignorefirst flag skips the "$" in "$ ls" and succeeds on the second one, in
				// the final prompt.
				p.Set("Keyword[ignorefirst]", "$");
				Assert.Equal(1, p.ReadDouble("ReadToKeyword"));
				Assert.Equal("$", p.Read("Keyword"));
				// CheckHistoryEnd looks at the end of the history, which ends with the prompt and
				// not with "file".
				Assert.Equal(1, p.ReadDouble("CheckHistoryEnd[$]"));
				Assert.Equal(0, p.ReadDouble("CheckHistoryEnd[file]"));
				// HistoryEnd[n] returns the last n characters, and asking for more than the
				// history holds gives an empty string.
				Assert.Equal("le" + Environment.NewLine + "$ ", p.Read("HistoryEnd[" + ("le" + Environment.NewLine + "$ ").Length + "]"));
				Assert.Equal(string.Empty, p.Read("HistoryEnd[100]"));

				// A keyword that doesn't come twice runs into the timeout.
				p.Set("KeywordTimeout", "200");
				Assert.Equal(200, p.ReadDouble("KeywordTimeout"));
				// The flag is matched regardless of case. "file" occurs only once, so ignoring it
				// leaves nothing to find before the 200 ms timeout, while the plain keyword finds
				// it.
				p.Set("Keyword[IGNOREFIRST]", "file");
				Assert.Equal(0, p.ReadDouble("ReadToKeyword"));
				p.Set("Keyword", "file");
				Assert.Equal(1, p.ReadDouble("ReadToKeyword"));

				// Read returns the history and empties it; the text moves into the logging, which
				// SaveLogging writes to the file.
				string history = p.Read("Read");
				Assert.StartsWith("$ ls", history);
				Assert.Equal(string.Empty, p.Read("History"));
				string saved = Path.GetTempFileName();
				p.Set("SaveLogging", saved);
				Assert.Equal(history, File.ReadAllText(saved));
				File.Delete(saved);

				p.Raise("Close");
				Wait.Until(() => p.ReadDouble("IsOpen") == 0, "the session to end");
				p.Raise("Clear");
				// After Close and Clear, no data remains.
				Assert.Equal(0, p.ReadDouble("DataAvailable"));
			}
		}

		[Fact]
		public void TelnetInterfaceDrivesTheTerminalFromAnotherThread() {
			using (var server = new TestTelnetServer("$ "))
			using (var p = new RunningProgram("telnetinterface")) {
				// The interface wraps an already running main form and is called from the test
				// thread, not from the UI thread.
				var telnet = new TelnetInterface(p.MainForm);
				telnet.SetHostName(server.HostName);
				telnet.OpenSession();
				telnet.Send("uptime");
				server.WaitFor("uptime\r\n");
				server.Send("up 3 days\r\n$ ");
				Wait.Until(() => telnet.GetHistory().Contains("days"), "the answer");
				Assert.True(telnet.CheckHistoryEnd("$"));
				Assert.Equal("$ up 3 days" + Environment.NewLine + "$ ", telnet.GetHistory());
				Assert.Equal("$ ", telnet.GetHistoryEnd(2));
				// A buffer of 5 keeps only whole lines from the end that fit, which here is just
				// the final prompt "$ ".
				telnet.SetHistoryBufferSize(5);
				Assert.Equal("$ ", telnet.GetHistory());
				telnet.Clear();
				Assert.Equal(string.Empty, telnet.GetHistory());
				telnet.CloseSession();
				Wait.Until(() => p.ReadDouble("IsOpen") == 0, "the session to end");
			}
		}

		[Fact]
		public void ParameterlessTelnetInterfaceStartsAProgramThatCannotBeClosed() {
			// Without a main form, the interface starts its own telnet program. As in the flags
			// case, the form's own Close is refused and only the interface's Close disposes of it.
			var telnet = new TelnetInterface();
			MainForm form = telnet.MainForm;
			Assert.IsType<TelnetMainForm>(form);
			form.SafeVoidInvoke(form.Close);
			Assert.False(form.IsDisposed);
			telnet.Close();
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void DllInterfaceRunsTheTelnetProgramInProcess() {
			// The DLL entry point runs the telnet program inside this process with its own main
			// form, and Close ends it.
			var dll = new DllInterface();
			Assert.IsType<TelnetMainForm>(dll.MainForm);
			Assert.IsType<TelnetProgram>(dll.MainForm.Program);
			dll.Close();
		}
	}
}
