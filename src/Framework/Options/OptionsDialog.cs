using System.Windows.Forms;

namespace LORREVEX.Framework.Options
{
	/// <summary>
	/// A page of the options dialog; Title names the page.
	/// </summary>
	public class OptionsControl : UserControl
	{
		public string Title { get; set; }
	}

	/// <summary>
	/// The options dialog of a program.
	/// </summary>
	public class OptionsDialog : Form
	{
	}
}
