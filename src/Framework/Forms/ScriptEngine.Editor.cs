/*
 * Handles the ScriptEngine card's editor menu commands, saves and restores editor state, launches
 * an external debugger, and generates code for user screen controls. Editor commands act on
 * selectedTextEditor. Saving and restoring work on baseTextEditor and on each entry of
 * addProjectTextEditors. OnPresetSave writes the collapsed lines into scriptEngineOptions, and
 * ScriptEngineShown collapses them again by the same list index the first time the card is shown.
 * LaunchDebugger starts the SDK's GUI debugger, drives its dialogs through window lookups and
 * SendKeys, and hands the process to debuggerAliveTimer; the form-closed handler kills the process
 * if it is still running. UpdateUserScreenControlsToProjectCode rebuilds a generated
 * UserScreenControls region in one of the project editors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using QWhale.Editor;
using QWhale.Editor.Completion;
using QWhale.Editor.Dialogs;
using QWhale.Editor.TextSource;
using QWhale.Syntax;
using QWhale.Syntax.Parsers;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Interface;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using Timer=System.Windows.Forms.Timer;

namespace LORREVEX.Framework.Forms
{
  public partial class ScriptEngine : Card
  {
    #region Function keys for copy and paste

    /// <summary>
    /// Each handler in this region passes a key chord and its own menu item to SendWait. Any
    /// exception is logged twice, once as the error and once as its stack trace, and is not
    /// rethrown, so a failing menu command never reaches the UI loop.
    /// </summary>
    void PasteToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        SendWait("^v", pasteToolStripMenuItem);
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void CutToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        SendWait("^x", cutToolStripMenuItem);
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void DeleteToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        SendWait("{DEL}", deleteToolStripMenuItem);
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void SelectAllToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        SendWait("^a", selectAllToolStripMenuItem);
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    #endregion

    public bool HasScript()
    {
      // This is true from the moment activeUserScript is assigned until it is cleared.
      // Deinitialize uses the same null test to decide whether the script must be stopped.
      return activeUserScript != null;
    }

    public void GetPositions(RichTextBox richTextBox, out int position, out int line, out int row)
    {
      position = richTextBox.SelectionStart;
      if (position < 0) position = 0;
      line = richTextBox.GetLineFromCharIndex(position);
      if (line < 0) line = 0;
      var pos = richTextBox.GetFirstCharIndexFromLine(line);
      // If the line's start index can't be found, pos falls back to the caret itself, which makes
      // row 0 rather than negative.
      if (pos < 0) pos = position;
      row = position - pos;
    }

    void SearchToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        if (selectedTextEditor != null)
        {
          selectedTextEditor.DisplaySearchDialog();
        }
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void ReplaceToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        if (selectedTextEditor != null)
        {
          selectedTextEditor.DisplayReplaceDialog();
        }
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    public void OnPresetSave()
    {
      // Collapsed lines are stored as line indexes. ScriptEngineShown reads AddProjectOutlines by
      // position, so its entries must stay in the same order as addProjectTextEditors.
      scriptEngineOptions.BaseOutlines = GetOutlines(baseTextEditor);
      // The list is cleared first so each save rebuilds it, with exactly one entry per project
      // editor.
      scriptEngineOptions.AddProjectOutlines.Clear();
      foreach (var syntaxEdit in addProjectTextEditors)
      {
        var text = GetAddProjectTextEditorText(syntaxEdit);
        // The editor's Tag must hold an int index into AddText. A different type makes the cast
        // throw, and an index out of range makes the indexer throw.
        scriptEngineOptions.AddText[(int)syntaxEdit.Tag] = text;
        scriptEngineOptions.AddProjectOutlines.Add(GetOutlines(syntaxEdit));
        // Clearing Modified marks the text as stored in the options, so later change checks start
        // from this point.
        syntaxEdit.Modified = false;
      }
    }

    public override void Deinitialize()
    {
      try
      {
        // An enabled saveTimer means an autosave is still pending, so it is flushed here before
        // teardown.
        if (saveTimer.Enabled)
        {
          SaveBaseText();
        }

        if (activeUserScript != null)
        {
          // This inner catch logs a failing script Deinitialize and carries on, so TryStopScript
          // still runs.
          try
          {
            activeUserScript.Deinitialize();
          }
          catch (Exception ex)
          {
            Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
          }
          TryStopScript();
        }
        // The debug input history is saved before the dock forms are torn down.
        mainForm.TrySaveToRegistry(debugHistory, "ScriptEngine", "DebugInputComboBox", "History");

        foreach (var dockForm in dockForms)
        {
          dockForm.Deinitialize();
        }
        dockForms.Clear();
      }
      finally
      {
        // base.Deinitialize runs in finally, so the base teardown happens even when a step above
        // throws.
        base.Deinitialize();
      }
    }

    private static int[] GetOutlines(SyntaxEdit syntaxEdit)
    {
      var outlines = new List<int>();
      var lineCount = syntaxEdit.Lines.Count;
      for (var i = 0; i < lineCount; i++)
      {
        if (syntaxEdit.Outlining.IsCollapsed(i))
        {
          outlines.Add(i);
        }
      }
      return outlines.ToArray();
    }

    void SaveTimerTick(object sender, EventArgs e)
    {
      try
      {
        // The timer is stopped before saving, so one edit burst gives one save. If SaveBaseText
        // throws, Modified stays true and the timer stays stopped until it is started again.
        saveTimer.Stop();
        SaveBaseText();
        baseTextEditor.Modified = false;
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    private void SaveBaseText()
    {
      // BaseScriptFileName is a format string: placeholder 0 gets the base directory and
      // placeholder 1 gets AssemblyTitle.
      var fileName = string.Format(BaseScriptFileName, GetBaseDirectoryName(), AssemblyTitle);
      baseTextEditor.SaveFile(fileName);
    }

    void UndoToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        if (selectedTextEditor != null)
        {
          ((IUndo)selectedTextEditor.Source).Undo();
        }
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void RedoToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        if (selectedTextEditor != null)
        {
          selectedTextEditor.Source.Redo();
        }
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void ScriptEngineShown(object sender, EventArgs e)
    {
      // wasShowed makes this setup run only on the first Shown event. Later showings keep the
      // current formatting and outline state.
      if (!wasShowed)
      {
        wasShowed = true;
        RegisterAllAssemblies();
        RegisterNamespace("LORREVEX.Framework.Controls");
      
        // The text is formatted before any collapse, so the outline regions exist when the saved
        // line indexes are applied.
        baseTextEditor.Source.FormatText(true, true);

        foreach (var outlining in scriptEngineOptions.BaseOutlines)
        {
          // CanCollapse skips saved indexes that no longer start a collapsible region, for example
          // after the text changed outside the editor.
          if (baseTextEditor.Outlining.CanCollapse(outlining))
            baseTextEditor.Outlining.Collapse(outlining);
        }

        for (var i = 0; i < addProjectTextEditors.Count; i++)
        {
          var addProjectTextEditor = addProjectTextEditors[i];
          addProjectTextEditor.Source.FormatText(true, true);
          // Editors without a saved outline entry, such as tabs added after the last save, are
          // formatted but left fully expanded.
          if (scriptEngineOptions.AddProjectOutlines.Count > i)
          {
            foreach (var outlining in scriptEngineOptions.AddProjectOutlines[i])
            {
              if (addProjectTextEditor.Outlining.CanCollapse(outlining))
                addProjectTextEditor.Outlining.Collapse(outlining);
            }
          }
        }

        sampleExplorer.OpenTree("Class : UserScript");
      }
    }

    private void RegisterAllAssemblies()
    {
      csParserBaseEditor.RegisterAllAssemblies();
      foreach (var p in addCsParsers)
      {
        p.RegisterAllAssemblies();
      }
    }

    /// <summary>
    /// The namespace is registered with the base parser (only when it exists) and with every
    /// project parser. It is also added to additionalNamespaces.
    /// </summary>
    public void RegisterNamespace(string nspace)
    {
      if (csParserBaseEditor != null)
      {
        csParserBaseEditor.RegisterNamespace(nspace);
      }
      foreach (var cs in addCsParsers)
      {
        cs.RegisterNamespace(nspace);
      }
      additionalNamespaces.Add(nspace);
    }

    void GotoLineToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        if (selectedTextEditor != null)
        {
          selectedTextEditor.DisplayGotoLineDialog();
        }
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void OptionsToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        // The dialog edits a copy of globalSettings, so Cancel leaves the live settings untouched.
        // Only OK copies them back and applies them to the base editor and every project editor.
        var dlg = new DlgSyntaxSettings();
        dlg.SyntaxSettings.Assign(globalSettings);
        dlg.TopMost = true;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          globalSettings.Assign(dlg.SyntaxSettings);
          globalSettings.ApplyToEdit(baseTextEditor);
          foreach (var addProjectTextEditor in addProjectTextEditors)
          {
            globalSettings.ApplyToEdit(addProjectTextEditor);
          }
          
          var sw = new StringWriter();
          globalSettings.SaveStream(sw);
          // The settings are stored as the text written by SaveStream.
          mainForm.TrySaveToRegistry(sw.ToString(), "Toolmonitors\\ScriptEngine\\SyntaxEditor", "Settings");

          var lexStyle = globalSettings.LexStyles.FindLexStyle("Declaration");
          // Teal is the fallback when the settings have no "Declaration" lex style.
          declarationForeColor = lexStyle != null ? lexStyle.ForeColor : Color.Teal;
        }
        dlg.Dispose();
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void CodeSnippetsToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        if (selectedTextEditor != null)
        {
          selectedTextEditor.CodeSnippets();
        }
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    /// <summary>
    /// Looks up the symbol under the caret and opens its online library page. When no type or
    /// member is found, it opens the library's index page instead. Source is formatted first so the
    /// parser's node tree matches the current text. The cast of Lexer to CsParser throws for any
    /// other lexer, and the catch then logs it.
    /// </summary>
    void SyntaxEditorHelpRequested(object sender, HelpEventArgs hlpevent)
    {
      try
      {
        var syntaxEdit = (SyntaxEdit)sender;
        syntaxEdit.Source.FormatText(true, true);
        var parser = (CsParser) syntaxEdit.Lexer;
        var pos = syntaxEdit.Position;
        var lines = syntaxEdit.Lines;
        var line = lines[pos.Y];
        int wordStart, wordEnd;
        // GetWord returns inclusive bounds, hence the length wordEnd - wordStart + 1. The
        // declaration lookup gets X + 1, so it receives the position one character to the right
        // of the caret.
        if (syntaxEdit.Lines.GetWord(pos.Y, pos.X, out wordStart, out wordEnd))
        {
          var word = line.Substring(wordStart, wordEnd - wordStart + 1);
          var node = parser.GetNodeAt(pos);
          if (node != null)
          {
            var obj = parser.CompletionRepository.FindDeclaration(word, node, new Point(pos.X + 1, pos.Y));
            if (obj != null)
            {
              var helpName = string.Empty;
              var type = obj as Type;
              if (type != null)
                helpName = type.FullName;
              else
              {
                var minfo = obj as MemberInfo;
                // A member is looked up by its declaring type plus its name, for example
                // System.String.Format. Anything that is neither a type nor a MemberInfo leaves
                // helpName empty and falls through to the index page.
                if (minfo != null)
                  helpName = minfo.DeclaringType.FullName + "." + minfo.Name;
              }

              if (helpName != string.Empty)
              {
                var helpUrl = string.Format("http://msdn.microsoft.com/en-us/library/{0}.aspx", helpName);
                traceView.AddLogLine(DateTime.Now.ToString("HH:mm:ss.f") + " " + "Request help for: " + helpName);
                Process.Start(helpUrl);
                // The early return skips the fallback below, so only one browser page is opened.
                return;
              }
            }
          }
        }
        traceView.AddLogLine(DateTime.Now.ToString("HH:mm:ss.f") + " " + "Open msdn library");
        Process.Start("http://msdn.microsoft.com/en-us/library");
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void TraceBoxSizeChanged(object sender, EventArgs e)
    {
      try
      {
        // The height is stored in the options each time the trace box is resized.
        scriptEngineOptions.TraceBoxHeight = traceView.Height;
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void LaunchDebuggerToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        mainForm.ClearLastError();
        ConvertOldScripts();
        LaunchDebugger();
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    private static string ProgramFilesx86()
    {
      // An 8-byte IntPtr means a 64-bit process. That process reads the 32-bit program folder
      // variable. A 32-bit process reads the plain one.
      return Environment.GetEnvironmentVariable(8 == IntPtr.Size ? "ProgramFiles(x86)" : "ProgramFiles");
    }

    /// <summary>
    /// Walks the windows under parent (the desktop when parent is IntPtr.Zero) that match
    /// className, starting after child. A null className matches any class. Up to 255 characters of
    /// each caption are matched against pattern. It returns the first match, or IntPtr.Zero once
    /// the enumeration runs out.
    /// </summary>
    private static IntPtr FindWindowByPattern(IntPtr parent, IntPtr child, string className, string pattern)
    {
      while (true)
      {
        child = FindWindowEx(parent, child, className, null);
        if (child != IntPtr.Zero)
        {
          var text = new System.Text.StringBuilder(256);
          GetWindowText(child, text, text.Capacity);
          // The pattern is not anchored unless it starts with ^, so a match anywhere in the
          // caption counts.
          var regex = new System.Text.RegularExpressions.Regex(pattern);
          if (regex.IsMatch(text.ToString())) break;
        }
        else
        {
          child = IntPtr.Zero;
          break;
        }
      }
      return child;
    }

    /// <summary>
    /// Attaches an external GUI debugger to this process by driving its windows with keystrokes.
    /// Each step waits for the expected window and throws if it doesn't appear, so a failure leaves
    /// the started debugger running. Success is only reported once Debugger.IsAttached turns true.
    /// </summary>
    public void LaunchDebugger(string monitor, string[] files)
    {
      if (Debugger.IsAttached)
      {
        MessageBox.Show("A debugger is already attached to the current process.", "Debugger", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return;
      }

      var clrDebugger = ProgramFilesx86() + "\\Microsoft.NET\\SDK\\v2.0\\GuiDebug\\DbgCLR.exe";
      if (!File.Exists(clrDebugger)) throw new Exception(string.Format("Can't find the CLR-Debugger ({0} - Please, install the .Net Framework SDK.)", clrDebugger));

      debuggerProcess = Process.Start(clrDebugger);
      if (debuggerProcess == null) throw new Exception("Can't start the CLR-Debugger");

      // Waits up to 10 s for the main window. Window patterns accept either of two localized
      // captions.
      var debuggerWindow = WaitForWindow("wndclass_desked_gsk", "^(Microsoft CLR-Debugger|Microsoft CLR Debugger)", 10000);
      if (debuggerWindow == IntPtr.Zero) throw new Exception("Can't attach to the CLR-Debugger main window");

      #region Add script file

      foreach (var file in files)
      {
        // Focus must be on the main window before each Ctrl+O, because SendKeys types into
        // whatever window is in the foreground.
        ActivateWindow(debuggerWindow, 1000, 3, "CLR-Debugger main");

        SendKeys.SendWait("^o");
        var openFileWindow = WaitForWindow("bosa_sdm_Mso96", "Datei öffnen|Open File", 3000);
        if (openFileWindow == IntPtr.Zero) throw new Exception("Can't attach to the CLR-Debugger open file window");
        ActivateWindow(openFileWindow, 1000, 3, "open file");

        // SendKeys reads + ^ % ~ ( ) { } [ ] as commands, so each is sent in braces.
        SendKeys.SendWait(System.Text.RegularExpressions.Regex.Replace(file, @"[+^%~(){}[\]]", "{$0}"));
        SendKeys.SendWait("{Enter}");
      }

      #endregion

      #region get procs

      ActivateWindow(debuggerWindow, 1000, 3, "CLR-Debugger main");
      // A snapshot of the processes is taken here. The snapshot is retaken whenever an option
      // below is toggled, so the list used for counting matches the moment the dialog's list
      // changed.
      var procs = Process.GetProcesses();

      SendKeys.SendWait("^%(p)");
      var procWindow = WaitForWindow(null, "An den Prozess anhängen|Attach to Process", 3000);
      if (procWindow == IntPtr.Zero) throw new Exception("Can't attach to the CLR-Debugger open process window");

      ActivateWindow(procWindow, 1000, 3, "open process");

      // The & in each caption pattern marks the letter that the Alt chord sent below uses to
      // toggle that option.
      var button = FindWindowByPattern(procWindow, IntPtr.Zero, "Button", @"Prozesse aller Ben&utzer anzeigen|Show processes from all &users"); // Button
      if (button == IntPtr.Zero) throw new Exception("Can't setup process list in the CLR-Debugger open process window");
      var buttonCheckState = SendMessage(button, 0xF0, IntPtr.Zero, IntPtr.Zero);
      // When the reply is zero, the option is toggled with its Alt shortcut. A non-zero reply
      // leaves it as it is.
      if ((int)buttonCheckState == 0)
      {
        procs = Process.GetProcesses();
        SendKeys.SendWait("%(u)");
      }

      button = FindWindowByPattern(procWindow, IntPtr.Zero, "Button", "&Prozesse in allen Sitzungen anzeigen|Show processes in all sessio&ns"); // Button
      if (button == IntPtr.Zero) throw new Exception("Can't setup process list in the CLR-Debugger open process window");
      buttonCheckState = SendMessage(button, 0xF0, IntPtr.Zero, IntPtr.Zero);
      if ((int)buttonCheckState == 0)
      {
        procs = Process.GetProcesses();
        SendKeys.SendWait("%(p)");
        SendKeys.SendWait("%(n)");
      }
      SendKeys.SendWait("%(v)");

      // The list is ordered by ProcessComparer. SortedList.Add throws if the comparer reports two
      // processes as equal.
      var procIds = new SortedList<Process, Process>(new ProcessComparer());
      foreach (var p in procs)
      {
        // Processes with an Id of zero or below, and the debugger process itself, are left out of
        // the count.
        if (p.Id <= 0) continue;
        if (p.Id == debuggerProcess.Id) continue;
        procIds.Add(p, p);
      }

      var sb = new StringBuilder();
      // One {DOWN} is sent for each process that sorts before this one. For example, if three
      // processes sort before it, three {DOWN} presses are sent. The right row is selected only if
      // the dialog lists its processes in the same order as ProcessComparer.
      foreach (var p in procIds)
      {
        if (p.Value.Id == Process.GetCurrentProcess().Id) break;
        sb.Append("{DOWN}");
      }
      SendKeys.SendWait(sb.ToString());
      SendKeys.SendWait("{Enter}");

      var start = Environment.TickCount;
      // Polls every 10 ms for up to 5 s for the attach to take effect.
      while (!Debugger.IsAttached && Environment.TickCount - start < 5000)
        System.Threading.Thread.Sleep(10);
      if (!Debugger.IsAttached) throw new Exception("Can't attach to CLR-Debugger");

      #endregion

      // From here on, debuggerAliveTimer watches the debugger process.
      debuggerAliveTimer.Start();
    }

    /// <summary>
    /// Makes up to loops attempts to bring the window to the foreground, waiting up to timeout ms
    /// each time. For example, 3 attempts of 1000 ms give about 3 s before the exception naming the
    /// window is thrown.
    /// </summary>
    private static void ActivateWindow(System.IntPtr debuggerWindow, int timeout, int loops, string name)
    {
      for (var retry = 0; retry < loops; retry++)
      {
        SetForegroundWindow(debuggerWindow);
        SetActiveWindow(debuggerWindow);
        var start = Environment.TickCount;
        while (debuggerWindow != GetForegroundWindow() && Environment.TickCount - start < timeout)
          System.Threading.Thread.Sleep(10);
        if (debuggerWindow == GetForegroundWindow()) return;
      }
      throw new Exception("Can't activate " + name + " window");
    }

    /// <summary>
    /// Polls the top-level windows every 10 ms until one matches or timeout ms have passed. It
    /// returns IntPtr.Zero on timeout, and callers turn that into an exception.
    /// </summary>
    private static IntPtr WaitForWindow(string className, string pattern, int timeout)
    {
      IntPtr window = IntPtr.Zero;
      var start = Environment.TickCount;
      while (window == IntPtr.Zero && Environment.TickCount - start < timeout)
      {
        window = FindWindowByPattern(IntPtr.Zero, IntPtr.Zero, className, pattern);
        if (window == IntPtr.Zero) System.Threading.Thread.Sleep(10);
      }
      return window;
    }

    void DebuggerAliveTimerTick(object sender, EventArgs e)
    {
      try
      {
        if (debuggerProcess == null)
        {
          debuggerAliveTimer.Stop();
          return;
        }

        // The debugger has exited: the timer stops and the reference is dropped. A debugger still
        // running but no longer attached is killed instead.
        if (debuggerProcess.HasExited)
        {
          debuggerAliveTimer.Stop();
          debuggerProcess = null;
        }
        else if (!Debugger.IsAttached)
        {
          debuggerProcess.Kill();
          debuggerProcess = null;
          debuggerAliveTimer.Stop();
        }
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    void ScriptEngineFormClosed(object sender, FormClosedEventArgs e)
    {
      try
      {
        // Kills a debugger that is still running, so it does not outlive the form.
        if (debuggerProcess != null)
        {
          if (!debuggerProcess.HasExited)
          {
            debuggerProcess.Kill();
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    /// <summary>
    /// Finds or creates the project editor for the generated UserScreenControls region and removes
    /// an existing region. It then builds new region text from mainForm's user screens, inserts it
    /// and collapses it. Regenerating overwrites any manual edits inside the region.
    /// </summary>
    public void UpdateUserScreenControlsToProjectCode()
    {
      SyntaxEdit destTextEditor = null;
      var regionFound = false;
      for (var i = 0; i < addProjectTextEditors.Count; i++)
      {
        destTextEditor = addProjectTextEditors[i];
        // The selection is reset so that Find starts from the top of each editor.
        destTextEditor.Selection.SelectionStart = 0;
        destTextEditor.Selection.SelectionLength = 0;
        if (destTextEditor.Find("#region UserScreenControls", SearchOptions.EntireScope | SearchOptions.SearchHiddenText | SearchOptions.SilentSearch))
        {
          var start = destTextEditor.Selection.SelectionStart;
          if (destTextEditor.Find("#endregion UserScreenControls", SearchOptions.SearchHiddenText | SearchOptions.SilentSearch))
          {
            var end = destTextEditor.Selection.SelectionStart;
            destTextEditor.Selection.SelectionStart = start;
            // The selection runs from the start of the opening marker to the end of the closing
            // marker. For example, start 100 and end 400 with the 29-character closing marker give
            // length 329.
            destTextEditor.Selection.SelectionLength = end - start + "#endregion UserScreenControls".Length;
            destTextEditor.Selection.Delete();
            regionFound = true;
            break;
          }
        }
      }

      // With no region found, the tab titled "UserScreenControls" is used. If there is no such
      // tab, one is created, and AddTabs and AddText each get a matching entry so the option lists
      // stay aligned with the tabs.
      if (!regionFound)
      {
        var userScreenControlsFound = false;
        for (var i = 0; i < addProjectTextEditors.Count; i++)
        {
          if (addProjecTitels[i] == "UserScreenControls")
          {
            destTextEditor = addProjectTextEditors[i];
            userScreenControlsFound = true;
            break;
          }
        }

        if (!userScreenControlsFound)
        {
          destTextEditor = (SyntaxEdit)AddProjectTab("UserScreenControls").Tag;
          scriptEngineOptions.AddTabs.Add("UserScreenControls");
          scriptEngineOptions.AddText.Add(string.Empty);
        }
      }

      ConvertOldScript(destTextEditor, false);

      var userScreenControlsList = mainForm.GetUserScreenControls();
      var b = new StringBuilder();
      b.AppendLine("   #region UserScreenControls");
      b.AppendLine();
      b.AppendLine("   //");
      b.AppendLine("   // Start off auto generated code - do not modify");
      b.AppendLine("   // (Modification will be lost, after user screen changes.)");
      b.AppendLine("   //");
      b.AppendLine();
      foreach(var userScreenControls in userScreenControlsList)
      {
        // Names are converted with MakeNameCSharpConform so they can be used as C# identifiers.
        // The screen named "MainForm" gets a Form field, and every other screen gets a UserScreen
        // field.
        var userScreenName = StringTools.MakeNameCSharpConform(userScreenControls.UserScreenName);
        b.AppendLine("   public class " + userScreenName);
        b.AppendLine("   {");
        if (userScreenName == "MainForm")
        {
          b.AppendLine("      public Form Form;");
        }
        else
        {
          b.AppendLine("      public LORREVEX.Framework.Forms.UserScreen Form;");
        }
        b.AppendLine();
        foreach (Control c in userScreenControls.Controls)
        {
          var controlName = StringTools.MakeNameCSharpConform(c.Name);
          b.AppendLine("      public " + c.GetType().FullName + " " + controlName + ";");
        }
        b.AppendLine();
        // The generated constructor takes the project's script type, and each field is filled
        // through script.GetUserScreenControl. The lookup passes the raw screen name but the
        // converted control name.
        b.AppendLine("      public " + userScreenName + "(" + mainForm.Program.ScriptType.Name + " script)");
        b.AppendLine("      {");
        if (userScreenName == "MainForm")
        {
          b.AppendLine("         Form = (Form)script.GetUserScreenControl(\"" + userScreenControls.UserScreenName + "\", \"Form\");");
        }
        else
        {
          b.AppendLine("         Form = (LORREVEX.Framework.Forms.UserScreen)script.GetUserScreenControl(\"" + userScreenControls.UserScreenName + "\", \"Form\");");
        }
        foreach (Control c in userScreenControls.Controls)
        {
          var controlName = StringTools.MakeNameCSharpConform(c.Name);
          b.AppendLine("         " + controlName + " = (" + c.GetType().FullName + ")script.GetUserScreenControl(\"" + userScreenControls.UserScreenName + "\", \"" + controlName + "\");");
        }
        b.AppendLine("      }");
        b.AppendLine("   }");
        b.AppendLine();
      }
      // The generated partial UserScript gets one field per screen. Its
      // InitializeUserScreenControls override creates each screen class with the script itself.
      b.AppendLine("   public partial class UserScript : " + mainForm.Program.ScriptType.Name);
      b.AppendLine("   {");
      foreach (var userScreenControls in userScreenControlsList)
      {
        var userScreenName = StringTools.MakeNameCSharpConform(userScreenControls.UserScreenName);
        b.AppendLine("      protected " + userScreenName + " " + userScreenName + ";");
      }
      b.AppendLine();
      b.AppendLine("      public override void InitializeUserScreenControls()");
      b.AppendLine("      {");
      foreach (var userScreenControls in userScreenControlsList)
      {
        var userScreenName = StringTools.MakeNameCSharpConform(userScreenControls.UserScreenName);
        b.AppendLine("         " + userScreenName + " = new " + userScreenName + "(this);");
      }
      b.AppendLine("      }");
      b.AppendLine("   }");
      b.AppendLine();
      b.AppendLine("   //");
      b.AppendLine("   // End off auto generated code - do not modify");
      b.AppendLine("   //");
      b.AppendLine();
      b.Append("   #endregion UserScreenControls");

      #region EOF
      // Without an existing region, the block is placed after the opening brace of the first
      // "namespace LORREVEX", padded by blank lines. Otherwise it goes where the old region was
      // removed.
      if (!regionFound)
      {
        destTextEditor.Find("namespace LORREVEX", SearchOptions.EntireScope | SearchOptions.SearchHiddenText | SearchOptions.SilentSearch);
        destTextEditor.Find("{", SearchOptions.SearchHiddenText | SearchOptions.SilentSearch);
        destTextEditor.Selection.SelectionLength = 0;
        destTextEditor.InsertBlock(Environment.NewLine);
        destTextEditor.InsertBlock(Environment.NewLine);
      }
      // regionLine is the line where the inserted block starts, so its region is collapsed after
      // formatting.
      destTextEditor.Position = new Point(0, destTextEditor.Position.Y);
      var regionLine = destTextEditor.Position.Y;

      // The block is inserted at the start of the caret's line. Formatting afterwards re-indents
      // it and builds the outline region that is collapsed at regionLine.
      destTextEditor.InsertBlock(b.ToString());
      destTextEditor.Source.FormatText(true, true);
      if (!regionFound)
      {
        // An extra blank line follows a newly placed block, matching the two blank lines inserted
        // before it.
        destTextEditor.InsertBlock(Environment.NewLine);
      }
      if (destTextEditor.Outlining.CanCollapse(regionLine))
      {
        destTextEditor.Outlining.Collapse(regionLine);
      }
      #endregion
    }

    void AddUserScreenControlsToolStripMenuItemClick(object sender, EventArgs e)
    {
      try
      {
        UpdateUserScreenControlsToProjectCode();
      }
      catch (Exception ex)
      {
        Logger.Log(GetType().ToString(), LogLevel.Error, ex);
        Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
      }
    }

    private string GetBaseTextEditorText()
    {
      return GetSyntaxEditorTextSafe(baseTextEditor);
    }

    private string GetSyntaxEditorTextSafe(SyntaxEdit syntaxEdit)
    {
      // A null Text is returned as an empty string, so callers can use the result without a null
      // check.
      return syntaxEdit.Text ?? string.Empty;
    }
  }
}
