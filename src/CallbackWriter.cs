/*
 * Formats each entry as level, local time and method in brackets followed by the message, and
 * hands the string to the supplied callback.
 */
using System;

namespace Telmeria.Utility
{
    public class CallbackWriter : ILogger, IDisposable
    {
        private Action<string> _callback;

        public CallbackWriter(Action<string> callback)
        {
            _callback = callback;
        }

        public void Log(string message, string method, LogLevel level)
        {
            _callback($"[{level} | {DateTime.Now} | {method}] {message}");
        }

        public void Dispose()
        {
        }
    }
}
