/*
 * Drives the Ech2o, EM, EM50 and KD2 comm classes against a scripted instrument process, one short
 * exchange per test. Each Instrument is given, in order, every command line the comm should send
 * (marked with '>') followed by the lines the instrument answers, and the comm is opened on the
 * port that process reports. A test then connects, calls the comm methods in the same order as the
 * script and checks how the reply text was parsed into numbers, enums, strings or times.
 */
using System;
using System.Linq;
using BelviVex;
using Ech2oProbes;
using Xunit;

namespace AquaLinkRG.Tests
{
    public class Ech2oTests
    {
        [Fact]
        public void ScanAndPorts_AreReadPerPort()
        {
            using (var instrument = new Instrument(">scan", "812 0 455 1023 3", ">set -ports 1 0 1 2 0", "OK", ">get -ports", "1 0 1 2 0"))
            using (var comm = new Ech2oComm(instrument.Port, instrument.Log, 5, false))
            {
                comm.Connect();
                // Scan gives one integer per port, five here, in reply order, including the 0 and
                // the 1023.
                Assert.Equal(new[] { 812, 0, 455, 1023, 3 }, comm.Scan());
                // The script holds numeric probe codes, so plain ints are cast to ProbeTypes; this
                // list is exactly the one in the scripted set command.
                comm.SetPorts(new[] { 1, 0, 1, 2, 0 }.Select(p => (ProbeTypes)p).ToArray());
                // An all-default port list is not in the script, and the call is expected to throw
                // RetryFailedException whose inner exception is an ErrorResponseException.
                Assert.IsType<ErrorResponseException>(Assert.Throws<RetryFailedException>(() => comm.SetPorts(new ProbeTypes[5])).InnerException);
                // GetPorts turns the reply "1 0 1 2 0" back into ProbeTypes, compared here as
                // ints.
                Assert.Equal(new[] { 1, 0, 1, 2, 0 }, comm.GetPorts().Select(p => (int)p));
                comm.Disconnect();
                Assert.False(comm.IsConnected);
            }
        }

        [Fact]
        public void StatusAndShow_AreParsedFromTheirLines()
        {
            // ping -stat answers with label lines, each followed by a value line; show answers
            // with several lines, one of them empty.
            using (var instrument = new Instrument(">ping -stat", "Battery", "3620", "RSSI", "-71",
                ">show", "Echo 10b.", "V3.5D Copyright (c) 2006-2007", "", "Id:Echo Logger Version: 13", "Radio: 1 Wake: 15 Resets: 5"))
            using (var comm = new Ech2oComm(instrument.Port, instrument.Log, 5, false))
            {
                comm.Connect();
                var status = comm.GetStatus();
                Assert.Equal(3620, status.Battery);
                Assert.Equal(-71, status.RSSI);
                var info = comm.Show();
                Assert.Equal("Echo 10b.", info.LoggerType);
                // The name is the text between "Id:" and "Version:", so "Id:Echo Logger Version:
                // 13" yields "Echo Logger " with its trailing space and firmware "13".
                Assert.Equal("Echo Logger ", info.LoggerName);
                Assert.Equal("13", info.FirmwareVersion);
                // "Radio: 1 Wake: 15 Resets: 5" fills the radio mode, wake interval and reset
                // count in that order.
                Assert.Equal(new[] { 1, 15, 5 }, new[] { info.RadioMode, info.WakeInterval, info.NumResets });
            }
        }

        [Fact]
        public void Time_IsReadInTheFormItIsSet()
        {
            using (var instrument = new Instrument(">set -t 9:5:3", "OK", ">get -t", "9:5:3"))
            using (var comm = new Ech2oComm(instrument.Port, instrument.Log, 5, false))
            {
                comm.Connect();
                // The time goes out as hours, minutes and seconds without leading zeros, 09:05:03
                // becoming "9:5:3"; the date is not sent.
                comm.SetTime(new DateTime(2024, 3, 7, 9, 5, 3));
                // Only the time of day is compared, since the reply carries no date.
                Assert.Equal(new TimeSpan(9, 5, 3), comm.GetTime().TimeOfDay);
            }
        }

        [Fact]
        public void RadioSettings_AreReadAndWritten()
        {
            using (var instrument = new Instrument(">get -rch", "3", ">set -rch 4", "OK", ">get -rsch", "1A", ">set -rsch 1B", "OK",
                ">get -rmode", "4", ">get -rver", "1234"))
            using (var comm = new EMComm(instrument.Port, instrument.Log, 5, true))
            {
                comm.Connect();
                Assert.Equal(3, comm.Radio.GetChannel());
                comm.Radio.SetChannel(4);
                // The sub-channel is hexadecimal: "1A" reads as 26, and 27 is written below as
                // "1B".
                Assert.Equal(26, comm.Radio.GetSubChannel());
                comm.Radio.SetSubChannel(27);
                // The mode reply "4" maps to TWOWAY.
                Assert.Equal(RadioComm.RadioMode.TWOWAY, comm.Radio.GetMode());
                // Each digit of "1234" becomes one version part.
                Assert.Equal(new uint[] { 1, 2, 3, 4 }, comm.Radio.GetVersion());
            }
        }

        [Fact]
        public void SDI12_CommandGoesToTheChosenPort()
        {
            using (var instrument = new Instrument(">sdicmd 2 ?0M!", "00023"))
            using (var comm = new EM50Comm(instrument.Port, instrument.Log, 5, false))
            {
                comm.Connect();
                // The command text is wrapped as "?0M!" and sent with the chosen SDI-12 port, 2.
                comm.SDI12(2).SendCommand("0M");
                // The instrument's reply comes back as a list of lines, one here.
                Assert.Equal(new[] { "00023" }, comm.GetResponse());
            }
        }

        [Fact]
        public void KD2_AutoModeIsSent()
        {
            using (var instrument = new Instrument(">auto 1 5 10", "OK"))
            using (var comm = new KD2Comm(instrument.Port, instrument.Log, 1))
            {
                comm.Connect();
                // The three values go out space separated after "auto".
                comm.SetAutoMode(1, 5, 10);
            }
        }
    }
}
