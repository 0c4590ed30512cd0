/*
 * Carries the package number and record range of a data package whose checksum did not match. No
 * constructor sets these fields, so the thrower fills them in, and GetMessage builds its text from
 * them rather than from Message.
 */
using System;

namespace BelviVex {
    public class BadChecksumException : BelviVexException {
        public uint FromRID;
        public uint NumRecords;
        public uint PackageNum;

        public BadChecksumException() { }
        public BadChecksumException(string message) : this(message, null, false) { }
        public BadChecksumException(string message, bool log) : this(message, null, log) { }
        public BadChecksumException(string message, Exception innerException) : this(null, message, innerException, false) { }
        public BadChecksumException(string message, Exception innerException, bool log) : this(null, message, innerException, log) { }
        public BadChecksumException(object source, string message, Exception innerException) : this(source, message, innerException, false) { }
        public BadChecksumException(object source, string message, Exception innerException, bool log)
            : base(source, message, innerException, log) { }

        /// <summary>
        /// The end RID is FromRID plus NumRecords: FromRID 100 with 20 records reads "From RID: 100
        /// to RID: 120".
        /// </summary>
        public string GetMessage() {
            return string.Format("Package #{0} had an incorrect checksum. From RID: {1} to RID: {2}", PackageNum, FromRID, FromRID + NumRecords);
        }
    }
}
