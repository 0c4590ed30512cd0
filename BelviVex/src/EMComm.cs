/*
 * Adds nothing to Ech2oComm; the constructor forwards every argument unchanged.
 */
using Dorvinex;

namespace BelviVex {
    public class EMComm : Ech2oComm {
        public EMComm(string portName, DecaLog log, int numPorts, bool hasRadio)
            : base(portName, log, numPorts, hasRadio) { }
    }
}
