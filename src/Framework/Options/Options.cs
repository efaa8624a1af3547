using System;
using System.Collections.Generic;

namespace LORREVEX.Framework.Options
{
	/// <summary>
	/// Base of every options section that a setup file holds.
	/// </summary>
	[Serializable]
	public class OptionsBase
	{
	}

	/// <summary>
	/// The options of one card: CardName names the kind of card, DefaultName its title.
	/// </summary>
	[Serializable]
	public class CardParameter : OptionsBase
	{
		public string CardName { get; set; }
		public string DefaultName { get; set; }
	}

	/// <summary>
	/// All options of a program; a setup file holds one, serialized as XML.
	/// </summary>
	[Serializable]
	public class OptionsData : OptionsBase
	{
		public ScriptEngineOptions ScriptEngineOptions { get; set; } = new ScriptEngineOptions();
	}

	/// <summary>
	/// The script card's state in the setup: the title and text of each added tab, the collapsed
	/// lines of the base script and of each tab, and the trace box's height.
	/// </summary>
	[Serializable]
	public class ScriptEngineOptions : CardParameter
	{
		public ScriptEngineOptions()
		{
			CardName = "ScriptEngine";
			DefaultName = "Script";
		}

		public List<string> AddTabs { get; set; } = new List<string>();
		public List<string> AddText { get; set; } = new List<string>();
		public int[] BaseOutlines { get; set; } = new int[0];
		public List<int[]> AddProjectOutlines { get; set; } = new List<int[]>();
		public int TraceBoxHeight { get; set; } = 120;
	}

	/// <summary>
	/// The texts a remembering combo box has kept, newest first, and how many it keeps.
	/// </summary>
	[Serializable]
	public class LORREVEXRememberingComboBoxOptions : OptionsBase
	{
		public List<string> Items { get; set; } = new List<string>();
		public int MaxItems { get; set; } = 20;
	}

	public enum TestMode
	{
		None
	}

	public enum UserLevel
	{
		Operator
	}
}
