/*
 * The suite's panel: a plain panel that shows its Text as a caption in its top left corner.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Quavinia.Common.Controls.CustomControls
{
    public class Panel : System.Windows.Forms.Panel, ISupportInitialize
    {
        public Panel()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public string ThemeName { get; set; }

        [Browsable(true)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!string.IsNullOrEmpty(Text))
                TextRenderer.DrawText(e.Graphics, Text, Font, new Point(4, 4), ForeColor);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
