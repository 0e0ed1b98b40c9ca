// Stand-in for the kernel32/user32 event calls of the 3-D view (CreateEvent, SetEvent, ResetEvent,
// CloseHandle, MsgWaitForMultipleObjects), which Mono does not have: an event handle is a
// ManualResetEvent kept in a table; the wait returns the index of the first set event, or
// WAIT_TIMEOUT (258) when none is set within the time given.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Quavinia.Common.Declarations
{
    public static partial class WindowsDeclarations
    {
        private static readonly Dictionary<IntPtr, ManualResetEvent> _events = new Dictionary<IntPtr, ManualResetEvent>();
        private static int _lastEvent;

        public static IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name)
        {
            lock (_events)
            {
                IntPtr h = new IntPtr(++_lastEvent);
                _events[h] = new ManualResetEvent(initialState);
                return h;
            }
        }

        public static bool SetEvent(IntPtr hEvent) { return Find(hEvent)?.Set() ?? false; }

        public static bool ResetEvent(IntPtr hEvent) { return Find(hEvent)?.Reset() ?? false; }

        public static bool CloseHandle(IntPtr handle)
        {
            lock (_events)
            {
                ManualResetEvent e;
                if (!_events.TryGetValue(handle, out e)) return false;
                _events.Remove(handle);
                e.Close();
                return true;
            }
        }

        public static uint MsgWaitForMultipleObjects(uint count, IntPtr[] handles, bool waitAll, uint milliseconds, uint wakeMask)
        {
            WaitHandle[] waits = new WaitHandle[count];
            for (int i = 0; i < count; i++)
            {
                waits[i] = Find(handles[i]);
                if (waits[i] == null) return 0xFFFFFFFF;
            }
            int ms = milliseconds == 0xFFFFFFFF ? Timeout.Infinite : (int)milliseconds;
            if (waitAll)
                return WaitHandle.WaitAll(waits, ms) ? 0u : 258u;
            int index = WaitHandle.WaitAny(waits, ms);
            return index == WaitHandle.WaitTimeout ? 258u : (uint)index;
        }

        private static ManualResetEvent Find(IntPtr h)
        {
            lock (_events)
            {
                ManualResetEvent e;
                return _events.TryGetValue(h, out e) ? e : null;
            }
        }
    }
}
