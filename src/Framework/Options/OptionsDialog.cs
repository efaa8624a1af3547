using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace LORREVEX.Framework.Options
{
	/// <summary>
	/// A page of the options dialog; Title names the page. A control whose Tag reads
	/// "Property:Path", e.g. "Text:TerminalOptions.HostName", shows that value of the options and
	/// writes it back on OK.
	/// </summary>
	public class OptionsControl : UserControl
	{
		public string Title { get; set; }
	}

	/// <summary>
	/// The options dialog of a program: a page for each options control, OK and Cancel. OK
	/// writes the pages' values into Options; Cancel changes nothing.
	/// </summary>
	public class OptionsDialog : Form
	{
		private readonly TabControl pages = new TabControl { Dock = DockStyle.Fill };
		private OptionsData options;

		public OptionsDialog()
		{
			Text = "Options";
			ClientSize = new Size(420, 400);
			StartPosition = FormStartPosition.CenterParent;
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
			Button okButton = new Button { Name = "okButton", Text = "OK" };
			Button cancelButton = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel };
			okButton.Click += delegate
			{
				WriteValues();
				DialogResult = DialogResult.OK;
			};
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(okButton);
			Controls.Add(pages);
			Controls.Add(buttons);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// The options that the pages show and, on OK, change.
		/// </summary>
		public OptionsData Options
		{
			get { return options; }
			set
			{
				options = value;
				foreach (Control control in BoundControls(pages))
				{
					object target;
					PropertyInfo targetProperty, controlProperty;
					Bind(control, out controlProperty, out target, out targetProperty);
					controlProperty.SetValue(control, Convert.ChangeType(targetProperty.GetValue(target, null), controlProperty.PropertyType), null);
				}
			}
		}

		protected void AddOptionsControl(OptionsControl control)
		{
			TabPage page = new TabPage(control.Title);
			control.Dock = DockStyle.Fill;
			page.Controls.Add(control);
			pages.TabPages.Add(page);
		}

		private void WriteValues()
		{
			foreach (Control control in BoundControls(pages))
			{
				object target;
				PropertyInfo targetProperty, controlProperty;
				Bind(control, out controlProperty, out target, out targetProperty);
				targetProperty.SetValue(target, Convert.ChangeType(controlProperty.GetValue(control, null), targetProperty.PropertyType), null);
			}
		}

		/// <summary>
		/// Resolves a control's "Property:Path" tag to the control's property and the options
		/// object and property that the path names.
		/// </summary>
		private void Bind(Control control, out PropertyInfo controlProperty, out object target, out PropertyInfo targetProperty)
		{
			string[] binding = ((string)control.Tag).Split(':');
			controlProperty = control.GetType().GetProperty(binding[0]);
			string[] path = binding[1].Split('.');
			target = options;
			for (int i = 0; i < path.Length - 1; i++)
			{
				target = target.GetType().GetProperty(path[i]).GetValue(target, null);
			}
			targetProperty = target.GetType().GetProperty(path[path.Length - 1]);
		}

		private static IEnumerable<Control> BoundControls(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				if (control.Tag is string tag && tag.Contains(":")) yield return control;
				foreach (Control child in BoundControls(control)) yield return child;
			}
		}
	}
}
