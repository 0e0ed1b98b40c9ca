/*
 * The suite's pop-up window: a fixed dialog with a caption strip across its top (Caption).
 */
using System.Drawing;
using System.Windows.Forms;

namespace Quavinia.Common.Controls.Forms
{
    /// <summary>
    /// Sets up a fixed, centred dialog-style form that cannot be minimised or maximised, and docks
    /// a 40-pixel bold caption label across its top. Caption reads and writes that label's text,
    /// which is separate from the window title held in Text.
    /// </summary>
    public class PopUpForm : Form
    {
        private readonly Label _caption;

        public PopUpForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            _caption = new Label
            {
                Name = "lblCaption",
                Dock = DockStyle.Top,
                Height = 40,
                Font = new Font(FontFamily.GenericSansSerif, 12F, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(12, 0, 0, 0)
            };
            Controls.Add(_caption);
        }

        public string Caption
        {
            get { return _caption.Text; }
            set { _caption.Text = value; }
        }
    }
}
