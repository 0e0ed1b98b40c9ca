/*
 * The suite's message box: a modal dialog with a message, an icon and the buttons of a CustomButtons set
 * (OK, or Yes and No); Show returns the DialogResult of the button pressed (closing it otherwise gives
 * Cancel for OK boxes and No for Yes/No boxes).
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quavinia.Common.Declarations;

namespace Quavinia.Common.Controls.Forms
{
    /// <summary>
    /// Builds a fixed-size modal message dialog in code. The private constructor places an optional
    /// system icon, a message label and one or two buttons. The static Show overloads create it,
    /// and ShowBox shows it modally over the active form and disposes it. Escape presses the
    /// rightmost button (No or OK) and Enter presses Yes or OK.
    /// </summary>
    public class MsgBox : Form
    {
        private MsgBox(string text, string title, QuaviniaEnums.CustomButtons buttons, QuaviniaEnums.CustomIcon? icon)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 130);

            int left = 12;
            if (icon.HasValue)
            {
                // Only Warning gets the warning icon; Question and Confirm both show the question
                // icon.
                Icon sys = icon.Value == QuaviniaEnums.CustomIcon.Warning ? SystemIcons.Warning : SystemIcons.Question;
                Controls.Add(new PictureBox { Image = sys.ToBitmap(), Location = new Point(12, 16), Size = new Size(32, 32) });
                // The label then starts at 56 instead of 12, so its width is 360 - 56 - 12 = 292
                // rather than 336.
                left = 56;
            }
            Controls.Add(new Label { Name = "lblMessage", Text = text, Location = new Point(left, 16), Size = new Size(ClientSize.Width - left - 12, 64) });

            if (buttons == QuaviniaEnums.CustomButtons.YesNo)
            {
                AddButton("btnYes", "Yes", DialogResult.Yes, 184);
                CancelButton = AddButton("btnNo", "No", DialogResult.No, 272);
            }
            else
            {
                CancelButton = AddButton("btnOK", "OK", DialogResult.OK, 272);
            }
            // The lookup by name finds the button that AddButton has just added to Controls under
            // that name.
            AcceptButton = (IButtonControl)Controls[buttons == QuaviniaEnums.CustomButtons.YesNo ? "btnYes" : "btnOK"];
        }

        private System.Windows.Forms.Button AddButton(string name, string text, DialogResult result, int left)
        {
            var b = new System.Windows.Forms.Button { Name = name, Text = text, DialogResult = result, Location = new Point(left, 92), Size = new Size(76, 26) };
            Controls.Add(b);
            return b;
        }

        public static DialogResult Show(string text, string title, QuaviniaEnums.CustomButtons buttons)
        {
            return ShowBox(new MsgBox(text, title, buttons, null));
        }

        public static DialogResult Show(string text, string title, QuaviniaEnums.CustomButtons buttons, QuaviniaEnums.CustomIcon icon)
        {
            return ShowBox(new MsgBox(text, title, buttons, icon));
        }

        private static DialogResult ShowBox(MsgBox box)
        {
            using (box)
            {
                Form owner = Form.ActiveForm;
                // An owner is passed only when it is another form, so the dialog centres over it.
                // With no active form, the box is shown without an owner.
                return owner != null && owner != box ? box.ShowDialog(owner) : box.ShowDialog();
            }
        }
    }
}
