/*
 * Carries no data of its own, so a catch handler can tell it apart only by its type. Every
 * constructor passes its arguments straight to BelviVexException, so an omitted source or inner
 * exception becomes null and an omitted log flag becomes false.
 */
using System;

namespace BelviVex {
    /// <summary>
    /// Thrown when the link to the device drops; it adds no fields to BelviVexException.
    /// </summary>
    public class LostConnectionException : BelviVexException {
        public LostConnectionException() { }
        public LostConnectionException(string message) : base(message) { }
        public LostConnectionException(string message, bool log) : base(message, log) { }
        public LostConnectionException(string message, Exception innerException) : base(message, innerException) { }
        public LostConnectionException(string message, Exception innerException, bool log) : base(message, innerException, log) { }
        public LostConnectionException(object source, string message, Exception innerException) : base(source, message, innerException) { }
        public LostConnectionException(object source, string message, Exception innerException, bool log) : base(source, message, innerException, log) { }
    }
}
