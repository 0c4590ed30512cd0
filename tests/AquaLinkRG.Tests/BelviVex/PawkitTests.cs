/*
 * Checks the Pawkit and Pawkit testbed comm classes against the scripted instrument process:
 * connecting, reading the version, the testbed's refusal of a plain Pawkit, and that logged
 * traffic hides the login password while a serial-number callback fires.
 */
using System.IO;
using BelviVex;
using Xunit;

namespace AquaLinkRG.Tests
{
    public class PawkitTests
    {
        [Fact]
        public void Pawkit_ConnectsAndReadsItsVersion()
        {
            using (var instrument = new Instrument(">get -ver", "PK 1.02"))
            using (var comm = new PawkitComm(instrument.Port, instrument.Log))
            {
                comm.Connect();
                Assert.True(comm.IsConnected);
                // "PK 1.02" gives 102: the version digits joined without the point.
                Assert.Equal(102, comm.GetVer().GetWholeVersionNum());
            }
        }

        [Fact]
        public void PawkitTestbed_ConnectsOnlyToATestbed()
        {
            using (var instrument = new Instrument(">get -ver", "DS 2.10"))
            using (var comm = new PawkitTestbedComm(instrument.Port, instrument.Log))
            {
                comm.Connect();
                // "DS 2.10" gives 210.
                Assert.Equal(210, comm.GetVer().GetWholeVersionNum());
            }
            using (var instrument = new Instrument(">get -ver", "PK 1.02"))
            using (var comm = new PawkitTestbedComm(instrument.Port, instrument.Log))
            {
                // A testbed comm that finds a "PK" version refuses the connection and is left
                // disconnected.
                Assert.Throws<BelviVexException>(() => comm.Connect());
                Assert.False(comm.IsConnected);
            }
        }

        [Fact]
        public void Traffic_IsLoggedWithPasswordsMaskedAndFiresSerialEvents()
        {
            using (var instrument = new Instrument(">login secret", "OK", ">get -sn", "PK0042"))
            using (var comm = new PawkitComm(instrument.Port, instrument.Log))
            {
                int fired = 0;
                comm.Connect();
                // The comm log is set after Connect, so it holds the login and serial-number
                // traffic.
                comm.CommLog = new AldatorCommLog(instrument.Dir, "Pawkit", false);
                // The callback is tied to the serial number "PK0042", which the get -sn reply then
                // returns, so it runs once.
                comm.RegisterSerialEvent(() => fired++, "PK0042");
                comm.Login("secret");
                comm.GetSN();
                string log = File.ReadAllText(Path.Combine(instrument.Dir, "AldatorComm.Log"));
                Assert.Contains("<Pawkit>", log);
                // The password is masked whole: six letters appear as eight asterisks.
                Assert.Contains("login ********", log);
                Assert.Contains("get -sn", log);
                Assert.DoesNotContain("secret", log);
                Assert.Equal(1, fired);
            }
        }
    }
}
