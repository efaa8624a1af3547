using LORREVEX.Framework.Options;

namespace LORREVEX.Options
{
	/// <summary>
	/// The telnet tool's options dialog: the terminal's page.
	/// </summary>
	public class TelnetOptionsDialog : OptionsDialog
	{
		public TelnetOptionsDialog()
		{
			AddOptionsControl(new TerminalOptionsControl());
		}
	}
}
