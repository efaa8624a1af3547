namespace LORREVEX.TELNET
{
	/// <summary>
	/// The base of this tool's user scripts.
	/// </summary>
	public class TelnetScript : LORREVEX.Framework.Script
	{
	}
}
