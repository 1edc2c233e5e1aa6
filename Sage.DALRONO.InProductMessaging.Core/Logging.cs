/*
 * Formats a message with string.Format and writes it as one line to the configured Trace
 * listeners.
 */
using System.Diagnostics;

namespace Sage.DALRONO.InProductMessaging.Core
{
    public static class Logging
    {
        public static void Log(string format, params object[] p)
        {
            Trace.WriteLine(string.Format(format, p));
        }
    }
}
