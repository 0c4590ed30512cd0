using System.IO;
using BitFactory.Logging;

namespace BelviVex {
    /// <summary>
    /// Appends traffic to AldatorComm.Log in the given directory, tagged with the source name.
    /// </summary>
    public class AldatorCommLog {
        private readonly Logger _FileLogger;
        private readonly bool _WriteEmptyString;

        public AldatorCommLog(string directory, string source, bool writeEmptyString) {
            _WriteEmptyString = writeEmptyString;
            _FileLogger = new FileLogger(Path.Combine(directory, "AldatorComm.Log")) {
                Application = source
            };
        }

        public void Log(string message) {
            // Null and empty messages are dropped unless the constructor asked to keep them.
            if(string.IsNullOrEmpty(message) && !_WriteEmptyString)
                return;
            _FileLogger.LogInfo(message);
        }
    }
}
