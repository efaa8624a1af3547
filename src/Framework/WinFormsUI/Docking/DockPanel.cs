using System.Windows.Forms;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
	/// <summary>
	/// The main window's docking area: each window shown in it becomes a tab page.
	/// </summary>
	public class DockPanel : TabControl
	{
		/// <summary>
		/// Shows the form in its own page, or selects the page it already has.
		/// </summary>
		public void Add(Form form)
		{
			if (form.Parent is TabPage page && TabPages.Contains(page))
			{
				SelectedTab = page;
				return;
			}
			form.TopLevel = false;
			form.FormBorderStyle = FormBorderStyle.None;
			form.Dock = DockStyle.Fill;
			page = new TabPage(form.Text);
			page.Controls.Add(form);
			TabPages.Add(page);
			SelectedTab = page;
			form.Show();
		}
	}
}
