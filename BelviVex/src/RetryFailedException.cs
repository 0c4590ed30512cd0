/*
 * Thrown by PawkitComm.SendStandardCommand after its last attempt fails, with that attempt's
 * exception as the inner exception. It adds no data, and every constructor forwards its arguments
 * unchanged to BelviVexException.
 */
using System;

namespace BelviVex {
    public class RetryFailedException : BelviVexException {
        public RetryFailedException() {}
        public RetryFailedException(string message) : base(message) {}
        public RetryFailedException(string message, bool log) : base(message, log) {}
        public RetryFailedException(string message, Exception innerException) : base(message, innerException) {}
        public RetryFailedException(string message, Exception innerException, bool log) : base(message, innerException, log) {}
        public RetryFailedException(object source, string message, Exception innerException) : base(source, message, innerException) {}
        public RetryFailedException(object source, string message, Exception innerException, bool log) : base(source, message, innerException, log) {}
    }
}
