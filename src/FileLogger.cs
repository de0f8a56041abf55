using System;
using System.IO;
using System.Text;

namespace Telmeria.Utility
{
    // Bizarrely, nothing in the standard library supports a thread-safe rolling log.
    // We can't even implement it reasonably because there's not really a way to hook
    // into the StreamWriter's Write method.

    public class FileLogger : ILogger, IDisposable
    {
        /// <summary>
        /// 5 * 1024 * 1024 bytes; a file larger than this when a logger is constructed is recreated
        /// empty.
        /// </summary>
        public const int MAX_FILESIZE = 5242880;    // 5MB

        private TextWriter _writer;
        private Stream _file;

        public FileLogger(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    // Actually recreate the log if it's too old or too big
                    FileInfo info = new FileInfo(path);
                    // The age rule measures from creation time, so the file restarts once 7 days
                    // have passed since it was created, even if it was written to recently.
                    if ((DateTime.UtcNow - info.CreationTimeUtc) > new TimeSpan(7, 0, 0, 0) || info.Length > MAX_FILESIZE)
                    {
                        info.Delete();
                        File.Create(path).Dispose();
                        // Deleting and recreating a file can leave the old creation time in place,
                        // so it is set explicitly to restart the age count.
                        info.CreationTimeUtc = DateTime.UtcNow;
                    }
                }
                catch (Exception)
                {
                    // Ignore it and append anyway
                }
            }
            else
            {
                // Existing directory is a no-op
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.Create(path).Close();
            }

            // Append with FileShare.ReadWrite lets several loggers and outside readers have the
            // same file open at once.
            _file = File.Open(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            // Synchronized wraps the writer so concurrent Log calls do not interleave within one
            // message.
            _writer = TextWriter.Synchronized(new StreamWriter(_file, Encoding.UTF8));
        }

        public void Log(string message, string method, LogLevel level)
        {
            try
            {
                string log = $"[{level} | {DateTime.Now}";
                log += $" | {method}] {message}{Environment.NewLine}";
                lock (_writer)
                {
                    // Another logger on the same file may have written since, so each message
                    // starts at the file's current end rather than at this stream's own position.
                    _file.Seek(0, SeekOrigin.End);
                    _writer.Write(log);
                    // Flushing every message keeps the file current for other readers, at the cost
                    // of a write per call.
                    _writer.Flush();
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            _writer.Dispose();
            _file.Dispose();
        }
    }
}
