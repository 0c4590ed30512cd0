/*
 * Reports a reply that does not match what a command expects. One constructor family takes a
 * single line and fills Response, and the other takes several lines and fills FullResponse. Each
 * of these constructors sets only one of the two fields, and the parameterless one leaves all
 * three null. Both families build the message through a static GetMessage, because it runs before
 * the instance exists.
 */
using System;
using System.Collections.Generic;


namespace BelviVex {
    public class UnexpectedResponse : BelviVexException {
        public string Command;
        public string Response;
        public IEnumerable<string> FullResponse;

        public UnexpectedResponse() {}
        /// <summary>
        /// A string argument picks this family, because string is not an IEnumerable&lt;string&gt;.
        /// </summary>
        public UnexpectedResponse(string command, string response) : this(command, response, null, false) { }
        public UnexpectedResponse(string command, string response, bool log) : this(command, response, null, log) { }
        public UnexpectedResponse(string command, string response, Exception innerException) : this(null, command, response, innerException, false) { }
        public UnexpectedResponse(string command, string response, Exception innerException, bool log) : this(null, command, response, innerException, log) { }
        public UnexpectedResponse(object source, string command, string response, Exception innerException) : this(source, command, response, innerException, false) { }
        public UnexpectedResponse(object source, string command, string response, Exception innerException, bool log)
            : base(source, GetMessage(command, response), innerException, log) {
            Command = command; 
            Response = response;
        }

        /// <summary>
        /// Example: command "get -rch" with reply "X" gives "Sent: get -rch, Received: X".
        /// </summary>
        private static string GetMessage(string command, string response) {
            return string.Format("Sent: {0}, Received: {1}", command, response);
        }

        public UnexpectedResponse(string command, IEnumerable<string> response) : this(command, response, null, false) { }
        public UnexpectedResponse(string command, IEnumerable<string> response, bool log) : this(command, response, null, log) { }
        public UnexpectedResponse(string command, IEnumerable<string> response, Exception innerException) : this(null, command, response, innerException, false) { }
        public UnexpectedResponse(string command, IEnumerable<string> response, Exception innerException, bool log) : this(null, command, response, innerException, log) { }
        public UnexpectedResponse(object source, string command, IEnumerable<string> response, Exception innerException) : this(source, command, response, innerException, false) { }
        public UnexpectedResponse(object source, string command, IEnumerable<string> response, Exception innerException, bool log)
            : base(source, GetMessage(command, response), innerException, log) {
            Command = command; 
            // The sequence is stored by reference and not copied, so a lazy sequence is enumerated
            // again when FullResponse is read.
            FullResponse = response;
        }

        /// <summary>
        /// Each line ends with a newline, so an empty sequence gives "Sent: cmd" followed by
        /// "Received: " alone, and a null sequence throws while the message is built.
        /// </summary>
        private static string GetMessage(string command, IEnumerable<string> response) {
            var msg = string.Format("Sent: {0}\n", command);
            msg += "Received: ";
            foreach(var line in response)
                msg += line + "\n";
            return msg;
        }
    }
}
