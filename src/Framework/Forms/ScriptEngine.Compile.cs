using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using LORREVEX.Framework.Logging;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Properties;
using LORREVEX.Framework.Tools;
using LORREVEX.Framework.WinFormsUI.Docking;
using QWhale.Editor;
using QWhale.Editor.TextSource;
using QWhale.Syntax.Parsers;
using Timer = System.Windows.Forms.Timer;

namespace LORREVEX.Framework.Forms
{
   /// <summary>
   /// The script card: a C# editor for the base script and added tabs, which together make the
   /// class LORREVEX.UserScript on the program's script type. The compiled script is reached by
   /// name through the card's virtual interface.
   /// </summary>
   public partial class ScriptEngine
   {
      /// <summary>
      /// {0} is the base directory, {1} the program's title.
      /// </summary>
      private static readonly string BaseScriptFileName = "{0}" + Path.DirectorySeparatorChar + "{1}.BaseScript.cs";

      private readonly MainForm mainForm;
      private readonly ScriptEngineOptions scriptEngineOptions;
      private Script activeUserScript;
      private readonly SyntaxEdit baseTextEditor;
      private SyntaxEdit selectedTextEditor;
      private readonly List<SyntaxEdit> addProjectTextEditors = new List<SyntaxEdit>();
      private readonly List<string> addProjecTitels = new List<string>();
      private readonly CsParser csParserBaseEditor = new CsParser();
      private readonly List<CsParser> addCsParsers = new List<CsParser>();
      private readonly List<string> additionalNamespaces = new List<string>();
      private readonly List<DockForm> dockForms = new List<DockForm>();
      private readonly SyntaxSettings globalSettings = new SyntaxSettings();
      private Color declarationForeColor = Color.Teal;
      private string debugHistory = string.Empty;
      private bool wasShowed;
      private Process debuggerProcess;
      private readonly Timer saveTimer = new Timer { Interval = 2000 };
      private readonly Timer debuggerAliveTimer = new Timer { Interval = 1000 };
      private readonly DockPanel dockPanel = new DockPanel { Dock = DockStyle.Fill };
      private readonly TraceBox traceView = new TraceBox { Dock = DockStyle.Bottom };
      private readonly SampleExplorer sampleExplorer = new SampleExplorer { Dock = DockStyle.Left, Width = 180 };
      private readonly ToolStripMenuItem undoToolStripMenuItem = new ToolStripMenuItem("&Undo") { ShortcutKeys = Keys.Control | Keys.Z };
      private readonly ToolStripMenuItem redoToolStripMenuItem = new ToolStripMenuItem("&Redo") { ShortcutKeys = Keys.Control | Keys.Y };
      private readonly ToolStripMenuItem cutToolStripMenuItem = new ToolStripMenuItem("Cu&t") { ShortcutKeys = Keys.Control | Keys.X };
      private readonly ToolStripMenuItem copyToolStripMenuItem = new ToolStripMenuItem("&Copy") { ShortcutKeys = Keys.Control | Keys.C };
      private readonly ToolStripMenuItem pasteToolStripMenuItem = new ToolStripMenuItem("&Paste") { ShortcutKeys = Keys.Control | Keys.V };
      private readonly ToolStripMenuItem deleteToolStripMenuItem = new ToolStripMenuItem("&Delete");
      private readonly ToolStripMenuItem selectAllToolStripMenuItem = new ToolStripMenuItem("Select &all") { ShortcutKeys = Keys.Control | Keys.A };

      public ScriptEngine(MainForm mainForm, Logger logger, Trace trace, ScriptEngineOptions scriptEngineOptions)
         : base(logger, trace, "ScriptEngine", scriptEngineOptions)
      {
         this.mainForm = mainForm;
         this.scriptEngineOptions = scriptEngineOptions;
         ClientSize = new Size(640, 480);

         string settings = mainForm.TryLoadFromRegistry("Toolmonitors\\ScriptEngine\\SyntaxEditor", "Settings");
         if (settings != null) globalSettings.LoadStream(new StringReader(settings));
         var declaration = globalSettings.LexStyles.FindLexStyle("Declaration");
         if (declaration != null) declarationForeColor = declaration.ForeColor;
         sampleExplorer.ForeColor = declarationForeColor;

         baseTextEditor = NewEditor(csParserBaseEditor);
         string baseScriptFile = string.Format(BaseScriptFileName, GetBaseDirectoryName(), AssemblyTitle);
         baseTextEditor.Text = File.Exists(baseScriptFile) ? File.ReadAllText(baseScriptFile) : ScriptText(string.Empty);
         baseTextEditor.Modified = false;
         baseTextEditor.TextChanged += delegate { saveTimer.Stop(); saveTimer.Start(); };
         DockForm baseForm = new DockForm { Text = "Script" };
         baseForm.Controls.Add(baseTextEditor);
         dockForms.Add(baseForm);
         dockPanel.Add(baseForm);
         for (int i = 0; i < scriptEngineOptions.AddTabs.Count; i++)
         {
            ((SyntaxEdit)AddProjectTab(scriptEngineOptions.AddTabs[i]).Tag).Text = scriptEngineOptions.AddText[i];
         }
         dockPanel.SelectedIndex = 0;
         selectedTextEditor = baseTextEditor;

         MenuStrip menu = new MenuStrip();
         ToolStripMenuItem scriptMenu = new ToolStripMenuItem("&Script");
         scriptMenu.DropDownItems.Add("&Compile", null, CompileToolStripMenuItemClick);
         scriptMenu.DropDownItems.Add("&Launch debugger", null, LaunchDebuggerToolStripMenuItemClick);
         scriptMenu.DropDownItems.Add("Add &user screen controls", null, AddUserScreenControlsToolStripMenuItemClick);
         ToolStripMenuItem editMenu = new ToolStripMenuItem("&Edit");
         editMenu.DropDownItems.AddRange(new ToolStripItem[] { undoToolStripMenuItem, redoToolStripMenuItem, new ToolStripSeparator(), cutToolStripMenuItem, copyToolStripMenuItem, pasteToolStripMenuItem, deleteToolStripMenuItem, selectAllToolStripMenuItem, new ToolStripSeparator() });
         editMenu.DropDownItems.Add("&Search...", null, SearchToolStripMenuItemClick).Name = "searchToolStripMenuItem";
         editMenu.DropDownItems.Add("R&eplace...", null, ReplaceToolStripMenuItemClick).Name = "replaceToolStripMenuItem";
         editMenu.DropDownItems.Add("&Go to line...", null, GotoLineToolStripMenuItemClick).Name = "gotoLineToolStripMenuItem";
         editMenu.DropDownItems.Add("Code s&nippets...", null, CodeSnippetsToolStripMenuItemClick).Name = "codeSnippetsToolStripMenuItem";
         ToolStripMenuItem optionsMenu = new ToolStripMenuItem("&Options");
         optionsMenu.DropDownItems.Add("&Syntax settings...", null, OptionsToolStripMenuItemClick).Name = "optionsToolStripMenuItem";
         menu.Items.AddRange(new ToolStripItem[] { scriptMenu, editMenu, optionsMenu });
         undoToolStripMenuItem.Click += UndoToolStripMenuItemClick;
         redoToolStripMenuItem.Click += RedoToolStripMenuItemClick;
         cutToolStripMenuItem.Click += CutToolStripMenuItemClick;
         copyToolStripMenuItem.Click += CopyToolStripMenuItemClick;
         pasteToolStripMenuItem.Click += PasteToolStripMenuItemClick;
         deleteToolStripMenuItem.Click += DeleteToolStripMenuItemClick;
         selectAllToolStripMenuItem.Click += SelectAllToolStripMenuItemClick;

         traceView.Height = scriptEngineOptions.TraceBoxHeight;
         traceView.SizeChanged += TraceBoxSizeChanged;
         Controls.Add(dockPanel);
         Controls.Add(new Splitter { Dock = DockStyle.Bottom });
         Controls.Add(traceView);
         Controls.Add(new Splitter { Dock = DockStyle.Left });
         Controls.Add(sampleExplorer);
         Controls.Add(menu);
         MainMenuStrip = menu;

         saveTimer.Tick += SaveTimerTick;
         debuggerAliveTimer.Tick += DebuggerAliveTimerTick;
         Shown += ScriptEngineShown;
         FormClosed += ScriptEngineFormClosed;
         dockPanel.SelectedIndexChanged += delegate
         {
            if (dockPanel.SelectedTab != null && dockPanel.SelectedTab.Controls.Count > 0) selectedTextEditor = (SyntaxEdit)dockPanel.SelectedTab.Controls[0].Controls[0];
         };
      }

      /// <summary>
      /// The device the script works on, as the caller sets it.
      /// </summary>
      public string ActualDevice { get; set; } = string.Empty;

      /// <summary>
      /// The title of the program's assembly.
      /// </summary>
      private string AssemblyTitle
      {
         get
         {
            Assembly assembly = mainForm.Program.GetType().Assembly;
            var title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute));
            return title != null ? title.Title : assembly.GetName().Name;
         }
      }

      private string GetBaseDirectoryName()
      {
         return mainForm.Program.DataPath;
      }

      private SyntaxEdit NewEditor(CsParser parser)
      {
         var editor = new SyntaxEdit { Dock = DockStyle.Fill, Lexer = parser };
         globalSettings.ApplyToEdit(editor);
         editor.HelpRequested += SyntaxEditorHelpRequested;
         editor.Enter += delegate { selectedTextEditor = editor; };
         return editor;
      }

      /// <summary>
      /// A tab for more script code; its editor is the Tag of the returned form, and the editor's
      /// Tag is its index in AddTabs and AddText.
      /// </summary>
      private DockForm AddProjectTab(string title)
      {
         var parser = new CsParser();
         foreach (string nspace in additionalNamespaces) parser.RegisterNamespace(nspace);
         if (wasShowed) parser.RegisterAllAssemblies();
         SyntaxEdit editor = NewEditor(parser);
         editor.Tag = addProjectTextEditors.Count;
         var form = new DockForm { Text = title, Tag = editor };
         form.Controls.Add(editor);
         addProjectTextEditors.Add(editor);
         addProjecTitels.Add(title);
         addCsParsers.Add(parser);
         dockForms.Add(form);
         dockPanel.Add(form);
         return form;
      }

      private string GetAddProjectTextEditorText(SyntaxEdit syntaxEdit)
      {
         return GetSyntaxEditorTextSafe(syntaxEdit);
      }

      private string ScriptText(string classBody)
      {
         Type scriptType = mainForm.Program.ScriptType;
         return string.Format(Resources.ScriptTemplate, scriptType.Namespace, scriptType.Name, classBody);
      }

      /// <summary>
      /// Brings a script to the form the engine works with: in namespace LORREVEX, a partial
      /// class UserScript. An empty script gets the whole form; code outside the namespace is put
      /// into it. Unless silent, a change is noted in the trace box.
      /// </summary>
      private void ConvertOldScript(SyntaxEdit syntaxEdit, bool silent)
      {
         string text = GetSyntaxEditorTextSafe(syntaxEdit);
         string converted = text;
         if (text.Trim().Length == 0)
         {
            converted = ScriptText(string.Empty);
         }
         else if (!text.Contains("namespace LORREVEX"))
         {
            converted = "namespace LORREVEX" + Environment.NewLine + "{" + Environment.NewLine + text + Environment.NewLine + "}" + Environment.NewLine;
         }
         if (!converted.Contains("partial class UserScript")) converted = converted.Replace("class UserScript", "partial class UserScript");
         if (converted == text) return;
         syntaxEdit.Text = converted;
         if (!silent) traceView.AddLogLine(DateTime.Now.ToString("HH:mm:ss.f") + " Script converted to the current form");
      }

      private void ConvertOldScripts()
      {
         ConvertOldScript(baseTextEditor, true);
         foreach (SyntaxEdit editor in addProjectTextEditors) ConvertOldScript(editor, true);
      }

      public bool CreateScript(bool showErrors, bool debugInformation, bool fromFiles)
      {
         bool noScript;
         return CreateScript(showErrors, debugInformation, fromFiles, out noScript);
      }

      /// <summary>
      /// Compiles the base script and every tab together into LORREVEX.UserScript, with the
      /// program's own assemblies as references, and makes it the active script. From files, the
      /// scripts are compiled as LaunchDebugger wrote them, so that a debugger finds them. Compile
      /// errors go to the trace box where showErrors is set. noScript tells that there was no code.
      /// </summary>
      public bool CreateScript(bool showErrors, bool debugInformation, bool fromFiles, out bool noScript)
      {
         TryStopScript();
         activeUserScript = null;
         var sources = new List<string> { GetBaseTextEditorText() };
         foreach (SyntaxEdit editor in addProjectTextEditors) sources.Add(GetAddProjectTextEditorText(editor));
         noScript = sources.TrueForAll(source => source.Trim().Length == 0);
         if (noScript) return false;

         var parameters = new CompilerParameters { GenerateInMemory = !debugInformation, IncludeDebugInformation = debugInformation };
         foreach (string reference in ScriptReferences()) parameters.ReferencedAssemblies.Add(reference);
         CompilerResults results;
         using (CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp"))
         {
            results = fromFiles ? provider.CompileAssemblyFromFile(parameters, ScriptFiles()) : provider.CompileAssemblyFromSource(parameters, sources.ToArray());
         }
         bool hasErrors = false;
         foreach (CompilerError error in results.Errors)
         {
            if (error.IsWarning) continue;
            hasErrors = true;
            if (showErrors) traceView.AddLogLine(string.Format("{0:HH:mm:ss.f} Error {1} ({2},{3}): {4}", DateTime.Now, error.ErrorNumber, error.Line, error.Column, error.ErrorText));
         }
         if (hasErrors) return false;

         var script = (Script)results.CompiledAssembly.CreateInstance("LORREVEX.UserScript");
         script.Initialize(mainForm, this);
         script.InitializeUserScreenControls();
         activeUserScript = script;
         sampleExplorer.Fill(script.GetType());
         if (showErrors) traceView.AddLogLine(DateTime.Now.ToString("HH:mm:ss.f") + " Script compiled");
         return true;
      }

      private List<string> ScriptReferences()
      {
         var references = new List<string>();
         foreach (Assembly assembly in new[] { mainForm.Program.GetType().Assembly, typeof(ScriptEngine).Assembly })
         {
            if (!references.Contains(assembly.Location)) references.Add(assembly.Location);
            foreach (AssemblyName name in assembly.GetReferencedAssemblies())
            {
               if (name.Name == "mscorlib") continue;
               string location = Assembly.Load(name).Location;
               if (!references.Contains(location)) references.Add(location);
            }
         }
         return references;
      }

      /// <summary>
      /// Writes the base script and every tab to files beside the base script's file.
      /// </summary>
      private string[] ScriptFiles()
      {
         var files = new List<string> { string.Format(BaseScriptFileName, GetBaseDirectoryName(), AssemblyTitle) };
         File.WriteAllText(files[0], GetBaseTextEditorText());
         for (int i = 0; i < addProjectTextEditors.Count; i++)
         {
            files.Add(Path.Combine(GetBaseDirectoryName(), AssemblyTitle + "." + StringTools.MakeNameCSharpConform(addProjecTitels[i]) + ".cs"));
            File.WriteAllText(files[i + 1], GetAddProjectTextEditorText(addProjectTextEditors[i]));
         }
         return files.ToArray();
      }

      /// <summary>
      /// Runs the script method named by the attribute: with no argument, or, for ByRef, with
      /// the value passed by reference, whose result is then what the method left in it. The
      /// result is converted to the type asked for.
      /// </summary>
      private object ExecuteUserScript(string methodName, Type returnType, bool query, ref int qty, object value, bool async, bool byRef)
      {
         return ExecuteUserScript(methodName, byRef ? value : null, returnType, query, ref qty, value, async, byRef);
      }

      /// <summary>
      /// Runs the script method named methodName, with the argument where one is given and the
      /// method takes it, else without. Async starts it on a thread of its own and returns at
      /// once. Returns defaultValue where there is no result; a method that isn't there leaves
      /// qty as it is.
      /// </summary>
      private object ExecuteUserScript(string methodName, object argument, Type returnType, bool query, ref int qty, object defaultValue, bool async, bool byRef)
      {
         if (activeUserScript == null) return defaultValue;
         MethodInfo method = argument == null ? null : activeUserScript.GetType().GetMethod(methodName, new[] { byRef ? argument.GetType().MakeByRefType() : argument.GetType() });
         if (method == null)
         {
            argument = null;
            method = activeUserScript.GetType().GetMethod(methodName, Type.EmptyTypes);
         }
         if (method == null) return defaultValue;
         qty += 1;
         if (query) return defaultValue;

         object[] arguments = argument == null ? new object[0] : new[] { argument };
         if (async)
         {
            activeUserScript.Start(methodName, method, arguments, DebugException);
            return defaultValue;
         }
         object result;
         try
         {
            result = method.Invoke(activeUserScript, arguments);
         }
         catch (Exception exc)
         {
            DebugException(exc);
            throw;
         }
         if (byRef) result = arguments[0];
         if (result == null || returnType == null) return defaultValue;
         return returnType.IsInstanceOfType(result) ? result : Convert.ChangeType(result, returnType);
      }

      /// <summary>
      /// Writes an exception of the script, without the reflection wrapper, to the trace box.
      /// </summary>
      private void DebugException(Exception exc)
      {
         Exception inner = exc is TargetInvocationException && exc.InnerException != null ? exc.InnerException : exc;
         traceView.AddLogLine(DateTime.Now.ToString("HH:mm:ss.f") + " Exception: " + inner.Message);
      }

      internal void AddDebugLine(string text)
      {
         traceView.AddLogLine(DateTime.Now.ToString("HH:mm:ss.f") + " " + text);
      }

      /// <summary>
      /// Ends the script methods that run on threads of their own.
      /// </summary>
      private void TryStopScript()
      {
         try
         {
            if (activeUserScript != null) activeUserScript.Stop();
         }
         catch (Exception ex)
         {
            Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
         }
      }

      /// <summary>
      /// Writes the scripts to files, compiles them from there with debug information and hands
      /// them to the CLR debugger.
      /// </summary>
      private void LaunchDebugger()
      {
         CreateScript(true, true, true);
         LaunchDebugger(AssemblyTitle, ScriptFiles());
      }

      void CompileToolStripMenuItemClick(object sender, EventArgs e)
      {
         try
         {
            ConvertOldScripts();
            CreateScript(true, false, false);
         }
         catch (Exception ex)
         {
            Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
         }
      }

      /// <summary>
      /// Orders processes as the debugger's attach dialog lists them: by name, then by id.
      /// </summary>
      private class ProcessComparer : IComparer<Process>
      {
         public int Compare(Process x, Process y)
         {
            int byName = string.Compare(x.ProcessName, y.ProcessName, StringComparison.OrdinalIgnoreCase);
            return byName != 0 ? byName : x.Id.CompareTo(y.Id);
         }
      }

      [DllImport("user32.dll", CharSet = CharSet.Auto)]
      private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

      [DllImport("user32.dll", CharSet = CharSet.Auto)]
      private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

      [DllImport("user32.dll", CharSet = CharSet.Auto)]
      private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

      [DllImport("user32.dll")]
      [return: MarshalAs(UnmanagedType.Bool)]
      private static extern bool SetForegroundWindow(IntPtr hWnd);

      [DllImport("user32.dll")]
      private static extern IntPtr SetActiveWindow(IntPtr hWnd);

      [DllImport("user32.dll")]
      private static extern IntPtr GetForegroundWindow();
   }

   /// <summary>
   /// The compiled script's own members under "Class : UserScript".
   /// </summary>
   public class SampleExplorer : TreeView
   {
      public void Fill(Type scriptType)
      {
         Nodes.Clear();
         TreeNode classNode = Nodes.Add("Class : UserScript");
         foreach (MemberInfo member in scriptType.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
         {
            if (member is MethodInfo && ((MethodInfo)member).IsSpecialName) continue;
            classNode.Nodes.Add(member.MemberType + " : " + member.Name);
         }
      }

      /// <summary>
      /// Opens the node with that text, where there is one.
      /// </summary>
      public void OpenTree(string text)
      {
         foreach (TreeNode node in Nodes)
         {
            if (node.Text != text) continue;
            node.Expand();
            SelectedNode = node;
         }
      }
   }
}
