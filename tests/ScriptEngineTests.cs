/*
 * Compiles a user script class in the script engine card and reaches its members by name through
 * the main form. The cases read and write properties, fields and arrays, call methods directly, by
 * reference and on their own thread, and drive the terminal from script code. One shared script
 * text carries every member the cases use. Compile puts that text into the base editor and
 * compiles it on the UI thread before any member is touched. The last cases check that scripts
 * survive a restart, through the saved setup and the base script file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Logging;
using QWhale.Editor;
using Xunit;

namespace LORREVEX.Tests {
	public class ScriptEngineTests {
		/// <summary>
		/// Each member serves one case. The three Take overloads show which one a text value picks,
		/// Fail throws, and Nap runs long enough to be seen alive on its own thread. Echo takes a
		/// ref argument, and Talk and Answer use the terminal.
		/// </summary>
		const string Script = @"using System;
using LORREVEX.TELNET;

namespace LORREVEX
{
   public partial class UserScript : TelnetScript
   {
      public double Gain { get; set; } = 1.5;
      public string Title { get { return ""fixed""; } }
      public double[] Samples = { 1, 2.5 };
      public string[] Words = { ""a"", ""b"" };
      public string Last = string.Empty;
      public void Take(string s) { Last = ""string "" + s; }
      public void Take(double d) { Last = ""double "" + d; }
      public void Take(int i) { Last = ""int "" + i; }
      public double Twice() { return Gain * 2; }
      public double Fail() { throw new InvalidOperationException(""script failed""); }
      public void Nap() { System.Threading.Thread.Sleep(300); }
      public void Echo(ref string text) { text = text + ""!""; }
      public void Talk() { SetEvent(""Open""); SetValue(""Write"", ""echo hi""); Debug(""sent""); }
      public string Answer() { return GetValue(""History""); }
   }
}
";

		/// <summary>
		/// The base script is the first editor in the card, and added tabs follow it.
		/// </summary>
		static SyntaxEdit BaseEditor(RunningProgram p) => Ui.All<SyntaxEdit>(p.MainForm.ScriptEngine).First();
		/// <summary>
		/// This is the card's own trace box, where compile errors, exceptions and Debug output
		/// appear.
		/// </summary>
		static string[] Trace(RunningProgram p) => Ui.All<TraceBox>(p.MainForm.ScriptEngine).Single().Items.Cast<string>().ToArray();

		/// <summary>
		/// Puts the script into the base editor and compiles it from the card's menu.
		/// </summary>
		static void Compile(RunningProgram p, string script) {
			// Showing the card, setting the text and compiling happen in one UI-thread call, so
			// the compile sees the new text.
			p.MainForm.SafeVoidInvoke(() => {
				Ui.MenuItem(p.MainForm, "&Script engine").PerformClick();
				BaseEditor(p).Text = script;
				Ui.MenuItem(p.MainForm.ScriptEngine, "&Compile").PerformClick();
			});
		}

		[Fact]
		public void ScriptCompilesAndErrorsAreShown() {
			using (var p = new RunningProgram("compile")) {
				// Dropping the closing parenthesis of Take(int i) breaks compilation, which must
				// set ScriptHasErrors to 1 and trace a line containing "Error".
				Compile(p, Script.Replace("Take(int i)", "Take(int i"));
				Assert.Contains(Trace(p), line => line.Contains("Error"));
				Assert.Equal(1, p.ReadDouble("ScriptHasErrors"));
				Compile(p, Script);
				Assert.Equal(0, p.ReadDouble("ScriptHasErrors"));
				// Twice returns Gain * 2 = 1.5 * 2 = 3.
				Assert.Equal(3, p.ReadDouble("Twice"));
			}
		}

		[Fact]
		public void ScriptMembersByNameThroughTheMainForm() {
			using (var p = new RunningProgram("members")) {
				Compile(p, Script);
				Assert.Equal(1.5, p.ReadDouble("Gain"));
				// The same number read as text comes back as "1.5".
				Assert.Equal("1.5", p.Read("Gain"));
				double[] samples;
				Assert.Equal(1, p.MainForm.GetStream("Samples", out samples, false, "GetStream"));
				Assert.Equal(new[] { 1, 2.5 }, samples);
				string[] words;
				Assert.Equal(1, p.MainForm.GetStream("Words", out words, false, "GetStream"));
				Assert.Equal(new[] { "a", "b" }, words);
				// Arrays read as text list each element followed by "; ".
				Assert.Equal("a; b; ", p.Read("Words"));

				p.Set("Gain", "2");
				// Setting Gain to 2 changes the live script object, so Twice now gives 4.
				Assert.Equal(4, p.ReadDouble("Twice"));
				p.Set("Last", "set");
				Assert.Equal("set", p.Read("Last"));
				Assert.Equal(1, p.MainForm.SetStream("Samples", new[] { 7.0 }, false, "SetStream"));
				Assert.Equal("7; ", p.Read("Samples"));
				// ActualDevice is not a member of the script, yet the value set is read back
				// unchanged.
				p.Set("ActualDevice", "rig 2");
				Assert.Equal("rig 2", p.Read("ActualDevice"));

				// A call by name passes the value as the argument, so Take receives "x" and picks
				// the string overload.
				p.Set("ExecuteUserScript[Take]", "x");
				Assert.Equal("string x", p.Read("Last"));
				Assert.Equal(4, p.ReadDouble("ExecuteUserScript[Twice]"));
				// The by-reference call returns Echo's changed text, which here is just "!".
				Assert.Equal("!", p.Read("ExecuteUserScriptByRef[Echo]"));
				p.Set("ExecuteUserScriptAsync[Nap]", string.Empty);
				// Nap sleeps for 300 ms, so right after the async start its thread still reports
				// alive, and the wait ends once it finishes.
				Assert.Equal(1, p.ReadDouble("Nap[IsAlive]"));
				Wait.Until(() => p.ReadDouble("Nap[IsAlive]") == 0, "the script's thread to end");
			}
		}

		[Fact]
		public void ScriptMemberRules() {
			using (var p = new RunningProgram("memberrules")) {
				Compile(p, Script);
				// A method taking a string wins over those taking double or int.
				p.Set("Take", "5");
				Assert.Equal("string 5", p.Read("Last"));
				// A read-only property is found for reading only.
				Assert.Equal("fixed", p.Read("Title"));
				// Writing a read-only property is refused with 0 and leaves the value unchanged.
				Assert.Equal(0, p.MainForm.SetValue("Title", "new", false, "SetValue"));
				Assert.Equal("fixed", p.Read("Title"));
				// A throwing method surfaces as a TargetInvocationException with the script's
				// exception inside, and the trace records its message.
				var error = Assert.Throws<TargetInvocationException>(() => p.ReadDouble("Fail"));
				Assert.Equal("script failed", error.InnerException.Message);
				Assert.Contains(Trace(p), line => line.EndsWith("Exception: script failed"));

				// With no script at all, the member lists read empty.
				Compile(p, "broken");
				p.MainForm.SafeVoidInvoke(() => BaseEditor(p).Text = string.Empty);
				Assert.Equal(string.Empty, p.Read("GetMethods"));
				Assert.Equal(string.Empty, p.Read("GetProperties"));
				Assert.Equal(0, p.ReadDouble("ScriptHasErrors"));
			}
		}

		[Fact]
		public void ScriptDrivesTheTerminal() {
			using (var server = new TestTelnetServer("$ "))
			using (var p = new RunningProgram("driveterminal", "<HostName>" + server.HostName + "</HostName>")) {
				Compile(p, Script);
				// Talk opens the session, sends "echo hi" with the default line end and writes
				// "sent" to the trace.
				p.Set("ExecuteUserScript[Talk]", null);
				server.WaitFor("echo hi\r\n");
				server.Send("hi\r\n$ ");
				// Answer reads History through the script, so it shows the server's reply once
				// that reply has arrived.
				Wait.Until(() => p.Read("Answer").Contains("hi"), "the script to read the answer");
				Assert.Contains(Trace(p), line => line.EndsWith(" sent"));
			}
		}

		[Fact]
		public void ScriptReadsTheTerminalsNumbers() {
			using (var p = new RunningProgram("readnumbers")) {
				// Pointing Answer at KeywordTimeout shows that GetValue from a script returns the
				// terminal's numbers as text, such as "2500".
				Compile(p, Script.Replace("\"History\"", "\"KeywordTimeout\""));
				p.Set("KeywordTimeout", "2500");
				Assert.Equal("2500", p.Read("Answer"));
			}
		}

		[Fact]
		public void ScriptsAreKeptInTheSetupAndTheBaseScriptFile() {
			string setup;
			// Every member is renamed with a 2 suffix, so the second tab's part of the partial
			// class compiles alongside the base script without clashing names.
			string tab = Script.Replace("Gain", "Gain2").Replace("Samples", "Samples2").Replace("Words", "Words2").Replace("Last", "Last2").Replace("Title", "Title2").Replace("void Take", "void Take2").Replace("Twice", "Twice2").Replace("Fail", "Fail2").Replace("Nap", "Nap2").Replace("Echo", "Echo2").Replace("Talk", "Talk2").Replace("Answer", "Answer2");
			using (var p = new RunningProgram("keepscripts", "") ) {
				Compile(p, Script);
				string baseFile = Path.Combine(p.MainForm.Program.DataPath, "Telnet.BaseScript.cs");
				// Compiling saves the base script, unchanged, to its own file in the data path.
				Wait.Until(() => File.Exists(baseFile) && File.ReadAllText(baseFile) == Script, "the base script's file");
				setup = p.SetupFile + ".saved";
				// A saved setup with one extra, empty tab named Extra, for the next run to load.
				File.WriteAllText(setup, "<TelnetOptionsData><ScriptEngineOptions><AddTabs><string>Extra</string></AddTabs><AddText><string /></AddText></ScriptEngineOptions></TelnetOptionsData>");
			}
			using (var p = new RunningProgram("keepscripts")) {
				p.MainForm.SafeVoidInvoke(() => p.MainForm.LoadPresetFromFile(setup, true));
				p.MainForm.SafeVoidInvoke(() => {
					SyntaxEdit extra = Ui.All<SyntaxEdit>(p.MainForm.ScriptEngine)[1];
					extra.Text = tab;
					// Collapsing an outline before saving checks that the fold state is stored in
					// the setup as well.
					extra.Outlining.Collapse(6);
					p.MainForm.SavePresetToFile(setup);
				});
			}
			using (var p = new RunningProgram("keepscripts", "")) {
				p.MainForm.SafeVoidInvoke(() => p.MainForm.LoadPresetFromFile(setup, true));
				p.MainForm.SafeVoidInvoke(() => Ui.MenuItem(p.MainForm, "&Script engine").PerformClick());
				SyntaxEdit extra = Ui.All<SyntaxEdit>(p.MainForm.ScriptEngine)[1];
				// The collapsed outline saved in the setup must come back at the same spot.
				Wait.Until(() => extra.Outlining.IsCollapsed(6), "the outline to be restored");
				Assert.Equal(tab, extra.Text);
				// Both parts compile together: Twice2 comes from the setup's tab and Twice from
				// the base script, each giving 1.5 * 2 = 3.
				Assert.Equal(3, p.ReadDouble("Twice2"));
				Assert.Equal(3, p.ReadDouble("Twice"));
			}
			File.Delete(setup);
		}

		[Fact]
		public void LaunchDebuggerReportsTheMissingClrDebugger() {
			using (var p = new RunningProgram("debugger")) {
				Compile(p, Script);
				p.MainForm.SafeVoidInvoke(() => Ui.MenuItem(p.MainForm.ScriptEngine, "&Launch debugger").PerformClick());
				// Launching the debugger when none can be found writes this message to the log.
				Assert.Contains("Can't find the CLR-Debugger", File.ReadAllText(p.LogFile));
			}
		}
	}
}
