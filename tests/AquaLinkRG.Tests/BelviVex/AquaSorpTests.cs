/*
 * Drives AquaSorpComm against a scripted Instrument in the same command-and-reply form. The tests
 * check the connection, the record dump, temperature, mode, configuration and scale queries, and
 * calibration and stage values under a comma-decimal culture.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using BelviVex;
using Xunit;

namespace AquaLinkRG.Tests
{
    public class AquaSorpTests
    {
        /// <summary>
        /// This version reply is accepted and reads back as 205; the AquaLab reply "AS4 1.23" is
        /// refused.
        /// </summary>
        private static readonly string[] Device = { ">get -ver", "ASIG 2.05", ">set -baud 4", "OK" };

        private static AquaSorpComm Connect(Instrument instrument)
        {
            var comm = new AquaSorpComm(instrument.Port, instrument.Log);
            comm.Connect();
            return comm;
        }

        [Fact]
        public void Connect_TakesOnlyAnAquaSorp()
        {
            using (var instrument = new Instrument(Device))
            using (var comm = Connect(instrument))
            {
                Assert.True(comm.IsConnected);
                Assert.Equal(205, comm.GetVer().GetWholeVersionNum());
            }
            using (var instrument = new Instrument(">get -ver", "AS4 1.23"))
            using (var comm = new AquaSorpComm(instrument.Port, instrument.Log))
            {
                Assert.Throws<IncompatibleDeviceException>(() => comm.Connect());
                Assert.False(comm.IsConnected);
                // The port was let go, so another one can be tried.
                using (var aquaSorp = new Instrument(Device))
                {
                    comm.Connect(aquaSorp.Port);
                    Assert.True(comm.IsConnected);
                }
            }
        }

        [Fact]
        public void DumpAll_ReadsRecordsWithTheirFlags()
        {
            // The asserted fields are the first three (seconds, Aw, weight), the fifth as the
            // adsorption flag (1 true, 0 false) and the sixth as the flag word.
            using (var instrument = new Instrument(Device.Concat(new[] { ">dump -all", "100,0.512,1.2345,300,1,5,25.0", "200,0.6,1.3,250,0,1024,25.1" }).ToArray()))
            using (var comm = Connect(instrument))
            {
                var records = comm.DumpAll(0);
                Assert.Equal(new uint[] { 100, 200 }, records.Select(r => r.DecaSeconds));
                Assert.Equal(0.512, records[0].Aw);
                Assert.Equal(1.2345, records[0].weight);
                Assert.True(records[0].IsAdsorption);
                // Flag word 5 must set MSP430Reset and SettingsChanged but not ScaleReset, and
                // 1024 must set DataSpike without MSP430Reset.
                Assert.True(records[0].Flags.MSP430Reset && records[0].Flags.SettingsChanged && !records[0].Flags.ScaleReset);
                Assert.False(records[1].IsAdsorption);
                Assert.True(records[1].Flags.DataSpike && !records[1].Flags.MSP430Reset);
            }
        }

        [Fact]
        public void TemperatureModeAndConfig_AreSentAndReadInTheDevicesForm()
        {
            // SetTemp sends the target and the maintain flag as 1, and INC_FR_50 goes out as mode
            // 1. The temperature reply is read back in the same two-field form.
            using (var instrument = new Instrument(Device.Concat(new[] { ">set -temp 25.5 1", "OK", ">set -mode 1", "OK", ">get -temp", "25.5 1", ">get -config", "4097", ">show -s", "Acme,W2,S42" }).ToArray()))
            using (var comm = Connect(instrument))
            {
                comm.SetTemp(25.5, true);
                comm.SetMode(AquaSorpComm.Mode.INC_FR_50);
                var temperature = comm.GetTemperature();
                Assert.Equal(25.5, temperature.Target);
                Assert.True(temperature.MaintainTemp);
                var config = comm.GetConfig();
                // Config word 4097 must read as storage disabled and logged in, with no isotherm
                // running.
                Assert.True(config.DisableDataStorage && config.LoggedIn && !config.IsothermRunning);
                // The comma-separated scale reply splits into its three parts.
                Assert.Equal(new[] { "Acme", "W2", "S42" }, comm.ShowScaleInfo());
            }
        }

        [Fact]
        public void CalibrationAndStage_AreReadAndSentWithTheirDecimalPoints()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under a comma-decimal culture, replies and commands must still use '.'; the finally
            // block restores the culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Calibration comes as two reply lines of comma-separated values, the second with
                // a space after its comma. Each line is read as one array of doubles.
                using (var instrument = new Instrument(Device.Concat(new[] { ">get -cal", "0.343,0.795", "1, 2", ">set -stage 0.1 0.9 250 300.5", "OK" }).ToArray()))
                using (var comm = Connect(instrument))
                {
                    var cal = comm.GetCal();
                    Assert.Equal(new[] { 0.343, 0.795 }, cal[0]);
                    Assert.Equal(new[] { 1.0, 2.0 }, cal[1]);
                    comm.SetStage(0.1, 0.9, 250, 300.5);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
