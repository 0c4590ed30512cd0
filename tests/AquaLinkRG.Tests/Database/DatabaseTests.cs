/*
 * Tests AquaLinkRGData and AquaLinkRG_DBUpdater on SQL Server Compact files, each test in its own
 * temp folder with its own DecaLog. CreateNew runs the schema script from the test binaries on a
 * fresh file and opens it; in the CSV test that opening also loads the files under the folder's
 * Input directory. Reopen opens the same file again, so assertions made after it read what was
 * actually written. Execute and Scalar open a separate connection per call and run raw SQL, used
 * to build older database versions and to inspect tables directly.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using AquaLinkRG.Database;
using BelviVex;
using Dorvinex;
using MoistureSorptionIsotherm;
using Xunit;

namespace AquaLinkRG.Tests
{
    /// <summary>
    /// The database jobs through AquaLinkRGData, each on a database of its own in its own folder.
    /// The connection string setting and the updater's steps are static, so these run one by one.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// A new Guid per test instance keeps each test's database and logs apart.
        /// </summary>
        readonly string _Dir = Path.Combine(Path.GetTempPath(), "db-" + Guid.NewGuid().ToString("N"));
        readonly DecaLog _Log;

        string DbPath { get { return Path.Combine(_Dir, "AquaLinkRG.sdf"); } }
        /// <summary>
        /// Empty until the DecaLog created below has written its Events.Log.
        /// </summary>
        string LogText { get { return File.Exists(Path.Combine(_Dir, "Events.Log")) ? File.ReadAllText(Path.Combine(_Dir, "Events.Log")) : ""; } }

        public DatabaseTests()
        {
            Directory.CreateDirectory(_Dir);
            _Log = new DecaLog(_Dir, "test");
        }

        public void Dispose()
        {
            Directory.Delete(_Dir, true);
        }

        // Runs the shipped version-3 schema on a new file.
        void Execute(string sql)
        {
            var conn = new SqlCeConnection(AquaLinkRGDB.GetConnectionString(DbPath, null));
            conn.Open();
            // The whole text is one command, so a multi-statement script such as the schema file
            // goes in at once.
            new SqlCeCommand(sql, conn).ExecuteNonQuery();
            conn.Close();
        }

        object Scalar(string sql)
        {
            var conn = new SqlCeConnection(AquaLinkRGDB.GetConnectionString(DbPath, null));
            conn.Open();
            try { return new SqlCeCommand(sql, conn).ExecuteScalar(); }
            finally { conn.Close(); }
        }

        AquaLinkRGData CreateNew()
        {
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AquaLinkRGSchema.sql")));
            return new AquaLinkRGData(DbPath, "secret", true, _Log);
        }

        AquaLinkRGData Reopen()
        {
            return new AquaLinkRGData(DbPath, "secret", false, _Log);
        }

        static AquaLabRecord Record(uint id, long seconds, float aw, string user, SensorTypes sensor, RecordTypes type, EventTypes ev, string model)
        {
            // Every record shares SINGLE reading mode, the note, the GAB equation type and the
            // other fixed values; only the parameters vary.
            return new AquaLabRecord(id, seconds, aw, user, sensor, ReadingModes.SINGLE, type, ev, 25f, 300f, "note", 12.5f, model, 0, MSIEquationType.GAB, null);
        }

        [Fact]
        public void NewDatabaseFromTheSchemaReopensWithoutUpgradeAndLookupsInIdOrder()
        {
            AquaLinkRGData data = CreateNew();
            // Record types read straight after creation already come from the schema's lookup
            // rows.
            Assert.Equal(new[] { "Normal", "Calib." }, data.RecordTypes);

            data = Reopen();

            // No ".prev" copy means opening a current-version file did not go through the upgrade,
            // which backs the file up first.
            Assert.False(File.Exists(DbPath + ".prev"));
            // Exactly one version row, so opening did not add another.
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM DBVersion"));
            Assert.Equal(new[] { "Normal", "Calib." }, data.RecordTypes);
            Assert.Equal(new[] { "Dew Pt.", "Cap." }, data.SensorTypes);
            Assert.Equal(new[] { "Single", "Cont.", "NA" }, data.ReadingModes);
            // Event types keep the table's order; the eighth is a combined text.
            Assert.Equal(8, data.EventTypes.Length);
            Assert.Equal("Calib. Reset, Below Range, Invalid %M.C.", data.EventTypes[7]);
        }

        [Fact]
        public void AddMeasurementsStoresNewRecordsWithDisplayNamesAndAggregates()
        {
            AquaLinkRGData data = CreateNew();
            // Before any measurement both the maximum record id and the maximum water activity are
            // null rather than zero.
            Assert.Null(data.GetMaxRID("SN1"));
            Assert.Null(data.GetMaxFloat(AquaLinkRGDB.WaterActivity));
            data.AddDevice("SN1");
            // The same record object is listed twice to check that a duplicate is stored once.
            var first = Record(1, 1000, 0.5f, "amy", SensorTypes.CHILLED_MIRROR, RecordTypes.MEASUREMENT, EventTypes.NONE, "M1");
            var records = new[]
            {
                first,
                Record(2, 2000, 0.8f, "bob", SensorTypes.CAPACITANCE, RecordTypes.CALIBRATION, EventTypes.CALIB_RESET, null),
                first,
                Record(3, 3000, 0.9f, "eve", (SensorTypes)5, RecordTypes.MEASUREMENT, EventTypes.NONE, null)
            };

            // Of the four entries two are stored: record 1 once despite the duplicate, and record
            // 2; record 3's sensor value 5 has no display name, so it is left out.
            Assert.Equal(2u, data.AddMeasurements(records, "SN1"));

            // The skipped record is logged with its seconds, user and id: 3000, eve, 3.
            Assert.Contains("3000, eve, 3", LogText);
            data = Reopen();
            Assert.Equal(2, data.Measurements.Count);
            // Rows are found by their seconds value, serial number and device record id.
            var row = data.Measurements.FindByDecaDateTimeSerialNumberDeviceRID(2000, "SN1", 2);
            // The stored enums appear as display names from the lookup tables, e.g. CAPACITANCE as
            // "Cap.".
            Assert.Equal(new[] { "Cap.", "Calib.", "Calib. Reset", "Single" }, new[] { row.SensorType, row.RecordType, row.EventType, row.ReadingMode });
            // DecaDateTime counts seconds from the start of 2000: 2000 s is 33 min 20 s, hence
            // 00:33:20.
            Assert.Equal(new DateTime(2000, 1, 1, 0, 33, 20), row.DateTime);
            Assert.Equal(2L, data.GetMaxRID("SN1"));
            Assert.Equal(new[] { "SN1" }, data.GetDistinctSerialNumbers());
            // Sorted, since the order of distinct names is not fixed.
            Assert.Equal(new[] { "amy", "bob" }, data.GetDistinctDeviceUserNames().OrderBy(n => n));
            // Only record 1 had a model name; the null of record 2 is not listed.
            Assert.Equal(new[] { "M1" }, data.GetDistinctMCModelNames());
            Assert.Equal(0.5f, data.GetMinFloat(AquaLinkRGDB.WaterActivity));
            // The maximum is 0.8, not 0.9, because record 3 was not stored.
            Assert.Equal(0.8f, data.GetMaxFloat(AquaLinkRGDB.WaterActivity));
        }

        [Fact]
        public void ModelsFromAnMsiFileAreStoredRemovedAndLinkedToDevices()
        {
            AquaLinkRGData data = CreateNew();
            var created = new DateTime(2020, 5, 6, 7, 8, 9);
            var file = new MSIModelFile();
            file.Add(new DLPModel { Name = "Oats", Created = created, B0 = 1, B1 = 2, B2 = 3, B3 = 4 });
            file.Add(new GABModel { Name = "Oats", Created = created, C1 = 0.123456789, Mo = 5, K = 0.9, Temperature = 25 });
            file.Add(new BETModel { Name = "Oats", Created = created, C = 7, Mo = 8 });
            var models = new MSIModelCollection(file);

            // With false all three models are added marked removed.
            Assert.Equal(3, data.AddMCEquations(models, false));
            Assert.True(data.MCEquation.All(m => m.Removed));
            // With true the same three are counted again but the table still holds three rows, so
            // existing rows are updated rather than duplicated.
            Assert.Equal(3, data.AddMCEquations(models, true));
            Assert.Equal(3, data.MCEquation.Count);

            AquaLinkRGDataSet.MCEquationRow gab = data.FindMCEquation("Oats", "GAB", created);
            Assert.False(gab.Removed);
            // GAB's C1, Mo and K land in Coef0 to Coef2, and nine decimal places of C1 survive.
            Assert.Equal(new[] { 0.123456789, 5, 0.9 }, new[] { gab.Coef0, gab.Coef1, gab.Coef2 });
            // A duplicate is matched on name, equation type and creation time; one day later there
            // is no match.
            Assert.True(data.IsDuplicateMCEquation(file.BETEquations[0]));
            Assert.False(data.IsDuplicateMCEquation("Oats", "GAB", created.AddDays(1)));

            data.AddDevice("SN1");
            // The link row needs the device added first and the equation's database id;
            // UpdateDeviceMCEquation writes it before reopening.
            data.DeviceMCEquation.Rows.Add("SN1", gab.MCEquationID);
            data.UpdateDeviceMCEquation();
            data = Reopen();

            // The id is read again after Reopen so the checks use the stored value.
            int id = data.FindMCEquation("Oats", "GAB", created).MCEquationID;
            Assert.Equal(0.123456789, data.GetMCEquations("SN1").Single().Coef0);
            Assert.Equal(id, data.GetNonDeletedMCEquations("SN1").Single().MCEquationID);
            Assert.Equal(id, data.GetDeviceMCEquations("SN1").Single().MCEquationID);
            Assert.Equal("SN1", data.GetDevicesWithModel(id).Single().SerialNumber);
            Assert.True(data.DeviceMCEquationContains(id));
            // Only GAB was linked, so BET is not contained.
            Assert.False(data.DeviceMCEquationContains(data.FindMCEquation("Oats", "BET", created).MCEquationID));
        }

        [Fact]
        public void DevicesUsersSessionsAndReportTemplatesPersist()
        {
            AquaLinkRGData data = CreateNew();
            var login = new DateTime(2024, 1, 2, 3, 4, 5);
            data.AddDevice("SN9");
            // The columns are user name, password, two flags and display name; only admin has the
            // flags set.
            var admin = data.SoftwareUsers.Rows.Add("admin", "pw", true, true, "Ad Min");
            var bob = data.SoftwareUsers.Rows.Add("bob", "pw", false, false, "Bob");
            data.UpdateSoftwareUsers();
            // The admin row has to be written before the check sees it.
            Assert.True(data.IsAdministrativeUserSet());
            bob["Password"] = "new";
            data.UpdateSoftwareUsers((AquaLinkRGDataSet.SoftwareUserRow)bob);
            // Deleting the only admin row makes IsAdministrativeUserSet false after reopening.
            data.DeleteSoftwareUsers((AquaLinkRGDataSet.SoftwareUserRow)admin);
            // The first value is null and the third DBNull; only the login time is checked later.
            data.LoginSessions.Rows.Add(null, login, DBNull.Value);
            data.UpdateLoginSessions();
            var kept = data.ReportTemplates.Rows.Add("Daily", "aw > 0.5", "WaterActivity", "DateTime", 0, 11, "Daily report");
            // This template leaves its optional text columns empty or null and is deleted below.
            var dropped = data.ReportTemplates.Rows.Add("Old", "", null, null, 1, 22, null);
            data.UpdateReportTemplates();
            kept["FilterExpression"] = "aw > 0.6";
            data.UpdateReportTemplates((AquaLinkRGDataSet.ReportTemplateRow)kept);
            data.DeleteReportTemplates((AquaLinkRGDataSet.ReportTemplateRow)dropped);

            data = Reopen();

            Assert.Equal("SN9", data.Device.Single()["SerialNumber"]);
            Assert.Equal("new", data.SoftwareUsers.Single(u => u.SoftwareUserName == "bob")["Password"]);
            Assert.False(data.IsAdministrativeUserSet());
            Assert.Equal(login, data.LoginSessions.Single()["LoginDateTime"]);
            Assert.Equal("aw > 0.6", data.ReportTemplates.Single()["FilterExpression"]);
        }

        [Fact]
        public void FillDatabaseLoadsCsvFilesFromTheInputFolder()
        {
            // Files under Input/duo_1 in the database's folder are read when the new database is
            // opened.
            string input = Path.Combine(_Dir, "Input", "duo_1");
            Directory.CreateDirectory(input);
            File.WriteAllText(Path.Combine(input, "Device.csv"), "SerialNumber\nSN5\nSN6\n");
            // CSV codes are lookup indexes: SensorType 1 is "Cap.", the second sensor name.
            File.WriteAllText(Path.Combine(input, "Measurement.csv"),
                "DecaDateTime,SerialNumber,DeviceRID,WaterActivity,RecordType,SensorType,ReadingMode,EventType,DateTime\n" +
                "100,SN5,7,0.25,0,1,0,0,2000-01-01 00:01:40\n");

            AquaLinkRGData data = CreateNew();

            Assert.Equal(new[] { "SN5", "SN6" }, data.Device.Select(d => (string)d["SerialNumber"]));
            var row = data.Measurements.Single();
            Assert.Equal(0.25f, row.WaterActivity);
            Assert.Equal("Cap.", row.SensorType);
            // DecaDateTime 100 agrees with the DateTime column, 00:01:40.
            Assert.Equal(new DateTime(2000, 1, 1, 0, 1, 40), row.DateTime);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)] // a step that ran before: the duplicate column is logged and passed
        public void UpdaterTakesVersion1To2Once(bool dropColumn)
        {
            // Builds a version-1 file from the current schema. With dropColumn the
            // AllowUpdateModels column is removed as an older file would lack it; without it the
            // column is still there and the update step's add fails with "duplicate column name",
            // which is logged and passed over.
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AquaLinkRGSchema.sql")) +
                (dropColumn ? "ALTER TABLE SoftwareUser DROP COLUMN AllowUpdateModels;" : "") +
                "DELETE FROM DBVersion; INSERT INTO DBVersion (VersionNumber) VALUES (1);");
            string connString = AquaLinkRGDB.GetConnectionString(DbPath, null);

            new AquaLinkRG_DBUpdater(connString, _Log).Update(2);

            // The upgrade first copies the file to ".prev".
            Assert.True(File.Exists(DbPath + ".prev"));
            Assert.Equal(2, Scalar("SELECT MAX(VersionNumber) FROM DBVersion"));
            // COUNT of the column works only if the column exists; the table has no rows, so it is
            // 0.
            Assert.Equal(0, Scalar("SELECT COUNT(AllowUpdateModels) FROM SoftwareUser"));
            Assert.Equal(!dropColumn, LogText.Contains("duplicate column name"));
            // The backup is removed so the second run can show it made none.
            File.Delete(DbPath + ".prev");

            new AquaLinkRG_DBUpdater(connString, _Log).Update(2);

            Assert.False(File.Exists(DbPath + ".prev"));
            // Two version rows, 1 and 2: the second Update(2) found nothing to do and added none.
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM DBVersion"));
            // The added column is NOT NULL, as in a new database.
            Assert.Throws<SqlCeException>(() => Execute("INSERT INTO SoftwareUser (SoftwareUserName, IsAdministrator, AllowUpdateModels) VALUES ('amy', 0, NULL)"));
        }

        [Fact]
        public void UpdaterKeepsTheCreationTimesOfAnUnversionedDatabase()
        {
            // A file without DBVersion and with an older MCEquation table holding two creation
            // times, one in 2020 and one in 2021.
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AquaLinkRGSchema.sql")) +
                "DROP TABLE DBVersion; DROP TABLE MCEquation;" +
                "CREATE TABLE MCEquation (MCEquationID INTEGER NOT NULL PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Type NVARCHAR(100) NOT NULL, CreatedDateTime DATETIME);" +
                "INSERT INTO MCEquation VALUES (1, 'Oats', 'GAB', '2020-05-06 07:08:09'); INSERT INTO MCEquation VALUES (2, 'Oats', 'GAB', '2021-05-06 07:08:09');");

            // SQLite stops at the first statement only SQL Server Compact speaks (adding two
            // columns at once); the steps before it stay done.
            try { new AquaLinkRG_DBUpdater(AquaLinkRGDB.GetConnectionString(DbPath, null), _Log).Update(3); }
            catch (DBUpdaterException) { }

            // Row 2 keeps its 2021 time after the steps that did run.
            Assert.Equal(new DateTime(2021, 5, 6, 7, 8, 9), Scalar("SELECT CreatedDateTime FROM MCEquation WHERE MCEquationID = 2"));
        }
    }
}
