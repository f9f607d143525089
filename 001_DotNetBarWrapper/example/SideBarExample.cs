using System;
using System.Windows.Forms;
using DotNetBarWrapper;

namespace SideBarExample
{
    /// <summary>
    /// The host's part: a form with the side bar, two products added, and each clicked button's tag
    /// written to the console.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Form form = new Form();
            form.Text = "Side bar example";
            ucSideBarWrapper sideBar = new ucSideBarWrapper();
            sideBar.Dock = DockStyle.Fill;
            sideBar.AddProductFoundButton(0, "Product A", "tag-A");
            sideBar.AddProductFoundButton(1, "Product B", "tag-B");
            sideBar.OnButtonClick += delegate(object sender, EventArgs e)
            {
                Console.WriteLine("clicked: " + ((DevComponents.DotNetBar.BaseItem)sender).Tag);
            };
            form.Controls.Add(sideBar);
            Application.Run(form);
        }
    }
}
