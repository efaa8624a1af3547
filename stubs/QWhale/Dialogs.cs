// Stand-in for the dialogs of the QWhale syntax editor (see SyntaxEdit.cs): plain Windows Forms
// dialogs for a text, a choice and the syntax settings.
using System.Drawing;
using System.Windows.Forms;
using QWhale.Syntax;

namespace QWhale.Editor.Dialogs
{
    /// <summary>
    /// The editor's font and the colour of declarations; OK keeps them in SyntaxSettings.
    /// </summary>
    public class DlgSyntaxSettings : Form
    {
        private readonly Button fontButton = new Button { Location = new Point(12, 12), Size = new Size(260, 24) };
        private readonly Button colourButton = new Button { Location = new Point(12, 44), Size = new Size(260, 24) };

        public DlgSyntaxSettings()
        {
            Text = "Syntax settings";
            ClientSize = new Size(284, 112);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(116, 80) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(197, 80) };
            fontButton.Click += delegate
            {
                using (FontDialog dialog = new FontDialog { Font = SyntaxSettings.Font, FixedPitchOnly = true })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK) SyntaxSettings.Font = dialog.Font;
                }
                ShowSettings();
            };
            colourButton.Click += delegate
            {
                using (ColorDialog dialog = new ColorDialog { Color = Declaration.ForeColor })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK) Declaration.ForeColor = dialog.Color;
                }
                ShowSettings();
            };
            Controls.AddRange(new Control[] { fontButton, colourButton, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            Shown += delegate { ShowSettings(); };
        }

        public SyntaxSettings SyntaxSettings { get; } = new SyntaxSettings();

        private LexStyle Declaration
        {
            get
            {
                LexStyle style = SyntaxSettings.LexStyles.FindLexStyle("Declaration");
                if (style == null) SyntaxSettings.LexStyles.Add(style = new LexStyle { Name = "Declaration", ForeColor = Color.Teal });
                return style;
            }
        }

        private void ShowSettings()
        {
            fontButton.Text = "Font: " + SyntaxSettings.Font.Name + ", " + SyntaxSettings.Font.SizeInPoints;
            colourButton.Text = "Declarations: " + Declaration.ForeColor.Name;
        }
    }

    internal static class TextDialogs
    {
        /// <summary>
        /// Asks for a text; null when cancelled.
        /// </summary>
        public static string Ask(string title, string prompt, string text)
        {
            TextBox textBox = new TextBox { Text = text, Location = new Point(12, 32), Width = 260 };
            return Show(title, prompt, textBox) ? textBox.Text : null;
        }

        /// <summary>
        /// Offers the texts in a list; the one chosen, or null.
        /// </summary>
        public static string Choose(string title, string[] texts)
        {
            ListBox listBox = new ListBox { Location = new Point(12, 32), Size = new Size(260, 120) };
            listBox.Items.AddRange(texts);
            if (texts.Length > 0) listBox.SelectedIndex = 0;
            return Show(title, "Choose:", listBox) ? (string)listBox.SelectedItem : null;
        }

        private static bool Show(string title, string prompt, Control input)
        {
            using (Form form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(284, input.Bottom + 44) })
            {
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(116, input.Bottom + 10) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(197, input.Bottom + 10) };
                form.Controls.AddRange(new Control[] { new Label { Text = prompt, Location = new Point(12, 10), AutoSize = true }, input, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog() == DialogResult.OK;
            }
        }
    }

    internal static class CodeSnippet
    {
        public static readonly string[] All =
        {
            "if ()\r\n{\r\n}",
            "for (int i = 0; i < length; i++)\r\n{\r\n}",
            "foreach (var item in collection)\r\n{\r\n}",
            "try\r\n{\r\n}\r\ncatch (Exception ex)\r\n{\r\n   Debug(ex.Message);\r\n}",
            "Debug(\"\");"
        };
    }
}
