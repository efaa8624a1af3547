// Stand-in for the text source of the QWhale syntax editor (see SyntaxEdit.cs): the editor's
// lines, undo and redo.
using System;

namespace QWhale.Editor.TextSource
{
    public interface IUndo
    {
        void Undo();
    }

    public interface ITextParsing
    {
        void FormatText(bool parse, bool outline);
    }

    public class TextSource : IUndo, ITextParsing
    {
        private readonly SyntaxEdit edit;

        internal TextSource(SyntaxEdit edit)
        {
            this.edit = edit;
        }

        public void Undo()
        {
            edit.Undo();
        }

        public void Redo()
        {
            edit.Redo();
        }

        /// <summary>
        /// Plain text has no layout to renew: nothing is coloured or folded here.
        /// </summary>
        public void FormatText(bool parse, bool outline)
        {
        }
    }

    /// <summary>
    /// The editor's text as lines, whatever its line ends.
    /// </summary>
    public class Strings
    {
        private readonly SyntaxEdit edit;

        internal Strings(SyntaxEdit edit)
        {
            this.edit = edit;
        }

        private string[] All => edit.Text.Split('\n');

        public int Count => All.Length;

        public string this[int index] => All[index].TrimEnd('\r');

        internal int StartOf(int line)
        {
            string[] lines = All;
            int start = 0;
            for (int i = 0; i < line && i < lines.Length; i++) start += lines[i].Length + 1;
            return start;
        }

        /// <summary>
        /// The bounds, both inclusive, of the word at the column of the line; false where there is
        /// none.
        /// </summary>
        public bool GetWord(int line, int column, out int from, out int to)
        {
            string text = this[line];
            from = Math.Min(column, text.Length - 1);
            to = from;
            if (from < 0 || !IsWordChar(text[from])) return false;
            while (from > 0 && IsWordChar(text[from - 1])) from--;
            while (to < text.Length - 1 && IsWordChar(text[to + 1])) to++;
            return true;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }
    }
}
