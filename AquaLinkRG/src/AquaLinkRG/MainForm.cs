/*
 * Builds the main window in code: a read-only measurement grid fed through a binding source, with
 * a filter panel docked above it. The grid's columns come from AquaLinkRGData.DisplayIndexes. The
 * filter fields take their ranges and choice lists from the same data object when the form is
 * built, and the date range falls back to today when GetMin or GetMax gives null. Each expression
 * the filter panel builds is passed through a callback that sets the binding source's Filter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using AquaLinkRG.Database;
using Dorvinex;
using FilterControl;

namespace AquaLinkRG
{
    /// <summary>
    /// The main window: the measurement grid, with the filter rows above it.
    /// </summary>
    public class MainForm : AldatorForm
    {
        #region Constructors
        public MainForm(AquaLinkRGData data)
        {
            Name = "MainForm";
            Text = Application.ProductName;
            Size = new Size(1000, 600);

            _BindingSource = new SafeBindingSource(data.Measurements, string.Empty);
            // AutoGenerateColumns is off, so only the columns added next appear.
            _Grid = new DataGridView { Name = "MeasurementGrid", Dock = DockStyle.Fill, AutoGenerateColumns = false, ReadOnly = true, AllowUserToAddRows = false };
            // Sorted by index value so the columns are added in display order. Each column's key
            // serves as its name and header, and through DataPropertyName it binds to the
            // measurement column of that name.
            foreach (KeyValuePair<string, int> column in AquaLinkRGData.DisplayIndexes.OrderBy(c => c.Value))
                _Grid.Columns.Add(new DataGridViewTextBoxColumn { Name = column.Key, HeaderText = column.Key, DataPropertyName = column.Key });
            _Grid.DataSource = _BindingSource;

            _Filter = new FilterContainer { Name = "Filter", Dock = DockStyle.Top, Height = 110 };
            // Docking lays out controls from the last added to the first. The filter therefore
            // claims the top edge first, and the Fill grid takes only the space left below it.
            Controls.Add(_Grid);
            Controls.Add(_Filter);

            // The filter rows offer the grid's columns; discrete columns offer the values stored.
            FieldList fields = new FieldList
            {
                new DateTimeFilterField(AquaLinkRGDB.DateTime, AquaLinkRGDB.DateTime, (DateTime?)data.GetMin(AquaLinkRGDB.DateTime) ?? DateTime.Today, (DateTime?)data.GetMax(AquaLinkRGDB.DateTime) ?? DateTime.Today),
                new DiscreteFilterField(AquaLinkRGDB.SerialNumber, AquaLinkRGDB.SerialNumber, data.GetDistinctSerialNumbers()),
                new FloatFilterField(AquaLinkRGDB.WaterActivity, AquaLinkRGDB.WaterActivity, 0f, 1f),
                new FloatFilterField(AquaLinkRGDB.MoistureContent, AquaLinkRGDB.MoistureContent, 0f, 100f),
                new FloatFilterField(AquaLinkRGDB.ReferenceMC, AquaLinkRGDB.ReferenceMC, 0f, 100f),
                new DiscreteFilterField(AquaLinkRGDB.MCModelName, AquaLinkRGDB.MCModelName, data.GetDistinctMCModelNames()),
                new FloatFilterField(AquaLinkRGDB.SampleTemp, AquaLinkRGDB.SampleTemp, -20f, 100f),
                new FloatFilterField(AquaLinkRGDB.Duration, AquaLinkRGDB.Duration, 0f, float.MaxValue),
                new DiscreteFilterField(AquaLinkRGDB.DeviceUserName, AquaLinkRGDB.DeviceUserName, data.GetDistinctDeviceUserNames()),
                new DiscreteFilterField(AquaLinkRGDB.RecordType, AquaLinkRGDB.RecordType, data.RecordTypes),
                new DiscreteFilterField(AquaLinkRGDB.SensorType, AquaLinkRGDB.SensorType, data.SensorTypes),
                new DiscreteFilterField(AquaLinkRGDB.ReadingMode, AquaLinkRGDB.ReadingMode, data.ReadingModes),
                new DiscreteFilterField(AquaLinkRGDB.EventType, AquaLinkRGDB.EventType, data.EventTypes),
                new TextFilterField(AquaLinkRGDB.Annotation, AquaLinkRGDB.Annotation),
                new TextFilterField(AquaLinkRGDB.Comment, AquaLinkRGDB.Comment)
            };
            // Each expression the filter panel produces is assigned to the binding source's
            // Filter, which the grid reads through.
            _Filter.Initialize(fields, expression => _BindingSource.Filter = expression);
        }
        #endregion

        #region Data Members
        private readonly SafeBindingSource _BindingSource;
        private readonly DataGridView _Grid;
        private readonly FilterContainer _Filter;
        #endregion
    }
}
