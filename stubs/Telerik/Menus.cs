// Stand-in for the menu and combo box items of Telerik.WinControls.UI (Telerik UI for WinForms).
using System;
using Telerik.WinControls;

namespace Telerik.WinControls.UI
{
    /// <summary>A menu entry: may be checked (CheckOnClick toggles it on a click) and may hold sub items.</summary>
    public class RadMenuItem : RadItem
    {
        public RadMenuItem()
        {
            Items = new RadItemOwnerCollection(this);
        }

        public RadMenuItem(string text) : this()
        {
            Text = text;
        }

        public RadMenuItem(string text, object tag) : this(text)
        {
            Tag = tag;
        }

        public bool CheckOnClick { get; set; }

        public bool IsChecked { get; set; }

        public RadItemOwnerCollection Items { get; private set; }

        public override void PerformClick()
        {
            if (!Enabled) return;
            if (CheckOnClick) IsChecked = !IsChecked;
            OnClick(EventArgs.Empty);
        }
    }

    public class RadMenuSeparatorItem : RadItem
    {
    }

    /// <summary>An entry of a combo box; Value is the object it stands for.</summary>
    public class RadComboBoxItem : RadItem
    {
        public RadComboBoxItem() { }

        public RadComboBoxItem(string text, object value)
        {
            Text = text;
            Value = value;
        }

        public object Value { get; set; }
    }
}
