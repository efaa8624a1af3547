/*
 * Builds a centred dialog whose read-only, scrollable text box fills with the exception's full
 * ToString text, including its stack trace, above an OK button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Forms
{
	/// <summary>
	/// Shows an exception that nothing else caught: its message and stack trace.
	/// </summary>
	public class UnhandledExceptions : Form
	{
		public UnhandledExceptions(Exception exception)
		{
			Text = "Unhandled exception";
			ClientSize = new Size(560, 320);
			StartPosition = FormStartPosition.CenterScreen;
			TextBox textBox = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = exception.ToString() };
			// When the form is shown with ShowDialog, the OK dialog result closes it; AcceptButton
			// also makes Enter press this button.
			Button okButton = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			Controls.Add(textBox);
			Controls.Add(okButton);
			AcceptButton = okButton;
		}
	}
}
