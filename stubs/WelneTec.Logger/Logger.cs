// Stand-in for the maker's logging library WelneTec.Logger, which no registry serves: only the
// members TelbeTia calls. Each message is appended as one dated line to FileLocation/FileName.
using System;
using System.IO;

namespace WelneTec.Logger
{
    public static class Log
    {
        public enum MessageType { Information, Warning, Error }
    }

    public class Logger
    {
        public enum LogTypes { File }

        private static readonly object FileLock = new object();

        public LogTypes LogType { get; set; }
        public string FileLocation { get; set; }
        public string FileName { get; set; }

        public void RecordMessage(string message, Log.MessageType messageType)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, messageType, message, Environment.NewLine);
            lock (FileLock)
            {
                File.AppendAllText(Path.Combine(FileLocation ?? "", FileName), line);
            }
        }
    }
}
