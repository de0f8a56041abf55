/*
 * Forwards each entry to a target Log with the same method and level, prefixing the message with
 * the name in brackets.
 */
using System;

namespace Telmeria.Utility
{
    public class LogLogger : ILogger, IDisposable
    {
        private Log _target;
        private string _prefix;

        public LogLogger(Log target, string name)
        {
            _target = target;
            _prefix = '[' + name + "] ";
        }

        public void Log(string message, string method, LogLevel level)
        {
            // Empty args stop the target from reformatting the text, so braces in it stay literal.
            _target.Write(method, level, _prefix + message, new object[0]);
        }

        public void Dispose()
        {

        }
    }
}
