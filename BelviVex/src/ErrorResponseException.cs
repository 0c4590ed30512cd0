/*
 * Raised when the device answers a command with ERROR. The message is built from the command text,
 * for example "The command 'get -rch' returned ERROR", and Command keeps that text. The
 * parameterless constructor leaves Command null.
 */
using System;

namespace BelviVex {
    public class ErrorResponseException : BelviVexException {
        public string Command;

        public ErrorResponseException() {}
        public ErrorResponseException(string command) : this(command, null, false) { }
        public ErrorResponseException(string command, bool log) : this(command, null, log) { }
        public ErrorResponseException(string command, Exception innerException) : this(null, command, innerException, false) { }
        public ErrorResponseException(string command, Exception innerException, bool log) : this(null, command, innerException, log) { }
        public ErrorResponseException(object source, string command, Exception innerException) : this(source, command, innerException, false) { }
        public ErrorResponseException(object source, string command, Exception innerException, bool log)
            : base(source, GetMessage(command), innerException, log) { Command = command; }

        /// <summary>
        /// Static because it runs inside the base constructor call, before the instance exists.
        /// </summary>
        private static string GetMessage(string command) {
            return string.Format("The command '{0}' returned ERROR", command);
        }
    }
}
