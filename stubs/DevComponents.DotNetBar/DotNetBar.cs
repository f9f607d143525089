// STAND-IN for DevComponents.DotNetBar, a commercial control library that no registry here serves.
// Only the members that ucSideBarWrapper uses, written from that use: SideBar is a real control that
// shows its expanded panel's header and one button per ButtonItem of that panel. Colours and styles
// are stored, not drawn.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eButtonStyle { Default, ImageAndText }
    public enum eSideBarAppearance { Traditional, Flat }
    public enum eBorderType { None, SingleLine }
    [Flags]
    public enum eBorderSide { None = 0, Left = 1, Right = 2, Top = 4, Bottom = 8 }

    public class ColorEx { public Color Color; }

    public class ItemStyle
    {
        public ColorEx BackColor1 = new ColorEx(), BackColor2 = new ColorEx(), BorderColor = new ColorEx(), ForeColor = new ColorEx();
        public eBorderType Border;
        public eBorderSide BorderSide;
        public int GradientAngle;
        public Font Font;
    }

    public class ColorScheme
    {
        public Color ItemCheckedBackground, ItemCheckedBorder, ItemCheckedText, ItemExpandedBackground, ItemExpandedBackground2,
            ItemExpandedShadow, ItemExpandedText, ItemHotBackground, ItemHotBackground2, ItemHotBorder, ItemHotText,
            ItemPressedBackground, ItemPressedBackground2, ItemPressedBorder, ItemPressedText, ItemText,
            MenuBackground, MenuBackground2, MenuBorder, MenuSide, MenuSide2;
    }

    /// <summary>An ordered list of items that tells its owner when it changes.</summary>
    public class SubItemsCollection : CollectionBase
    {
        internal event EventHandler Changed;
        public BaseItem this[int index] { get { return (BaseItem)List[index]; } }
        public int Add(BaseItem item) { return List.Add(item); }
        public void AddRange(BaseItem[] items) { foreach (BaseItem item in items) List.Add(item); }
        protected override void OnInsertComplete(int index, object value) { Changed?.Invoke(this, EventArgs.Empty); }
        protected override void OnRemoveComplete(int index, object value) { Changed?.Invoke(this, EventArgs.Empty); }
        protected override void OnClearComplete() { Changed?.Invoke(this, EventArgs.Empty); }
    }

    public class BaseItem
    {
        public string Name;
        public string Text;
        public object Tag;
        public Image Image;
        public readonly SubItemsCollection SubItems = new SubItemsCollection();
        public event EventHandler Click;
        internal void RaiseClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ButtonItem : BaseItem
    {
        public eButtonStyle ButtonStyle;
        public bool FontBold;
    }

    public class SideBarPanelItem : BaseItem
    {
        public ItemStyle BackgroundStyle = new ItemStyle(), HeaderHotStyle = new ItemStyle(), HeaderSideHotStyle = new ItemStyle(),
            HeaderSideStyle = new ItemStyle(), HeaderStyle = new ItemStyle();
    }

    /// <summary>Shows the expanded panel: a header with its text and image, and a button per item.</summary>
    public class SideBar : Control
    {
        private readonly Label header = new Label();
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel();
        private SideBarPanelItem expandedPanel;
        /// <summary>
        /// Only ExpandedPanel is drawn; the other panels in Panels get no header here, unlike
        /// DotNetBar, where each panel shows its own header that expands it when clicked.
        /// </summary>
        public readonly SubItemsCollection Panels = new SubItemsCollection();
        public eSideBarAppearance Appearance;
        public ColorScheme ColorScheme = new ColorScheme();
        public ImageList Images;
        public bool UsingSystemColors;

        public SideBar()
        {
            buttons.Dock = DockStyle.Fill;
            buttons.FlowDirection = FlowDirection.TopDown;
            buttons.WrapContents = false;
            buttons.AutoScroll = true;
            header.Dock = DockStyle.Top;
            header.Height = 24;
            header.ImageAlign = ContentAlignment.MiddleLeft;
            header.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(buttons);
            Controls.Add(header);
        }

        public SideBarPanelItem ExpandedPanel
        {
            get { return expandedPanel; }
            set
            {
                if (expandedPanel != null) expandedPanel.SubItems.Changed -= OnItemsChanged;
                expandedPanel = value;
                if (expandedPanel != null) expandedPanel.SubItems.Changed += OnItemsChanged;
                Rebuild();
            }
        }

        private void OnItemsChanged(object sender, EventArgs e) { Rebuild(); }

        /// <summary>Lays out the header and buttons anew from the expanded panel as it is now.</summary>
        public void Rebuild()
        {
            buttons.Controls.Clear();
            if (expandedPanel == null) return;
            header.Text = expandedPanel.Text;
            header.Image = expandedPanel.Image;
            foreach (BaseItem item in expandedPanel.SubItems)
            {
                ButtonItem buttonItem = item as ButtonItem;
                // Items that are not ButtonItem are skipped and shown by nothing, whereas
                // DotNetBar's SideBar displays its other item types too.
                if (buttonItem == null) continue;
                Button button = new Button();
                button.Name = buttonItem.Name;
                button.Text = buttonItem.Text;
                button.Image = buttonItem.Image;
                button.TextImageRelation = TextImageRelation.ImageBeforeText;
                button.Width = Math.Max(ClientSize.Width - 8, 40);
                if (buttonItem.FontBold) button.Font = new Font(Font, FontStyle.Bold);
                button.Click += delegate { buttonItem.RaiseClick(); };
                buttons.Controls.Add(button);
            }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            Rebuild();
        }
    }
}
