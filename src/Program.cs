/*
 * Configures the framework Program base for the telnet tool. It names the interface, script,
 * options dialog, options data and main form types the framework uses. It also supplies help and
 * change-log resources and adds a Default and an Empty preset with a preset space between them.
 */
using System.Windows.Forms;

namespace LORREVEX {
	public class TelnetProgram : LORREVEX.Framework.Program {
		public TelnetProgram() : this(null) {
		}

		public TelnetProgram(string[] args) : base(args) {
			InterfaceType = typeof(LORREVEX.TELNET.TelnetInterface);
			ScriptType = typeof(LORREVEX.TELNET.TelnetScript);
			OptionsDialogType = typeof(LORREVEX.Options.TelnetOptionsDialog);
			OptionsType = typeof(LORREVEX.Options.TelnetOptionsData);
			MainFormType = typeof(LORREVEX.Forms.TelnetMainForm);

			Help = LORREVEX.Properties.Resources.Help;
			ChangeLog = LORREVEX.Properties.Resources.ChangeLog;
			ProgramTestVersion = false;
			LicenseProgramName = "TNET";
			AddPreset("Default", LORREVEX.Presets.Presets.Default);
			AddPresetSpace();
			AddPreset("Empty", LORREVEX.Presets.Presets.Empty);
		}
	}
}
