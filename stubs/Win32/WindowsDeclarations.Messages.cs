// Stand-in for user32's SendMessage (Win32), which Mono does not have: the message is handed,
// synchronously, to the message handler (WndProc) of the window that owns the handle, on that
// window's own thread, and the handler's result is returned.
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Quavinia.Common.Declarations
{
    public static partial class WindowsDeclarations
    {
        private static readonly MethodInfo _wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Control target = Control.FromHandle(hWnd);
            if (target == null)
                return IntPtr.Zero;

            Func<IntPtr> deliver = () =>
            {
                object[] args = { Message.Create(hWnd, msg, wParam, lParam) };
                _wndProc.Invoke(target, args);
                return ((Message)args[0]).Result;
            };
            return target.InvokeRequired ? (IntPtr)target.Invoke(deliver) : deliver();
        }
    }
}
