/*
 * Wraps a DotNetBar SideBar holding one "Products found" panel in a user control that callers fill
 * with image-and-text buttons. Each added button's Click goes through newBtn_Click to the
 * OnButtonClick subscribers, so handlers receive the clicked ButtonItem as sender and can read its
 * Tag. SelectFirstItem sends the first button down the same path without a real click.
 */
using DevComponents.DotNetBar;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
namespace DotNetBarWrapper
{
    public class ucSideBarWrapper : UserControl
    {
        private EventHandler buttonClick;
        private IContainer components;
        private ImageList imageList1;
        private SideBar sideBar1;
        private SideBarPanelItem sideBarPanelItem1;
        public event EventHandler OnButtonClick
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.buttonClick = (EventHandler)Delegate.Combine(this.buttonClick, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.buttonClick = (EventHandler)Delegate.Remove(this.buttonClick, value);
            }
        }
        /// <summary>
        /// Setting this changes only the list AddProductFoundButton takes images from;
        /// sideBar1.Images keeps the list assigned in InitializeComponent.
        /// </summary>
        public ImageList ImgList
        {
            get
            {
                return this.imageList1;
            }
            set
            {
                this.imageList1 = value;
            }
        }
        public ucSideBarWrapper()
        {
            this.InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        public void AddProductFoundButton(int imgIndex, string btnText, object inTag)
        {
            ButtonItem newBtn = new ButtonItem();
            newBtn.ButtonStyle = eButtonStyle.ImageAndText;
            newBtn.FontBold = true;
            // imgIndex must be a valid index into the current ImgList.
            newBtn.Image = this.imageList1.Images[imgIndex];
            // The name comes from the count before adding, so the third button added becomes
            // "btnItem2".
            newBtn.Name = "btnItem" + this.sideBarPanelItem1.SubItems.Count;
            newBtn.Text = btnText;
            newBtn.Tag = inTag;
            newBtn.Click += new EventHandler(this.newBtn_Click);
            this.sideBarPanelItem1.SubItems.Add(newBtn);
        }
        private void InitializeComponent()
        {
            this.components = new Container();
            ResourceManager resources = new ResourceManager(typeof(ucSideBarWrapper));
            this.sideBar1 = new SideBar();
            this.sideBarPanelItem1 = new SideBarPanelItem();
            this.imageList1 = new ImageList(this.components);
            base.SuspendLayout();
            this.sideBar1.AccessibleRole = AccessibleRole.ToolBar;
            this.sideBar1.Appearance = eSideBarAppearance.Flat;
            this.sideBar1.ColorScheme.ItemCheckedBackground = Color.Empty;
            this.sideBar1.ColorScheme.ItemCheckedBorder = Color.FromArgb(0, 0, 128);
            this.sideBar1.ColorScheme.ItemCheckedText = Color.Black;
            this.sideBar1.ColorScheme.ItemExpandedBackground = Color.FromArgb(254, 142, 75);
            this.sideBar1.ColorScheme.ItemExpandedBackground2 = Color.FromArgb(255, 207, 139);
            this.sideBar1.ColorScheme.ItemExpandedShadow = Color.Empty;
            this.sideBar1.ColorScheme.ItemExpandedText = Color.Black;
            this.sideBar1.ColorScheme.ItemHotBackground = Color.FromArgb(255, 244, 204);
            this.sideBar1.ColorScheme.ItemHotBackground2 = Color.FromArgb(255, 209, 147);
            this.sideBar1.ColorScheme.ItemHotBorder = Color.FromArgb(0, 0, 128);
            this.sideBar1.ColorScheme.ItemHotText = Color.Black;
            this.sideBar1.ColorScheme.ItemPressedBackground = Color.FromArgb(254, 142, 75);
            this.sideBar1.ColorScheme.ItemPressedBackground2 = Color.FromArgb(255, 207, 139);
            this.sideBar1.ColorScheme.ItemPressedBorder = Color.FromArgb(0, 0, 128);
            this.sideBar1.ColorScheme.ItemPressedText = Color.Black;
            this.sideBar1.ColorScheme.ItemText = Color.Black;
            this.sideBar1.ColorScheme.MenuBackground = Color.FromArgb(232, 232, 232);
            this.sideBar1.ColorScheme.MenuBackground2 = Color.White;
            this.sideBar1.ColorScheme.MenuBorder = Color.FromArgb(0, 0, 128);
            this.sideBar1.ColorScheme.MenuSide = Color.FromArgb(94, 137, 207);
            this.sideBar1.ColorScheme.MenuSide2 = Color.Empty;
            this.sideBar1.Dock = DockStyle.Fill;
            this.sideBar1.ExpandedPanel = this.sideBarPanelItem1;
            this.sideBar1.Font = new Font("Tahoma", 11f, FontStyle.Regular, GraphicsUnit.World);
            this.sideBar1.Images = this.imageList1;
            this.sideBar1.Location = new Point(0, 0);
            this.sideBar1.Name = "sideBar1";
            this.sideBar1.Panels.AddRange(new BaseItem[]
            {
                this.sideBarPanelItem1
            });
            this.sideBar1.Size = new Size(176, 344);
            this.sideBar1.TabIndex = 0;
            this.sideBar1.Text = "sideBar1";
            this.sideBar1.UsingSystemColors = true;
            this.sideBarPanelItem1.BackgroundStyle.BackColor1.Color = Color.FromArgb(232, 232, 232);
            this.sideBarPanelItem1.BackgroundStyle.BackColor2.Color = Color.White;
            this.sideBarPanelItem1.BackgroundStyle.Border = eBorderType.SingleLine;
            this.sideBarPanelItem1.BackgroundStyle.BorderColor.Color = Color.FromArgb(59, 97, 156);
            this.sideBarPanelItem1.HeaderHotStyle.BackColor1.Color = Color.FromArgb(133, 171, 228);
            this.sideBarPanelItem1.HeaderHotStyle.BackColor2.Color = Color.FromArgb(221, 236, 254);
            this.sideBarPanelItem1.HeaderHotStyle.GradientAngle = 90;
            this.sideBarPanelItem1.HeaderSideHotStyle.BackColor1.Color = Color.FromArgb(133, 171, 228);
            this.sideBarPanelItem1.HeaderSideHotStyle.BackColor2.Color = Color.FromArgb(221, 236, 254);
            this.sideBarPanelItem1.HeaderSideHotStyle.GradientAngle = 90;
            this.sideBarPanelItem1.HeaderSideStyle.BackColor1.Color = Color.FromArgb(200, 220, 248);
            this.sideBarPanelItem1.HeaderSideStyle.BackColor2.Color = Color.FromArgb(94, 137, 207);
            this.sideBarPanelItem1.HeaderSideStyle.Border = eBorderType.SingleLine;
            this.sideBarPanelItem1.HeaderSideStyle.BorderColor.Color = Color.FromArgb(59, 97, 156);
            this.sideBarPanelItem1.HeaderSideStyle.BorderSide = eBorderSide.Left | eBorderSide.Top | eBorderSide.Bottom;
            this.sideBarPanelItem1.HeaderSideStyle.GradientAngle = 90;
            this.sideBarPanelItem1.HeaderStyle.BackColor1.Color = Color.FromArgb(221, 236, 254);
            this.sideBarPanelItem1.HeaderStyle.BackColor2.Color = Color.FromArgb(133, 171, 228);
            this.sideBarPanelItem1.HeaderStyle.Border = eBorderType.SingleLine;
            this.sideBarPanelItem1.HeaderStyle.BorderColor.Color = Color.FromArgb(59, 97, 156);
            this.sideBarPanelItem1.HeaderStyle.BorderSide = eBorderSide.Right | eBorderSide.Top | eBorderSide.Bottom;
            this.sideBarPanelItem1.HeaderStyle.Font = new Font("Arial", 9f, FontStyle.Bold);
            this.sideBarPanelItem1.HeaderStyle.ForeColor.Color = Color.FromArgb(0, 51, 102);
            this.sideBarPanelItem1.HeaderStyle.GradientAngle = 90;
            this.sideBarPanelItem1.Image = (Image)resources.GetObject("sideBarPanelItem1.Image");
            this.sideBarPanelItem1.Name = "sideBarPanelItem1";
            this.sideBarPanelItem1.Text = "Products found";
            this.imageList1.ColorDepth = ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new Size(16, 16);
            this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            this.imageList1.TransparentColor = Color.Transparent;
            base.Controls.Add(this.sideBar1);
            base.Name = "ucSideBarWrapper";
            base.Size = new Size(176, 344);
            base.ResumeLayout(false);
        }
        private void newBtn_Click(object sender, EventArgs e)
        {
            if (this.buttonClick != null)
            {
                this.buttonClick(sender, e);
            }
        }
        public void SelectFirstItem()
        {
            if (this.sideBarPanelItem1.SubItems.Count > 0)
            {
                // Handlers get null for e here, so they must not depend on it.
                this.newBtn_Click(this.sideBarPanelItem1.SubItems[0], null);
            }
        }
    }
}
