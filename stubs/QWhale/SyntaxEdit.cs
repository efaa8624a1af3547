// Stand-in for the QWhale syntax editor, a commercial product that no package registry serves:
// the members the script engine calls, doing plain editing on a Windows Forms text box (find,
// insert, selection, lines, outlining state, undo and redo, saving). No colouring, no folding
// on screen, no code completion.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using QWhale.Editor.Dialogs;
using QWhale.Editor.TextSource;
using QWhale.Syntax;

namespace QWhale.Editor
{
    [Flags]
    public enum SearchOptions
    {
        None = 0,
        /// <summary>Searches the whole text, going on from the start once the end is reached.</summary>
        EntireScope = 1,
        /// <summary>Nothing is hidden here, so all text is searched anyway.</summary>
        SearchHiddenText = 2,
        /// <summary>No message when nothing is found; this editor never shows one.</summary>
        SilentSearch = 4
    }

    public class SyntaxEdit : TextBox
    {
        private readonly Stack<string> undo = new Stack<string>();
        private readonly Stack<string> redo = new Stack<string>();
        private string lastText = string.Empty;
        private bool restoring;

        public SyntaxEdit()
        {
            Multiline = true;
            WordWrap = false;
            AcceptsTab = true;
            // The selection stays in view while a dialog has the focus, e.g. a found text. (Mono's
            // text box also fails to hide a selection of text that has been replaced.)
            HideSelection = false;
            ScrollBars = ScrollBars.Both;
            Font = new Font(FontFamily.GenericMonospace, 9);
            Source = new TextSource.TextSource(this);
            Selection = new Selection(this);
            Outlining = new Outlining { Edit = this };
            Lines = new Strings(this);
        }

        public new Strings Lines { get; }

        /// <summary>
        /// Line ends become the platform's, so that positions in the text are those of the text
        /// box. (Mono's text box also fails to take a new text while a selection stands in the old
        /// one, so the selection goes first.)
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                Select(0, 0);
                base.Text = value == null ? null : WithPlatformLineEnds(value);
            }
        }
        public TextSource.TextSource Source { get; }
        public Selection Selection { get; }
        public Outlining Outlining { get; }
        public object Lexer { get; set; }

        /// <summary>
        /// Mono's text box counts each line end in a selection twice here; the selected text
        /// itself is right.
        /// </summary>
        public override int SelectionLength
        {
            get { return SelectedText.Length; }
            set { base.SelectionLength = value; }
        }

        /// <summary>
        /// The caret as column (X) and line (Y).
        /// </summary>
        public Point Position
        {
            get
            {
                string text = Text;
                int caret = SelectionStart;
                int lineStart = text.LastIndexOf('\n', Math.Max(0, caret - 1)) + 1;
                if (caret == 0) lineStart = 0;
                int line = 0;
                for (int i = 0; i < lineStart; i++) if (text[i] == '\n') line++;
                return new Point(caret - lineStart, line);
            }
            set
            {
                SelectionStart = Math.Min(Lines.StartOf(value.Y) + value.X, Text.Length);
                SelectionLength = 0;
            }
        }

        /// <summary>
        /// Selects the next place of text from the caret on; with EntireScope the search goes on
        /// from the start. Returns whether it was found.
        /// </summary>
        public bool Find(string text, SearchOptions options)
        {
            int from = Math.Min(SelectionStart + SelectionLength, Text.Length);
            int index = Text.IndexOf(text, from, StringComparison.Ordinal);
            if (index < 0 && (options & SearchOptions.EntireScope) != 0) index = Text.IndexOf(text, StringComparison.Ordinal);
            if (index < 0) return false;
            Select(index, text.Length);
            ScrollToCaret();
            return true;
        }

        /// <summary>
        /// Puts text in place of the selection and the caret after it.
        /// </summary>
        public void InsertBlock(string text)
        {
            text = WithPlatformLineEnds(text);
            int start = SelectionStart;
            Text = Text.Remove(start, SelectionLength).Insert(start, text);
            Select(start + text.Length, 0);
        }

        private static string WithPlatformLineEnds(string text)
        {
            return text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }

        public void SaveFile(string fileName)
        {
            File.WriteAllText(fileName, Text);
        }

        public void DisplaySearchDialog()
        {
            string text = TextDialogs.Ask("Search", "Find what:", SelectedText);
            if (text != null && !Find(text, SearchOptions.EntireScope)) MessageBox.Show(this, "\"" + text + "\" was not found.", "Search");
        }

        public void DisplayReplaceDialog()
        {
            string find = TextDialogs.Ask("Replace", "Find what:", SelectedText);
            if (string.IsNullOrEmpty(find)) return;
            string replacement = TextDialogs.Ask("Replace", "Replace all with:", string.Empty);
            if (replacement != null) Text = Text.Replace(find, replacement);
        }

        public void DisplayGotoLineDialog()
        {
            int line;
            string text = TextDialogs.Ask("Go to line", "Line number (1 - " + Lines.Count + "):", (Position.Y + 1).ToString());
            if (int.TryParse(text, out line) && line >= 1 && line <= Lines.Count)
            {
                Position = new Point(0, line - 1);
                ScrollToCaret();
            }
        }

        /// <summary>
        /// Offers the code snippets and inserts the one chosen at the caret.
        /// </summary>
        public void CodeSnippets()
        {
            string snippet = TextDialogs.Choose("Code snippets", CodeSnippet.All);
            if (snippet != null) InsertBlock(snippet);
        }

        public bool Modified { get; set; }

        /// <summary>
        /// Every change keeps the text before it for Undo; a change of its own clears Redo.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            if (!restoring)
            {
                undo.Push(lastText);
                redo.Clear();
                Modified = true;
            }
            lastText = Text;
            base.OnTextChanged(e);
        }

        internal void Undo()
        {
            if (undo.Count == 0) return;
            redo.Push(Text);
            Restore(undo.Pop());
        }

        internal void Redo()
        {
            if (redo.Count == 0) return;
            undo.Push(Text);
            Restore(redo.Pop());
        }

        private void Restore(string text)
        {
            restoring = true;
            Text = text;
            restoring = false;
            Modified = true;
        }
    }

    /// <summary>
    /// The selection, with the caret at its end as a search leaves it: a new start moves the
    /// caret there, and a length of 0 leaves the caret where the selection ended.
    /// </summary>
    public class Selection
    {
        private readonly SyntaxEdit edit;

        internal Selection(SyntaxEdit edit)
        {
            this.edit = edit;
        }

        public int SelectionStart
        {
            get { return edit.SelectionStart; }
            set { edit.Select(value, 0); }
        }

        public int SelectionLength
        {
            get { return edit.SelectionLength; }
            set { edit.Select(value == 0 ? edit.SelectionStart + edit.SelectionLength : edit.SelectionStart, value); }
        }

        public void Delete()
        {
            edit.InsertBlock(string.Empty);
        }
    }

    /// <summary>
    /// Which lines are collapsed; a line that opens a region or a block can be.
    /// </summary>
    public class Outlining
    {
        private readonly HashSet<int> collapsed = new HashSet<int>();
        internal SyntaxEdit Edit;

        public bool CanCollapse(int line)
        {
            if (Edit == null || line < 0 || line >= Edit.Lines.Count) return false;
            string text = Edit.Lines[line].Trim();
            return text.StartsWith("#region") || text.EndsWith("{");
        }

        public void Collapse(int line)
        {
            collapsed.Add(line);
        }

        public bool IsCollapsed(int line)
        {
            return collapsed.Contains(line);
        }
    }

    /// <summary>
    /// The editor's font and lexical styles, kept as text.
    /// </summary>
    public class SyntaxSettings
    {
        public Font Font { get; set; } = new Font(FontFamily.GenericMonospace, 9);
        public LexStyles LexStyles { get; } = new LexStyles();

        public void Assign(SyntaxSettings source)
        {
            Font = source.Font;
            LexStyles.Clear();
            foreach (LexStyle style in source.LexStyles) LexStyles.Add(new LexStyle { Name = style.Name, ForeColor = style.ForeColor });
        }

        public void ApplyToEdit(SyntaxEdit edit)
        {
            edit.Font = Font;
        }

        public void SaveStream(TextWriter writer)
        {
            writer.WriteLine("Font=" + new FontConverter().ConvertToInvariantString(Font));
            foreach (LexStyle style in LexStyles) writer.WriteLine(style.Name + "=" + ColorTranslator.ToHtml(style.ForeColor));
        }

        public void LoadStream(TextReader reader)
        {
            LexStyles.Clear();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int equals = line.IndexOf('=');
                if (equals < 0) continue;
                string name = line.Substring(0, equals), value = line.Substring(equals + 1);
                if (name == "Font") Font = (Font)new FontConverter().ConvertFromInvariantString(value);
                else LexStyles.Add(new LexStyle { Name = name, ForeColor = ColorTranslator.FromHtml(value) });
            }
        }
    }
}
