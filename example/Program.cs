/*
 * Sends every message from DEBUG up to the console and WARN and above to a log file, then writes
 * at each level through the main log and through a second log that forwards into it, and finally
 * disposes the main log.
 */
using System;

namespace Telmeria.Utility.Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // The first command-line argument, if given, names the log file; otherwise it is
            // example.log in the working folder.
            string path = args.Length > 0 ? args[0] : "example.log";
            Log.Main.AddLogger(LogLevel.DEBUG, new CallbackWriter(Console.WriteLine));
            Log.Main.AddLogger(LogLevel.WARN, new FileLogger(path));

            Log worker = new Log();
            // worker has only this logger, so each of its messages goes into Log.Main marked
            // "worker".
            worker.AddLogger(LogLevel.DEBUG, new LogLogger(Log.Main, "worker"));

            Log.Main.Debug("Logging to {0}", path);
            Log.Main.Info("Started");
            Log.Main.Warn("Disk is {0}% full", 91);
            Log.Main.Error("Could not open {0}", "data.bin");
            Log.Main.Fatal("Stopping");
            worker.Info("Job {0} queued", 7);
            worker.Error("Job {0} failed", 7);

            Log.Main.Dispose();
        }
    }
}
