/*
 * Assembles a semicolon-terminated key=value connection string from optional settings. A string
 * setting is written only when it is non-empty, and a nullable one only when it has a value. Keys
 * always appear in the fixed order of the getter.
 */
using System;

namespace Dorvinex
{
    public class ConnectionStringBuilder
    {
        public string Provider;
        public string DataSource;
        public string Password;
        public int? DatabaseMaxSize;
        public int? BufferMaxSize;
        public bool? EncryptDatabase;
        public int? TempFileMaxSize;
        public string TempFileDirectory;
        public bool? PersistSecurityInfo;
        public string FileMode;

        /// <summary>
        /// Values are inserted unescaped. Booleans print as "True" or "False", so EncryptDatabase =
        /// true with DataSource "a.sdf" gives "Data Source=a.sdf;Encrypt Database=True;".
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // If nothing is set, the result is an empty string.
                var connString = string.Empty;

                if (!String.IsNullOrEmpty(Provider))
                {
                    connString += string.Format("Provider={0};", Provider);
                }
                if (!String.IsNullOrEmpty(DataSource))
                {
                    connString += string.Format("Data Source={0};", DataSource);
                }
                if (!String.IsNullOrEmpty(Password))
                {
                    connString += string.Format("Password={0};", Password);
                }
                if (DatabaseMaxSize != null)
                {
                    connString += string.Format("Max Database Size={0};", DatabaseMaxSize.Value);
                }
                if (BufferMaxSize != null)
                {
                    connString += string.Format("Max Buffer Size={0};", BufferMaxSize.Value);
                }
                if (EncryptDatabase != null)
                {
                    connString += string.Format("Encrypt Database={0};", EncryptDatabase.Value);
                }
                if (TempFileMaxSize != null)
                {
                    connString += string.Format("Temp File Max Size={0};", TempFileMaxSize.Value);
                }
                if (!String.IsNullOrEmpty(TempFileDirectory))
                {
                    connString += string.Format("Temp File Directory={0};", TempFileDirectory);
                }
                if (PersistSecurityInfo != null)
                {
                    connString += string.Format("Persist Security Info={0};", PersistSecurityInfo.Value);
                }
                if (!String.IsNullOrEmpty(FileMode))
                {
                    connString += string.Format("File Mode={0};", FileMode);
                }

                return connString;
            }
        }
    }
}
