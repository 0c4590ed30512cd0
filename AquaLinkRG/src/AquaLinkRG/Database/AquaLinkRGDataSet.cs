/*
 * Holds the program's data in memory and moves it to and from a SQL Server Compact database.
 * AquaLinkRGDataSet builds each typed table in that table's constructor, using Table's Add and Key
 * helpers, and the row classes read and write those columns by name. Each table adapter opens a
 * new connection for every call. Fill loads a table with a SELECT built from its columns, or with
 * a fixed one for measurements. Update writes back the table's added, modified and deleted rows as
 * INSERT, UPDATE and DELETE commands that find rows by the table's primary key. DBColumn maps
 * DataSet columns to database columns for every generated command, so overriding it changes both
 * reading and writing.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;

namespace AquaLinkRG.Database
{
    /// <summary>
    /// The typed DataSet of the database: one typed table per database table, with the columns,
    /// types and keys the program uses.
    /// </summary>
    public class AquaLinkRGDataSet : DataSet
    {
        #region Tables
        /// <summary>
        /// Property initializers run before the constructor body, so every table already exists
        /// when it is added to Tables below.
        /// </summary>
        public MCEquationDataTable MCEquation { get; } = new MCEquationDataTable();
        public DeviceMCEquationDataTable DeviceMCEquation { get; } = new DeviceMCEquationDataTable();
        public DeviceDataTable Device { get; } = new DeviceDataTable();
        public MeasurementDataTable Measurement { get; } = new MeasurementDataTable();
        public SoftwareUserDataTable SoftwareUser { get; } = new SoftwareUserDataTable();
        public LoginSessionDataTable LoginSession { get; } = new LoginSessionDataTable();
        public ReportTemplateDataTable ReportTemplate { get; } = new ReportTemplateDataTable();

        public AquaLinkRGDataSet()
        {
            DataSetName = "AquaLinkRGDataSet";
            // AddRange makes each table a member of this set. Only these seven are added; the four
            // lookup tables defined further down are neither added here nor exposed as properties.
            Tables.AddRange(new DataTable[] { MCEquation, DeviceMCEquation, Device, Measurement, SoftwareUser, LoginSession, ReportTemplate });
        }
        #endregion

        #region Table base classes
        /// <summary>
        /// A typed table named as its database table. Clone (and so GetChanges) makes another
        /// instance through the parameterless constructor, so each table builds its columns there.
        /// </summary>
        public abstract class Table<TRow> : TypedTableBase<TRow> where TRow : DataRow
        {
            /// <summary>
            /// The name serves as both TableName and the SQL table name in the adapters' commands,
            /// and LookupTable also derives its ID column from it.
            /// </summary>
            protected Table(string name) { TableName = name; }

            public int Count => Rows.Count;

            /// <summary>
            /// Returns the new column so the caller can set AutoIncrement, MaxLength or ReadOnly on
            /// it. A name already in the table throws DuplicateNameException.
            /// </summary>
            protected DataColumn Add(string name, Type type) => Columns.Add(name, type);

            /// <summary>
            /// Setting PrimaryKey also makes these columns non-null and unique, so adding a row
            /// with a missing or repeated key throws. Rows.Find and the adapters' WHERE clauses
            /// take key values in the order given here.
            /// </summary>
            protected void Key(params string[] names) => PrimaryKey = names.Select(name => Columns[name]).ToArray();

            protected override Type GetRowType() => typeof(TRow);
        }

        /// <summary>
        /// A lookup table: the ID (named after the table) and its display name.
        /// </summary>
        public abstract class LookupTable<TRow> : Table<TRow> where TRow : LookupRow
        {
            /// <summary>
            /// For name "RecordType" this adds RecordTypeID (int), then DisplayName (string), and
            /// keys on RecordTypeID. LookupRow.ID reads the ID from column 0, so the ID must be
            /// added first.
            /// </summary>
            protected LookupTable(string name) : base(name)
            {
                Add(name + "ID", typeof(int));
                Add("DisplayName", typeof(string));
                Key(name + "ID");
            }
        }

        public abstract class LookupRow : DataRow
        {
            protected LookupRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Reads by position, not by name, so it depends on LookupTable adding the ID column
            /// before any other.
            /// </summary>
            protected int ID => (int)this[0];
            /// <summary>
            /// Like every typed getter here, the cast throws InvalidCastException when the stored
            /// value is DBNull.
            /// </summary>
            public string DisplayName => (string)this["DisplayName"];
        }
        #endregion

        #region MCEquation
        public class MCEquationDataTable : Table<MCEquationRow>
        {
            public MCEquationDataTable() : base("MCEquation")
            {
                // Numbered here as the database's IDENTITY(1,1) would; the adapter stores the number.
                DataColumn id = Add("MCEquationID", typeof(int));
                id.AutoIncrement = true;
                id.AutoIncrementSeed = 1;
                // Setting a Name longer than 100 characters throws ArgumentException.
                Add("Name", typeof(string)).MaxLength = 100;
                Add("Type", typeof(string));
                Add("CreatedDateTime", typeof(DateTime));
                Add("Temperature", typeof(float));
                foreach (string name in new[] { "Coef0", "Coef1", "Coef2", "Coef3", "SSE", "RSquared" })
                    Add(name, typeof(double));
                Add("Removed", typeof(bool));
                Add("Renamed", typeof(bool));
                // The key is this triple, not MCEquationID, so two equations may share a Name only
                // if their Type or CreatedDateTime differ. The adapter's UPDATE and DELETE find
                // the database row by the original values of these three columns.
                Key("Name", "Type", "CreatedDateTime");
            }

            public DataColumn NameColumn => Columns["Name"];

            /// <summary>
            /// NewRow returns a detached row. Set Name, Type and CreatedDateTime before passing it
            /// to AddMCEquationRow, because Rows.Add throws on a null or duplicate key.
            /// </summary>
            public MCEquationRow NewMCEquationRow() => (MCEquationRow)NewRow();

            public void AddMCEquationRow(MCEquationRow row) => Rows.Add(row);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new MCEquationRow(builder);
        }

        /// <summary>
        /// Getters cast the stored value directly, so reading a column that holds DBNull throws.
        /// Setters go through the indexer, so MaxLength and the key's uniqueness are checked when
        /// the row is in a table.
        /// </summary>
        public class MCEquationRow : DataRow
        {
            internal MCEquationRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Read-only here because the number comes from the AutoIncrement column.
            /// </summary>
            public int MCEquationID => (int)this["MCEquationID"];
            public string Name { get => (string)this["Name"]; set => this["Name"] = value; }
            public string Type { get => (string)this["Type"]; set => this["Type"] = value; }
            public DateTime CreatedDateTime { get => (DateTime)this["CreatedDateTime"]; set => this["CreatedDateTime"] = value; }
            public float Temperature { get => (float)this["Temperature"]; set => this["Temperature"] = value; }
            public double Coef0 { get => (double)this["Coef0"]; set => this["Coef0"] = value; }
            public double Coef1 { get => (double)this["Coef1"]; set => this["Coef1"] = value; }
            public double Coef2 { get => (double)this["Coef2"]; set => this["Coef2"] = value; }
            public double Coef3 { get => (double)this["Coef3"]; set => this["Coef3"] = value; }
            public double SSE { get => (double)this["SSE"]; set => this["SSE"] = value; }
            public double RSquared { get => (double)this["RSquared"]; set => this["RSquared"] = value; }
            public bool Removed { get => (bool)this["Removed"]; set => this["Removed"] = value; }
            public bool Renamed { get => (bool)this["Renamed"]; set => this["Renamed"] = value; }
        }

        public class DeviceMCEquationDataTable : Table<DeviceMCEquationRow>
        {
            public DeviceMCEquationDataTable() : base("DeviceMCEquation")
            {
                Add("SerialNumber", typeof(string));
                Add("MCEquationID", typeof(int));
                // The composite key lets each serial number and equation pair appear once.
                Key("SerialNumber", "MCEquationID");
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DeviceMCEquationRow(builder);
        }

        public class DeviceMCEquationRow : DataRow
        {
            internal DeviceMCEquationRow(DataRowBuilder builder) : base(builder) { }

            public string SerialNumber => (string)this["SerialNumber"];
            public int MCEquationID => (int)this["MCEquationID"];
        }
        #endregion

        #region Device
        public class DeviceDataTable : Table<DeviceRow>
        {
            public DeviceDataTable() : base("Device")
            {
                Add("SerialNumber", typeof(string));
                Add("Removed", typeof(bool));
                Key("SerialNumber");
            }

            /// <summary>
            /// Values are taken in column order, SerialNumber then Removed. A serial number already
            /// in the table throws ConstraintException.
            /// </summary>
            public DeviceRow AddDeviceRow(string serialNumber, bool removed) => (DeviceRow)Rows.Add(serialNumber, removed);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new DeviceRow(builder);
        }

        public class DeviceRow : DataRow
        {
            internal DeviceRow(DataRowBuilder builder) : base(builder) { }
        }
        #endregion

        #region Measurement
        public class MeasurementDataTable : Table<MeasurementRow>
        {
            public MeasurementDataTable() : base("Measurement")
            {
                Add("DecaDateTime", typeof(int));
                Add("SerialNumber", typeof(string));
                Add("DeviceRID", typeof(int));
                foreach (string name in new[] { "WaterActivity", "MoistureContent", "SampleTemp", "Duration", "ReferenceMC" })
                    Add(name, typeof(float));
                foreach (string name in new[] { "MCModelName", "DeviceUserName", "Annotation", "Comment" })
                    Add(name, typeof(string));
                // Computed from DecaDateTime, not loaded from the database.
                Add("DateTime", typeof(DateTime)).ReadOnly = true;
                // For each lookup, this adds a text column holding the display name and an int
                // column named name + "ID" holding the stored number, e.g. RecordType and
                // RecordTypeID. MeasurementTableAdapter depends on this naming to map each ID
                // column back to its database column.
                foreach (string name in new[] { "RecordType", "SensorType", "ReadingMode", "EventType" })
                {
                    Add(name, typeof(string));
                    Add(name + "ID", typeof(int));
                }
                // FindByDecaDateTimeSerialNumberDeviceRID passes its values in this order.
                Key("DecaDateTime", "SerialNumber", "DeviceRID");
            }

            public DataColumn DecaDateTimeColumn => Columns["DecaDateTime"];
            public DataColumn SerialNumberColumn => Columns["SerialNumber"];
            public DataColumn DeviceRIDColumn => Columns["DeviceRID"];
            public DataColumn WaterActivityColumn => Columns["WaterActivity"];
            public DataColumn MoistureContentColumn => Columns["MoistureContent"];
            public DataColumn SampleTempColumn => Columns["SampleTemp"];
            public DataColumn DurationColumn => Columns["Duration"];
            public DataColumn ReferenceMCColumn => Columns["ReferenceMC"];
            public DataColumn MCModelNameColumn => Columns["MCModelName"];
            public DataColumn DeviceUserNameColumn => Columns["DeviceUserName"];
            public DataColumn AnnotationColumn => Columns["Annotation"];
            public DataColumn CommentColumn => Columns["Comment"];
            public DataColumn DateTimeColumn => Columns["DateTime"];
            public DataColumn RecordTypeColumn => Columns["RecordType"];
            public DataColumn RecordTypeIDColumn => Columns["RecordTypeID"];
            public DataColumn SensorTypeColumn => Columns["SensorType"];
            public DataColumn SensorTypeIDColumn => Columns["SensorTypeID"];
            public DataColumn ReadingModeColumn => Columns["ReadingMode"];
            public DataColumn ReadingModeIDColumn => Columns["ReadingModeID"];
            public DataColumn EventTypeColumn => Columns["EventType"];
            public DataColumn EventTypeIDColumn => Columns["EventTypeID"];

            public MeasurementRow NewMeasurementRow() => (MeasurementRow)NewRow();

            public void AddMeasurementRow(MeasurementRow row) => Rows.Add(row);

            /// <summary>
            /// Returns null when no row has the key. The arguments go to Rows.Find in key order, so
            /// they must match the order set in the constructor.
            /// </summary>
            public MeasurementRow FindByDecaDateTimeSerialNumberDeviceRID(int decaDateTime, string serialNumber, int deviceRID) =>
                (MeasurementRow)Rows.Find(new object[] { decaDateTime, serialNumber, deviceRID });

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new MeasurementRow(builder);
        }

        public class MeasurementRow : DataRow
        {
            internal MeasurementRow(DataRowBuilder builder) : base(builder) { }

            public int DecaDateTime { get => (int)this["DecaDateTime"]; set => this["DecaDateTime"] = value; }
            public string SerialNumber { get => (string)this["SerialNumber"]; set => this["SerialNumber"] = value; }
            public int DeviceRID { get => (int)this["DeviceRID"]; set => this["DeviceRID"] = value; }
            public float WaterActivity { get => (float)this["WaterActivity"]; set => this["WaterActivity"] = value; }
            public float MoistureContent { get => (float)this["MoistureContent"]; set => this["MoistureContent"] = value; }
            public float SampleTemp { get => (float)this["SampleTemp"]; set => this["SampleTemp"] = value; }
            public float Duration { get => (float)this["Duration"]; set => this["Duration"] = value; }
            public string MCModelName { get => (string)this["MCModelName"]; set => this["MCModelName"] = value; }
            public string DeviceUserName { get => (string)this["DeviceUserName"]; set => this["DeviceUserName"] = value; }
            public string Annotation { get => (string)this["Annotation"]; set => this["Annotation"] = value; }
            public DateTime DateTime { get => (DateTime)this["DateTime"]; set => this["DateTime"] = value; }
            public string RecordType { get => (string)this["RecordType"]; set => this["RecordType"] = value; }
            public int RecordTypeID { get => (int)this["RecordTypeID"]; set => this["RecordTypeID"] = value; }
            public string SensorType { get => (string)this["SensorType"]; set => this["SensorType"] = value; }
            public int SensorTypeID { get => (int)this["SensorTypeID"]; set => this["SensorTypeID"] = value; }
            public string ReadingMode { get => (string)this["ReadingMode"]; set => this["ReadingMode"] = value; }
            public int ReadingModeID { get => (int)this["ReadingModeID"]; set => this["ReadingModeID"] = value; }
            public string EventType { get => (string)this["EventType"]; set => this["EventType"] = value; }
            public int EventTypeID { get => (int)this["EventTypeID"]; set => this["EventTypeID"] = value; }
        }
        #endregion

        #region Users, sessions and report templates
        public class SoftwareUserDataTable : Table<SoftwareUserRow>
        {
            public SoftwareUserDataTable() : base("SoftwareUser")
            {
                Add("SoftwareUserName", typeof(string));
                Add("Password", typeof(string));
                Add("IsAdministrator", typeof(bool));
                Add("AllowUpdateModels", typeof(bool));
                Add("FullName", typeof(string));
                // A user name already in the table makes Rows.Add throw ConstraintException.
                Key("SoftwareUserName");
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new SoftwareUserRow(builder);
        }

        public class SoftwareUserRow : DataRow
        {
            internal SoftwareUserRow(DataRowBuilder builder) : base(builder) { }

            public string SoftwareUserName => (string)this["SoftwareUserName"];
        }

        public class LoginSessionDataTable : Table<LoginSessionRow>
        {
            public LoginSessionDataTable() : base("LoginSession")
            {
                // As in MCEquation, new rows are numbered from 1. Here the number is also the key,
                // so the adapter's UPDATE and DELETE match on it alone.
                DataColumn id = Add("LoginSessionID", typeof(int));
                id.AutoIncrement = true;
                id.AutoIncrementSeed = 1;
                Add("LoginDateTime", typeof(DateTime));
                Add("LogoutDateTime", typeof(DateTime));
                Key("LoginSessionID");
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new LoginSessionRow(builder);
        }

        public class LoginSessionRow : DataRow
        {
            internal LoginSessionRow(DataRowBuilder builder) : base(builder) { }
        }

        public class ReportTemplateDataTable : Table<ReportTemplateRow>
        {
            public ReportTemplateDataTable() : base("ReportTemplate")
            {
                foreach (string name in new[] { "Name", "FilterExpression", "VisibleColumns", "SortedColumn" })
                    Add(name, typeof(string));
                Add("SortOrder", typeof(int));
                Add("CheckSum", typeof(int));
                Add("ReportName", typeof(string));
                // Templates are keyed by Name alone; adding a row whose Name is already present
                // throws ConstraintException.
                Key("Name");
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ReportTemplateRow(builder);
        }

        public class ReportTemplateRow : DataRow
        {
            internal ReportTemplateRow(DataRowBuilder builder) : base(builder) { }
        }
        #endregion

        #region Lookup tables
        /// <summary>
        /// The four lookup tables differ only in the name passed to LookupTable and in their row
        /// class; this one has the columns RecordTypeID and DisplayName.
        /// </summary>
        public class RecordTypeDataTable : LookupTable<RecordTypeRow>
        {
            public RecordTypeDataTable() : base("RecordType") { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new RecordTypeRow(builder);
        }

        public class RecordTypeRow : LookupRow
        {
            internal RecordTypeRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Exposes the shared positional ID under the table's own name.
            /// </summary>
            public int RecordTypeID => ID;
        }

        public class SensorTypeDataTable : LookupTable<SensorTypeRow>
        {
            public SensorTypeDataTable() : base("SensorType") { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new SensorTypeRow(builder);
        }

        public class SensorTypeRow : LookupRow
        {
            internal SensorTypeRow(DataRowBuilder builder) : base(builder) { }

            public int SensorTypeID => ID;
        }

        public class ReadingModeDataTable : LookupTable<ReadingModeRow>
        {
            public ReadingModeDataTable() : base("ReadingMode") { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ReadingModeRow(builder);
        }

        public class ReadingModeRow : LookupRow
        {
            internal ReadingModeRow(DataRowBuilder builder) : base(builder) { }

            public int ReadingModeID => ID;
        }

        public class EventTypeDataTable : LookupTable<EventTypeRow>
        {
            public EventTypeDataTable() : base("EventType") { }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new EventTypeRow(builder);
        }

        public class EventTypeRow : LookupRow
        {
            internal EventTypeRow(DataRowBuilder builder) : base(builder) { }

            public int EventTypeID => ID;
        }
        #endregion
    }
}

namespace AquaLinkRG.Database.AquaLinkRGDataSetTableAdapters
{
    /// <summary>
    /// Fills a typed table from its database table and writes its changed rows back, each on a
    /// connection made from Properties.Settings.Default.AquaLinkRGConnectionString.
    /// </summary>
    public abstract class TableAdapter<TTable> where TTable : DataTable, new()
    {
        /// <summary>
        /// Null unless a derived adapter passes a fixed SELECT. Fill then runs that text as given,
        /// and DBColumn plays no part in reading.
        /// </summary>
        private readonly string _Select;

        /// <summary>
        /// Without a select text, the table's own columns are read from the table of its name.
        /// </summary>
        protected TableAdapter(string select = null) { _Select = select; }

        /// <summary>
        /// The database column a DataSet column is stored in; null for one that is not stored.
        /// </summary>
        protected virtual string DBColumn(DataColumn column) => column.ColumnName;

        /// <summary>
        /// Opens the connection and starts the reader before clearing the table, so if either step
        /// throws, the table keeps its old rows.
        /// </summary>
        public int Fill(TTable dataTable)
        {
            // For DeviceTableAdapter this builds "SELECT SerialNumber, Removed FROM Device".
            string select = _Select ?? "SELECT " + string.Join(", ", dataTable.Columns.Cast<DataColumn>().Select(DBColumn)) + " FROM " + dataTable.TableName;
            using (SqlCeConnection conn = Open())
            using (IDataReader reader = new SqlCeCommand(select, conn).ExecuteReader())
            {
                dataTable.Clear();
                // Load adds the rows it reads as Unchanged, so a later Update writes none of them
                // until they are changed.
                dataTable.Load(reader);
            }
            return dataTable.Rows.Count;
        }

        /// <summary>
        /// A null filter and sort with these states selects only pending rows. ModifiedCurrent
        /// returns each modified row once, and deleted rows are included even though only their
        /// Original values can still be read.
        /// </summary>
        public int Update(TTable dataTable) =>
            Update(dataTable.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted));

        public int Update(DataRow row) => Update(new[] { row });

        /// <summary>
        /// Inserts the added rows, updates the modified ones and deletes the deleted ones, found by
        /// their original key; each row written is accepted.
        /// </summary>
        public int Update(DataRow[] rows)
        {
            int count = 0;
            using (SqlCeConnection conn = Open())
            {
                foreach (DataRow row in rows)
                {
                    DataTable table = row.Table;
                    // Worked out again for each row from that row's own table. Columns whose
                    // DBColumn is null are left out of both the column list and the parameters,
                    // which keeps @pN matched to columns[N].
                    DataColumn[] columns = table.Columns.Cast<DataColumn>().Where(c => DBColumn(c) != null).ToArray();
                    string sql;
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            // For a Device row this gives "INSERT INTO Device (SerialNumber,
                            // Removed) VALUES (@p0, @p1)".
                            sql = $"INSERT INTO {table.TableName} ({string.Join(", ", columns.Select(DBColumn))}) VALUES ({string.Join(", ", columns.Select((c, i) => "@p" + i))})";
                            break;
                        case DataRowState.Modified:
                            // Every stored column is written, key columns included, while the row
                            // is found by its Original key. A changed key therefore updates the
                            // existing database row instead of missing it.
                            sql = $"UPDATE {table.TableName} SET {string.Join(", ", columns.Select((c, i) => DBColumn(c) + " = @p" + i))}" + Where(table);
                            break;
                        case DataRowState.Deleted:
                            sql = $"DELETE FROM {table.TableName}" + Where(table);
                            break;
                        // Unchanged and Detached rows send no command and are not counted.
                        default:
                            continue;
                    }
                    SqlCeCommand cmd = new SqlCeCommand(sql, conn);
                    // A deleted row's current values cannot be read, so it gets only key
                    // parameters.
                    if (row.RowState != DataRowState.Deleted)
                        for (int i = 0; i < columns.Length; i++)
                            cmd.Parameters.AddWithValue("@p" + i, row[columns[i]]);
                    // An added row has no Original version. Every other row binds its original key
                    // values as @k0, @k1 and so on, in PrimaryKey order, the same numbering Where
                    // uses.
                    if (row.RowState != DataRowState.Added)
                        for (int i = 0; i < table.PrimaryKey.Length; i++)
                            cmd.Parameters.AddWithValue("@k" + i, row[table.PrimaryKey[i], DataRowVersion.Original]);
                    // No transaction wraps these commands. If one throws, rows already written
                    // stay accepted, and that row and the rest keep their pending state. The count
                    // tallies commands run, not database rows affected.
                    cmd.ExecuteNonQuery();
                    // Accepting a deleted row removes it from its table; for other rows it makes
                    // the current values the new Original ones.
                    row.AcceptChanges();
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Deletes the database row with the given key values.
        /// </summary>
        public int Delete(params object[] key)
        {
            // A new table is built only to get its name and primary key. Key values must come in
            // PrimaryKey order, e.g. (decaDateTime, serialNumber, deviceRID) for measurements.
            // Returns the number of database rows deleted, 0 when none matched.
            TTable table = new TTable();
            using (SqlCeConnection conn = Open())
            {
                SqlCeCommand cmd = new SqlCeCommand($"DELETE FROM {table.TableName}" + Where(table), conn);
                for (int i = 0; i < key.Length; i++)
                    cmd.Parameters.AddWithValue("@k" + i, key[i]);
                return cmd.ExecuteNonQuery();
            }
        }

        private string Where(DataTable table) =>
            " WHERE " + string.Join(" AND ", table.PrimaryKey.Select((c, i) => DBColumn(c) + " = @k" + i));

        /// <summary>
        /// Returns a new, open connection. Each caller disposes it with using, so no connection
        /// outlives the Fill, Update or Delete that opened it.
        /// </summary>
        private static SqlCeConnection Open()
        {
            SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.AquaLinkRGConnectionString);
            conn.Open();
            return conn;
        }
    }

    /// <summary>
    /// These adapters use the base behaviour with no fixed SELECT; e.g. RecordTypeTableAdapter.Fill
    /// runs "SELECT RecordTypeID, DisplayName FROM RecordType".
    /// </summary>
    public class MCEquationTableAdapter : TableAdapter<AquaLinkRGDataSet.MCEquationDataTable> { }
    public class DeviceMCEquationTableAdapter : TableAdapter<AquaLinkRGDataSet.DeviceMCEquationDataTable> { }
    public class DeviceTableAdapter : TableAdapter<AquaLinkRGDataSet.DeviceDataTable> { }
    public class SoftwareUserTableAdapter : TableAdapter<AquaLinkRGDataSet.SoftwareUserDataTable> { }
    public class LoginSessionTableAdapter : TableAdapter<AquaLinkRGDataSet.LoginSessionDataTable> { }
    public class ReportTemplateTableAdapter : TableAdapter<AquaLinkRGDataSet.ReportTemplateDataTable> { }
    public class RecordTypeTableAdapter : TableAdapter<AquaLinkRGDataSet.RecordTypeDataTable> { }
    public class SensorTypeTableAdapter : TableAdapter<AquaLinkRGDataSet.SensorTypeDataTable> { }
    public class ReadingModeTableAdapter : TableAdapter<AquaLinkRGDataSet.ReadingModeDataTable> { }
    public class EventTypeTableAdapter : TableAdapter<AquaLinkRGDataSet.EventTypeDataTable> { }

    /// <summary>
    /// Measurements carry the display names of their lookup IDs, read from the lookup tables; the
    /// database stores each ID in the column named after its lookup table.
    /// </summary>
    public class MeasurementTableAdapter : TableAdapter<AquaLinkRGDataSet.MeasurementDataTable>
    {
        /// <summary>
        /// Lookups whose display text comes from a join and whose number is stored in a database
        /// column named after the lookup.
        /// </summary>
        private static readonly string[] Lookups = { "RecordType", "SensorType", "ReadingMode", "EventType" };

        /// <summary>
        /// The aliases swap the names: M.RecordType, which holds the number, loads into
        /// RecordTypeID, and the joined DisplayName loads into RecordType. LEFT JOIN keeps
        /// measurements whose number has no lookup row, leaving their display name DBNull. The
        /// DateTime column is not selected.
        /// </summary>
        public MeasurementTableAdapter() : base(
            "SELECT M.DecaDateTime, M.SerialNumber, M.DeviceRID, M.WaterActivity, M.MoistureContent, M.SampleTemp, M.Duration, " +
            "M.ReferenceMC, M.MCModelName, M.DeviceUserName, M.Annotation, M.Comment, " +
            "M.RecordType AS RecordTypeID, RT.DisplayName AS RecordType, M.SensorType AS SensorTypeID, ST.DisplayName AS SensorType, " +
            "M.ReadingMode AS ReadingModeID, RM.DisplayName AS ReadingMode, M.EventType AS EventTypeID, ET.DisplayName AS EventType " +
            "FROM Measurement M LEFT JOIN RecordType RT ON RT.RecordTypeID = M.RecordType LEFT JOIN SensorType ST ON ST.SensorTypeID = M.SensorType " +
            "LEFT JOIN ReadingMode RM ON RM.ReadingModeID = M.ReadingMode LEFT JOIN EventType ET ON ET.EventTypeID = M.EventType")
        { }

        /// <summary>
        /// "RecordType" gives null, so the display name is never written. "RecordTypeID" gives
        /// "RecordType", the database column. "DeviceRID" ends in ID, but "DeviceR" is not a
        /// lookup, so it stays "DeviceRID". Every other name passes through unchanged.
        /// </summary>
        protected override string DBColumn(DataColumn column)
        {
            string name = column.ColumnName;
            if (Lookups.Contains(name))
                return null;
            if (name.EndsWith("ID") && Lookups.Contains(name.Substring(0, name.Length - 2)))
                return name.Substring(0, name.Length - 2);
            return name;
        }
    }

    /// <summary>
    /// Holds one adapter per table; each property stays null until set.
    /// </summary>
    public class TableAdapterManager
    {
        public MCEquationTableAdapter MCEquationTableAdapter { get; set; }
        public DeviceMCEquationTableAdapter DeviceMCEquationTableAdapter { get; set; }
        public DeviceTableAdapter DeviceTableAdapter { get; set; }
        public MeasurementTableAdapter MeasurementTableAdapter { get; set; }
        public SoftwareUserTableAdapter SoftwareUserTableAdapter { get; set; }
        public LoginSessionTableAdapter LoginSessionTableAdapter { get; set; }
        public ReportTemplateTableAdapter ReportTemplateTableAdapter { get; set; }
        public RecordTypeTableAdapter RecordTypeTableAdapter { get; set; }
        public SensorTypeTableAdapter SensorTypeTableAdapter { get; set; }
        public ReadingModeTableAdapter ReadingModeTableAdapter { get; set; }
        public EventTypeTableAdapter EventTypeTableAdapter { get; set; }
    }
}
