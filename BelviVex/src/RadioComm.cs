/*
 * Reads and sets radio settings by sending text commands through a DecaComm. Setters go through
 * SendStandardCommand, which expects OK. The channel and version getters read one reply line and
 * turn a missing radio or an unparsable reply into -1 or zeros instead of throwing.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Dorvinex;

namespace BelviVex {
    public class RadioComm {
        private readonly DecaComm _Comm;
        private DecaLog _Log;

        public RadioComm(DecaComm comm, DecaLog log) {
            _Comm = comm;
            _Log = log;
        }

        public void Initialize() {
            _Comm.SendStandardCommand("post -radio", true);
        }

        /// <summary>
        /// The enum's integer value is sent, so TWOWAY_24 goes out as "set -rmode 3".
        /// </summary>
        public void SetMode(RadioMode mode) {
            _Comm.SendStandardCommand("set -rmode " + (int)mode, true);
        }

        /// <summary>
        /// The reply integer is cast without a range check, so a value above 6 yields an unnamed
        /// RadioMode.
        /// </summary>
        public RadioMode GetMode() {
            return (RadioMode)_Comm.SendCommandGetInt("get -rmode", true);
        }

        /// <summary>
        /// TryParse sets channel to 0 on failure, so the ternary puts -1 back.
        /// </summary>
        public int GetChannel() {
            var resp = _Comm.SendCommandGetLine("get -rch", false);
            int channel = -1;
            if(resp != "No Radio")
                channel = int.TryParse(resp, out channel) ? channel : -1;
            return channel;
        }

        public void SetChannel(uint channel) {
            // A channel that RangeChecker.InRange rejects sends nothing and raises no error.
            if(RangeChecker.InRange(channel, 6u))
                _Comm.SendStandardCommand("set -rch " + channel, true);
        }

        /// <summary>
        /// The reply is hexadecimal: "1F" reads as 31.
        /// </summary>
        public int GetSubChannel() {
            var resp = _Comm.SendCommandGetLine("get -rsch", false);
            int channel = -1;
            if(resp != "No Radio")
                channel = int.TryParse(resp, NumberStyles.AllowHexSpecifier, null, out channel) ? channel : -1;
            return channel; 
        }

        public void SetSubChannel(uint subChannel) {
            // Sent as uppercase hex, the inverse of GetSubChannel: 31 goes out as "set -rsch 1F".
            _Comm.SendStandardCommand(string.Format("set -rsch {0:X}", subChannel), true);
        }

        public uint[] GetVersion() {
            var version = new uint[4];
            var resp = _Comm.SendCommandGetLine("get -rver", false);
            if(resp == "No Radio Installed")
                return version;
            // The reply must be exactly four characters, one per version part: "2103" gives {2, 1,
            // 0, 3}. A non-digit character leaves 0 in its slot, and any other reply length
            // returns four zeros.
            var m = new Regex(@"^(.)(.)(.)(.)$").Match(resp);
            if(!m.Success)
                return version;
            for(int i = 1; i < m.Groups.Count; i++)
                uint.TryParse(m.Groups[i].Value, out version[i - 1]);
            return version;
        }

        public enum RadioMode {
            OFF, 
            TRANSMIT_ONLY, 
            TWOWAY_6TO6, 
            TWOWAY_24, 
            TWOWAY, 
            CONFIRM_TRANSMIT, 
            CONFIRM_TWOWAY_24
        }
    }
}
