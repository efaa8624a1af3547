/*
 * Holds the tool's help and change-log texts as UTF-8 bytes; each read of a property encodes the
 * text into a new array.
 */
using System.Text;

namespace LORREVEX.Properties
{
	public static class Resources
	{
		public static byte[] Help => Encoding.UTF8.GetBytes("Telnet: a telnet terminal. Open connects to the host set in the options, logs in with the user and password, and shows what arrives; Enter sends the input line.");
		public static byte[] ChangeLog => Encoding.UTF8.GetBytes("Telnet: terminal, options, setups, script engine and COM server.");
	}
}
