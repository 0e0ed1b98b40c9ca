/*
 * The panel shown over the 3-D view while the engine prepares the volume: a caption, an info line,
 * a progress bar and a Cancel button (CancelPressed).
 */
using System.Drawing;
using System.Windows.Forms;
using Quavinia.Common.Declarations;

namespace Quavinia._3DCT.Viewing.UI.Panels
{
    /// <summary>
    /// Lays the child controls out at fixed pixel positions, stacked about 25 pixels apart with no
    /// anchoring, so resizing the panel does not move or stretch them.
    /// </summary>
    public class Progress3D : UserControl
    {
        /// <summary>
        /// Raised from the Cancel button's Click handler, which checks for null at click time, so
        /// clicking with no subscriber does nothing.
        /// </summary>
        public event BaseDelegate CancelPressed;

        private Label lblCaption = new Label();
        private Label lblInfo = new Label();
        private ProgressBar progress = new ProgressBar();
        private Button btnCancel = new Button();

        public Progress3D()
        {
            // Child controls that set no ForeColor of their own pick up this white; the button
            // sets system colours itself so it stays readable on its own background.
            ForeColor = Color.White;
            lblCaption.SetBounds(10, 10, 300, 20);
            lblInfo.SetBounds(10, 35, 300, 20);
            progress.SetBounds(10, 60, 300, 16);
            btnCancel.SetBounds(10, 85, 80, 24);
            btnCancel.Text = "Cancel";
            btnCancel.BackColor = SystemColors.Control;
            btnCancel.ForeColor = SystemColors.ControlText;
            btnCancel.Click += delegate { if (CancelPressed != null) CancelPressed(); };
            Controls.AddRange(new Control[] { lblCaption, lblInfo, progress, btnCancel });
        }

        public bool ShowProgress
        {
            get { return progress.Visible; }
            set { progress.Visible = value; }
        }

        public void SetCaption(string caption)
        {
            lblCaption.Text = caption;
            lblCaption.Visible = true;
        }

        public void SetInfo(string info)
        {
            lblInfo.Text = info;
            lblInfo.Visible = true;
        }

        public void SetInfo(string info, int percent)
        {
            SetInfo(info);
            // ProgressBar.Value throws outside Minimum..Maximum (0..100 by default), so the
            // percent is clamped first: 130 becomes 100 and -5 becomes 0.
            progress.Value = percent < 0 ? 0 : percent > 100 ? 100 : percent;
            progress.Visible = true;
        }

        public void ShowCancel(bool show)
        {
            btnCancel.Visible = show;
        }

        /// <summary>
        /// SetCaption and SetInfo make their labels visible again, but the bar and button come back
        /// only through ShowProgress, SetInfo with a percent, or ShowCancel.
        /// </summary>
        public void HideAll()
        {
            lblCaption.Visible = false;
            lblInfo.Visible = false;
            progress.Visible = false;
            btnCancel.Visible = false;
        }
    }
}
