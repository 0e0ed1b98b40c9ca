/*
 * The suite's vertical scroll bar (a plain one that can join a container) and the bars that the views drag
 * to split their panes (plain controls; the views move them and lay out their panes around them).
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Quavinia.Common.Controls.CustomControls
{
    public class VScrollBar : System.Windows.Forms.VScrollBar
    {
        public VScrollBar() { }

        public VScrollBar(IContainer container) : this()
        {
            container.Add(this);
        }
    }

    public class HorizontalSplitter : Control, ISupportInitialize
    {
        public HorizontalSplitter()
        {
            Cursor = Cursors.SizeNS;
            Height = 5;
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class VerticalSplitter : Control, ISupportInitialize
    {
        public VerticalSplitter()
        {
            Cursor = Cursors.SizeWE;
            Width = 5;
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
