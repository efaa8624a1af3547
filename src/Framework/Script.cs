namespace LORREVEX.Framework
{
	/// <summary>
	/// The base of the user scripts that the script engine compiles.
	/// </summary>
	public class Script
	{
	}
}
