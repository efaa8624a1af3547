using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Options;

namespace LORREVEX.Forms
{
	/// <summary>
	/// The telnet tool's main window: the Terminal card made from the loaded options.
	/// </summary>
	public class TelnetMainForm : MainForm
	{
		public TelnetMainForm(LORREVEX.Framework.Program program) : base(program)
		{
		}

		public Terminal Terminal { get; private set; }

		protected override void CreateCards(OptionsData options)
		{
			TelnetOptionsData telnetOptions = (TelnetOptionsData)options;
			Terminal = new Terminal(Logger, Trace, telnetOptions.TerminalOptions, telnetOptions.RememberingComboBoxOptions);
			AddCard(Terminal);
			base.CreateCards(options);
		}
	}
}
