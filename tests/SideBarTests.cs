/*
 * Tests ucSideBarWrapper, whose AddProductFoundButton takes an image index, text and tag. A click
 * on an added button and SelectFirstItem are both reported through OnButtonClick, with a
 * ButtonItem as sender.
 */
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DotNetBarWrapper;
using Xunit;

public class SideBarTests
{
    /// <summary>
    /// Shows the form and pumps messages so child controls exist before Controls.Find looks for
    /// them.
    /// </summary>
    private static Form Show(ucSideBarWrapper sideBar)
    {
        Form form = new Form();
        form.Controls.Add(sideBar);
        form.Show();
        Application.DoEvents();
        return form;
    }

    [Fact]
    public void ClickOnAddedButtonReachesOnButtonClickWithItsTag()
    {
        ucSideBarWrapper sideBar = new ucSideBarWrapper();
        using (Form form = Show(sideBar))
        {
            object sender = null;
            sideBar.OnButtonClick += delegate(object s, EventArgs e) { sender = s; };
            sideBar.AddProductFoundButton(0, "First", "tag-1");
            sideBar.AddProductFoundButton(1, "Second", "tag-2");
            Application.DoEvents();

            // Button names follow the order of adding, not the image index: btnItem1 is the second
            // button added.
            Button shown = (Button)sideBar.Controls.Find("btnItem1", true)[0];
            Assert.Equal("Second", shown.Text);
            Assert.NotNull(((Button)sideBar.Controls.Find("btnItem0", true)[0]).Image);
            // The click is made on the WinForms Button, but the sender expected is the ButtonItem
            // that carries the tag.
            shown.PerformClick();

            ButtonItem item = Assert.IsType<ButtonItem>(sender);
            Assert.Equal("btnItem1", item.Name);
            Assert.Equal("tag-2", item.Tag);
        }
    }

    [Fact]
    public void SelectFirstItemRaisesForTheFirstButtonOnly()
    {
        ucSideBarWrapper sideBar = new ucSideBarWrapper();
        int raised = 0;
        object sender = null;
        EventArgs args = EventArgs.Empty;
        sideBar.OnButtonClick += delegate(object s, EventArgs e) { raised++; sender = s; args = e; };

        sideBar.SelectFirstItem();
        // With no buttons added, SelectFirstItem raises nothing.
        Assert.Equal(0, raised);

        sideBar.AddProductFoundButton(0, "First", "tag-1");
        sideBar.AddProductFoundButton(0, "Second", "tag-2");
        sideBar.SelectFirstItem();
        Assert.Equal(1, raised);
        Assert.Equal("btnItem0", ((ButtonItem)sender).Name);
        // The args passed are null rather than EventArgs.Empty, so handlers must cope with a null
        // e.
        Assert.Null(args);
    }

    [Fact]
    public void ImageIndexOutsideTheImageListThrows()
    {
        ucSideBarWrapper sideBar = new ucSideBarWrapper();
        // Images.Count is one past the last valid image index.
        Assert.Throws<ArgumentOutOfRangeException>(() => sideBar.AddProductFoundButton(sideBar.ImgList.Images.Count, "x", null));
    }
}
