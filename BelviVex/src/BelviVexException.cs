/*
 * Root of this library's exceptions, built on DecaException. Every overload forwards to the base,
 * filling a missing source or inner exception with null and a missing log flag with false, so
 * subclasses pass only the arguments they need.
 */
using Dorvinex;
using System;

namespace BelviVex {
    public class BelviVexException : DecaException {
        public BelviVexException() {}
        public BelviVexException(string message) : base(message, null, false) {}
        public BelviVexException(string message, bool log) : base(message, null, log) {}
        public BelviVexException(string message, Exception innerException) : base(null, message, innerException, false) {}
        public BelviVexException(string message, Exception innerException, bool log) : base(null, message, innerException, log) {}
        public BelviVexException(object source, string message, Exception innerException) : base(source, message, innerException, false) {}
        public BelviVexException(object source, string message, Exception innerException, bool log) : base(source, message, innerException, log) {}
    }
}
