/*
 * Drives AquaLabComm against a scripted Instrument whose script lists each command line, marked by
 * '>', followed by the reply lines for it. Each test builds its script from the connection
 * exchange in Device plus its own steps, and then connects. The tests check how commands are
 * formatted, and how replies, dump packages and error replies become values or exceptions.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using BelviVex;
using MoistureSorptionIsotherm;
using Xunit;

namespace AquaLinkRG.Tests
{
    public class AquaLabTests
    {
        /// <summary>
        /// Every connection first asks for the version and then sets the baud rate, so each script
        /// starts with these two exchanges.
        /// </summary>
        private static readonly string[] Device = { ">get -ver", "AS4 1.23", ">set -baud 4", "OK" };

        private static Instrument Start(params string[] replies)
        {
            // The test's replies follow the connection exchange in the order the calls are made.
            return new Instrument(Device.Concat(replies).ToArray());
        }

        private static AquaLabComm Connect(Instrument instrument)
        {
            var comm = new AquaLabComm(instrument.Port, instrument.Log);
            comm.Connect();
            return comm;
        }

        /// <summary>
        /// A dump package: the records, then their count and the checksum the device puts after it.
        /// </summary>
        private static string[] Package(params string[] records)
        {
            string count = records.Length.ToString();
            // Each record adds its character codes plus 13, and the count adds its codes plus 32;
            // the total is cut to 16 bits. For Package("ab") that is (97+98+13)+49+32 = 289,
            // giving the final line "1 289".
            int sum = records.Sum(r => r.Sum(c => (int)c) + 13) + count.Sum(c => (int)c) + 32;
            return records.Concat(new[] { count + " " + (ushort)sum }).ToArray();
        }

        [Fact]
        public void Connect_TakesOnlyAnAquaLabSeries4()
        {
            using (var instrument = Start(">get -sn", "AL0001"))
            using (var comm = Connect(instrument))
            {
                Assert.True(comm.IsConnected);
                Assert.Equal(123, comm.GetVer().GetWholeVersionNum());
                Assert.Equal("AL0001", comm.GetSN());
            }
            // A version reply naming another device must be refused and must leave the object
            // disconnected.
            using (var instrument = new Instrument(">get -ver", "ASIG 1.00"))
            using (var comm = new AquaLabComm(instrument.Port, instrument.Log))
            {
                Assert.Throws<IncompatibleDeviceException>(() => comm.Connect());
                Assert.False(comm.IsConnected);
            }
        }

        [Fact]
        public void Download_ParsesRecordsAndVerifiesTheChecksum()
        {
            string[] records = { "1,757000000,,0,0.5012,25.01,300,Apple_pie", "2,757000100,Bob,4,0.6,25,280,Cal,12.5,GAB1,757000000,0,1.1,2.2,3.3" };
            // In order, the script holds a full dump of two records with its write-back exchange,
            // a range dump, an acknowledged dump of the second record alone, and a range dump
            // whose count line carries a wrong checksum.
            using (var instrument = Start(new[] { ">dump -all 2" }.Concat(Package(records))
                .Concat(new[] { ">dump -write", "0 0", ">dump -range 1 2" }).Concat(Package(records))
                .Concat(new[] { ">ack" }).Concat(Package(records[1]))
                .Concat(new[] { ">dump -range 5 1", records[0], "1 0" }).ToArray()))
            using (var comm = Connect(instrument))
            {
                var all = comm.DumpAll(2);
                Assert.Equal(2, all.Count);
                Assert.Equal(757000000, all[0].AldatorSeconds);
                // An empty user field reads as Admin, and underscores in the annotation read as
                // spaces.
                Assert.Equal("Admin", all[0].DeviceUser);
                Assert.Equal(0.5012f, all[0].WaterActivity);
                Assert.Equal("Apple pie", all[0].Annotation);
                // The longer second record carries the moisture content, the equation type and its
                // coefficients after the common fields.
                Assert.Equal(RecordTypes.CALIBRATION, all[1].RecordType);
                Assert.Equal("New Aw: Cal", all[1].Annotation);
                Assert.Equal(12.5f, all[1].MoistureContent);
                Assert.Equal(MSIEquationType.GAB, all[1].EquationType);
                Assert.Equal(new[] { 1.1f, 2.2f, 3.3f }, all[1].EquationCoefs);

                Assert.Equal(new uint[] { 1, 2 }, comm.DumpRange(1, 2).Select(r => r.RecordID));
                Assert.Equal(2u, comm.Ack(null).Single().RecordID);
                // The reply's checksum 0 does not match, and the exception reports the starting
                // record ID that was asked for.
                Assert.Equal(5u, Assert.Throws<BadChecksumException>(() => comm.DumpRange(5, 1)).FromRID);
            }
        }

        [Fact]
        public void Equations_WrittenFromModelsAreReadBackAsTheSameModels()
        {
            var created = new DateTime(2020, 1, 1);
            var models = new MSIModelFile();
            models.Add(new DLPModel { Name = "Pear", Created = created, Temperature = 20, B0 = 0.1, B1 = 0.2, B2 = 0.3, B3 = 0.4 });
            models.Add(new GABModel { Name = "Apple pie", Created = created, Temperature = 25, C1 = 1.5, Mo = 0.25, K = 0.75 });
            // Names go out with underscores in place of spaces, and the creation date goes out as
            // seconds since 2000-01-01. 2020-01-01 is 7305 days later, and 7305 × 86400 =
            // 631152000. Slot 2 answers with an empty reply after the two stored equations.
            using (var instrument = Start(">reset -eqn", "OK",
                ">set -eqn 0 Pear 2 631152000 20 0.1 0.2 0.3 0.4", "OK", ">get -eqn 0", "Pear 2 631152000 20 0.1 0.2 0.3 0.4",
                ">set -eqn 1 Apple_pie 0 631152000 25 1.5 0.25 0.75", "OK", ">get -eqn 1", "Apple_pie 0 631152000 25 1.5 0.25 0.75",
                ">get -eqn 2", ""))
            using (var comm = Connect(instrument))
            {
                comm.SetEquation(new MSIModelCollection(models));
                var read = comm.GetEquations();

                var dlp = read.DLPEquations.Single();
                Assert.Equal(new[] { 0.1, 0.2, 0.3, 0.4 }, new[] { dlp.B0, dlp.B1, dlp.B2, dlp.B3 });
                var gab = read.GABEquations.Single();
                Assert.Equal("Apple pie", gab.Name);
                Assert.Equal(created, gab.Created);
                Assert.Equal(new[] { 1.5, 0.25, 0.75 }, new[] { gab.C1, gab.Mo, gab.K });
                Assert.Empty(read.BETEquations);
            }
        }

        [Fact]
        public void EraseData_AsksForConfirmation()
        {
            // Erasing sends the confirmation answer after the prompt; any reply to it other than
            // OK must throw.
            using (var instrument = Start(">erase", "Erase memory (yes/no)?", ">yes", "OK"))
            using (var comm = Connect(instrument))
                comm.EraseData();
            using (var instrument = Start(">erase", "Erase memory (yes/no)?", ">yes", "DataFlash FAIL"))
            using (var comm = Connect(instrument))
                Assert.Throws<BelviVexException>(() => comm.EraseData());
        }

        [Fact]
        public void ErrorReply_RaisesErrorResponseException()
        {
            // Nothing is scripted past the connection, so each command here meets an error reply.
            using (var instrument = Start())
            using (var comm = Connect(instrument))
            {
                // The exception names the failing command, both in its message and in Command.
                Assert.Contains("get -eqn 5", Assert.Throws<ErrorResponseException>(() => comm.GetEquation(5)).Message);
                Assert.Equal("get -eqn 5", Assert.Throws<ErrorResponseException>(() => comm.GetEquation(5)).Command);
                // No retries still sends the command once.
                comm.MaxNumRetries = 0;
                Assert.Equal("set -lang 9", Assert.Throws<ErrorResponseException>(() => comm.SetLang(9)).Command);
                Assert.Throws<ErrorResponseException>(() => comm.EraseWithConfirm(null));
            }
        }

        [Fact]
        public void Settings_AreSentInTheFormTheDeviceReads()
        {
            using (var instrument = Start(">get -lang", "2", ">set -lang 3", "OK", ">set -tolerance 1.5", "OK",
                ">post -init", "Code Good!", ">post", "Code Corrupt!", ">login secret 3", "OK", ">set -pid 7", "OK"))
            using (var comm = Connect(instrument))
            {
                Assert.Equal(2, comm.GetLang());
                comm.SetLang(3);
                comm.SetTolerance(1.5f);
                // True sends "post -init" and false sends "post"; "Code Good!" reads as good
                // firmware and "Code Corrupt!" as bad.
                Assert.True(comm.IsFirmwareGood(true));
                Assert.False(comm.IsFirmwareGood(false));
                comm.Login("secret", 3);
                comm.SetPID(7);
            }
        }

        [Fact]
        public void Numbers_KeepTheirDecimalPointUnderACommaCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // A comma-decimal culture checks that numbers are still written and parsed with '.'.
            // The finally block puts the old culture back, so later tests on this thread are
            // unaffected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var instrument = Start(new[] { ">set -temp 25.5", "OK", ">set -wtoffset 0.25", "OK", ">dump -all 1" }
                    .Concat(Package("1,757000000,,0,0.5012,25.01,300,Apple_pie")).Concat(new[] { ">dump -write", "0 0" }).ToArray()))
                using (var comm = Connect(instrument))
                {
                    comm.SetTemperature(25.5f);
                    comm.SetWtOffset(0.25);
                    Assert.Equal(0.5012f, comm.DumpAll(1).Single().WaterActivity);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
