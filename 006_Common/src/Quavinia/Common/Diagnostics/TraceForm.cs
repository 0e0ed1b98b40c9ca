/*
 * Shows trace text in an always-on-top list on a background worker thread. AddTrace stores each
 * text in a shared static field and sends a custom message to the saved window handle, and the
 * window appends that text when the message arrives. Closing the window clears the shared state so
 * a later call opens it again.
 */
using System;
using System.Windows.Forms;

namespace Quavinia.Common.Diagnostics
{
    public partial class TraceForm : Form
    {
        private static System.ComponentModel.BackgroundWorker formThread = null;
        private static TraceForm _currentForm = null;
        private static System.IntPtr _currentHandle = IntPtr.Zero;
        // WM_APP + 1: Mono's Windows Forms uses WM_USER + 1 itself (mouse enter), so that id never reaches DefWndProc there.
        private static int _textMessage = 0x8000 + 1;
        private static string _currentMessage = "";
        private static readonly object _messageLock = new object();

        public TraceForm()
        {
            InitializeComponent();
        }

        protected override void DefWndProc(ref Message m)  
        {
            // Form does not handle this message id, so it reaches default processing, where the
            // stored text is added and selected so the list scrolls to it.
            if (m.Msg == _textMessage)
            {
                list.Items.Add(_currentMessage);
                list.SelectedIndex = list.Items.Count - 1;
            }

            base.DefWndProc(ref m);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            _currentHandle = this.Handle;
            base.OnHandleCreated(e);
        }

        private static void formThread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            _currentForm = new TraceForm();
            _currentForm.SetTopLevel(true);
            // ShowDialog blocks this worker thread, running the window's message loop until it
            // closes; the following lines then reset the shared state.
            _currentForm.ShowDialog();
            
            _currentForm.Dispose();
            _currentForm = null;
            _currentHandle = IntPtr.Zero;
            formThread = null;
        }

        public static void Display()
        {
            formThread = new System.ComponentModel.BackgroundWorker();
            formThread.DoWork += new System.ComponentModel.DoWorkEventHandler(formThread_DoWork);
            formThread.RunWorkerAsync();
        }

        public static void AddTrace(string text)
        {
            // The first call only starts the window; its text is not added.
            if (formThread == null && _currentForm == null)
            {
                Display();
            }
            else
            {
                System.ComponentModel.BackgroundWorker worker = formThread;
                if (worker.IsBusy != true)
                    return;

                lock (_messageLock)
                {
                    // Waits until the window has its handle, or until it has closed.
                    System.Threading.SpinWait.SpinUntil(() => _currentHandle != IntPtr.Zero || formThread != worker || !worker.IsBusy);

                    _currentMessage = text;

                    // Bounce message off message queue to avoid logging issues.
                    Declarations.WindowsDeclarations.SendMessage(_currentHandle, _textMessage, IntPtr.Zero, IntPtr.Zero);
                }
            }
        }


    }

}
