/*
 * The suite's input box: a modal dialog (title in Text) asking for one line of text (InputText), with OK
 * and Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Quavinia.Common.Controls.Forms
{
    /// <summary>
    /// Builds a small fixed, centred modal dialog in code, with one text field and OK and Cancel
    /// buttons. Each button carries its DialogResult, so ShowDialog returns OK or Cancel.
    /// AcceptButton and CancelButton let Enter and Escape press them. InputText reads and writes
    /// the field directly, so it can be preset before showing and read after closing.
    /// </summary>
    public class InputBoxDialog : Form
    {
        private readonly System.Windows.Forms.TextBox _input;

        public InputBoxDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 84);
            _input = new System.Windows.Forms.TextBox { Name = "txtInput", Location = new Point(12, 14), Size = new Size(296, 20) };
            var ok = new System.Windows.Forms.Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 48), Size = new Size(76, 26) };
            var cancel = new System.Windows.Forms.Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(232, 48), Size = new Size(76, 26) };
            Controls.AddRange(new Control[] { _input, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string InputText
        {
            get { return _input.Text; }
            set { _input.Text = value; }
        }
    }
}
