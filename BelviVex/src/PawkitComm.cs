/*
 * Serial link to the device on top of DecaComm. Connect opens the port once and tracks the state
 * in IsConnected. SendStandardCommand sends a command that must be answered with OK, retrying
 * failed attempts up to MaxNumRetries times.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Dorvinex;

namespace BelviVex {
    public class PawkitComm : DecaComm {
        public PawkitComm(string portName, DecaLog log)
            : base(portName, log) { }

        /// <summary>
        /// Synchronized locks on this instance, so two threads cannot open the port at once. An
        /// existing connection returns at once, and a failure resets the flag and throws a fixed
        /// message without the original error attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Connect() {
            if (IsConnected) return;
            try {
                _DecaSerial.Open();
                IsConnected = true;
            } catch(Exception) {
                IsConnected = false;
                throw new BelviVexException("Could not connect to Pawkit.");
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Connect(string portName) {
            _DecaSerial.PortName = portName;
            Connect();
        }

        /// <summary>
        /// Clearing the flag also closes the serial port.
        /// </summary>
        public override void Disconnect() {
            if(!IsConnected) return;
            IsConnected = false;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
        SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public override void SendStandardCommand(string command, bool retry) {
            // With MaxNumRetries at zero the command is sent once and not retried.
            for(int retryNum = 0; retryNum < Math.Max(MaxNumRetries, 1); retryNum++) {
                try {
                    // OK is the only success reply; an ERROR reply or anything else throws and is
                    // handled by the catch below.
                    var line = SendCommandGetLine(command, false);
                    
                    // ErrorResponseException is thrown here without a command, so its Command is
                    // null.
                    if(IsError(line))
                        throw new ErrorResponseException();
                    else if(line != "OK")
                        throw new UnexpectedResponse(command, line);
                    
                    break;
                } catch(Exception ex) {
                    // Without retry, or with MaxNumRetries at zero, the original exception reaches
                    // the caller unchanged.
                    if(!retry || MaxNumRetries == 0)
                        throw;
                    // The last failed attempt is wrapped. With MaxNumRetries 3, failures at tries
                    // 0 and 1 loop again, and a failure at try 2 throws RetryFailedException with
                    // log set.
                    if(retryNum >= MaxNumRetries - 1)
                        throw new RetryFailedException(this, "SendCommandGetFloat()", ex, true);
                }
            }
        }
    }
}
