using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AquaLinkRG.Database;
using BelviVex;
using Dorvinex;
using FilterControl;
using Microsoft.Win32;
using MoistureSorptionIsotherm;
using Xunit;

// The licence, the data folder and the filter rows' field list are per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AquaLinkRG.Tests
{
    /// <summary>
    /// Runs the program's own start (licence, database in the data folder, main window) up to the
    /// shown window, on a data folder without a database and a user without a licence.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        static readonly Type _Program = typeof(MainForm).Assembly.GetType("AquaLinkRG.Program");
        readonly string _Database = Path.Combine(DecaProgram.DataLocation, "AquaLinkRG.sdf");

        public ProgramTests() { Clean(); }
        public void Dispose() { Clean(); }

        void Clean()
        {
            File.Delete(_Database);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Dorvinex Devices, Inc\AquaLink RG", false);
        }

        MainForm Start()
        {
            Assert.True((bool)_Program.GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            var form = (MainForm)typeof(DecaProgram).GetField("_Form", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            form.Show();
            Application.DoEvents();
            return form;
        }

        static AquaLabRecord Record(uint id, long seconds, string user)
        {
            return new AquaLabRecord(id, seconds, 0.5f, user, SensorTypes.CHILLED_MIRROR, ReadingModes.SINGLE, RecordTypes.MEASUREMENT, EventTypes.NONE, 25f, 300f, "", 12.5f, "", 0, MSIEquationType.GAB, null);
        }

        [Fact]
        public void StartCreatesDatabaseShowsGridInDisplayOrderAndFilters()
        {
            MainForm form = Start();
            var grid = (DataGridView)form.Controls.Find("MeasurementGrid", true).Single();
            Assert.True(File.Exists(_Database));
            Assert.Equal(AquaLinkRGData.DisplayIndexes.OrderBy(c => c.Value).Select(c => c.Key),
                grid.Columns.Cast<DataGridViewColumn>().OrderBy(c => c.DisplayIndex).Select(c => c.DataPropertyName));
            Assert.Equal(0, grid.Rows.Count);
            form.Close();

            // Stored measurements show on the next start, from the same database.
            new AquaLinkRGData(_Database, string.Empty, false, DecaProgram.Log)
                .AddMeasurements(new[] { Record(1, 700000000, "ann"), Record(2, 700000100, "bob") }, "SN-1");
            form = Start();
            grid = (DataGridView)form.Controls.Find("MeasurementGrid", true).Single();
            Assert.Equal(2, grid.Rows.Count);
            Assert.Equal("SN-1", grid.Rows[0].Cells[AquaLinkRGDB.SerialNumber].Value);

            // A filter row on the user name narrows the grid.
            var container = (FilterContainer)form.Controls.Find("Filter", true).Single();
            Control row = container.Controls[0];
            ((ComboBox)row.Controls["FieldCB"]).SelectedIndex = ((ComboBox)row.Controls["FieldCB"]).FindStringExact(AquaLinkRGDB.DeviceUserName);
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(row.Controls["FieldCB"], new object[] { EventArgs.Empty });
            ((ComboBox)row.Controls["ValueCB"]).SelectedIndex = ((ComboBox)row.Controls["ValueCB"]).FindStringExact("bob");
            for (int i = 0; i < 40 && grid.Rows.Count != 1; i++)
            {
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
            }
            Assert.Equal(1, grid.Rows.Count);
            Assert.Equal("bob", grid.Rows[0].Cells[AquaLinkRGDB.DeviceUserName].Value);
            form.Close();
        }
    }
}
