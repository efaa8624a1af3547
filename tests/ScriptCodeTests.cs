/*
 * Drives the running program's script engine card from outside. Traced terminal calls and logic
 * nodes become script stubs in their own editor tabs, those stubs are compiled and run, and the
 * editor's menu commands and dialogs are exercised. Every touch of a control is marshalled onto
 * the main form's thread, while the test thread waits and asserts. Modal dialogs are answered from
 * the test thread while the menu command that opened them is still running on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Logging;
using Microsoft.Win32;
using QWhale.Editor;
using QWhale.Editor.Dialogs;
using Xunit;

namespace LORREVEX.Tests {
	public class ScriptCodeTests {
		/// <summary>
		/// Finds the docked tab by its title inside the script engine card and returns its single
		/// editor; anything other than exactly one match throws and fails the case.
		/// </summary>
		static SyntaxEdit Tab(RunningProgram p, string title) => Ui.All<DockForm>(p.MainForm.ScriptEngine).Single(form => form.Text == title).Controls.OfType<SyntaxEdit>().Single();

		/// <summary>
		/// Runs on the UI thread and returns once the click, and with it the compile, has finished.
		/// </summary>
		static void Compile(RunningProgram p) => p.MainForm.SafeVoidInvoke(() => Ui.MenuItem(p.MainForm.ScriptEngine, "&Compile").PerformClick());

		static ListBox TraceList(RunningProgram p) => Ui.All<ListBox>(p.MainForm).Single(list => list.Name == "traceList");

		/// <summary>
		/// Double-clicks each line of the main window's trace list in turn, as a user adds them.
		/// </summary>
		static void DoubleClick(RunningProgram p, IEnumerable<object> lines) {
			ListBox traceList = TraceList(p);
			// OnDoubleClick is protected on Control, so reflection is used to raise the list's
			// double-click without a real mouse.
			MethodInfo doubleClick = typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (object line in lines) {
				// Selecting and double-clicking happen in one UI-thread call, so the handler sees
				// the line that was just selected.
				p.MainForm.SafeVoidInvoke(() => {
					traceList.SelectedItem = line;
					doubleClick.Invoke(traceList, new object[] { EventArgs.Empty });
				});
			}
		}

		/// <summary>
		/// Escaping the part lets text full of quotes and parentheses be counted literally.
		/// </summary>
		static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

		/// <summary>
		/// Runs a menu command that asks with dialogs of that title, gives each dialog its answer
		/// in turn, and waits until the command is done.
		/// </summary>
		static void Answer(RunningProgram p, ToolStripItem command, string title, params string[] answers) {
			// This uses BeginInvoke rather than SafeVoidInvoke because the command shows a modal
			// dialog and blocks the UI thread; a blocking call would never return to answer the
			// dialog.
			IAsyncResult done = p.MainForm.BeginInvoke(new MethodInvoker(command.PerformClick));
			Form answered = null;
			foreach (string answer in answers) {
				Form dialog = null;
				// A command such as Replace opens a second dialog with the same title, and
				// skipping the one just answered stops the loop from picking it up again.
				Wait.Until(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == title && form != answered)) != null && dialog.Visible, "the dialog " + title);
				p.MainForm.SafeVoidInvoke(() => {
					// The dialog holds exactly one text box or list box at its top level: a list
					// box gets the answer selected, and a text box gets it typed in.
					Control input = dialog.Controls.OfType<TextBox>().Cast<Control>().Concat(dialog.Controls.OfType<ListBox>()).Single();
					if (input is ListBox) ((ListBox)input).SelectedItem = answer; else input.Text = answer;
					dialog.AcceptButton.PerformClick();
				});
				answered = dialog;
			}
			// EndInvoke waits until the command has finished, so the caller can check its effect
			// right away.
			p.MainForm.EndInvoke(done);
		}

		[Fact]
		public void TracedCallsAndNodesBecomeScriptCode() {
			using (var server = new TestTelnetServer("$ "))
			using (var p = new RunningProgram("tracedcalls", "<HostName>" + server.HostName + "</HostName>")) {
				p.Raise("Open");
				p.Set("Write", "ls \"-a\"");
				p.Read("History");
				// Each terminal call shows up as one traced line naming the card, the call and its
				// quoted arguments, with inner quotes escaped.
				object[] traced = TraceList(p).Items.Cast<object>().ToArray();
				Assert.Equal(new[] { "Terminal: SetEvent(\"Open\")", "Terminal: SetValue(\"Write\", \"ls \\\"-a\\\"\")", "Terminal: GetValue(\"History\")" }, traced.Select(line => line.ToString()));

				// A double click on a traced line adds it; the same line again only shows it.
				DoubleClick(p, traced.Concat(traced));
				ScriptEngine engine = p.MainForm.ScriptEngine;
				p.MainForm.SafeVoidInvoke(() => {
					// A remote event gets the standard event handler signature, and each node
					// function goes to the tab named by its first argument. All is added twice to
					// check that a node stub is written only once.
					engine.AddCode(new TraceBoxMessage("public void Alarm()", Designer.FunctionType.RemoteEvent), "Remote");
					engine.AddCode("Logic", Designer.FunctionType.Script1Node, "Invert");
					engine.AddCode("Logic", Designer.FunctionType.Script2Node, "Both");
					engine.AddCode("Logic", Designer.FunctionType.Script4Node, "All");
					engine.AddCode("Logic", Designer.FunctionType.Script4Node, "All");
				});
				// Each traced call became exactly one method inside one Terminal region, despite
				// the double clicks; GetValue becomes a Debug line.
				string terminal = Tab(p, "Terminal").Text;
				Assert.Equal(1, Count(terminal, "#region Terminal"));
				Assert.Equal(1, Count(terminal, "public void Set_Write()"));
				Assert.Equal(1, Count(terminal, "SetValue(\"Write\", \"ls \\\"-a\\\"\");"));
				Assert.Equal(1, Count(terminal, "public void Raise_Open()"));
				Assert.Equal(1, Count(terminal, "Debug(GetValue(\"History\"));"));
				Assert.Contains("public void Alarm(object sender, EventArgs e)", Tab(p, "Remote").Text);
				string logic = Tab(p, "Logic").Text;
				Assert.Equal(1, Count(logic, "public void All(LORREVEX.Framework.LogicDesigner.Script4Node node)"));
				Assert.Contains("node.Output = !node.Input1;", logic);
				// The option lists record each added tab once, in the order it was first used,
				// with one text entry per tab.
				Assert.Equal(new[] { "Terminal", "Remote", "Logic" }, p.MainForm.Options.ScriptEngineOptions.AddTabs);
				Assert.Equal(3, p.MainForm.Options.ScriptEngineOptions.AddText.Count);

				// The base script stays empty: the stubs alone make the script.
				p.MainForm.SafeVoidInvoke(() => Tab(p, "Script").Text = string.Empty);
				// Compiling only the stubs must succeed, so each stub stands as a complete method
				// of the script class.
				Compile(p);
				Assert.Equal(0, p.ReadDouble("ScriptHasErrors"));
				// Running Set_Write sends the command again, so the server sees it twice: once
				// from the direct Set above and once from the script.
				p.Set("ExecuteUserScript[Set_Write]", null);
				server.WaitFor("ls \"-a\"\r\nls \"-a\"\r\n");
			}
		}

		[Fact]
		public void StreamCallsLeaveNoTraceThatBreaksTheScript() {
			using (var p = new RunningProgram("streamcalls")) {
				p.MainForm.SafeVoidInvoke(() => {
					Ui.MenuItem(p.MainForm, "&Script engine").PerformClick();
					// The script exposes an array so that GetStream and SetStream have something
					// to read and write, and each of those calls leaves a traced line.
					Tab(p, "Script").Text = "namespace LORREVEX { public partial class UserScript : LORREVEX.TELNET.TelnetScript { public double[] Levels = { 1 }; } }";
				});
				Compile(p);
				double[] levels;
				Assert.Equal(1, p.MainForm.GetStream("Levels", out levels, false, "GetStream"));
				Assert.Equal(1, p.MainForm.SetStream("Levels", new[] { 2.0 }, false, "SetStream"));
				// Turning those stream traces into code and recompiling must produce no errors.
				DoubleClick(p, TraceList(p).Items.Cast<object>().ToArray());
				Compile(p);
				Assert.Equal(0, p.ReadDouble("ScriptHasErrors"));
			}
		}

		[Fact]
		public void UserScreenControlsRegionCompilesAndHandsTheControls() {
			using (var p = new RunningProgram("userscreen")) {
				ScriptEngine engine = p.MainForm.ScriptEngine;
				p.MainForm.SafeVoidInvoke(() => {
					Ui.MenuItem(p.MainForm, "&Script engine").PerformClick();
					Tab(p, "Script").Text = "namespace LORREVEX { public partial class UserScript { public string BoxName() { return MainForm.historyTextBox.Name; } } }";
					// The command runs twice, yet the region appears only once; it declares fields
					// for the main form's controls, such as historyTextBox.
					Ui.MenuItem(engine, "Add &user screen controls").PerformClick();
					Ui.MenuItem(engine, "Add &user screen controls").PerformClick();
				});
				string region = Tab(p, "UserScreenControls").Text;
				Assert.Equal(1, Count(region, "#region UserScreenControls"));
				Assert.Contains("public LORREVEX.Framework.Controls.LORREVEXTextBox historyTextBox;", region);
				Compile(p);
				// BoxName reads the control's Name through those fields, which works only if the
				// compiled script is handed the form's controls.
				Assert.Equal("historyTextBox", p.Read("BoxName"));
			}
		}

		[Fact]
		public void EditorCommands() {
			using (var p = new RunningProgram("editor")) {
				ScriptEngine engine = p.MainForm.ScriptEngine;
				SyntaxEdit editor = Tab(p, "Script");
				p.MainForm.SafeVoidInvoke(() => {
					Ui.MenuItem(p.MainForm, "&Script engine").PerformClick();
					// Two assignments make two edits, so one Undo returns to the first text and
					// Redo reapplies the second.
					editor.Text = "alpha beta" + Environment.NewLine + "gamma";
					editor.Text = "alpha beta" + Environment.NewLine + "gamma delta";
					Ui.MenuItem(engine, "&Undo").PerformClick();
				});
				Assert.Equal("alpha beta" + Environment.NewLine + "gamma", editor.Text);
				p.MainForm.SafeVoidInvoke(() => Ui.MenuItem(engine, "&Redo").PerformClick());
				Assert.Equal("alpha beta" + Environment.NewLine + "gamma delta", editor.Text);

				// The search starts from the caret, so the caret is first moved to the start.
				p.MainForm.SafeVoidInvoke(() => editor.Select(0, 0));
				Answer(p, Ui.MenuItem(engine, "&Search..."), "Search", "gamma");
				// "gamma" starts right after the first line and its line end, and it is 5
				// characters long.
				Assert.Equal(new[] { ("alpha beta" + Environment.NewLine).Length, 5 }, new[] { editor.SelectionStart, editor.SelectionLength });
				Answer(p, Ui.MenuItem(engine, "&Go to line..."), "Go to line", "1");
				Assert.Equal(0, editor.SelectionStart);
				Answer(p, Ui.MenuItem(engine, "Code s&nippets..."), "Code snippets", "Debug(\"\");");
				Assert.StartsWith("Debug(\"\");alpha", editor.Text);
				// Replace asks twice under the same title: first for the search text, then for its
				// replacement.
				Answer(p, Ui.MenuItem(engine, "R&eplace..."), "Replace", "beta", "BETA");
				Assert.Contains("alpha BETA", editor.Text);

				// The syntax settings are kept in the registry.
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\LORREVEX\Telnet\Toolmonitors", false);
				// Deleting the key first means the Settings value read afterwards can only have
				// come from accepting this dialog.
				IAsyncResult settings = p.MainForm.BeginInvoke(new MethodInvoker(Ui.MenuItem(engine, "&Syntax settings...").PerformClick));
				Form dialog = null;
				// The settings dialog has no single input to fill, so it is found by its type and
				// accepted directly instead of through Answer.
				Wait.Until(() => (dialog = Application.OpenForms.OfType<DlgSyntaxSettings>().FirstOrDefault()) != null && dialog.Visible, "the syntax settings");
				p.MainForm.SafeVoidInvoke(dialog.AcceptButton.PerformClick);
				p.MainForm.EndInvoke(settings);
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\LORREVEX\Telnet\Toolmonitors\ScriptEngine\SyntaxEditor")) {
					Assert.Contains("Declaration=", (string)key.GetValue("Settings"));
				}

				// F1 asks for the help of the word at the caret.
				p.MainForm.SafeVoidInvoke(() => {
					editor.Text = "String text;";
					// A caret at index 2 lies inside "String", which resolves to System.String in
					// the trace line.
					editor.Select(2, 0);
					typeof(Control).GetMethod("OnHelpRequested", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { new HelpEventArgs(System.Drawing.Point.Empty) });
				});
				Assert.Contains(Ui.All<TraceBox>(engine).Single().Items.Cast<string>(), line => line.EndsWith("Request help for: System.String"));
			}
		}
	}
}
