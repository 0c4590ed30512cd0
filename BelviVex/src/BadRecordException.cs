/*
 * Reports a record line that could not be parsed. ParseRecord sets RecordString to the raw line
 * and keeps the original error as the inner exception, and leaves the package fields unset. Every
 * constructor passes its arguments straight to BelviVexException.
 */
using System;

namespace BelviVex {
    public class BadRecordException : BelviVexException {
        public string RecordString;
        public uint FromRID;
        public uint NumRecords;
        public uint PackageNum;

        public BadRecordException() { }
        public BadRecordException(string message) : base(message) { }
        public BadRecordException(string message, bool log) : base(message, log) { }
        public BadRecordException(string message, Exception innerException) : base(message, innerException) { }
        public BadRecordException(string message, Exception innerException, bool log) : base(message, innerException, log) { }
        public BadRecordException(object source, string message, Exception innerException) : base(source, message, innerException) { }
        public BadRecordException(object source, string message, Exception innerException, bool log) : base(source, message, innerException, log) { }
    }
}
