using System;
using System.IO;

namespace Quavinia.Common.Diagnostics
{
    /// <summary>
    /// Application log: each entry is appended, with its time, to Quavinia.log in the temp folder
    /// and sent to the trace listeners. Failing to write the log never disturbs the caller.
    /// </summary>
    public static class Log
    {
        private static readonly object _sync = new object();

        public static string FileName { get; set; } = Path.Combine(Path.GetTempPath(), "Quavinia.log");

        public static void Write(string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message;
            System.Diagnostics.Trace.WriteLine(line);
            lock (_sync)
            {
                try
                {
                    File.AppendAllText(FileName, line + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }

        public static void Write(Exception exception)
        {
            if (exception != null)
                Write(exception.ToString());
        }
    }
}
