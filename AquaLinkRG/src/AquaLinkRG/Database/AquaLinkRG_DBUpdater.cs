using System.Collections.Generic;
using Dorvinex;

namespace AquaLinkRG.Database
{
    internal enum DBVersionField
    {
        VersionNumber
    }
    public enum DeviceField
    {
        SerialNumber     // NVARCHAR(15) NOT NULL PRIMARY KEY
    }
    public enum ReadingModeField
    {
        ReadingModeID,   // INTEGER NOT NULL PRIMARY KEY
        DisplayName      // NVARCHAR(50) NOT NULL
    }
    public enum RecordTypeField
    {
        RecordTypeID,    // INTEGER NOT NULL PRIMARY KEY
        DisplayName      // NVARCHAR(50) NOT NULL
    }
    public enum EventTypeField
    {
        EventTypeID,     // INTEGER NOT NULL PRIMARY KEY
        DisplayName      // NVARCHAR(100) NOT NULL UNIQUE
    }
    public enum SensorTypeField
    {
        SensorTypeID,    // INTEGER NOT NULL PRIMARY KEY
        DisplayName      // NVARCHAR(100) NOT NULL UNIQUE
    }
    public enum MCEquationField
    {
        MCEquationID,    // INTEGER NOT NULL IDENTITY(1,1)
        Name,            // NVARCHAR(100) NOT NULL
        Type,            // NVARCHAR(100) NOT NULL
        CreatedDateTime, // DATETIME NOT NULL
        Temperature,     // REAL
        Coef0,           // REAL
        Coef1,           // REAL
        Coef2,           // REAL
        Coef3,           // REAL
        SSE,             // REAL
        RSquared,        // REAL
        Removed,         // BIT
        Renamed          // BIT
    }
    public enum MeasurementField
    {
        DecaDateTime,    // NVARCHAR(DECAIMPORT_DATETIMELENGTH) NOT NULL PRIMARY KEY
        DeviceRID,       // NVARCHAR(15) NOT NULL REFERENCES Device(SerialNumber)
        WaterActivity,   // REAL
        MoistureContent, // REAL
        SampleTemp,      // REAL
        DewTempRH,       // REAL
        Duration,        // INTEGER
        DeviceUserName,  // NVARCHAR(100)
        RecordType,      // INTEGER NOT NULL REFERENCES RecordType(RecordTypeID)
        SensorType,      // INTEGER NOT NULL REFERENCES SensorType(SensorTypeID)
        ReadingMode,     // INTEGER NOT NULL REFERENCES ReadingMode(ReadingModeID)
        EventType,       // INTEGER NOT NULL REFERENCES EventType(EventTypeID)
        Annotation,      // NVARCHAR(40)
        Comment,         // NVARCHAR(30)
        DateTime,        // DATETIME NOT NULL
        ReferenceMC,     // REAL
        MCModelName,     // NVARCHAR(100)
        SoftwareUserName,// NVARCHAR(100)
        Unknown,         // BLOB
    }
    public enum SoftwareUserField
    {
        SoftwareUserName, // NVARCHAR(100) NOT NULL PRIMARY KEY
        Password,         // NVARCHAR(100)
        IsAdministrator,  // BIT NOT NULL
        AllowUpdateModels,// BIT NOT NULL
        FullName,         // NVARCHAR(100)
        Unknown           // BLOB
    }
    public enum LoginSessionField
    {
        LoginSessionID,  // INTEGER NOT NULL IDENTITY(1,1)
        LoginDateTime,   // DATETIME NOT NULL
        LogoutDateTime   // DATETIME
    }
    public enum ReportTemplateField
    {
        Name,            // NVARCHAR(100) NOT NULL PRIMARY KEY
        FilterExpression,// NVARCHAR(1024) NOT NULL
        VisibleColumns,  // NVARCHAR(500)
        SortedColumn,    // NVARCHAR(100)
        SortOrder,       // INTEGER NOT NULL
        CheckSum,        // INTEGER NOT NULL
        ReportName       // NVARCHAR(128)
    }

    public enum Table
    {
        MCEquation,      // PRIMARY KEY(Name, Type, CreatedDateTime)
        Device,          // PRIMARY KEY(SerialNumber)
        DeviceMCEquation,// SerialNumber REFERENCES Device(SerialNumber) ON DELETE CASCADE; MCEquationID REFERENCES MCEquation(MCEquationID) ON DELETE CASCADE
        ReadingMode,     // PRIMARY KEY(ReadingModeID)
        RecordType,      // PRIMARY KEY(RecordTypeID)
        EventType,       // PRIMARY KEY(EventTypeID)
        SensorType,      // PRIMARY KEY(SensorTypeID)
        Measurement,     // PRIMARY KEY(DecaDateTime); DeviceRID REFERENCES Device(SerialNumber) ON DELETE CASCADE; RecordType REFERENCES RecordType(RecordTypeID); SensorType REFERENCES SensorType(SensorTypeID); ReadingMode REFERENCES ReadingMode(ReadingModeID); EventType REFERENCES EventType(EventTypeID)
        SoftwareUser,    // PRIMARY KEY(SoftwareUserName)
        LoginSession,    // PRIMARY KEY(LoginSessionID)
        ReportTemplate   // PRIMARY KEY(Name)
    }

    public class AquaLinkRG_DBUpdater : DBUpdater
    {

        public AquaLinkRG_DBUpdater(string connectionString, DecaLog log) : base(connectionString, log)
        {
            // Handler at index i upgrades version i to i+1, so the array order is the upgrade
            // order and its length is the latest version. The field is static, so building a
            // second updater replaces the handlers for all instances.
            VersionUpdateHandlers = new VersionUpdateHandler[] { UnversionedToVersion1, Version1ToVersion2, Version2ToVersion3 };
        }

        /// <summary>
        /// Every step swallows only the one error code that means the change is already in place,
        /// so running this again on a partly upgraded database goes on instead of failing.
        /// </summary>
        private int UnversionedToVersion1()
        {
            using (var cmd = _DBConn.CreateCommand())
            {
                try // Measurement MCModelID REMOVE
                {
                    cmd.CommandText = $"ALTER TABLE {Table.Measurement} DROP COLUMN MCModelID";
                    cmd.ExecuteNonQuery();
                }
                catch (System.Data.SqlServerCe.SqlCeException e)
                {
                    // A database that never had MCModelID reports a bad column id. That is logged
                    // and skipped, and any other error stops the upgrade.
                    if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_BADCOLUMNID))
                        throw;
                    _Log.Warning(e.Message);
                }

                try // Measurement ReferenceMC ADD
                {
                    cmd.CommandText = $"ALTER TABLE {Table.Measurement} ADD {MeasurementField.ReferenceMC} REAL";
                    cmd.ExecuteNonQuery();
                }
                catch (System.Data.SqlServerCe.SqlCeException e)
                {
                    if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_DUPLICATECOLUMNID))
                        throw;
                    _Log.Warning(e.Message);
                }

                try // DeviceMCEquation DROP
                {
                    // The link table is dropped here and rebuilt at the end because it references
                    // MCEquation, whose key is rebuilt in between.
                    cmd.CommandText = $"DROP TABLE {Table.DeviceMCEquation}";
                    cmd.ExecuteNonQuery();
                }
                catch (System.Data.SqlServerCe.SqlCeException e)
                {
                    if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_NOTABLE))
                        throw;
                    _Log.Warning(e.Message);
                }

                var created = new List<object[]>();
                try  // MCEquation DROP COLUMN CreatedDateTime
                {
                    // CreatedDateTime is dropped and added again so it ends up NOT NULL with a
                    // default; the creation times are read first and written back below. A
                    // drop-restricted error leaves the column as it is.
                    cmd.CommandText = $"SELECT {MCEquationField.MCEquationID}, {MCEquationField.CreatedDateTime} FROM {Table.MCEquation} WHERE {MCEquationField.CreatedDateTime} IS NOT NULL";
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                            created.Add(new[] { reader[0], reader[1] });
                    cmd.CommandText = $"ALTER TABLE {Table.MCEquation} DROP COLUMN {MCEquationField.CreatedDateTime}";
                    cmd.ExecuteNonQuery();
                }
                catch (System.Data.SqlServerCe.SqlCeException e)
                {
                    if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_DROPRESTRICTED))
                        throw;
                    _Log.Warning(e.Message);
                }

                try  // MCEquation ADD COLUMN CreatedDateTime
                {
                    // DEFAULT 0 lets NOT NULL apply to rows that already exist; each then gets its
                    // creation time back, and a row that had none keeps the zero date-time.
                    cmd.CommandText = $"ALTER TABLE {Table.MCEquation} ADD {MCEquationField.CreatedDateTime} DATETIME DEFAULT 0 NOT NULL";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = $"UPDATE {Table.MCEquation} SET {MCEquationField.CreatedDateTime} = @created WHERE {MCEquationField.MCEquationID} = @id";
                    foreach (object[] row in created)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@id", row[0]);
                        cmd.Parameters.AddWithValue("@created", row[1]);
                        cmd.ExecuteNonQuery();
                    }
                    cmd.Parameters.Clear();
                }
                catch (System.Data.SqlServerCe.SqlCeException e)
                {
                    if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_DUPLICATECOLUMNID))
                        throw;
                    _Log.Warning(e.Message);
                }

                try  // MCEquation ADD COLUMN Removed & Renamed
                {
                    cmd.CommandText = $"ALTER TABLE {Table.MCEquation} ADD {MCEquationField.Removed} BIT DEFAULT 0, {MCEquationField.Renamed} BIT DEFAULT 0";
                    cmd.ExecuteNonQuery();
                }
                catch (System.Data.SqlServerCe.SqlCeException e)
                {
                    if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_DUPLICATECOLUMNID))
                        throw;
                    _Log.Warning(e.Message);
                }

                try  // MCEquation DROP PRIMARY KEY CONSTRAINT
                {
                    // The key constraint is found by the name PK_MCEquation. If the key has any
                    // other name it stays in place, and the ADD PRIMARY KEY below then fails.
                    cmd.CommandText = $"ALTER TABLE {Table.MCEquation} DROP PK_{Table.MCEquation}";
                    cmd.ExecuteNonQuery();
                }
                catch (System.Data.SqlServerCe.SqlCeException e)
                {
                    if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_BADCONSTRAINTID))
                        throw;
                    _Log.Warning(e.Message);
                }

                try  // MCEquation ADD TO PRIMARY KEY
                {
                    // Name, Type and CreatedDateTime together form the key, so several equations
                    // with the same name and type can be kept if their creation times differ.
                    cmd.CommandText = $"ALTER TABLE {Table.MCEquation} ADD PRIMARY KEY ({MCEquationField.Name}, {MCEquationField.Type}, {MCEquationField.CreatedDateTime})";
                    cmd.ExecuteNonQuery();
                }
                catch (System.Data.SqlServerCe.SqlCeException e)
                {
                    if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_DUPLICATECONSTRAINTID))
                        throw;
                    _Log.Warning(e.Message);
                }

                try // DeviceMCEquation RECREATE
                {
                    // Both foreign keys cascade, so deleting or renaming a device or an equation
                    // also removes or updates its links.
                    cmd.CommandText = $"CREATE TABLE {Table.DeviceMCEquation} ({DeviceField.SerialNumber} NVARCHAR(15) NOT NULL, {MCEquationField.MCEquationID} INT NOT NULL, PRIMARY KEY ({DeviceField.SerialNumber}, {MCEquationField.MCEquationID}), FOREIGN KEY({DeviceField.SerialNumber}) REFERENCES {Table.Device}({DeviceField.SerialNumber}) ON DELETE CASCADE ON UPDATE CASCADE, FOREIGN KEY({MCEquationField.MCEquationID}) REFERENCES {Table.MCEquation}({MCEquationField.MCEquationID}) ON DELETE CASCADE ON UPDATE CASCADE)";
                    cmd.ExecuteNonQuery();
                }
                catch (System.Data.SqlServerCe.SqlCeException e)
                {
                    if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_DUPLICATETABLEID))
                        throw;
                    _Log.Warning(e.Message);
                }

                // The return value is the version this step reaches. The base class records the
                // value returned by the last step it ran.
                return 1;
            }
        }

        private int Version1ToVersion2()
        {
            using (var cmd = _DBConn.CreateCommand())
            {
                try // SoftwareUser ADD COLUMN AllowUpdateModels
                {
                    // Existing users get 0, so after the upgrade no one may update models until
                    // this is granted.
                    cmd.CommandText = $"ALTER TABLE {Table.SoftwareUser} ADD {SoftwareUserField.AllowUpdateModels} BIT DEFAULT 0 NOT NULL";
                    cmd.ExecuteNonQuery();
                }
                catch (System.Data.SqlServerCe.SqlCeException e)
                {
                    if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_DUPLICATECOLUMNID))
                        throw;
                    _Log.Warning(e.Message);
                }
                return 2;
            }
        }

        private int Version2ToVersion3()
        {
            using (var cmd = _DBConn.CreateCommand())
            {
                try // EventType ALTER COLUMN DisplayName TO NVARCHAR(100)
                {
                    // Widens DisplayName to 100 characters so the longer event type names inserted
                    // below fit.
                    cmd.CommandText = $"ALTER TABLE {Table.EventType} ALTER COLUMN {EventTypeField.DisplayName} NVARCHAR(100) NOT NULL";
                    cmd.ExecuteNonQuery();
                }
                catch (System.Data.SqlServerCe.SqlCeException e)
                {
                    if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_DROPRESTRICTED))
                        throw;
                    _Log.Warning(e.Message);
                }

                // Add missing EventType records.
                for (int i = 3; i < AquaLinkRGDB.EventTypes.Length; ++i)
                {
                    try
                    {
                        cmd.CommandText = $"INSERT INTO {Table.EventType} ({EventTypeField.EventTypeID}, {EventTypeField.DisplayName}) VALUES(@id, @name)";
                        // One command is reused for every row, so the parameters from the last
                        // pass must be cleared before adding new ones.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@id", i);
                        // A null entry is stored as an empty name. Because DisplayName is UNIQUE,
                        // a second empty name breaks integrity and is skipped like a row that
                        // already exists.
                        cmd.Parameters.AddWithValue("@name", AquaLinkRGDB.EventTypes[i]?.ToString() ?? string.Empty);
                        cmd.ExecuteNonQuery();
                    }
                    catch (System.Data.SqlServerCe.SqlCeException e)
                    {
                        // An ID or name that is already present is logged and skipped, so
                        // rerunning this step never adds duplicate rows.
                        if (e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_INTEGRITYVIOLATION) && e.HResult != unchecked((int)OLEDB_ERRORS.DB_E_DUPLICATECOLUMNID))
                            throw;
                        _Log.Warning(e.Message);
                    }
                }
                return 3;
            }
        }
    }
}
