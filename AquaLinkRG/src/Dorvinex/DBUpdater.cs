/*
 * Brings a SQL Server Compact database file up to a target schema version by running numbered
 * upgrade steps in order. The current version is the largest number in a DBVersion table, which is
 * created when it cannot be read. Update reads that number, backs up the file, and calls each step
 * from that version onward on one open connection. It then records the version returned by the
 * last step. A derived class supplies the steps by filling VersionUpdateHandlers before Update or
 * UpdateToLatest runs, and the OLE DB error codes let those steps recognise errors they may pass
 * over.
 */
using System;
using System.Data.SqlServerCe;

namespace Dorvinex
{
    /// <summary>
    /// Member names become SQL identifiers when formatted into command text, so renaming one
    /// renames the column the SQL refers to.
    /// </summary>
    enum DBVersionField
    {
        VersionNumber   // INTEGER NOT NULL PRIMARY KEY
    }

    /// <summary>
    /// Formatted into SQL as the table name, so DBVersion must match the table that
    /// CreateDBVersionTable makes.
    /// </summary>
    enum Table
    {
        DBVersion
    }

    /// <summary>
    /// Holds OLE DB HRESULT codes compared against SqlCeException.HResult after an unchecked cast
    /// to int. A member without an explicit value is one more than the member before it, so
    /// inserting or reordering members shifts every code that follows up to the next explicit
    /// value.
    /// </summary>
    public enum OLEDB_ERRORS : uint
    {
        DB_E_BADACCESSORHANDLE = 0x80040E00,
        DB_E_ROWLIMITEXCEEDED,
        DB_E_READONLYACCESSOR,
        DB_E_SCHEMAVIOLATION,
        DB_E_BADROWHANDLE,
        DB_E_OBJECTOPEN,
        DB_E_BADCHAPTER,
        DB_E_CANTCONVERTVALUE,
        DB_E_BADBINDINFO,
        DB_SEC_E_PERMISSIONDENIED,
        DB_E_NOTAREFERENCECOLUMN,
        DB_E_LIMITREJECTED,
        DB_E_NOCOMMAND,
        DB_E_COSTLIMIT,
        DB_E_BADBOOKMARK,
        DB_E_BADLOCKMODE,
        DB_E_PARAMNOTOPTIONAL,
        DB_E_BADCOLUMNID,
        DB_E_BADRATIO,
        DB_E_BADVALUES,
        DB_E_ERRORSINCOMMAND,
        DB_E_CANTCANCEL,
        DB_E_DIALECTNOTSUPPORTED,
        DB_E_DUPLICATEDATASOURCE,
        DB_E_CANNOTRESTART,
        DB_E_NOTFOUND,
        DB_E_NEWLYINSERTED = 0x80040E1B,
        DB_E_CANNOTFREE = 0x80040E1A,
        DB_E_GOALREJECTED = 0x80040E1C,
        DB_E_UNSUPPORTEDCONVERSION,
        DB_E_BADSTARTPOSITION,
        DB_E_NOTREENTRANT = 0x80040E20,
        DB_E_ERRORSOCCURRED,
        DB_E_NOAGGREGATION,
        DB_E_DELETEDROW,
        DB_E_CANTFETCHBACKWARDS,
        DB_E_ROWSNOTRELEASED,
        DB_E_BADSTORAGEFLAG,
        DB_E_BADCOMPAREOP,
        DB_E_BADSTATUSVALUE,
        DB_E_CANTSCROLLBACKWARDS,
        DB_E_BADREGIONHANDLE,
        DB_E_NONCONTIGUOUSRANGE,
        DB_E_INVALIDTRANSITION,
        DB_E_NOTASUBREGION,
        DB_E_MULTIPLESTATEMENTS,
        DB_E_INTEGRITYVIOLATION,
        DB_E_BADTYPENAME,
        DB_E_ABORTLIMITREACHED,
        DB_E_ROWSETINCOMMAND,
        DB_E_CANTTRANSLATE,
        DB_E_DUPLICATEINDEXID,
        DB_E_NOINDEX,
        DB_E_INDEXINUSE,
        DB_E_NOTABLE,
        DB_E_CONCURRENCYVIOLATION,
        DB_E_BADCOPY,
        DB_E_BADPRECISION,
        DB_E_BADSCALE,
        DB_E_BADTABLEID,
        DB_E_BADTYPE,
        DB_E_DUPLICATECOLUMNID,
        DB_E_DUPLICATETABLEID,
        DB_E_TABLEINUSE,
        DB_E_NOLOCALE,
        DB_E_BADRECORDNUM,
        DB_E_BOOKMARKSKIPPED,
        DB_E_BADPROPERTYVALUE,
        DB_E_INVALID,
        DB_E_BADACCESSORFLAGS,
        DB_E_BADSTORAGEFLAGS,
        DB_E_BYREFACCESSORNOTSUPPORTED,
        DB_E_NULLACCESSORNOTSUPPORTED,
        DB_E_NOTPREPARED,
        DB_E_BADACCESSORTYPE,
        DB_E_WRITEONLYACCESSOR,
        DB_SEC_E_AUTH_FAILED,
        DB_E_CANCELED,
        DB_E_CHAPTERNOTRELEASED,
        DB_E_BADSOURCEHANDLE,
        DB_E_PARAMUNAVAILABLE,
        DB_E_ALREADYINITIALIZED,
        DB_E_NOTSUPPORTED,
        DB_E_MAXPENDCHANGESEXCEEDED,
        DB_E_BADORDINAL,
        DB_E_PENDINGCHANGES,
        DB_E_DATAOVERFLOW,
        DB_E_BADHRESULT,
        DB_E_BADLOOKUPID,
        DB_E_BADDYNAMICERRORID,
        DB_E_PENDINGINSERT,
        DB_E_BADCONVERTFLAG,
        DB_E_BADPARAMETERNAME,
        DB_E_MULTIPLESTORAGE,
        DB_E_CANTFILTER,
        DB_E_CANTORDER,
        SEC_E_BADTRUSTEEID = 0x80040E6A,
        SEC_E_NOTRUSTEEID,
        SEC_E_NOMEMBERSHIPSUPPORT,
        SEC_E_INVALIDOBJECT,
        SEC_E_NOOWNER,
        SEC_E_INVALIDACCESSENTRYLIST,
        SEC_E_INVALIDOWNER,
        SEC_E_INVALIDACCESSENTRY,
        DB_E_NOCOLUMN = 0x80040E65,
        DB_E_COMMANDNOTPERSISTED = 0x80040E67,
        DB_E_DUPLICATEID,
        DB_E_OBJECTCREATIONLIMITREACHED,
        DB_E_BADINDEXID = 0x80040E72,
        DB_E_BADINITSTRING,
        DB_E_NOPROVIDERSREGISTERED,
        DB_E_MISMATCHEDPROVIDER,
        DB_E_BADCOMMANDID,
        DB_E_BADCONSTRAINTTYPE,
        DB_E_BADCONSTRAINTFORM,
        DB_E_BADDEFERRABILITY,
        DB_E_BADMATCHTYPE = 0x80040E80,
        DB_E_BADUPDATEDELETERULE = 0x80040E8A,
        DB_E_BADCONSTRAINTID,
        DB_E_BADCOMMANDFLAGS,
        DB_E_OBJECTMISMATCH,
        DB_E_RESOURCEOUTOFSCOPE,
        DB_E_NOSOURCEOBJECT = 0x80040E91,
        DB_E_RESOURCELOCKED,
        DB_E_NOTCOLLECTION,
        DB_E_DROPRESTRICTED = 0x80040E90,
        DB_E_DUPLICATECONSTRAINTID = 0x80040E99,
        DB_E_READONLY = 0x80040E94,
        DB_E_ASYNCNOTSUPPORTED,
        DB_E_CANNOTCONNECT,
        DB_E_TIMEOUT,
        DB_E_RESOURCEEXISTS,
        DB_E_OUTOFSPACE = 0x80040E9A,
        DB_S_ROWLIMITEXCEEDED = 0x00040EC0,
        DB_S_COLUMNTYPEMISMATCH,
        DB_S_TYPEINFOOVERRIDDEN,
        DB_S_BOOKMARKSKIPPED,
        DB_S_NOTSINGLETON = 0x00040ED7,
        DB_S_NONEXTROWSET = 0x00040EC5,
        DB_S_ENDOFROWSET,
        DB_S_COMMANDREEXECUTED,
        DB_S_BUFFERFULL,
        DB_S_NORESULT,
        DB_S_CANTRELEASE,
        DB_S_GOALCHANGED,
        DB_S_UNWANTEDOPERATION,
        DB_S_DIALECTIGNORED,
        DB_S_UNWANTEDPHASE,
        DB_S_UNWANTEDREASON,
        DB_S_ASYNCHRONOUS = 0x00040ED0,
        DB_S_COLUMNSCHANGED,
        DB_S_ERRORSRETURNED,
        DB_S_BADROWHANDLE,
        DB_S_DELETEDROW,
        DB_S_TOOMANYCHANGES,
        DB_S_STOPLIMITREACHED = 0x00040ED6,
        DB_S_LOCKUPGRADED = 0x00040ED8,
        DB_S_PROPERTIESCHANGED,
        DB_S_ERRORSOCCURRED,
        DB_S_PARAMUNAVAILABLE,
        DB_S_MULTIPLECHANGES,
        DB_S_NOROWSPECIFICCOLUMNS
    }

    public abstract class DBUpdater
    {
        /// <summary>
        /// Not opened by the constructor; Update opens it, keeps it open while the upgrade steps
        /// run, and closes it again in its finally block.
        /// </summary>
        protected readonly SqlCeConnection _DBConn;
        protected DecaLog _Log;
        /// <summary>
        /// Static, so every instance shares one array and the last derived constructor to run
        /// decides the steps. Entry i upgrades from version i to i + 1 and returns the version it
        /// reached.
        /// </summary>
        protected static VersionUpdateHandler[] VersionUpdateHandlers;
        protected delegate int VersionUpdateHandler();

        protected DBUpdater(string connectionString, DecaLog log)
        {
            _Log = log;
            _DBConn = new SqlCeConnection(connectionString);
        }

        /// <summary>
        /// Expects an open connection. It throws if the table already exists, so it is only called
        /// after the version query has failed.
        /// </summary>
        public static void CreateDBVersionTable(SqlCeConnection connection)
        {
            using (SqlCeCommand cmd = new SqlCeCommand(string.Format("CREATE TABLE {0}({1} INTEGER PRIMARY KEY NOT NULL)", Table.DBVersion, DBVersionField.VersionNumber), connection))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Inserts a new row rather than updating one, so earlier numbers stay in the table and
        /// Update reads the newest through MAX.
        /// </summary>
        public static void WriteNewVersionNumber(SqlCeConnection connection, int version)
        {
            using (SqlCeCommand cmd = new SqlCeCommand(string.Format("INSERT INTO {0} ({1}) VALUES({2})", Table.DBVersion, DBVersionField.VersionNumber, version), connection))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Target version counts handlers, not indexes: with three handlers, Update(3) from version
        /// 0 runs entries 0, 1 and 2.
        /// </summary>
        public void Update(int version)
        {
            try
            {
                _DBConn.Open();

                SqlCeCommand cmd = _DBConn.CreateCommand();
                int currentVersion;
                try
                {
                    // MAX returns a single value even when the table is empty; in that case the
                    // value is DBNull, which counts as version 0.
                    cmd.CommandText = string.Format("SELECT MAX({0}) FROM {1}", DBVersionField.VersionNumber, Table.DBVersion);
                    object maxValue = cmd.ExecuteScalar();
                    if (maxValue is DBNull)
                        currentVersion = 0;
                    else
                        currentVersion = (int)maxValue;
                }
                catch (SqlCeException)
                {
                    // Any SqlCeException here, such as the table not existing yet, is treated as
                    // an unversioned database that starts at version 0.
                    CreateDBVersionTable(_DBConn);
                    currentVersion = 0;
                }
                finally
                {
                    cmd.Dispose();
                }

                // If the stored version already meets or passes the target, nothing is backed up
                // or written.
                if (currentVersion < version)
                {
                    // The file is copied with the connection closed, before the first schema
                    // change, so the .prev copy holds the state from before the upgrade.
                    Backup(currentVersion);

                    int finalVersion = currentVersion;
                    // The loop stops at the target or at the last handler, whichever comes first.
                    // For example, stored version 1 with target 5 and three handlers runs entries
                    // 1 and 2, and finalVersion ends as whatever entry 2 returns.
                    for (int i = currentVersion; i < version && i < VersionUpdateHandlers.Length; ++i)
                    {
                        finalVersion = VersionUpdateHandlers[i]();
                    }
                    // The number stored is what the last handler returned, not the requested
                    // target.
                    WriteNewVersionNumber(_DBConn, finalVersion);
                }
            }
            catch (Exception e)
            {
                // Any failure, from opening the connection to a handler rethrowing, is logged and
                // wrapped with an empty message; finally still closes the connection.
                _Log.Error(e.Message);
                throw new DBUpdaterException(string.Empty, e);
            }
            finally
            {
                _DBConn.Close();
            }
        }

        /// <summary>
        /// With no handlers assigned, or an empty array, it returns without opening the connection
        /// or creating the version table.
        /// </summary>
        public void UpdateToLatest()
        {
            if (VersionUpdateHandlers != null && VersionUpdateHandlers.Length > 0)
                Update(VersionUpdateHandlers.Length);
        }

        private void Backup(int version)
        {
            var dataSource = _DBConn.DataSource;
            // The backup is written next to the database file with ".prev" added to its name, and
            // any earlier backup is overwritten. The connection is closed for the copy, so the file
            // is complete and not held open, and opened again for the upgrade.
            _DBConn.Close();
            System.IO.File.Copy(dataSource, dataSource + ".prev", true);
            _DBConn.Open();
        }
    }
}
