using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
	// The framework's controls carry the access settings and the virtual interface names that
	// the designer sets on them.

	public class LORREVEXTextBox : TextBox
	{
		public TestMode AllowedTestMode { get; set; }
		public UserLevel AllowedUserLevel { get; set; }
		public TestMode TestMode { get; set; }
		public UserLevel UserLevel { get; set; }
		public double DoubleValue { get; set; }
		public string StringValue { get; set; }
		public string SetEvent { get; set; }
		public string SetString { get; set; }
		public string SetValue { get; set; }
		public bool Persistent { get; set; }
	}

	public class LORREVEXButton : Button
	{
		public TestMode AllowedTestMode { get; set; }
		public UserLevel AllowedUserLevel { get; set; }
		public TestMode TestMode { get; set; }
		public UserLevel UserLevel { get; set; }
		public double DoubleValue { get; set; }
		public string StringValue { get; set; }
		public string SetEvent { get; set; }
		public string SetString { get; set; }
		public string SetValue { get; set; }
		public string Condition { get; set; }
	}

	public class LORREVEXComboBox : ComboBox
	{
		public TestMode AllowedTestMode { get; set; }
		public UserLevel AllowedUserLevel { get; set; }
		public TestMode TestMode { get; set; }
		public UserLevel UserLevel { get; set; }
		public double DoubleValue { get; set; }
		public string StringValue { get; set; }
		public string SetEvent { get; set; }
		public string SetString { get; set; }
		public string SetValue { get; set; }
		public bool Persistent { get; set; }
	}

	public class LORREVEXLabel : Label
	{
		public TestMode AllowedTestMode { get; set; }
		public UserLevel AllowedUserLevel { get; set; }
		public TestMode TestMode { get; set; }
		public UserLevel UserLevel { get; set; }
	}

	/// <summary>
	/// A combo box that remembers each text entered with Enter in its options, newest first and
	/// without repeats, and offers them in its list.
	/// </summary>
	public class LORREVEXRememberingComboBox : LORREVEXComboBox
	{
		private LORREVEXRememberingComboBoxOptions options = new LORREVEXRememberingComboBoxOptions();

		public void SetOptions(LORREVEXRememberingComboBoxOptions options)
		{
			this.options = options;
			Items.Clear();
			Items.AddRange(options.Items.ToArray());
		}

		/// <summary>
		/// Remembers the text before the KeyPress handlers run, since they may clear it.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (e.KeyChar == 13 && Text != string.Empty)
			{
				options.Items.Remove(Text);
				options.Items.Insert(0, Text);
				if (options.Items.Count > options.MaxItems) options.Items.RemoveRange(options.MaxItems, options.Items.Count - options.MaxItems);
				string text = Text;
				Items.Clear();
				Items.AddRange(options.Items.ToArray());
				Text = text;
			}
			base.OnKeyPress(e);
		}
	}
}
