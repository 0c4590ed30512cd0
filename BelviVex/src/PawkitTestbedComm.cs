/*
 * Drives a test bed over a serial port. Connect opens the port and accepts the device only if the
 * first space-separated word of its "get -ver" reply is "DS". SendStandardCommand sends one line
 * per attempt and counts it as done only when the reply is exactly "OK". Any reply that IsError
 * recognises is raised as an error, and any other reply is unexpected.
 */
using Dorvinex;
using System;
using System.IO.Ports;
using System.Runtime.CompilerServices;

namespace BelviVex
{
    public class PawkitTestbedComm : DecaComm
    {
        public PawkitTestbedComm(string portName, DecaLog log) :
            base(portName, log)
        {
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Connect()
        {
            if (IsConnected)
            {
                return;
            }
            // The flag is set before the version query is sent. Any failure after that point,
            // including a wrong device type, resets the flag and is rethrown as one connection
            // error.
            try
            {
                _DecaSerial.Open();
                IsConnected = true;
                string reply = this.SendCommandGetLine("get -ver", false);
                // For example, a reply of "DS 1.2" passes this check, while an empty reply or "XX
                // 1.2" fails it.
                if (reply.Split(' ')[0] != "DS")
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                IsConnected = false;
                throw new BelviVexException("Could not connect to Pawkit Test Bed.");
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Connect(string portName)
        {
            _DecaSerial.PortName = portName;
            Connect();
        }

        /// <summary>
        /// Clearing the flag also closes the serial port.
        /// </summary>
        public override void Disconnect()
        {
            if (!IsConnected)
            {
                return;
            }
            IsConnected = false;
        }

        public override void SendStandardCommand(string command, bool retry)
        {
            // With MaxNumRetries at zero, the command is sent once and its failure is thrown.
            for (int i = 0; i < Math.Max(MaxNumRetries, 1); i++)
            {
                try
                {
                    string response = this.SendCommandGetLine(command, false);

                    // Check if we have the error code
                    if (this.IsError(response))
                    {
                        throw new ErrorResponseException();
                    }

                    if (response != "OK")
                    {
                        throw new UnexpectedResponse(command, response);
                    }
                }
                catch (Exception ex)
                {
                    if (!retry || this.MaxNumRetries == 0)
                    {
                        throw;
                    }

                    // With MaxNumRetries at 3 and retry on, failures on attempts 0 and 1 try
                    // again, and a failure on attempt 2 throws RetryFailedException around the
                    // last error.
                    if (i >= this.MaxNumRetries - 1)
                    {
                        throw new RetryFailedException(this, "SendCommandGetFloat()", ex, true);
                    }

                    continue;
                }

                break;
            }
        }
    }
}
