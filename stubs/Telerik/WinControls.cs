// Stand-in for Telerik.WinControls (Telerik UI for WinForms): the base item of menus and combo boxes, the
// item collection, display styles and the root element of a control. Plain objects; the controls that
// show them build Windows Forms items from them.
using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Telerik.WinControls
{
    public enum DisplayStyle { None, Image, Text, ImageAndText }

    public enum RadDropDownStyle { DropDown, DropDownList }

    /// <summary>An item of a menu or list: name, text, tag, enabled state and a Click event.</summary>
    public class RadItem
    {
        public string Name { get; set; } = "";
        public virtual string Text { get; set; } = "";
        public object Tag { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visibility { get; set; } = true;
        /// <summary>The item whose Items hold this one (null at the top of a menu).</summary>
        public RadItem ParentItem { get; internal set; }

        public event EventHandler Click;

        /// <summary>Does what a click of the user does.</summary>
        public virtual void PerformClick()
        {
            if (!Enabled) return;
            OnClick(EventArgs.Empty);
        }

        protected virtual void OnClick(EventArgs e)
        {
            Click?.Invoke(this, e);
        }

        public override string ToString() { return Text; }
    }

    /// <summary>Items of a menu, a menu item or a combo box; records the owner item as ParentItem.</summary>
    public class RadItemOwnerCollection : Collection<RadItem>
    {
        private readonly RadItem _owner;

        public RadItemOwnerCollection() { }
        public RadItemOwnerCollection(RadItem owner) { _owner = owner; }

        public event EventHandler Changed;

        public void AddRange(params RadItem[] items)
        {
            foreach (RadItem item in items) Add(item);
        }

        protected override void InsertItem(int index, RadItem item)
        {
            item.ParentItem = _owner;
            base.InsertItem(index, item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void SetItem(int index, RadItem item)
        {
            item.ParentItem = _owner;
            base.SetItem(index, item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void RemoveItem(int index)
        {
            this[index].ParentItem = null;
            base.RemoveItem(index);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            foreach (RadItem item in this) item.ParentItem = null;
            base.ClearItems();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The root element of a control; its ForeColor is passed to the control that owns it.</summary>
    public class RootRadElement
    {
        private readonly System.Windows.Forms.Control _owner;

        public RootRadElement(System.Windows.Forms.Control owner) { _owner = owner; }

        public Color ForeColor
        {
            get { return _owner.ForeColor; }
            set { _owner.ForeColor = value; }
        }

        public Color BackColor
        {
            get { return _owner.BackColor; }
            set { _owner.BackColor = value; }
        }
    }
}
