/*
 * Window helpers of the viewer: ProcessMessages lets the message queue run while a caller waits.
 */
using System.Windows.Forms;

namespace Quavinia.Common.Windows
{
    public static class WinUtil
    {
        public static void ProcessMessages()
        {
            Application.DoEvents();
        }
    }
}
