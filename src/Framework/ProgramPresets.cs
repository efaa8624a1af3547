using System.Drawing;

namespace LORREVEX.Framework
{
	/// <summary>
	/// A preset of the program: its setup content under a name, in a root of the preset list.
	/// </summary>
	public class ProgramPresets
	{
		public ProgramPresets(string root, string name, string content)
		{
			Root = root;
			Name = name;
			Content = content;
		}

		public string Root { get; }
		public string Name { get; }
		public string Content { get; }
	}

	/// <summary>
	/// The framework's images; here blank placeholders.
	/// </summary>
	public static class FrameworkRessources
	{
		public static Image LORREVEXCompanyLogo => new Bitmap(200, 60);
		public static Image Hintergrund => new Bitmap(400, 240);
	}

	/// <summary>
	/// The program whose message loop is running, for the remote interface.
	/// </summary>
	public static class RemotingProgram
	{
		public static Program Program;
	}
}
namespace LORREVEX.RunTime
{
	public static class RunTimeResource
	{
		/// <summary>
		/// The general help of the run-time; empty here.
		/// </summary>
		public static byte[] GeneralHelp => new byte[0];
	}
}
namespace LORREVEX.Tools
{
	/// <summary>
	/// Sets the texts of message box buttons while registered. Mono's message boxes take their
	/// texts from the system, so here it only records the state.
	/// </summary>
	public static class MessageBoxManager
	{
		public static bool IsRegistered { get; private set; }

		public static void Register()
		{
			IsRegistered = true;
		}

		public static void Unregister()
		{
			IsRegistered = false;
		}
	}
}
