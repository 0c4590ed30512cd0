/*
 * Adds SDI12Comm access to EMComm, sharing the base serial connection with a single SDI12Comm.
 */
using Dorvinex;

namespace BelviVex {
    public class EM50Comm : EMComm {
        private readonly SDI12Comm _SDI12;
        /// <summary>
        /// Sets the port on the one shared SDI12Comm and returns it, so the latest call decides the
        /// port for every holder.
        /// </summary>
        public SDI12Comm SDI12(int portNum) {
            _SDI12.PortNum = portNum;
            return _SDI12;
        }

        public EM50Comm(string portName, DecaLog log, int numPorts, bool hasRadio)
            : base(portName, log, numPorts, hasRadio) {
            _SDI12 = new SDI12Comm(_DecaSerial, log, numPorts);
        }
    }
}
