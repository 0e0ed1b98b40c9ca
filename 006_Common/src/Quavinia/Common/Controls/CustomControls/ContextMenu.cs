/*
 * The suite's context menu. Holds RadMenuItem / RadMenuSeparatorItem entries and, on Show, builds a
 * ContextMenuStrip from them: checked and enabled states are taken from the items, sub items become
 * sub menus, and clicking an entry clicks its item (which toggles IsChecked when CheckOnClick).
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace Quavinia.Common.Controls.CustomControls
{
    public class ContextMenu : Component
    {
        private ContextMenuStrip _strip;

        public ContextMenu()
        {
            Items = new RadItemOwnerCollection();
        }

        public ContextMenu(IContainer container) : this()
        {
            container.Add(this);
        }

        public RadItemOwnerCollection Items { get; private set; }

        public string ThemeName { get; set; }

        /// <summary>Shows the menu at a point of the control's client area.</summary>
        public void Show(Control control, Point location)
        {
            Build().Show(control, location);
        }

        /// <summary>Shows the menu at a point of the screen.</summary>
        public void Show(Point screenLocation)
        {
            Build().Show(screenLocation);
        }

        private ContextMenuStrip Build()
        {
            if (_strip != null) _strip.Dispose();
            _strip = new ContextMenuStrip();
            foreach (RadItem item in Items) _strip.Items.Add(MakeItem(item));
            return _strip;
        }

        private static ToolStripItem MakeItem(RadItem item)
        {
            if (item is RadMenuSeparatorItem) return new ToolStripSeparator { Name = item.Name };
            var mi = new ToolStripMenuItem(item.Text) { Name = item.Name, Enabled = item.Enabled, Tag = item };
            var radItem = item as RadMenuItem;
            if (radItem != null)
            {
                mi.Checked = radItem.IsChecked;
                foreach (RadItem sub in radItem.Items) mi.DropDownItems.Add(MakeItem(sub));
            }
            if (mi.DropDownItems.Count == 0) mi.Click += (s, e) => item.PerformClick();
            return mi;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _strip != null) _strip.Dispose();
            base.Dispose(disposing);
        }
    }
}
