// Stand-in for the BitFactory.Logging library (Logger, FileLogger): only the members the comm log
// calls. Each entry is one time-stamped line tagged with the application, appended to a file.
using System;
using System.IO;

namespace BitFactory.Logging
{
    public abstract class Logger
    {
        public string Application { get; set; }

        public void LogInfo(string message)
        {
            Write(string.Format("<{0}> [{1}] Info: {2}", Application, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), message));
        }

        protected abstract void Write(string line);
    }

    public class FileLogger : Logger
    {
        private readonly string _FileName;

        public FileLogger(string fileName)
        {
            _FileName = fileName;
        }

        protected override void Write(string line)
        {
            lock (this)
                File.AppendAllText(_FileName, line + Environment.NewLine);
        }
    }
}
