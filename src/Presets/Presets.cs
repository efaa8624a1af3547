using System.IO;

namespace LORREVEX.Presets
{
	/// <summary>
	/// The program's presets, setup files shipped in the Presets folder beside the program.
	/// </summary>
	public static class Presets
	{
		public static string Default => Read("Default.xml");
		public static string Empty => Read("Empty.xml");

		private static string Read(string fileName)
		{
			return File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Presets).Assembly.Location), "Presets", fileName));
		}
	}
}
