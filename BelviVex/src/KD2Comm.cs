/*
 * Extends Ech2oComm, always without a radio, and adds one automatic-mode command.
 */
using Dorvinex;

namespace BelviVex
{
	public class KD2Comm : Ech2oComm
	{
		#region Constructors

		public KD2Comm(string portName, DecaLog log, int numPorts)
            : base(portName, log, numPorts, false)
        {
		}

		#endregion

        public void SetAutoMode(int start, int stop, uint interval)
        {
            // Sent with retry, and any reply other than OK throws.
            SendStandardCommand("auto " + start + " " + stop + " " + interval, true);
        }
	}
}
