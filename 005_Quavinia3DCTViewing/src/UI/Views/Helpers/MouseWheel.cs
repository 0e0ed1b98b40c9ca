/*
 * Mouse wheel notifications for a window handle, as the views use them: direction +1 for a notch
 * away from the user, -1 towards, and shift 1 while Shift is held. On Mono the notifications come
 * from the control's own MouseWheel event (there is no message hook to register).
 */
using System;
using System.Windows.Forms;

namespace Quavinia.Common.Mouse
{
    public delegate void WheelDelegate(int direction, int shift);

    public class MouseWheel
    {
        public event WheelDelegate OnMouseWheel;

        private Control _control;

        public MouseWheel(IntPtr hwnd)
        {
            _control = Control.FromHandle(hwnd);
            if (_control != null)
                _control.MouseWheel += new MouseEventHandler(control_MouseWheel);
        }

        public void Unregister()
        {
            if (_control != null)
                _control.MouseWheel -= new MouseEventHandler(control_MouseWheel);
            _control = null;
        }

        private void control_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta == 0 || OnMouseWheel == null) return;
            OnMouseWheel(Math.Sign(e.Delta), (Control.ModifierKeys & Keys.Shift) != 0 ? 1 : 0);
        }
    }
}
