/*
 * xUnit tests of how Log fans messages out to its loggers by level, names the calling method,
 * forwards through LogLogger and shuts down on Dispose, and of how FileLogger creates, appends to
 * and restarts its file. Recorder stands in for a real logger and keeps what each logger receives,
 * in order, so assertions can compare whole sequences. Tests that touch the disk work in a fresh
 * temporary folder or under a unique name, and delete it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Telmeria.Utility.Tests
{
    public class LogTests
    {
        // Records what arrives as "LEVEL method message", and "disposed" on Dispose.
        private class Recorder : ILogger
        {
            /// <summary>
            /// Public and in arrival order, so tests compare it directly against expected
            /// sequences.
            /// </summary>
            public List<string> Lines = new List<string>();

            public void Log(string message, string method, LogLevel level)
            {
                Lines.Add($"{level} {method} {message}");
            }

            public void Dispose()
            {
                Lines.Add("disposed");
            }
        }

        #region Log

        [Fact]
        public void EachLoggerGetsTheMessagesAtOrAboveItsLevel()
        {
            // The fixed provider makes every message carry "Caller.Method", so the expected lines
            // do not depend on where the call is made.
            Log log = new Log(() => "Caller.Method");
            Recorder info = new Recorder(), warn = new Recorder();
            List<string> lines = new List<string>();
            // A throwing logger ahead of the others is skipped.
            log.AddLogger(LogLevel.INFO, new CallbackWriter(line => throw new InvalidOperationException()));
            log.AddLogger(LogLevel.INFO, info);
            log.AddLogger(LogLevel.WARN, warn);
            log.AddLogger(LogLevel.FATAL, new CallbackWriter(lines.Add));

            // No logger listens at DEBUG, so the bad format string is never formatted.
            log.Debug("{0", 0);
            log.Info("i {0}", 1);
            log.Warn("w {0}{1}", 2, "x");
            // With no arguments the text is expected to pass through unformatted, so "e {x}"
            // arrives verbatim.
            log.Error("e {x}");
            log.Fatal("f {0}", 4);

            // info listens from INFO up and so gets four lines, in order, despite the throwing
            // logger registered before it.
            Assert.Equal(new[] { "INFO Caller.Method i 1", "WARN Caller.Method w 2x", "ERROR Caller.Method e {x}", "FATAL Caller.Method f 4" }, info.Lines);
            // warn listens from WARN up, so it must get entries 1 to 3 of info: WARN, ERROR and
            // FATAL.
            Assert.Equal(info.Lines.GetRange(1, 3), warn.Lines);
            // The callback receives a formatted line, "[LEVEL | middle field | method] message",
            // where the middle field is any text without a pipe.
            Assert.Matches(@"^\[FATAL \| [^|]+ \| Caller\.Method\] f 4$", Assert.Single(lines));
        }

        [Fact]
        public void TheDefaultProviderNamesTheCallingMethod()
        {
            Log log = new Log();
            Recorder recorder = new Recorder();
            log.AddLogger(LogLevel.DEBUG, recorder);

            log.Info("hello");

            // The default provider is expected to name the method that called Info, qualified with
            // its namespace and type.
            Assert.Equal("INFO Telmeria.Utility.Tests.LogTests.TheDefaultProviderNamesTheCallingMethod hello", Assert.Single(recorder.Lines));
        }

        [Fact]
        public void MainIsOneInstance()
        {
            Assert.Same(Log.Main, Log.Main);
        }

        [Fact]
        public void LogLoggerForwardsWithItsPrefix()
        {
            Log target = new Log(() => "Target.Method"), source = new Log(() => "Caller.Method");
            Recorder recorder = new Recorder();
            target.AddLogger(LogLevel.DEBUG, recorder);
            source.AddLogger(LogLevel.DEBUG, new LogLogger(target, "worker"));

            // The "{b}" argument is formatted once by source; target must pass "[worker] a {b}"
            // through unchanged, and the method name comes from source's provider, not target's.
            source.Warn("a {0}", "{b}");

            Assert.Equal("WARN Caller.Method [worker] a {b}", Assert.Single(recorder.Lines));
        }

        [Fact]
        public void DisposeDisposesEveryLoggerAndUnregistersThem()
        {
            // CreateTempSubdirectory gives a unique folder, so parallel runs never share app.log.
            string dir = Directory.CreateTempSubdirectory().FullName, path = Path.Combine(dir, "app.log");
            try
            {
                Log log = new Log(() => "Caller.Method");
                Recorder recorder = new Recorder();
                log.AddLogger(LogLevel.DEBUG, recorder);
                log.AddLogger(LogLevel.WARN, new FileLogger(path));
                log.Warn("one");
                log.Error("two");

                log.Dispose();
                // After Dispose this message must reach no logger: the recorder ends with
                // "disposed" and the file keeps two lines.
                log.Fatal("after");

                Assert.Equal(new[] { "WARN Caller.Method one", "ERROR Caller.Method two", "disposed" }, recorder.Lines);
                Assert.Equal(2, File.ReadAllLines(path).Length);
            }
            finally { Directory.Delete(dir, true); }
        }

        #endregion
        #region FileLogger

        [Fact]
        public void FileLoggerCreatesTheFolderAndAppends()
        {
            // Neither a nor b exists yet, so the logger has to create both folders.
            string dir = Directory.CreateTempSubdirectory().FullName, path = Path.Combine(dir, "a", "b", "app.log");
            try
            {
                using (FileLogger logger = new FileLogger(path))
                    logger.Log("one", "Caller.Method", LogLevel.WARN);
                // A second logger on the same path appends, giving two lines instead of one.
                using (FileLogger logger = new FileLogger(path))
                    logger.Log("two", "Caller.Method", LogLevel.ERROR);

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(2, lines.Length);
                Assert.Matches(@"^\[WARN \| [^|]+ \| Caller\.Method\] one$", lines[0]);
                Assert.Matches(@"^\[ERROR \| [^|]+ \| Caller\.Method\] two$", lines[1]);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void FileLoggerOnABareFileName()
        {
            // With no folder part the file lands in the working folder; the Guid keeps the name
            // unique.
            string path = $"bare-{Guid.NewGuid()}.log";
            try
            {
                using (FileLogger logger = new FileLogger(path))
                    logger.Log("one", "Caller.Method", LogLevel.INFO);

                Assert.Single(File.ReadAllLines(path));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void FileLoggerRestartsATooBigOrTooOldFile()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string big = Path.Combine(dir, "big.log"), old = Path.Combine(dir, "old.log"), fresh = Path.Combine(dir, "fresh.log");
            try
            {
                // One byte over MAX_FILESIZE, so this file counts as too big.
                File.WriteAllBytes(big, new byte[FileLogger.MAX_FILESIZE + 1]);
                File.WriteAllText(old, "old line\n");
                // Backdating the creation time by eight days makes this file count as too old,
                // while fresh is created now.
                File.SetCreationTimeUtc(old, DateTime.UtcNow.AddDays(-8));
                File.WriteAllText(fresh, "fresh line\n");

                foreach (string path in new[] { big, old, fresh })
                    new FileLogger(path).Dispose();

                Assert.Empty(File.ReadAllLines(big));
                Assert.Empty(File.ReadAllLines(old));
                // The fresh file is neither too big nor too old, so its existing line stays.
                Assert.Equal(new[] { "fresh line" }, File.ReadAllLines(fresh));
            }
            finally { Directory.Delete(dir, true); }
        }

        #endregion
    }
}
