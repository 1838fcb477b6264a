using System;
using System.Diagnostics;

namespace SbaCommon
{
    /// <summary>
    /// Writes debug lines to the trace listeners of the process.
    /// </summary>
    public static class Logger
    {
        public static void WriteDebug(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("s") + " " + message);
        }

        public static void WriteDebug(string message, Exception exception)
        {
            WriteDebug(message + ": " + exception);
        }
    }
}
