/*
 * The suite's log: writes a line, or an exception with its stack, to the trace listeners.
 */
using System;
using System.Diagnostics;

namespace Quavinia.Common.Diagnostics
{
    public static class Log
    {
        public static void Write(string message)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, message));
        }

        public static void Write(Exception exception)
        {
            Write(exception.ToString());
        }
    }
}
