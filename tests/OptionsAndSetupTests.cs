/*
 * Drives a running program's Setup menu and options dialog. The dialog is opened through its menu
 * item on the UI thread, filled in and then confirmed or cancelled. The options and the traffic
 * seen by a test telnet server are then checked. Also checks the preset menu items, and that a
 * preset saved to a file comes back when a new program is started with that file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Options;
using Xunit;

namespace LORREVEX.Tests {
	public class OptionsAndSetupTests {
		static ToolStripMenuItem SetupMenu(RunningProgram p) => (ToolStripMenuItem)p.MainForm.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "&Setup");

		/// <summary>
		/// Opens the options dialog from the Setup menu, lets the action fill it in on its thread,
		/// and waits until it is closed.
		/// </summary>
		static void WithOptionsDialog(RunningProgram p, Action<TelnetOptionsDialog> action) {
			ToolStripItem item = SetupMenu(p).DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "&Options...");
			// The click is posted with BeginInvoke, so the test thread is not held while the click
			// runs on the UI thread; the dialog is then polled for among the open forms.
			p.MainForm.BeginInvoke(new MethodInvoker(item.PerformClick));
			TelnetOptionsDialog dialog = null;
			Wait.Until(() => (dialog = Application.OpenForms.OfType<TelnetOptionsDialog>().FirstOrDefault()) != null && dialog.Visible, "the options dialog");
			// The action runs on the UI thread, which owns the dialog's controls; the test then
			// waits until the dialog is disposed.
			p.MainForm.SafeVoidInvoke(() => action(dialog));
			Wait.Until(() => dialog.IsDisposed, "the options dialog to close");
		}

		/// <summary>
		/// Searches all descendants, and Single throws unless exactly one control has the name.
		/// </summary>
		static Control Find(Control parent, string name) => parent.Controls.Find(name, true).Single();

		[Fact]
		public void OptionsDialogShowsTheOptionsAndOkAppliesThem() {
			using (var server = new TestTelnetServer("login: "))
			using (var p = new RunningProgram("options", "<HostName>nowhere</HostName>")) {
				WithOptionsDialog(p, dialog => {
					Assert.Equal("Communication", dialog.Controls.Find("TerminalOptionsControl", true).Single().Parent.Text);
					Assert.Equal("nowhere", Find(dialog, "remoteHostTextBox").Text);
					Assert.Equal("CRLF", Find(dialog, "lorrevexComboBox1").Text);
					Assert.StartsWith("The remote host", Find(dialog, "label1").Text);
					Find(dialog, "remoteHostTextBox").Text = server.HostName;
					Find(dialog, "userTextBox").Text = "tester";
					((ComboBox)Find(dialog, "lorrevexComboBox1")).SelectedItem = "LF";
					((CheckBox)Find(dialog, "autoOpenCheckBox")).Checked = true;
					((Button)Find(dialog, "okButton")).PerformClick();
				});
				TerminalOptions options = ((TelnetOptionsData)p.MainForm.Options).TerminalOptions;
				Assert.True(options.AutoOpen);
				p.Raise("Open");
				// After OK, AutoOpen is set and Open logs in as "tester", ended by LF as chosen.
				// The second wait repeats the first line, because it awaits the server's whole
				// text.
				server.WaitFor("tester\n");
				p.Set("Write", "date");
				server.WaitFor("tester\ndate\n");
			}
		}

		[Fact]
		public void CancelLeavesTheOptionsAsTheyWere() {
			using (var p = new RunningProgram("options")) {
				WithOptionsDialog(p, dialog => {
					Find(dialog, "remoteHostTextBox").Text = "elsewhere";
					((Button)Find(dialog, "cancelButton")).PerformClick();
				});
				// The edited host name is dropped, and the program's "localhost" stays.
				Assert.Equal("localhost", ((TelnetOptionsData)p.MainForm.Options).TerminalOptions.HostName);
			}
		}

		[Fact]
		public void PresetsLoadAndASavedSetupComesBack() {
			string saved = Path.GetTempFileName();
			using (var p = new RunningProgram("setups", "<HostName>saved:2323</HostName><SendTermination>CR</SendTermination>")) {
				ToolStripItem[] items = SetupMenu(p).DropDownItems.Cast<ToolStripItem>().ToArray();
				// The presets Default and Empty come first, each followed by a separator, then the
				// Options item.
				Assert.Equal(new[] { "Default", "", "Empty", "", "&Options..." }, items.Select(i => i.Text));
				Assert.IsType<ToolStripSeparator>(items[1]);

				((TelnetOptionsData)p.MainForm.Options).RememberingComboBoxOptions.Items.Add("uname -a");
				p.MainForm.SafeVoidInvoke(() => p.MainForm.SavePresetToFile(saved));
				// Loading the file as an XmlDocument fails unless the saved preset is well-formed
				// XML.
				new System.Xml.XmlDocument().Load(saved);

				// Empty clears the host name and Default restores "localhost"; neither preset
				// changes the cards.
				p.MainForm.SafeVoidInvoke(items[2].PerformClick);
				Assert.Equal(string.Empty, ((TelnetOptionsData)p.MainForm.Options).TerminalOptions.HostName);
				p.MainForm.SafeVoidInvoke(items[0].PerformClick);
				Assert.Equal("localhost", ((TelnetOptionsData)p.MainForm.Options).TerminalOptions.HostName);
				Assert.Equal(new Card[] { p.MainForm.Terminal, p.MainForm.ScriptEngine }, p.MainForm.Cards);
			}
			// The saved file and -NOCONFIRM are passed as arguments, so the new program loads that
			// preset: its host name, its termination and the remembered combo box items, which
			// show in the terminal's input box.
			var program = new TelnetProgram(new[] { "setups", saved, "-NOCONFIRM" });
			var form = (LORREVEX.Forms.TelnetMainForm)program.ThreadedMainLoop();
			var options = (TelnetOptionsData)form.Options;
			Assert.Equal("saved:2323", options.TerminalOptions.HostName);
			Assert.Equal("CR", options.TerminalOptions.SendTermination);
			Assert.Equal(new[] { "uname -a" }, options.RememberingComboBoxOptions.Items);
			Assert.Equal(new[] { "uname -a" }, ((ComboBox)form.Terminal.Controls.Find("inputLorrevexRememberingComboBox", true).Single()).Items.Cast<string>());
			new LORREVEX.Framework.Interface.Interface(form).Close();
			File.Delete(saved);
		}
	}
}
