using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Windows.Forms;

using AquaLinkRG.Database;
using AquaLinkRG.License;
using Dorvinex;

namespace AquaLinkRG
{
    /// <summary>
    /// The start of AquaLink RG: the licence, then the database in the data folder, then the main window.
    /// </summary>
    class Program : DecaProgram
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            InitProgramThread();

            if (Start())
                Application.Run(_Form);
        }

        /// <summary>
        /// Checks the licence and, when it holds, opens the database and makes the main window.
        /// </summary>
        /// <returns>False when the licence is expired and the user gives no valid key.</returns>
        static bool Start()
        {
            AquaLinkRGLicense license = AquaLinkRGLicense.Instance;
            if (license.IsLicenseExpired() && (!license.GetLicenseFromUser() || license.IsLicenseExpired()))
                return false;

            // A missing database is created from the schema file that ships beside the program.
            string databaseName = Path.Combine(DataLocation, "AquaLinkRG.sdf");
            bool createNew = !File.Exists(databaseName);
            if (createNew)
            {
                using (SqlCeConnection connection = new SqlCeConnection(AquaLinkRGDB.GetConnectionString(databaseName, string.Empty)))
                {
                    connection.Open();
                    SqlCeCommand command = connection.CreateCommand();
                    command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AquaLinkRGSchema.sql"));
                    command.ExecuteNonQuery();
                }
            }

            _Form = new MainForm(new AquaLinkRGData(databaseName, string.Empty, createNew, Log));
            return true;
        }
    }
}
