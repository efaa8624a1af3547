/*
 * Holds the telnet program's option data. TelnetOptionsData creates one TerminalOptions card and
 * one combo-box options object in its constructor, so neither starts null. TerminalOptions starts
 * with host localhost, an empty user and password, auto open off and CRLF as the send termination.
 */
using System;
using System.Drawing.Design;
using System.Xml.Serialization;
using LORREVEX.Framework.Options;

namespace LORREVEX.Options {
	public class TelnetOptionsData : OptionsData {
		public TerminalOptions TerminalOptions { get; set; }
		public LORREVEXRememberingComboBoxOptions RememberingComboBoxOptions { get; set; }
		public TelnetOptionsData() {
			this.TerminalOptions = new TerminalOptions();
			this.RememberingComboBoxOptions = new LORREVEXRememberingComboBoxOptions();
		}
	}

	[Serializable]
	public class TerminalOptions : CardParameter {
		public TerminalOptions() {
			CardName = "Terminal";
			DefaultName = "Terminal";
			HostName = "localhost";
			User = string.Empty;
			Password = string.Empty;
			AutoOpen = false;
		}

		public string SendTermination { get; set; } = "CRLF";

		public string HostName { get; set; }
		public string User { get; set; }
		public string Password { get; set; }
		public bool AutoOpen { get; set; }
	}
}
