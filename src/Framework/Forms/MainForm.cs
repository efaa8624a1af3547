using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using LORREVEX.Framework.Logging;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.WinFormsUI.Docking;

namespace LORREVEX.Framework.Forms
{
	/// <summary>
	/// The program's main window. It creates the cards from the loaded options, shows them in its
	/// dock panel and routes the virtual interface by name to the card that answers it.
	/// </summary>
	public class MainForm : Form
	{
		private readonly List<Card> cards = new List<Card>();
		private readonly NotifyIcon notifyIcon = new NotifyIcon();
		private readonly ToolStripStatusLabel lastErrorLabel = new ToolStripStatusLabel();
		private readonly ListBox traceList = new ListBox { Dock = DockStyle.Bottom, Height = 80, Name = "traceList" };
		private Exception interfaceDisabledReason;
		private bool closeForced;

		public MainForm()
		{
		}

		public MainForm(Program program)
		{
			Program = program;
			string name = program.GetType().Assembly.GetName().Name;
			Text = program.Instance == string.Empty ? name : name + " - " + program.Instance;
			Logger = new Logger(Path.Combine(program.DataPath, (program.Instance == string.Empty ? name : name + "." + program.Instance) + ".log"));
			Trace = new Trace();

			MenuStrip menuStrip = new MenuStrip();
			ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
			fileMenu.DropDownItems.Add("&Load setup...", null, delegate { LoadSetup(); });
			fileMenu.DropDownItems.Add("&Save setup...", null, delegate { SaveSetup(); });
			fileMenu.DropDownItems.Add("-");
			fileMenu.DropDownItems.Add("E&xit", null, delegate { Close(); });
			menuStrip.Items.Add(fileMenu);
			if (program.ShowSetupMenu)
			{
				ToolStripMenuItem setupMenu = new ToolStripMenuItem("&Setup");
				foreach (ProgramPresets preset in program.Presets)
				{
					ProgramPresets chosen = preset;
					setupMenu.DropDownItems.Add(preset.Name, null, delegate { LoadPreset(chosen); });
				}
				setupMenu.DropDownItems.Add("-");
				setupMenu.DropDownItems.Add("&Options...", null, delegate { ShowOptionsDialog(); });
				menuStrip.Items.Add(setupMenu);
			}
			if (program.ShowScriptMenu)
			{
				ToolStripMenuItem scriptMenu = new ToolStripMenuItem("S&cript");
				scriptMenu.DropDownItems.Add("&Script engine", null, delegate { ScriptEngine.Show(DockPanel); });
				menuStrip.Items.Add(scriptMenu);
			}
			DockPanel = new DockPanel { Dock = DockStyle.Fill };
			StatusStrip statusStrip = new StatusStrip();
			statusStrip.Items.Add(lastErrorLabel);
			Controls.Add(DockPanel);
			Controls.Add(new Splitter { Dock = DockStyle.Bottom });
			Controls.Add(traceList);
			Controls.Add(menuStrip);
			Controls.Add(statusStrip);
			Trace.Traced += ShowTraced;
			traceList.DoubleClick += delegate
			{
				TracedCall call = traceList.SelectedItem as TracedCall;
				if (call != null) ScriptEngine.AddCode(call.Message, call.RootFormTitle);
			};
			MainMenuStrip = menuStrip;
			Size = new Size(640, 480);

			ShowInTaskbar = program.ShowInTaskBar;
			TopMost = program.TopMost;
			if (program.ToolWindow) FormBorderStyle = FormBorderStyle.SizableToolWindow;
			notifyIcon.Text = Text;
			notifyIcon.Icon = Icon;
			notifyIcon.DoubleClick += delegate { Show(); Activate(); };
			// The handle ties the form to the thread that made it, so other threads' calls are
			// marshalled onto it even before it is shown.
			CreateHandle();
			if (program.ShowSplashScreen && program.ProductLogo != null) ShowSplashScreen(program.ProductLogo);
		}

		public Program Program { get; }
		public Logger Logger { get; }
		public Trace Trace { get; }
		public OptionsData Options { get; private set; }
		public DockPanel DockPanel { get; }
		public IList<Card> Cards => cards.AsReadOnly();

		#region Options and presets

		/// <summary>
		/// Loads a setup file. With rethrow an error goes to the caller; without, it is logged and
		/// shown, and the options stay as they were.
		/// </summary>
		public void LoadPresetFromFile(string fileName, bool rethrow)
		{
			try
			{
				LoadOptions(ReadOptions(File.ReadAllText(fileName)));
			}
			catch (Exception ex)
			{
				if (rethrow) throw;
				LogException(ex);
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Loads the first of the program's presets.
		/// </summary>
		public void LoadDefaultOptionsPreset()
		{
			LoadOptions(ReadOptions(Program.Presets[0].Content));
		}

		public void LoadPreset(ProgramPresets preset)
		{
			try
			{
				LoadOptions(ReadOptions(preset.Content));
			}
			catch (Exception ex)
			{
				LogException(ex);
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Writes the options to a setup file, in UTF-16 as its declaration says.
		/// </summary>
		public void SavePresetToFile(string fileName)
		{
			if (ScriptEngine != null) ScriptEngine.OnPresetSave();
			File.WriteAllText(fileName, WriteOptions(Options), Encoding.Unicode);
		}

		private void LoadSetup()
		{
			using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Setup files (*.xml)|*.xml|All files|*.*" })
			{
				if (dialog.ShowDialog(this) == DialogResult.OK) LoadPresetFromFile(dialog.FileName, false);
			}
		}

		private void SaveSetup()
		{
			using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Setup files (*.xml)|*.xml|All files|*.*", DefaultExt = "xml" })
			{
				if (dialog.ShowDialog(this) != DialogResult.OK) return;
				try
				{
					SavePresetToFile(dialog.FileName);
				}
				catch (Exception ex)
				{
					LogException(ex);
					MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// Shows the program's options dialog on the loaded options; OK changes them in place, so
		/// the cards use the new values from their next use on.
		/// </summary>
		public void ShowOptionsDialog()
		{
			using (OptionsDialog dialog = (OptionsDialog)Activator.CreateInstance(Program.OptionsDialogType))
			{
				dialog.Options = Options;
				dialog.ShowDialog(this);
			}
		}

		/// <summary>
		/// Loads the built-in options, as the options type makes them.
		/// </summary>
		public void LoadDefaultRessourcePreset()
		{
			LoadOptions((OptionsData)Activator.CreateInstance(Program.OptionsType));
		}

		public OptionsData ReadOptions(string content)
		{
			using (StringReader reader = new StringReader(content))
			{
				return (OptionsData)new XmlSerializer(Program.OptionsType).Deserialize(reader);
			}
		}

		public string WriteOptions(OptionsData options)
		{
			using (StringWriter writer = new StringWriter())
			{
				new XmlSerializer(Program.OptionsType).Serialize(writer, options);
				return writer.ToString();
			}
		}

		/// <summary>
		/// Replaces the cards by those the options describe. The old cards are deinitialized
		/// first; their pages go once the new ones are shown, so the dock panel is never empty
		/// (Mono's tab control fails to paint a panel whose last page was removed).
		/// </summary>
		public void LoadOptions(OptionsData options)
		{
			List<Card> oldCards = new List<Card>(cards);
			DeinitializeCards();
			Options = options;
			CreateCards(options);
			foreach (Card card in cards)
			{
				card.RegisterVirtualInterface();
				// The script card is shown from the Script menu.
				if (!(card is ScriptEngine)) card.Show(DockPanel);
			}
			foreach (Card card in oldCards)
			{
				if (card.Parent is TabPage page)
				{
					DockPanel.TabPages.Remove(page);
					page.Dispose();
				}
				card.Dispose();
			}
		}

		/// <summary>
		/// Creates the program's cards from its options with AddCard; the base adds the script
		/// card.
		/// </summary>
		protected virtual void CreateCards(OptionsData options)
		{
			AddCard(new ScriptEngine(this, Logger, Trace, options.ScriptEngineOptions));
		}

		public ScriptEngine ScriptEngine => (ScriptEngine)cards.Find(card => card is ScriptEngine);

		protected void AddCard(Card card)
		{
			cards.Add(card);
		}

		private void DeinitializeCards()
		{
			foreach (Card card in cards)
			{
				try
				{
					card.Deinitialize();
				}
				catch (Exception ex)
				{
					LogException(ex);
				}
			}
			cards.Clear();
		}

		private string DockContentFileName => Path.ChangeExtension(Logger.FileName, ".layout");

		/// <summary>
		/// Restores the window's place and its selected page as the program saved them beside
		/// itself on exit, where there is such a file.
		/// </summary>
		public void LoadDefaultDockContentFromFile()
		{
			if (!File.Exists(DockContentFileName)) return;
			string[] layout = File.ReadAllText(DockContentFileName).Split(';');
			StartPosition = FormStartPosition.Manual;
			Bounds = new Rectangle(int.Parse(layout[0]), int.Parse(layout[1]), int.Parse(layout[2]), int.Parse(layout[3]));
			int page = int.Parse(layout[4]);
			if (page < DockPanel.TabCount) DockPanel.SelectedIndex = page;
		}

		private void SaveDockContentToFile()
		{
			Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
			File.WriteAllText(DockContentFileName, string.Join(";", bounds.X, bounds.Y, bounds.Width, bounds.Height, DockPanel.SelectedIndex));
		}

		#endregion

		#region Routing

		/// <summary>
		/// Reads and writes through the virtual interface: each card is asked (query) whether it
		/// answers the name, and the first that does is called. Returns how many cards answered,
		/// 0 or 1. Runs on the form's thread. A call without a trace text (a stream's, whose values
		/// no script line repeats) is not traced. Once the interface is disabled every call fails with
		/// the reason.
		/// </summary>
		private int Route(Func<Card, bool, int> call, Designer.FunctionType functionType, string traceText)
		{
			if (interfaceDisabledReason != null)
			{
				throw new InvalidOperationException("The interface is disabled: " + interfaceDisabledReason.Message, interfaceDisabledReason);
			}
			return SafeInvoke(delegate
			{
				foreach (Card card in cards)
				{
					if (call(card, true) == 0) continue;
					int qty = call(card, false);
					if (traceText != null) Trace.Add(new TraceBoxMessage(traceText, functionType), card.Text);
					return qty;
				}
				return 0;
			});
		}

		/// <summary>
		/// A call as a script writes it, e.g. SetValue("Write", "ls").
		/// </summary>
		private static string TraceText(string caller, params string[] arguments)
		{
			return caller + "(" + string.Join(", ", Array.ConvertAll(arguments, argument => "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")) + ")";
		}

		public int SetValue(string name, string value, bool store, string caller)
		{
			return Route((card, query) => card.SetValue(name, value, query, store), Designer.FunctionType.SetValue, TraceText(caller, name, value ?? string.Empty));
		}

		public int SetEvent(string name, bool store, string caller)
		{
			return Route((card, query) => card.SetEvent(name, query, store), Designer.FunctionType.SetEvent, TraceText(caller, name));
		}

		public int SetStream(string name, double[] value, bool store, string caller)
		{
			return Route((card, query) => card.SetStream(name, value, query, store), Designer.FunctionType.SetValue, null);
		}

		public int SetStream(string name, string[] value, bool store, string caller)
		{
			return Route((card, query) => card.SetStream(name, value, query, store), Designer.FunctionType.SetValue, null);
		}

		public int GetValue(string name, out string value, bool stored, string caller)
		{
			string result = string.Empty;
			int qty = Route((card, query) => card.GetValue(name, out result, query, stored), Designer.FunctionType.GetValue, TraceText(caller, name));
			value = result;
			return qty;
		}

		public int GetValue(string name, out double value, bool stored, string caller)
		{
			double result = -999999999;
			int qty = Route((card, query) => card.GetValue(name, out result, query, stored), Designer.FunctionType.GetValue, TraceText(caller, name));
			value = result;
			return qty;
		}

		public int GetStream(string name, out double[] value, bool stored, string caller)
		{
			double[] result = new double[0];
			int qty = Route((card, query) => card.GetStream(name, out result, query, stored), Designer.FunctionType.GetValue, null);
			value = result;
			return qty;
		}

		public int GetStream(string name, out string[] value, bool stored, string caller)
		{
			string[] result = new string[0];
			int qty = Route((card, query) => card.GetStream(name, out result, query, stored), Designer.FunctionType.GetValue, null);
			value = result;
			return qty;
		}

		public void DisableInterface(Exception reason)
		{
			interfaceDisabledReason = reason;
			Text += " (interface disabled)";
		}

		#endregion

		/// <summary>
		/// A traced call in the main window's trace list; a double click adds it to the script.
		/// </summary>
		private class TracedCall
		{
			public TraceBoxMessage Message;
			public string RootFormTitle;

			public override string ToString()
			{
				return RootFormTitle + ": " + Message.Text;
			}
		}

		private void ShowTraced(TraceBoxMessage message, string rootFormTitle)
		{
			traceList.Items.Add(new TracedCall { Message = message, RootFormTitle = rootFormTitle });
			if (traceList.Items.Count > 200) traceList.Items.RemoveAt(0);
			traceList.TopIndex = traceList.Items.Count - 1;
		}

		#region Invoke

		/// <summary>
		/// Runs the delegate on the form's thread and returns its result; its exception is thrown
		/// again in the caller's thread.
		/// </summary>
		private T SafeInvoke<T>(Func<T> function)
		{
			if (!InvokeRequired) return function();
			T result = default(T);
			ExceptionDispatchInfo error = null;
			Invoke(new VoidDelegate(delegate
			{
				try
				{
					result = function();
				}
				catch (Exception ex)
				{
					error = ExceptionDispatchInfo.Capture(ex);
				}
			}));
			if (error != null) error.Throw();
			return result;
		}

		public void SafeVoidInvoke(VoidDelegate d)
		{
			SafeInvoke(delegate { d(); return true; });
		}

		public string SafeStringInvoke(StringDelegate d)
		{
			return SafeInvoke(() => d());
		}

		public bool SafeBoolInvoke(BoolDelegate d)
		{
			return SafeInvoke(() => d());
		}

		#endregion

		#region Window

		public void LogException(Exception ex)
		{
			Logger.Log(GetType().ToString(), LogLevel.Error, ex);
			Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
			lastErrorLabel.Text = ex.Message;
		}

		/// <summary>
		/// Clears the last error from the status bar.
		/// </summary>
		public void ClearLastError()
		{
			lastErrorLabel.Text = string.Empty;
		}

		/// <summary>
		/// Keeps a text in the current user's registry below the program's key: the last part of
		/// the path names the value, the parts before it the key. Returns whether it worked.
		/// </summary>
		public bool TrySaveToRegistry(string value, params string[] path)
		{
			try
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyName(path)))
				{
					key.SetValue(path[path.Length - 1], value);
				}
				return true;
			}
			catch (Exception ex)
			{
				LogException(ex);
				return false;
			}
		}

		/// <summary>
		/// A text that TrySaveToRegistry kept, or null.
		/// </summary>
		public string TryLoadFromRegistry(params string[] path)
		{
			try
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyName(path)))
				{
					return key == null ? null : key.GetValue(path[path.Length - 1]) as string;
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
				return null;
			}
		}

		private string RegistryKeyName(string[] path)
		{
			return @"Software\LORREVEX\" + Program.GetType().Assembly.GetName().Name + "\\" + string.Join("\\", path, 0, path.Length - 1);
		}

		/// <summary>
		/// The program's screens for the script's UserScreenControls: here the main window as
		/// "MainForm" with its named controls, each name once.
		/// </summary>
		public List<UserScreenControls> GetUserScreenControls()
		{
			List<Control> controls = new List<Control>();
			List<string> names = new List<string>();
			AddNamedControls(this, controls, names);
			return new List<UserScreenControls> { new UserScreenControls("MainForm", this, controls) };
		}

		private static void AddNamedControls(Control parent, List<Control> controls, List<string> names)
		{
			foreach (Control control in parent.Controls)
			{
				if (!string.IsNullOrEmpty(control.Name) && !names.Contains(control.Name))
				{
					names.Add(control.Name);
					controls.Add(control);
				}
				AddNamedControls(control, controls, names);
			}
		}

		/// <summary>
		/// Embeds the window into the given parent window of this program at the given place; with
		/// IntPtr.Zero, or a window that isn't the program's, it stays a window of its own.
		/// </summary>
		public void ShowToolmonitorEmbedded(IntPtr parent, int x, int y, int width, int height, bool border, bool visible)
		{
			Control parentControl = Control.FromHandle(parent);
			if (parentControl == null) return;
			TopLevel = false;
			FormBorderStyle = border ? FormBorderStyle.Sizable : FormBorderStyle.None;
			parentControl.Controls.Add(this);
			Bounds = new Rectangle(x, y, width, height);
			Visible = visible;
		}

		public void HideAllFlotingWindows()
		{
			foreach (Form form in OwnedForms) form.Hide();
		}

		public void ShowNotifyIcon()
		{
			notifyIcon.Visible = true;
		}

		private void ShowSplashScreen(Image logo)
		{
			Form splash = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.CenterScreen, ShowInTaskbar = false, TopMost = true, BackgroundImage = logo, ClientSize = logo.Size };
			Timer timer = new Timer { Interval = 1500 };
			timer.Tick += delegate { timer.Dispose(); splash.Close(); };
			splash.Show();
			timer.Start();
		}

		/// <summary>
		/// Closes the program whatever its flags say, without asking.
		/// </summary>
		public void CloseProgram()
		{
			closeForced = true;
			Close();
		}

		/// <summary>
		/// A program that can't close, or hides on exit, only hides; otherwise the user is asked
		/// unless NoConfirm is set.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (closeForced || e.Cancel) return;
			if (!Program.CanClose || Program.HideOnExit)
			{
				e.Cancel = true;
				if (Program.HideOnExit) Hide();
				return;
			}
			if (!Program.NoConfirm && MessageBox.Show(this, "Do you really want to exit?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Ends the message loop that Program.MainLoop runs.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (Program.KeepWindowPositions) SaveDockContentToFile();
			DeinitializeCards();
			notifyIcon.Dispose();
			base.OnFormClosed(e);
			SetMonoThreadMainForm();
			Application.ExitThread();
		}

		/// <summary>
		/// Mono posts the quit of a message loop that has no main form to its first UI thread, so
		/// a second program's loop would never end; with this form as the loop's main form the
		/// quit reaches this thread. Does nothing on the .NET Framework.
		/// </summary>
		private void SetMonoThreadMainForm()
		{
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
			Type thread = typeof(Application).GetNestedType("MWFThread", flags);
			if (thread == null) return;
			object current = thread.GetProperty("Current", flags).GetValue(null, null);
			ApplicationContext context = (ApplicationContext)thread.GetProperty("Context", flags).GetValue(current, null);
			if (context != null && context.MainForm == null) context.MainForm = this;
		}

		#endregion
	}
}
