/*
 * Wraps a SQL Server Compact database behind a typed DataSet. The constructor builds a connection
 * string, stores it in the application settings, creates and seeds the database through
 * AquaLinkRGDB, and then loads each working table through table adapters held by one
 * TableAdapterManager. Callers read and edit the DataTables exposed as properties, then push those
 * edits to the database by calling the matching Update method. Display names for record, sensor,
 * reading-mode and event IDs are loaded on first use into arrays indexed by ID. Device records
 * become measurement rows that are checked for duplicates, translated and written one at a time;
 * the finalizer closes the database.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using System.Data;
using System.Data.SqlServerCe;

using Dorvinex;
using BelviVex;

using MoistureSorptionIsotherm;
using System.ComponentModel;

namespace AquaLinkRG.Database
{
    public class AquaLinkRGData
    {
        /// <summary>
        /// Target column positions for the Measurements grid, keyed by column names from
        /// AquaLinkRGDB and applied by NormalizeMeasurementsDataTable through SetOrdinal. The
        /// values run 0 to 14 with no gaps and are applied in rising order, so each move leaves the
        /// columns already placed in front of it alone. An entry added here has no effect unless
        /// NormalizeMeasurementsDataTable also moves that column.
        /// </summary>
        public static Dictionary<string, int> DisplayIndexes = new Dictionary<string, int>
        {
            { AquaLinkRGDB.DateTime, 0 },
            { AquaLinkRGDB.SerialNumber, 1 },
            { AquaLinkRGDB.WaterActivity, 2 },
            { AquaLinkRGDB.MoistureContent, 3 },
            { AquaLinkRGDB.ReferenceMC, 4 },
            { AquaLinkRGDB.MCModelName, 5 },
            { AquaLinkRGDB.SampleTemp, 6 },
            { AquaLinkRGDB.Duration, 7 },
            { AquaLinkRGDB.DeviceUserName, 8 },
            { AquaLinkRGDB.RecordType, 9 },
            { AquaLinkRGDB.SensorType, 10 },
            { AquaLinkRGDB.ReadingMode, 11 },
            { AquaLinkRGDB.EventType, 12 },
            { AquaLinkRGDB.Annotation, 13 },
            { AquaLinkRGDB.Comment, 14 }
        };



        /// <summary>
        /// Used by AddMeasurements to log records it could not store, and passed on to
        /// AquaLinkRGDB.
        /// </summary>
        private readonly DecaLog _Log;

        // Constructor "seeds" the database from file.
        public AquaLinkRGData(string databaseName, string password, bool createNew, DecaLog log)
        {
            _Log = log;

            // In the Visual Studio designer the constructor stops here, so _Database stays null,
            // no adapter is created and every table stays empty. Any Update method called on such
            // an instance throws, because its adapter was never set.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return;

            // The connection string is written to the settings before the second try block creates
            // any table adapter.
            string connString = AquaLinkRGDB.GetConnectionString(databaseName, password);

            // Set the value for when querying/updating:
            Properties.Settings.Default.AquaLinkRGConnectionString = connString;

            try
            {
                // If the AquaLinkRGDB constructor throws, _Database is still null and nothing is
                // closed. If FillDatabase throws, the half-made database is closed, and the bare
                // throw keeps the original exception and its stack trace.
                _Database = new AquaLinkRGDB(connString, createNew, _Log);
                _Database.FillDatabase("duo_1");

            }
            catch (Exception ex)
            {
                if (_Database != null)
                    _Database.Close();
                throw;
            }

            // Each adapter is stored on _TableAdapters so that the Update methods below reuse it.
            // Any failure while loading is rethrown as one exception with a message for the user,
            // and the real cause is kept as its inner exception.
            try
            {
                // Instantiate the TableAdapter objects:
                _TableAdapters.DeviceMCEquationTableAdapter = new AquaLinkRGDataSetTableAdapters.DeviceMCEquationTableAdapter();
                _TableAdapters.DeviceMCEquationTableAdapter.Fill(DeviceMCEquation);

                _TableAdapters.MCEquationTableAdapter = new AquaLinkRGDataSetTableAdapters.MCEquationTableAdapter();
                _TableAdapters.MCEquationTableAdapter.Fill(MCEquation);

                _TableAdapters.SoftwareUserTableAdapter = new AquaLinkRGDataSetTableAdapters.SoftwareUserTableAdapter();
                _TableAdapters.SoftwareUserTableAdapter.Fill(SoftwareUsers);

                _TableAdapters.MeasurementTableAdapter = new AquaLinkRGDataSetTableAdapters.MeasurementTableAdapter();
                _TableAdapters.MeasurementTableAdapter.Fill(Measurements);
                // This must come after Fill, because it computes DateTime from DecaDateTime for
                // the rows that were just loaded and then reorders and hides columns.
                NormalizeMeasurementsDataTable();

                _TableAdapters.ReportTemplateTableAdapter = new AquaLinkRGDataSetTableAdapters.ReportTemplateTableAdapter();
                _TableAdapters.ReportTemplateTableAdapter.Fill(ReportTemplates);

                _TableAdapters.DeviceTableAdapter = new AquaLinkRGDataSetTableAdapters.DeviceTableAdapter();
                _TableAdapters.DeviceTableAdapter.Fill(Device);
                _TableAdapters.LoginSessionTableAdapter = new AquaLinkRGDataSetTableAdapters.LoginSessionTableAdapter();
                _TableAdapters.LoginSessionTableAdapter.Fill(LoginSessions);
            }
            catch (Exception ex)
            {
                throw new Exception("There was an error while accessing the database."
                    + "\nPlease restart your computer and run AquaLink RG again.", ex);
            }
        }

        /// <summary>
        /// Holds every table that the properties below expose. Field initializers run before the
        /// constructor body, so the tables already exist when Fill is called on them.
        /// </summary>
        private readonly AquaLinkRGDataSet _DataSet = new AquaLinkRGDataSet();
        /// <summary>
        /// The constructor sets the adapters for the main tables, and the lookup properties set the
        /// adapters for their lookup tables when first read.
        /// </summary>
        public readonly AquaLinkRGDataSetTableAdapters.TableAdapterManager _TableAdapters = new AquaLinkRGDataSetTableAdapters.TableAdapterManager();


        public readonly AquaLinkRGDB _Database;
        #region Strings

        private string[] _RecordTypes;
        /// <summary>
        /// On first read, loads the RecordType table into an array that is indexed by RecordTypeID
        /// and sized by the row count. The IDs must therefore run from 0 to count minus 1: for rows
        /// with IDs 0, 1 and 2 the array has length 3, while an ID of 3 in a three-row table throws
        /// IndexOutOfRangeException. The array is kept for the life of this object and is never
        /// reloaded.
        /// </summary>
        public string[] RecordTypes
        {
            get
            {
                if (_RecordTypes == null)
                {
                    AquaLinkRGDataSet.RecordTypeDataTable dt = new AquaLinkRGDataSet.RecordTypeDataTable();
                    _TableAdapters.RecordTypeTableAdapter = new AquaLinkRGDataSetTableAdapters.RecordTypeTableAdapter();
                    _TableAdapters.RecordTypeTableAdapter.Fill(dt);

                    int capacity = dt.Rows.Count;
                    _RecordTypes = new string[capacity];

                    foreach (AquaLinkRGDataSet.RecordTypeRow row in dt)
                        this._RecordTypes[row.RecordTypeID] = row.DisplayName;
                }
                return _RecordTypes;
            }
        }

        private string[] _SensorTypes;
        /// <summary>
        /// Same first-read loading as RecordTypes, keyed by SensorTypeID. AddMeasurements uses it
        /// to turn a record's sensor type into its display name.
        /// </summary>
        public string[] SensorTypes
        {
            get
            {
                if (_SensorTypes == null)
                {
                    AquaLinkRGDataSet.SensorTypeDataTable dt = new AquaLinkRGDataSet.SensorTypeDataTable();
                    _TableAdapters.SensorTypeTableAdapter = new AquaLinkRGDataSetTableAdapters.SensorTypeTableAdapter();
                    _TableAdapters.SensorTypeTableAdapter.Fill(dt);

                    int capacity = dt.Rows.Count;
                    _SensorTypes = new string[capacity];

                    foreach (AquaLinkRGDataSet.SensorTypeRow row in dt)
                        this._SensorTypes[row.SensorTypeID] = row.DisplayName;
                }
                return _SensorTypes;
            }
        }

        private string[] _ReadingModes;
        /// <summary>
        /// Same first-read loading as RecordTypes, keyed by ReadingModeID.
        /// </summary>
        public string[] ReadingModes
        {
            get
            {
                if (_ReadingModes == null)
                {
                    AquaLinkRGDataSet.ReadingModeDataTable dt = new AquaLinkRGDataSet.ReadingModeDataTable();
                    _TableAdapters.ReadingModeTableAdapter = new AquaLinkRGDataSetTableAdapters.ReadingModeTableAdapter();
                    _TableAdapters.ReadingModeTableAdapter.Fill(dt);

                    int capacity = dt.Rows.Count;
                    _ReadingModes = new string[capacity];

                    foreach (AquaLinkRGDataSet.ReadingModeRow row in dt)
                        this._ReadingModes[row.ReadingModeID] = row.DisplayName;
                }
                return _ReadingModes;
            }
        }

        private string[] _EventTypes;
        /// <summary>
        /// Same first-read loading as RecordTypes, keyed by EventTypeID.
        /// </summary>
        public string[] EventTypes
        {
            get
            {
                if (_EventTypes == null)
                {
                    AquaLinkRGDataSet.EventTypeDataTable dt = new AquaLinkRGDataSet.EventTypeDataTable();
                    _TableAdapters.EventTypeTableAdapter = new AquaLinkRGDataSetTableAdapters.EventTypeTableAdapter();
                    _TableAdapters.EventTypeTableAdapter.Fill(dt);

                    int capacity = dt.Rows.Count;
                    _EventTypes = new string[capacity];

                    foreach (AquaLinkRGDataSet.EventTypeRow row in dt)
                        this._EventTypes[row.EventTypeID] = row.DisplayName;
                }
                return _EventTypes;
            }
        }
        #endregion


        /// <summary>
        /// DataColumn.MaxLength is -1 when the column has no length limit, so callers get -1 rather
        /// than a length in that case.
        /// </summary>
        public int MaxModelNameLength { get { return MCEquation.NameColumn.MaxLength; } }
        /// <summary>
        /// Scans the in-memory rows and requires an exact match on name, type string and creation
        /// time; returns the first match or null. The type string is MSIEquationType.ToString(), as
        /// in AddMCEquation.
        /// </summary>
        public AquaLinkRGDataSet.MCEquationRow FindMCEquation(string name, string type, DateTime created)
        {
            var model = from M in MCEquation.AsEnumerable()
                        where  
                              M.Name == name &&
                              M.Type == type &&
                              M.CreatedDateTime == created 
                        select M;

            if (model.Count() > 0)
                return model.First();
            else
                return null;
        }

        /// <summary>
        /// When a row with the same name, type and creation time exists, only its Removed flag can
        /// change, and the other stored fields are left as they are. For example, with
        /// unremoveRemoved true a found row that is removed is restored and a new row gets Removed
        /// false; with unremoveRemoved false a found row is untouched and a new row is stored with
        /// Removed true.
        /// </summary>
        public AquaLinkRGDataSet.MCEquationRow AddMCEquation(MSIModel model, 
            // when adding "deleted" (removed = true) models, we want a way to
            // to temporarily unremove the model while the user gets up to speed
            // with the update
            bool unremoveRemoved
        )
        {
            AquaLinkRGDataSet.MCEquationRow existingRow;
            if ((existingRow = FindMCEquation(model.Name, model.EquationType.ToString(), model.Created)) != null)
            {
                // update it as clean if it's possibly removed
                if (unremoveRemoved && existingRow.Removed == true)
                    existingRow.Removed = false;
            }
            else
            {
                AquaLinkRGDataSet.MCEquationRow eq = MCEquation.NewMCEquationRow();
                existingRow = eq;
                eq.Name = model.Name;
                eq.Type = model.EquationType.ToString();
                eq.CreatedDateTime = model.Created;
                eq.Temperature = (float)model.Temperature;
                eq.SSE = model.SSE;
                eq.RSquared = model.RSquared;
                eq.Removed = !unremoveRemoved;
                eq.Renamed = false;

                // Specific coefficients:
                switch (model.EquationType)
                {
                    case MSIEquationType.DLP:
                        DLPModel dlp = (DLPModel)model;
                        eq.Coef0 = dlp.B0;
                        eq.Coef1 = dlp.B1;
                        eq.Coef2 = dlp.B2;
                        eq.Coef3 = dlp.B3;
                        break;
                    case MSIEquationType.GAB:
                        GABModel gab = (GABModel)model;
                        eq.Coef0 = gab.C1;
                        eq.Coef1 = gab.Mo;
                        eq.Coef2 = gab.K;
                        break;
                    case MSIEquationType.BET:
                        BETModel bet = (BETModel)model;
                        eq.Coef0 = bet.C;
                        eq.Coef1 = bet.Mo;
                        break;
                }
                // Argument and constraint errors from the add are swallowed. Null is then
                // returned, and the database update below still runs.
                try
                {
                    MCEquation.AddMCEquationRow(eq);
                }
                catch (ArgumentException) { existingRow = null; }
                catch (ConstraintException) { existingRow = null; }
                catch { throw; }
            }

            // This runs for found rows too, so a changed Removed flag reaches the database. It
            // writes every pending change in MCEquation, not only this row's.
            UpdateMCEquations();
            return existingRow;
        }

        /// <summary>
        /// Adds each model to the database. Returns the number of successes.
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public int AddMCEquations(MSIModelCollection models, bool unremoveRemoved)
        {
            // Each model calls UpdateMCEquations once. For three models where one hits a
            // constraint error, the result is 2.
            int added = 0;
            foreach (MSIModel model in models)
            {
                // AddMCEquation returns the found row or the new row, or null when the new row
                // could not be added, so only the models found or added are counted here.
                if (AddMCEquation(model, unremoveRemoved) != null)
                    added++;
            }
            return added;
        }

        // Checks existence of Name/Type/Creation of mc eq rows
        public bool IsDuplicateMCEquation(string name, string type, DateTime created)
        {
            // DataRowCollection.Contains looks up the primary key, so the MCEquation key must be
            // Name, Type and CreatedDateTime in that order; a table with no primary key throws
            // MissingPrimaryKeyException.
            return MCEquation.Rows.Contains(new object[] { name, type, created });
        }
        public bool IsDuplicateMCEquation(MSIModel model)
        {
            return IsDuplicateMCEquation(
                model.Name, model.EquationType.ToString(), model.Created);
        }
        public bool IsDuplicateMCEquation(AquaLinkRGDataSet.MCEquationRow row)
        {
            return IsDuplicateMCEquation(
                row.Name, row.Type, row.CreatedDateTime);
        }


        public AquaLinkRGDataSet.MCEquationDataTable MCEquation
        {
            get { return this._DataSet.MCEquation; }
        }
        /// <summary>
        /// Writes all added, modified and deleted MCEquation rows in one call, using the adapter
        /// set in the constructor.
        /// </summary>
        public void UpdateMCEquations()
        {
            _TableAdapters.MCEquationTableAdapter.Update(MCEquation);
        }

        /// <summary>
        /// Writes every pending DeviceMCEquation change, deletions included.
        /// </summary>
        public void UpdateDeviceMCEquation()
        {
            _TableAdapters.DeviceMCEquationTableAdapter.Update(this.DeviceMCEquation);
        }

        public AquaLinkRGDataSet.DeviceMCEquationDataTable DeviceMCEquation
        {
            get { return this._DataSet.DeviceMCEquation; }
        }

        /// <summary>
        /// Gets the MCEquation rows which are "associated" with the device with serial number sn,
        /// i.e. those which are located in that device.
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public List<AquaLinkRGDataSet.MCEquationRow> GetMCEquations(string sn)
        {
            List<AquaLinkRGDataSet.MCEquationRow> eqs;

            // Just return the equations found in the device's table
            try
            {
                // Inner join on MCEquationID, filtered by serial number. An equation linked twice
                // to the same device appears twice, and the Removed flag is not checked. Any
                // exception yields an empty list, which looks the same as a device with no
                // equations.
                var results = from M in MCEquation.AsEnumerable()
                              join DM in DeviceMCEquation.AsEnumerable() on M.MCEquationID equals DM.MCEquationID
                              where DM.SerialNumber == sn
                              select new { M, DM };

                var justModels = from result in results select result.M;
                eqs = new List<AquaLinkRGDataSet.MCEquationRow>(justModels);
            }
            catch (Exception)
            {
                eqs = new List<AquaLinkRGDataSet.MCEquationRow>();
            }

            return eqs;
        }

        /// <summary>
        /// Equations prior to DLP version 1.6.26.0 had the feature of deleting the original
        /// equations, and replacing them with a newly edited version. Since the old equations
        /// had DeviceMCEquation table entries, and the new didn't, the old behavior physically deleted
        /// them.
        /// 
        /// With the new feature set, equations need to be considered "Removed", not physically deleted, since doing
        /// so would invalidate the MoistureContent fields in the measurements database.
        /// 
        /// The equations in question are those which don't have a record in the DeviceMCEquation table
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public List<AquaLinkRGDataSet.MCEquationRow> GetNonDeletedMCEquations(string sn)
        {
            List<AquaLinkRGDataSet.MCEquationRow> eqs;

            try
            {
                // GetChanges returns null when no row is in the Unchanged, Added or Modified state.
                // That is the case when the table is empty or every row is Deleted.
                AquaLinkRGDataSet.DeviceMCEquationDataTable notDeleted = (AquaLinkRGDataSet.DeviceMCEquationDataTable)
                    DeviceMCEquation.GetChanges(DataRowState.Unchanged | DataRowState.Added | DataRowState.Modified);

                // Here every row still in the table is in the Deleted state, so the Deleted copy
                // has as many rows as the table and an empty list is returned.
                if (notDeleted == null)
                {
                    if (DeviceMCEquation.Rows.Count > 0)
                    {
                        DataTable deleted = DeviceMCEquation.GetChanges(DataRowState.Deleted);
                        if (DeviceMCEquation.Rows.Count == deleted.Rows.Count)
                            return new List<AquaLinkRGDataSet.MCEquationRow>(); // No entries!
                    }
                    // Otherwise the table is empty and is joined as it is.
                    notDeleted = DeviceMCEquation; // For LINQ to work
                }
                // notDeleted is a copy holding no Deleted rows, so the join skips links that are
                // marked for deletion. The MCEquation rows returned are the live rows, not copies.
                var results = from M in MCEquation.AsEnumerable()
                              join DM in notDeleted.AsEnumerable() on M.MCEquationID equals DM.MCEquationID
                              where DM.SerialNumber == sn
                              select new { M, DM };

                var justModels = from result in results select result.M;
                eqs = new List<AquaLinkRGDataSet.MCEquationRow>(justModels);
            }
            catch (Exception)
            {
                eqs = new List<AquaLinkRGDataSet.MCEquationRow>();
            }

            return eqs;
        }

        /// <summary>
        /// Gets the device<=>model rows of the device with serial number sn
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public List<AquaLinkRGDataSet.DeviceMCEquationRow> GetDeviceMCEquations(string sn)
        {
            // The query is turned into a list so that the caller can change DeviceMCEquation while
            // working through the result.
            var results =
                from DM in DeviceMCEquation.AsEnumerable()
                where DM.SerialNumber == sn
                select DM;

            return new List<AquaLinkRGDataSet.DeviceMCEquationRow>(results);
        }

        

        /// <summary>
        /// Gets all the DeviceMCEquationRows with a particular equation ID.
        /// </summary>
        /// <param name="mcEquationID"></param>
        /// <returns></returns>
        public IEnumerable<AquaLinkRGDataSet.DeviceMCEquationRow> GetDevicesWithModel(int mcEquationID)
        {
            // The query is deferred: it reads the table again each time it is enumerated, and
            // changing DeviceMCEquation during that enumeration throws InvalidOperationException.
            var results = from DM in DeviceMCEquation.AsEnumerable()
                          where DM.MCEquationID == mcEquationID
                          select DM;
            return results;
        }




        /// <summary>
        /// Checks the DeviceMCEquation table for any conn with the model's ModelID
        /// </summary>
        /// <param name="modelID"></param>
        /// <returns>True if there is a conn</returns>
        public bool DeviceMCEquationContains(int modelID)
        {
            // Counts every matching link, and returns true when there is at least one.
            return DeviceMCEquation.Where(DM => DM.MCEquationID == modelID).Count() > 0;
        }

        

        #region Measurements

        /// <summary>
        /// Gets the distinct serial numbers of the measurements.
        /// </summary>
        /// <returns></returns>
        public List<string> GetDistinctSerialNumbers()
        {
            // Null serial numbers are filtered out first, because the typed SerialNumber accessor
            // throws StrongTypingException on DBNull; empty strings are dropped after that.
            var distinctQuery =
                from row in
                    Measurements.AsEnumerable().Where(row =>
                        !row.IsNull(Measurements.SerialNumberColumn)).Where(row =>
                            !string.IsNullOrEmpty(row.SerialNumber))
                select row.SerialNumber;

            return distinctQuery.Distinct().ToList();
        }
        public AquaLinkRGDataSet.MeasurementDataTable Measurements
        {
            get { return this._DataSet.Measurement; }
        }
        public void UpdateMeasurements()
        {
            _TableAdapters.MeasurementTableAdapter.Update(Measurements);
        }
        /// <summary>
        /// Gets the max RID associated with the device's serial number
        /// </summary>
        public long? GetMaxRID(string serialNumber)
        {
            // Returns null both for an empty table and for a serial number with no rows; otherwise
            // returns the largest DeviceRID. For example, RIDs 5, 9 and 7 give 9.
            if (Measurements.Count == 0)
                return null;

            var q =
                from AquaLinkRGDataSet.MeasurementRow M in Measurements
                where M.SerialNumber == serialNumber
                select M.DeviceRID;

            long? max = null;
            if (q.Count() > 0)
                max = q.Max(rid => rid);

            return max;
        }
        public bool IsDuplicateMeasurement(long decaSeconds, string serialNumber, uint recordID)
        {
            // Looks up the Measurement primary key, so the key must be DecaDateTime, SerialNumber
            // and DeviceRID, in this order.
            return Measurements.Rows.Contains(new object[] { decaSeconds, serialNumber, recordID });
        }

        // Makes life easier but requires lots of code maintainability.
        public uint AddMeasurements(IEnumerable<AquaLabRecord> records, string serialNumber)
        {
            // Counts only records that are newly added and written to the database. For five
            // records where two are duplicates and one fails, the result is 2.
            uint added = 0;

            // A null sequence is treated as empty.
            if (records == null)
                return 0;

            AquaLinkRGDataSet.MeasurementRow row;
            foreach (AquaLabRecord rd in records)
            {
                try
                {
                    // We don't want record duplicates. Check the Dorvinex Timestamp / serial number pair.
                    if (this.IsDuplicateMeasurement(rd.AldatorSeconds, serialNumber, rd.RecordID))
                    {
                        // Effectively synchronizes the UI data source.
                        row = Measurements.FindByDecaDateTimeSerialNumberDeviceRID((int)rd.AldatorSeconds, serialNumber, (int)rd.RecordID);
                        // AcceptChanges marks the existing row as Unchanged, so any pending edit
                        // on that row is not written by a later update. Duplicates are not counted
                        // as added.
                        row.AcceptChanges();
                        continue;
                    }


                    row = Measurements.NewMeasurementRow();

                    // AldatorSeconds and RecordID are narrowed to int to match the key columns that
                    // the lookup above uses.
                    row.DecaDateTime = (int)rd.AldatorSeconds;
                    row.SerialNumber = serialNumber;
                    row.DeviceUserName = rd.DeviceUser;
                    row.DeviceRID = (int)rd.RecordID;
                    row.SensorTypeID = (int)rd.SensorType;
                    // A type ID outside a lookup array throws IndexOutOfRangeException; the outer
                    // catch logs it and skips the record.
                    row.SensorType = SensorTypes[row.SensorTypeID];
                    row.ReadingModeID = (int)rd.ReadingMode; // extra field
                    row.ReadingMode = ReadingModes[row.ReadingModeID];
                    row.RecordTypeID = (int)rd.RecordType; // extra field
                    row.RecordType = RecordTypes[row.RecordTypeID];
                    row.EventTypeID = (int)rd.EventInfo; // extra field
                    row.EventType = EventTypes[row.EventTypeID];

                    // WaterActivity, SampleTemp, Duration and MoistureContent are set only when
                    // the record has a value, so a missing value leaves the column at its default.
                    if (rd.WaterActivity != null)
                        row.WaterActivity = (float)rd.WaterActivity;
                    if (rd.SampleTemp != null)
                        row.SampleTemp = (float)rd.SampleTemp;
                    if (rd.Duration != null)
                        row.Duration = (float)rd.Duration;

                    row.Annotation = rd.Annotation;
                    // DateTime is derived from the same AldatorSeconds as DecaDateTime, matching what
                    // NormalizeMeasurementsDataTable does for loaded rows.
                    row.DateTime = Dorvinex.DecaTime.GetDotNetTime(rd.AldatorSeconds);

                    if (rd.MoistureContent != null)
                        row.MoistureContent = (float)rd.MoistureContent;
                    row.MCModelName = rd.ModelName;

                    try
                    {
                        // The row is written as soon as it is added. Each update sends all pending
                        // Measurements changes, not only this row.
                        Measurements.AddMeasurementRow(row);

                        UpdateMeasurements();
                    }
                    catch (ArgumentException ex)
                    {
                        // The record's ToString output is logged so that the failed record can be
                        // identified.
                        this._Log.Error("Due to the ex: " + ex.Message
                            + ", the following record could not be stored to the database.\n" + rd.ToString());
                        continue;
                    }
                    catch (ConstraintException ex)
                    {
                        this._Log.Error("Due to the ex: " + ex.Message
                            + ", the following record could not be stored to the database.\n" + rd.ToString());
                        continue;
                    }

                    // Records whose add or update hit an argument or constraint error are logged
                    // above and skipped, so they do not reach this count.
                    added++;
                }
                catch (Exception ex)
                {
                    // Catches every other failure for a single record, including lookup errors,
                    // logs it and goes on to the next record. The unadded row is dropped.
                    this._Log.Error("Due to this ex: " + ex.Message
                        + ", the following record could not be stored in the database.\n" + rd.ToString());
                }
            }
            // The number of records added in this call.
            return added;
        }


        /// <summary>
        /// Fixes properties of the measurements table that drive the UI.
        /// </summary>
        private void NormalizeMeasurementsDataTable()
        {
            // overriding "normally" readonly of new measurement
            Measurements.DateTimeColumn.ReadOnly = false;
            // DateTime is read-only in the schema, so it is unlocked only while it is recomputed
            // from DecaDateTime for each row, then locked again.
            foreach (AquaLinkRGDataSet.MeasurementRow row in Measurements.Rows)
            {
                row.DateTime = DecaTime.GetDotNetTime((uint)row.DecaDateTime);
            }
            Measurements.DateTimeColumn.ReadOnly = true;

            

            // The ordinals are set from 0 upward, so that moving a column to position k does not
            // shift the columns already placed at positions 0 to k-1.
            Measurements.DateTimeColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.DateTime]);
            Measurements.SerialNumberColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.SerialNumber]);
            Measurements.WaterActivityColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.WaterActivity]);
            Measurements.MoistureContentColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.MoistureContent]);
            Measurements.ReferenceMCColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.ReferenceMC]);
            Measurements.MCModelNameColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.MCModelName]);
            Measurements.SampleTempColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.SampleTemp]);
            Measurements.DurationColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.Duration]);
            Measurements.DeviceUserNameColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.DeviceUserName]);
            Measurements.RecordTypeColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.RecordType]);
            Measurements.SensorTypeColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.SensorType]);
            Measurements.ReadingModeColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.ReadingMode]);
            Measurements.EventTypeColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.EventType]);
            Measurements.AnnotationColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.Annotation]);
            Measurements.CommentColumn.SetOrdinal(DisplayIndexes[AquaLinkRGDB.Comment]);

            // Make sure grid doesn't display uneeded fields:
            Measurements.DecaDateTimeColumn.ColumnMapping = MappingType.Hidden;
            Measurements.DeviceRIDColumn.ColumnMapping = MappingType.Hidden;
            Measurements.EventTypeIDColumn.ColumnMapping = MappingType.Hidden;
            Measurements.ReadingModeIDColumn.ColumnMapping = MappingType.Hidden;
            Measurements.RecordTypeIDColumn.ColumnMapping = MappingType.Hidden;
            Measurements.SensorTypeIDColumn.ColumnMapping = MappingType.Hidden;
        }
        #endregion


        /// <summary>
        /// Gets the distinct device user names for combo boxes, etc...
        /// </summary>
        /// <returns></returns>
        public List<string> GetDistinctDeviceUserNames()
        {

            // Nulls are filtered before the typed accessor is read, the same as in
            // GetDistinctSerialNumbers; empty names are dropped as well.
            var distinctQuery =
                from row in
                    Measurements.AsEnumerable().Where(row =>
                        !row.IsNull(Measurements.DeviceUserNameColumn)).Where(row =>
                            !string.IsNullOrEmpty(row.DeviceUserName))
                select row.DeviceUserName;

            return distinctQuery.Distinct().ToList();
        }


        public List<string> GetDistinctMCModelNames()
        {
            // Same null and empty filtering as GetDistinctDeviceUserNames, applied to MCModelName.
            var distinctQuery =
                from row in
                    Measurements.AsEnumerable().Where(row =>
                        !row.IsNull(Measurements.MCModelNameColumn)).Where(row =>
                            !string.IsNullOrEmpty(row.MCModelName))
                select row.MCModelName;

            return distinctQuery.Distinct().ToList();
        }


        #region Measurements agregates
        /// <summary>
        /// The member names double as DataTable.Compute function names when String.Concat turns
        /// them into text.
        /// </summary>
        public enum Aggregates { MIN, MAX }
        public float? GetMinFloat(string columnName)
        {
            // Unboxing to float? works only when Compute returns a boxed float or null. A column
            // of another type, such as double, throws InvalidCastException.
            return (float?)GetAggregate(Aggregates.MIN, columnName);
        }
        public float? GetMaxFloat(string columnName)
        {
            return (float?)GetAggregate(Aggregates.MAX, columnName);
        }
        public object GetMin(string columnName)
        {
            return GetAggregate(Aggregates.MIN, columnName);
        }
        public object GetMax(string columnName)
        {
            return GetAggregate(Aggregates.MAX, columnName);
        }
        public object GetAggregate(Aggregates aggregate, string columnName)
        {
            // For example, MAX and "WaterActivity" give the expression "MAX(WaterActivity)". The
            // empty filter covers all rows, and column names containing spaces must be passed in
            // brackets.
            object result =
                Measurements.Compute(
                    String.Concat(aggregate, "(", columnName, ")"), String.Empty);

            // Compute returns DBNull when the column has no non-null values, such as on an empty
            // table, and that case is mapped to null.
            if (result is DBNull)
                return null;

            return result;
        }
        #endregion

        // Public interfaces to the DB for controls to enter data.

        public AquaLinkRGDataSet.DeviceRow AddDevice(string serialNumber)
        {
            // The row is added to the in-memory table first, then only that row is written to the
            // database.
            AquaLinkRGDataSet.DeviceRow row =
                this.Device.AddDeviceRow(serialNumber, false);

            this._TableAdapters.DeviceTableAdapter.Update(row);
            return row;
        }

        /// <summary>
        /// Updates the device row
        /// </summary>
        /// <param name="row"></param>
        public void UpdateDevice(AquaLinkRGDataSet.DeviceRow row)
        {
            // Writes only this row's pending change, while UpdateDevices writes every pending
            // Device change.
            _TableAdapters.DeviceTableAdapter.Update(row);
        }

        public void UpdateDevices()
        {
            _TableAdapters.DeviceTableAdapter.Update(Device);
        }

        public AquaLinkRGDataSet.DeviceDataTable Device
        {
            get { return this._DataSet.Device; }
        }
       
        #region Login/Softare user stuff

        public AquaLinkRGDataSet.SoftwareUserDataTable SoftwareUsers
        {
            get { return this._DataSet.SoftwareUser; }
        }

        // Used when updating a software password...
        public void UpdateSoftwareUsers()
        {
            _TableAdapters.SoftwareUserTableAdapter.Update(SoftwareUsers);
        }
        public void UpdateSoftwareUsers(params AquaLinkRGDataSet.SoftwareUserRow[] rows)
        {
            // The rows are written one at a time, so an exception stops the rows after it from
            // being written.
            foreach (AquaLinkRGDataSet.SoftwareUserRow user in rows)
                _TableAdapters.SoftwareUserTableAdapter.Update(user);
        }
        public void DeleteSoftwareUsers(params AquaLinkRGDataSet.SoftwareUserRow[] rows)
        {
            // Deletes straight from the database by user name through the adapter. The matching
            // rows in SoftwareUsers are not touched and stay in memory.
            foreach (AquaLinkRGDataSet.SoftwareUserRow user in rows)
                _TableAdapters.SoftwareUserTableAdapter.Delete(user.SoftwareUserName);
        }

        public bool IsAdministrativeUserSet()
        {
            bool exists = false;

            // Check if they already exist.
            if (SoftwareUsers.Count > 0)
            {
                // Only the in-memory SoftwareUsers table is checked, through a DataTable.Select
                // filter built from the column name.
                System.Data.DataRow[] rows = SoftwareUsers.Select(
                    SoftwareUserField.IsAdministrator + " = true");
                exists = rows != null && rows.Length > 0;
            }

            return exists;
        }

        public AquaLinkRGDataSet.LoginSessionDataTable LoginSessions
        {
            get { return this._DataSet.LoginSession; }

        }

        public void UpdateLoginSessions()
        {
            // Writes every pending LoginSessions change.
            _TableAdapters.LoginSessionTableAdapter.Update(LoginSessions);
        }
        #endregion

        public AquaLinkRGDataSet.ReportTemplateDataTable ReportTemplates
        {
            get { return this._DataSet.ReportTemplate; }
        }
        public void UpdateReportTemplates()
        {
            _TableAdapters.ReportTemplateTableAdapter.Update(ReportTemplates);
        }
        public void UpdateReportTemplates(params AquaLinkRGDataSet.ReportTemplateRow[] rows)
        {
            foreach (AquaLinkRGDataSet.ReportTemplateRow row in rows)
            {
                // The rows are written one at a time, and each call covers only that row.
                _TableAdapters.ReportTemplateTableAdapter.Update(row);
            }
        }

        public void DeleteReportTemplates(params AquaLinkRGDataSet.ReportTemplateRow[] rows)
        {
            // Unlike DeleteSoftwareUsers, this marks the rows as Deleted in memory, then writes
            // the whole table, which also sends any other pending template edits.
            foreach (AquaLinkRGDataSet.ReportTemplateRow row in rows)
                row.Delete();

            this.UpdateReportTemplates();
        }

        ~AquaLinkRGData()
        {
            // Finalizers run on the garbage collector's thread at a time that cannot be predicted.
            // _Database is null when the constructor returned early in the designer.
            if (_Database != null)
                _Database.Close();
        }
        
    }
}
