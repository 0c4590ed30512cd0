/*
 * Builds a seven-column table of three rows, a FilterContainer on a shown form, and a field list
 * covering text, decimal, float, integer, date and discrete fields, then drives the container's
 * rows as a user would. Each test picks values through a row's combo boxes and editor, presses the
 * row's buttons, and compares the container's FilterExpression and the strings its callback pushed
 * into _Calls with what DataTable.Select returns. The callback is only seen after Pump has let the
 * filter timer tick. xUnit builds a new instance for each test, so every test starts with a fresh
 * form, container and call list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FilterControl;
using Xunit;

namespace AquaLinkRG.Tests
{
    /// <summary>
    /// Every class in the FilterControl collection runs one at a time.
    /// </summary>
    [CollectionDefinition("FilterControl", DisableParallelization = true)]
    public class FilterControlCollection { }

    /// <summary>
    /// Drives a FilterContainer on a shown form as a user would: picks field, constraint and
    /// value in a row, clicks its +/- buttons, and reads what the host's callback receives.
    /// </summary>
    [Collection("FilterControl")]
    public class FilterContainerTests : IDisposable
    {
        static readonly DateTime Y2022 = new DateTime(2022, 1, 1);
        /// <summary>
        /// Month-first text of the date; the expected expressions embed dates in this same pattern
        /// between # signs.
        /// </summary>
        static readonly string Y2022Text = Y2022.ToString("MM/dd/yyyy HH:mm:ss");
        readonly DataTable _Data = new DataTable();
        readonly Form _Form = new Form();
        readonly FilterContainer _Container = new FilterContainer();
        readonly List<string> _Calls = new List<string>();

        public FilterContainerTests()
        {
            // Columns start as strings and are retyped before any row is added, since DataTable
            // allows a type change only while the column holds no data.
            foreach (var c in new[] { "Name", "Price", "Weight", "Count", "Taken", "Status", "Site" })
            { _Data.Columns.Add(c); }
            _Data.Columns["Price"].DataType = typeof(decimal);
            _Data.Columns["Weight"].DataType = typeof(float);
            _Data.Columns["Count"].DataType = typeof(int);
            _Data.Columns["Taken"].DataType = typeof(DateTime);
            _Data.Rows.Add("alpha", 1.5m, 0.5f, 1, new DateTime(2021, 1, 1), "open", "A");
            _Data.Rows.Add("beta", 2.5m, 1.5f, 2, Y2022, "closed", "B");
            _Data.Rows.Add("gamma", 3.5m, 2.5f, 3, new DateTime(2023, 1, 1), "open", "A");

            // Site takes its choices from the table's distinct Site values, A and B, while Status
            // uses a fixed list; Due's range lies wholly outside both the table's dates and
            // Taken's range, which the date test relies on.
            var fields = new FieldList
            {
                new TextFilterField("Name", "Name"),
                new DecimalFilterField("Price", "Price", 0, 100),
                new FloatFilterField("Weight", "Weight", 0, 10),
                new IntegerFilterField("Count", "Count", 0, 100),
                new DateTimeFilterField("Taken", "Taken", new DateTime(2020, 1, 1), new DateTime(2030, 1, 1)),
                new DiscreteFilterField("Status", "Status", new[] { "open", "closed", "won't fix" }),
                new DiscreteFilterField("Site", "Site", _Data.DefaultView.ToTable(true, "Site")),
                new DateTimeFilterField("Due", "Due", new DateTime(2040, 1, 1), new DateTime(2050, 1, 1)),
            };
            _Form.Controls.Add(_Container);
            _Form.Show();
            // A short interval lets the callback arrive well inside Pump's wait.
            _Container.FilterTmr.Interval = 50;
            // The callback records each expression handed to the host, in order.
            _Container.Initialize(fields, e => _Calls.Add(e));
        }

        public void Dispose() { _Form.Dispose(); }

        /// <summary>
        /// Rows sorted by Top, so Rows[0] is always the topmost row whatever the order of the
        /// Controls collection.
        /// </summary>
        List<Control> Rows => _Container.Controls.Cast<Control>().OrderBy(r => r.Top).ToList();

        static void Commit(ComboBox cb, string text)
        {
            // Setting SelectedIndex alone does not raise SelectionChangeCommitted, which WinForms
            // raises only on a user's choice, so the protected raiser is called by reflection to
            // run the handlers as a user's pick would.
            cb.SelectedIndex = cb.FindStringExact(text);
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(cb, new object[] { EventArgs.Empty });
        }

        /// <summary>Chooses field, constraint and value in a row; the value goes to the editor the field shows.</summary>
        static void Set(Control row, string field, string constraint, string value)
        {
            Commit((ComboBox)row.Controls["FieldCB"], field);
            Commit((ComboBox)row.Controls["ConstraintCB"], constraint);
            // After the field is committed exactly one visible control named Value… must exist;
            // Single throws if the field shows none or two.
            Control editor = row.Controls.Cast<Control>().Single(c => c.Visible && c.Name.StartsWith("Value"));
            if (editor is ComboBox cb) { cb.SelectedIndex = cb.FindStringExact(value); }
            else if (editor is NumericUpDown ud) { ud.Value = decimal.Parse(value); }
            else if (editor is DateTimePicker dt) { dt.Value = DateTime.Parse(value); }
            else { editor.Text = value; }
        }

        static void Click(Control row, string button) { ((Button)row.Controls[button]).PerformClick(); }

        /// <summary>Pumps messages until the filter timer has had time to tick, and returns the calls it made.</summary>
        List<string> Pump()
        {
            int before = _Calls.Count;
            var watch = Stopwatch.StartNew();
            // With no new call the loop runs 1500 ms; once a call arrives it stops as soon as 300
            // ms have passed since the start, so a call at 80 ms ends the wait at 300 ms and a
            // call at 700 ms ends it at once.
            while (watch.ElapsedMilliseconds < (_Calls.Count > before ? 300 : 1500))
            {
                Application.DoEvents();
                // Sleeping keeps the loop from spinning while the timer interval passes.
                System.Threading.Thread.Sleep(10);
            }
            return _Calls.Skip(before).ToList();
        }

        /// <summary>
        /// Running the expression through DataTable.Select also checks that it is valid filter
        /// syntax and picks the named rows.
        /// </summary>
        string[] Select(string expression) => _Data.Select(expression).Select(r => (string)r["Name"]).ToArray();

        [Fact]
        public void EachFieldKindGivesItsExpressionOncePerChange()
        {
            var cases = new[]
            {
                new { F = "Name", C = "contains", V = "et", E = "Name LIKE '*et*'", Rows = "beta" },
                new { F = "Name", C = "is", V = "alpha", E = "Name = 'alpha'", Rows = "alpha" },
                new { F = "Price", C = "greater than", V = "2", E = "Price > 2", Rows = "beta gamma" },
                new { F = "Weight", C = "less than or equal to", V = "1.5", E = "Weight <= 1.5", Rows = "alpha beta" },
                new { F = "Count", C = "doesn't equal", V = "2", E = "Count <> 2", Rows = "alpha gamma" },
                new { F = "Taken", C = "is after and includes", V = Y2022Text, E = "Taken >= #01/01/2022 00:00:00#", Rows = "beta gamma" },
                new { F = "Status", C = "is", V = "closed", E = "Status = 'closed'", Rows = "beta" },
                new { F = "Site", C = "isn't", V = "B", E = "Site <> 'B'", Rows = "alpha gamma" },
            };
            // Initialize alone must not report a filter.
            Assert.Empty(Pump());
            foreach (var c in cases)
            {
                Set(Rows[0], c.F, c.C, c.V);
                // Each change gives exactly one call, holding that row's expression.
                Assert.Equal(new[] { c.E }, Pump());
                Assert.Equal(c.Rows, string.Join(" ", Select(c.E)));
            }
            // Choosing the same field, constraint and value again is no change, so no call
            // follows.
            Set(Rows[0], "Site", "isn't", "B");
            Assert.Empty(Pump());
        }

        [Fact]
        public void RowsJoinWithAndAndComeBackFromTheirExpression()
        {
            string[][] given =
            {
                new[] { "Name", "doesn't contain", "mm" },
                new[] { "Price", "less than", "3" },
                new[] { "Weight", "greater than or equal to", "0.5" },
                new[] { "Count", "equals", "2" },
                new[] { "Taken", "is", Y2022Text },
                new[] { "Status", "isn't", "won't fix" },
                new[] { "Site", "is", "B" },
            };
            // A throwaway first filter that the minus click below removes, leaving just the seven
            // given rows.
            Set(Rows[0], "Name", "begins with", "x");
            for (int i = 0; i < given.Length; i++)
            {
                // Plus on row i puts a new row directly below it, which Set then overwrites with
                // the next given filter.
                Click(Rows[i], "AddFilterBtn");
                Set(Rows[i + 1], given[i][0], given[i][1], given[i][2]);
            }
            Click(Rows[0], "RemoveFilterBtn");
            string expression = _Container.FilterExpression;
            // Rows join with AND in their top-to-bottom order, and the quote in won't fix is
            // doubled, as DataTable expressions require.
            Assert.Equal("Name NOT LIKE '*mm*' AND Price < 3 AND Weight >= 0.5 AND Count = 2 AND Taken = #01/01/2022 00:00:00"
                + "# AND Status <> 'won''t fix' AND Site = 'B'", expression);
            Assert.Equal(new[] { "beta" }, Select(expression));
            // GetFilterList gives each row as its field, constraint and value text.
            Assert.Equal(given, _Container.GetFilterList());
            // The timer may already tick inside the last click's message pump.
            Pump();
            Assert.Equal(expression, _Calls.Last());

            // Reset leaves one row at its defaults, Name contains with an empty value, and an
            // empty expression.
            _Container.Reset();
            Assert.Equal(new[] { new[] { "Name", "contains", "" } }, _Container.GetFilterList());
            Assert.Equal("", _Container.FilterExpression);

            // Rebuilding from the expression alone restores the same rows and the same expression.
            _Container.PopulateFromExpression(expression);
            Assert.Equal(given, _Container.GetFilterList());
            Assert.Equal(expression, _Container.FilterExpression);
        }

        [Fact]
        public void PlusCopiesTheRowBelowItAndMinusRemovesIt()
        {
            // The pointer resting on the + button of the active window brings up its tip, and the
            // window goes on.
            string dir = Path.Combine(Path.GetTempPath(), "wm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The window manager runs only around the pointer check and is killed, with its
            // directory deleted, before the row checks.
            using (Process wm = DecaProgramTests.StartWindowManager(dir))
            {
                try
                {
                    _Form.Width = 1000;
                    _Form.Activate();
                    Pump();
                    var plus = (Button)Rows[0].Controls["AddFilterBtn"];
                    var at = plus.PointToScreen(new System.Drawing.Point(plus.Width / 2, plus.Height / 2));
                    // xdotool moves the X pointer onto the centre of the plus button, so the tip
                    // shows through normal hover handling.
                    Process.Start("xdotool", "mousemove " + at.X + " " + at.Y).WaitForExit();
                    Pump();
                    // The form must still be the active window after the tip appears.
                    Assert.True(Form.ActiveForm == _Form);
                }
                finally
                {
                    wm.Kill();
                    Directory.Delete(dir, true);
                }
            }

            Set(Rows[0], "Count", "greater than", "1");
            Click(Rows[0], "AddFilterBtn");
            Assert.Equal(2, Rows.Count);
            // The copy's top equals the first row's height, so rows stack with no gap.
            Assert.Equal(Rows[0].Height, Rows[1].Top);
            // FilterExpression is current at once, before any timer tick; the copy repeats the row
            // above it.
            Assert.Equal("Count > 1 AND Count > 1", _Container.FilterExpression);

            Set(Rows[1], "Name", "ends with", "a");
            // Only one call follows, holding both rows.
            Assert.Equal(new[] { "Count > 1 AND Name LIKE '*a'" }, Pump());
            Assert.Equal(new[] { "beta", "gamma" }, Select(_Container.FilterExpression));

            Click(Rows[0], "RemoveFilterBtn");
            Assert.Equal(new[] { "Name LIKE '*a'" }, Pump());
            // Removing the top row moves the remaining row up to the top.
            Assert.Equal(0, Rows[0].Top);

            Click(Rows[0], "RemoveFilterBtn");
            Assert.Single(Rows);
            // Removing the last row still leaves one row and reports an empty expression.
            Assert.Equal(new[] { "" }, Pump());
        }

        [Fact]
        public void DateRowsTakeEachFieldsRangeAndWriteAndReadTheDateInAnyCulture()
        {
            // A date field whose range lies outside the limits the last date field left.
            Set(Rows[0], "Due", "is", new DateTime(2045, 1, 1).ToString());
            Set(Rows[0], "Taken", "is", Y2022.ToString());

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // en-GB is day-first, so the date text is "13/01/2021 …" here, and the 13 cannot
                // be read as a month; the expression must still come out month-first.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                Set(Rows[0], "Taken", "is after and includes", new DateTime(2021, 1, 13).ToString());
                string expression = _Container.FilterExpression;
                Assert.Equal("Taken >= #01/13/2021 00:00:00#", expression);
                Assert.Equal(new[] { "beta", "gamma" }, Select(expression));
                // Reading the expression back under en-GB must keep the same date, not swap day
                // and month.
                _Container.PopulateFromExpression(expression);
                Assert.Equal(expression, _Container.FilterExpression);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
