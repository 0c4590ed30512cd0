/*
 * Wraps a SQL Server Compact database file: static helpers map field names to enum members and
 * build connection strings, and each instance opens the connection only briefly per operation. The
 * constructor either seeds a new database's lookup tables or asks an updater to bring an existing
 * file to the schema version held here. FillDatabase then bulk-loads rows from CSV files kept
 * beside the database file. Every instance method opens _DBConn itself and closes it in a finally
 * block, so no connection stays open between calls.
 */
using System;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using Dorvinex;

namespace AquaLinkRG.Database
{
    public class AquaLinkRGDB
    {
        #region Fields
        /// <summary>
        /// Column-name strings taken from enum member names, so SQL text and enum members spell
        /// columns the same way.
        /// </summary>
        public static readonly string DateTime = MeasurementField.DateTime.ToString(),
            DecaDateTime = MeasurementField.DecaDateTime.ToString(),
            WaterActivity = MeasurementField.WaterActivity.ToString(),
            SampleTemp = MeasurementField.SampleTemp.ToString(),
            DewTempRH = MeasurementField.DewTempRH.ToString(),
            Duration = MeasurementField.Duration.ToString(),
            DeviceUserName = MeasurementField.DeviceUserName.ToString(),
            RecordType = MeasurementField.RecordType.ToString(),
            SensorType = MeasurementField.SensorType.ToString(),
            ReadingMode = MeasurementField.ReadingMode.ToString(),
            EventType = MeasurementField.EventType.ToString(),
            Annotation = MeasurementField.Annotation.ToString(),
            Comment = MeasurementField.Comment.ToString(),
            SerialNumber = DeviceField.SerialNumber.ToString(),
            SoftwareUserName = SoftwareUserField.SoftwareUserName.ToString(),
            Password = SoftwareUserField.Password.ToString(),
            IsAdministrator = SoftwareUserField.IsAdministrator.ToString(),
            FullName = SoftwareUserField.FullName.ToString(),
            MoistureContent = MeasurementField.MoistureContent.ToString(),
            MCModelName = MeasurementField.MCModelName.ToString(),
            Name = MCEquationField.Name.ToString(),
            MCEquationID = MCEquationField.MCEquationID.ToString(),
            ReferenceMC = MeasurementField.ReferenceMC.ToString(),
            Type = MCEquationField.Type.ToString(),
            CreatedDateTime = MCEquationField.CreatedDateTime.ToString();

        /// <summary>
        /// Schema version passed to the updater when an existing database is opened.
        /// </summary>
        private const int Version = 3;
        /// <summary>
        /// Display names seeded into lookup tables, where each name's array index becomes its ID.
        /// EventTypes is ordered so that index bits 1, 2 and 4 each add one event, e.g. 5 = 1 + 4
        /// gives "Calib. Reset, Invalid %M.C.".
        /// </summary>
        internal static readonly string[] ReadingModes = new[] { "Single", "Cont.", "NA" },
            SensorTypes = new[] { "Dew Pt.", "Cap." },
            EventTypes = new[] { "None", "Calib. Reset", "Below Range", "Calib. Reset, Below Range", 
                "Invalid %M.C.", "Calib. Reset, Invalid %M.C.", "Below Range, Invalid %M.C.", "Calib. Reset, Below Range, Invalid %M.C." },
            RecordTypes = new[] { "Normal", "Calib." };

        private readonly SqlCeConnection _DBConn;
        private readonly DecaLog _Log;
        #endregion

        #region Class Methods
        /// <summary>
        /// Walks the enum by value from DecaDateTime through SoftwareUserName and compares names
        /// case-sensitively. Names outside that range, and null, give Unknown.
        /// </summary>
        public static MeasurementField GetMeasurementField(string fieldName)
        {
            for (MeasurementField idx = MeasurementField.DecaDateTime; idx <= MeasurementField.SoftwareUserName; idx++)
            {
                if (fieldName == idx.ToString()) return idx;
            }
            return MeasurementField.Unknown;
        }

        public static string GetConnectionString(string filename, string password)
        {
            // With an empty password this yields "Data Source=f.sdf;Max Buffer Size=1024;" for
            // filename "f.sdf".
            var builder = new ConnectionStringBuilder
                             {
                                 DataSource = filename,
                                 BufferMaxSize = 1024
                             };

            // A non-empty password also turns on encryption, e.g. "x" adds "Password=x;" and
            // "Encrypt Database=True;".
            if (!string.IsNullOrEmpty(password))
            {
                builder.EncryptDatabase = true;
                builder.Password = password;
            }

            return builder.ConnectionString;
        }
        #endregion

        #region Instance Methods
        /// <summary>
        /// When createNew is true the file's tables must already exist, because only the lookup
        /// rows are inserted. Otherwise the updater is handed the connection string and Version.
        /// Exceptions reach the caller, and the finally block closes the connection on both paths.
        /// </summary>
        public AquaLinkRGDB(string connectionString, bool createNew, DecaLog log)
        {
            _Log = log;

            _DBConn = new SqlCeConnection(connectionString);

            try
            {
                if (createNew)
                {
                    _DBConn.Open();
                    Initialize();
                }
                else
                {
                    var updater = new AquaLinkRG_DBUpdater(_DBConn.ConnectionString, _Log);
                    updater.Update(Version);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _DBConn.Close();
            }
        }

        /// <summary>
        /// Needs an open connection. One command object is reused, with only its text replaced
        /// before each insert.
        /// </summary>
        private void Initialize()
        {
            // fill lookuptables
            SqlCeCommand cmd = _DBConn.CreateCommand();
            for (int idx = 0; idx < ReadingModes.Length; idx++)
            {
                cmd.CommandText = String.Format("INSERT INTO {0} ({1}, {2}) VALUES({3}, '{4}')", 
                    Table.ReadingMode, ReadingModeField.ReadingModeID, ReadingModeField.DisplayName, idx, ReadingModes[idx]);
                cmd.ExecuteNonQuery();
            }
            for (int idx = 0; idx < SensorTypes.Length; idx++)
            {
                cmd.CommandText = String.Format("INSERT INTO {0} ({1}, {2}) VALUES({3}, '{4}')",
                    Table.SensorType, SensorTypeField.SensorTypeID, SensorTypeField.DisplayName, idx, SensorTypes[idx]);
                cmd.ExecuteNonQuery();
            }
            for (int idx = 0; idx < EventTypes.Length; idx++)
            {
                cmd.CommandText = String.Format("INSERT INTO {0} ({1}, {2}) VALUES({3}, '{4}')", 
                    Table.EventType, EventTypeField.EventTypeID, EventTypeField.DisplayName, idx, EventTypes[idx]);
                cmd.ExecuteNonQuery();
            }
            for (int idx = 0; idx < RecordTypes.Length; idx++)
            {
                cmd.CommandText = String.Format("INSERT INTO {0} ({1}, {2}) VALUES({3}, '{4}')", 
                    Table.RecordType, RecordTypeField.RecordTypeID, RecordTypeField.DisplayName, idx, RecordTypes[idx]);
                cmd.ExecuteNonQuery();
            }
        }

        public void Close()
        {
        }

        /// <summary>
        /// Loads Input/&lt;testName&gt;/&lt;table&gt;.csv from the folder holding the database
        /// file, skipping any table with no file. Failures are logged by message and not rethrown.
        /// </summary>
        public void FillDatabase(string testName)
        {
            StreamReader sr = null;
            try
            {
                _DBConn.Open();
                var dirname = Path.GetDirectoryName(_DBConn.DataSource);
                var folder = Path.Combine(Path.Combine(dirname, "Input"), testName);
                // File names come from the Table enum, cast from each index up to the member
                // count.
                var tables = Enum.GetValues(System.Type.GetType("AquaLinkRG.Database.Table")).Length;
                var files = new string[tables + 1];
                for (var idx = 0; idx < files.Length; idx++)
                {
                    files[idx] = ((Table)idx).ToString();
                }

                foreach (var name in files)
                {
                    var path = Path.Combine(folder, name + ".csv");
                    if (!File.Exists(path)) continue;

                    sr = new StreamReader(path);
                    // The header line supplies the column names in order.
                    var col = sr.ReadLine().Split(',');

                    var insert = "INSERT INTO " + name + " (" + col[0];
                    for (var idx = 1; idx < col.Length; idx++)
                    {
                        insert = insert + ", " + col[idx];
                    }
                    insert = insert + ") VALUES (";

                    var cmd = _DBConn.CreateCommand();
                    string data;
                    while ((data = sr.ReadLine()) != null)
                    {
                        // Rows split on every comma, with no quote handling. Each value is bound
                        // as a string parameter, e.g. row "1,x" under header "A,B" becomes INSERT
                        // INTO name (A, B) VALUES (@p0, @p1).
                        var values = data.Split(',');
                        var sql = insert;
                        // Parameters from the previous row are cleared before the command is
                        // reused.
                        cmd.Parameters.Clear();
                        for (var idx = 0; idx < values.Length; idx++)
                        {
                            sql += (idx > 0 ? ", " : "") + "@p" + idx;
                            cmd.Parameters.AddWithValue("@p" + idx, values[idx]);
                        }
                        cmd.CommandText = sql + ")";
                        cmd.ExecuteNonQuery();
                    }
                    sr.Dispose();
                }
            }
            catch (Exception e)
            {
                _Log.Error(e.Message);
            }
            finally
            {
                if (sr != null)
                    sr.Dispose();
                _DBConn.Close();
            }
        }
        #endregion
    }
}
