/*
 * Wraps SDI-12 commands in a device shell command and writes them to a shared serial port without
 * reading any reply.
 */
using System;
using System.Diagnostics;
using Dorvinex;

namespace BelviVex
{
	public class SDI12Comm
	{
        readonly AldatorSerial _DecaSerial;
        readonly DecaLog _Log;
        public int PortNum = 0;

        public SDI12Comm(AldatorSerial decaSerial, DecaLog log, int numPorts)
		{
            _DecaSerial = decaSerial;
            _Log = log;
		}

		/// <summary>
		/// Sends an SDI-12 command.  All SDI-12 commands will be prefixed with "sdicmd"
        /// and the portnumber.
		/// </summary>
		public void SendCommand(string command)
		{
			try
			{
				Trace.Assert(command != null);

                // Clearing both buffers drops unread input, so a later read starts after this
                // command.
                _DecaSerial.DiscardInBuffer();
                _DecaSerial.DiscardOutBuffer();
                // With PortNum 2 and command "0M", the line sent is "sdicmd 2 ?0M!".
                _DecaSerial.WriteLine("sdicmd " + PortNum + " ?" + command + "!");
			}
			catch(TimeoutException e)
			{
				// Only timeouts are logged and swallowed; other exceptions reach the caller.
				_Log.Error(e.Message);
			}
		}
	}

    public class DecaSDI12Comm : SDI12Comm
    {
        public DecaSDI12Comm(AldatorSerial decaSerial, DecaLog log, int numPorts)
            : base(decaSerial, log, numPorts)
        {
        }

        public bool CheckFirmware()
        {
            SendCommand("post");

            throw new NotImplementedException();
        }
    }
}
