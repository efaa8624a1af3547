using System.CodeDom.Compiler;
using System.Text;

namespace LORREVEX.Framework.Tools
{
	public static class StringTools
	{
		/// <summary>
		/// Makes a C# identifier of a name: other characters become '_', and a name that starts
		/// with a digit or is a keyword gets a leading '_'.
		/// </summary>
		public static string MakeNameCSharpConform(string name)
		{
			StringBuilder result = new StringBuilder();
			foreach (char c in name) result.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
			string identifier = result.ToString();
			if (identifier.Length == 0 || char.IsDigit(identifier[0]) || !CodeDomProvider.CreateProvider("CSharp").IsValidIdentifier(identifier)) identifier = "_" + identifier;
			return identifier;
		}
	}
}
