/*
 * Shows a borderless, topmost window with one centred label and no behaviour of its own; whoever
 * shows it must close it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace OutBoundCallConfig
{
	/// <summary>
	/// The splash window shown while Set_up reads the entities from CRM.
	/// </summary>
	public class StartInfo : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;

		public StartInfo()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label1.Dock = DockStyle.Fill;
			this.label1.TextAlign = ContentAlignment.MiddleCenter;
			this.label1.Text = "Reading the entities from MS CRM 3.0 ...";
			this.ClientSize = new Size(320, 80);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.None;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.Name = "StartInfo";
			this.Text = "Telephone Integration Config";
		}
	}
}
