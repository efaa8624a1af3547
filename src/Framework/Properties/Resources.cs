namespace LORREVEX.Framework.Properties
{
	public static class Resources
	{
		/// <summary>
		/// The form of a script tab: {0} is the namespace of the program's script type, {1} its
		/// name, {2} the code in the class.
		/// </summary>
		public const string ScriptTemplate = "using System;\r\nusing System.Windows.Forms;\r\nusing LORREVEX.Framework;\r\nusing {0};\r\n\r\nnamespace LORREVEX\r\n{{\r\n   public partial class UserScript : {1}\r\n   {{\r\n{2}   }}\r\n}}\r\n";
	}
}
