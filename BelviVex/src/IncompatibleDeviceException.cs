using System;

namespace BelviVex {
    /// <summary>
    /// Thrown when a connected device does not support what is asked of it; it adds no fields to
    /// BelviVexException.
    /// </summary>
    public class IncompatibleDeviceException : BelviVexException {
        public IncompatibleDeviceException() { }
        public IncompatibleDeviceException(string message) : base(message) { }
        public IncompatibleDeviceException(string message, bool log) : base(message, log) { }
        public IncompatibleDeviceException(string message, Exception innerException) : base(message, innerException) { }
        public IncompatibleDeviceException(string message, Exception innerException, bool log) : base(message, innerException, log) { }
        public IncompatibleDeviceException(object source, string message, Exception innerException) : base(source, message, innerException) { }
        public IncompatibleDeviceException(object source, string message, Exception innerException, bool log) : base(source, message, innerException, log) { }
    }
}
