/*
 * Routes messages to registered loggers by severity. Each level has its own list, and a logger
 * added under a minimum level receives that level and every higher one, because Write walks from
 * the message's level down to DEBUG. The Debug to Fatal helpers tag each entry with the calling
 * method's name, which by default is read from the stack trace. Main hands out one shared instance
 * created on first use, and Dispose disposes and clears every registered logger.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Threading;

namespace Telmeria.Utility
{
    public class Log : IDisposable
    {
        #region Statics

        // Compensates for the inline functions

        public delegate string CallerProvider();

        #endregion
        #region Fields/Constructors

        private static Log _instance;

        private CallerProvider _getCaller;
        /// <summary>
        /// One list per level below OFF, indexed by the level's numeric value; OFF only sets the
        /// array's size.
        /// </summary>
        private List<ILogger>[] _loggers;
            
        public Log(CallerProvider getCaller = null)
        {
            _getCaller = getCaller ?? GetCallingMethod;
            _loggers = new List<ILogger>[(int)LogLevel.OFF];
            for (int i = 0; i < (int)LogLevel.OFF; i++)
                _loggers[i] = new List<ILogger>();
        }

        #endregion
        #region Public Properties

        public static Log Main
        {
            get
            {
                // Two threads racing on first access may each build an instance, but only the first
                // one stored is ever handed out.
                if (_instance == null)
                    Interlocked.CompareExchange(ref _instance, new Log(), null);
                return _instance;
            }
        }

        #endregion
        #region Public Methods

        public void AddLogger(LogLevel minimumLevel, ILogger logger)
        {
            lock (_loggers)
                _loggers[(int)minimumLevel].Add(logger);
        }

        public void Write(string method, LogLevel level, string message, object[] formatArgs)
        {
            string formatted = null;
            // Registration takes the same lock, so loggers can be added while other threads write.
            lock (_loggers)
            {
                // For example, an Error (3) visits lists 3, 2, 1 and 0, so a logger added at WARN
                // (2) gets it, while a Debug (0) visits only list 0.
                for (LogLevel i = level; i >= 0; i--)
                    foreach (ILogger logger in _loggers[(int)i])
                    {
                        // Formatting happens once, and only if some logger will receive the
                        // message; with no args the text is not passed to String.Format, so
                        // literal braces are kept.
                        if (formatted == null)
                            formatted = formatArgs.Length > 0 ? String.Format(message, formatArgs) : message;
                        // A throwing logger is skipped so the remaining loggers still get the
                        // entry.
                        try { logger.Log(formatted, method, level); }
                        catch (Exception) { }
                    }
            }
        }

        public void Debug(string message, params object[] formatArgs)
        {
            Write(_getCaller(), LogLevel.DEBUG, message, formatArgs);
        }

        public void Info(string message, params object[] formatArgs)
        {
            Write(_getCaller(), LogLevel.INFO, message, formatArgs);
        }

        public void Warn(string message, params object[] formatArgs)
        {
            Write(_getCaller(), LogLevel.WARN, message, formatArgs);
        }

        public void Error(string message, params object[] formatArgs)
        {
            Write(_getCaller(), LogLevel.ERROR, message, formatArgs);
        }

        public void Fatal(string message, params object[] formatArgs)
        {
            Write(_getCaller(), LogLevel.FATAL, message, formatArgs);
        }

        #endregion
        #region Private Methods

        private static string GetCallingMethod()
        {
            string method;
            try
            {
                StackTrace trace = new StackTrace();
                // Frame 0 is this method and frame 1 the Debug-to-Fatal helper, so frame 2 is the
                // code that logged; any failure here, such as a shallower stack, gives <unknown>.
                MethodBase caller = trace.GetFrame(2).GetMethod();
                method = $"{caller.ReflectedType.Namespace}.{caller.ReflectedType.Name}.{caller.Name}";
            }
            catch
            {
                method = "<unknown>";
            }
            return method;
        }

        #endregion
        #region Dispose Pattern

        public void Dispose()
        {
            for (LogLevel i = LogLevel.DEBUG; i < LogLevel.OFF; i++)
            {
                foreach (ILogger logger in _loggers[(int)i])
                    logger.Dispose();
                _loggers[(int)i].Clear();
            }
        }

        #endregion
    }

    public enum LogLevel
    {
        DEBUG = 0,
        INFO,
        WARN,
        ERROR,
        FATAL,
        OFF
    }

    public interface ILogger : IDisposable
    {
        void Log(string message, string method, LogLevel level);
    }
}
