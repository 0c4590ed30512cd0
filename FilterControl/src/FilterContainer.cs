using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FilterControl
{
    /// <summary>
    /// The <b>FilterContainer</b> class provides the front end user control 
    /// for the filtering functionality.
    /// </summary>
    public partial class FilterContainer : UserControl
    {
        /// <summary>
        /// The DateTimeFormat property sets the format that a date is displayed.
        /// </summary>
        /// <example>Example format: MM/dd/yyyy HH:mm:ss</example>
        public string DateTimeFormat { get { return _DateTimeFormat; } set { _DateTimeFormat = value; } }
        string _DateTimeFormat = "MM/dd/yyyy HH:mm:ss";
        readonly List<Filter> _Filters = new List<Filter>();
        /// <summary>
        /// This is the last expression handed to the host. The tick calls the host only when the
        /// current expression differs from it.
        /// </summary>
        string _PrevFilterExp = string.Empty;

        public delegate void OnFilterFunc(string expression);

        /// <summary>
        /// Constructor for the <b>FilterContainer</b> class.
        /// </summary>
        public FilterContainer()
        {
            InitializeComponent();
        }

        private Filter NewFilter(int index)
        {
            return AddAt(new Filter(this), index); 
        }
                
        private Filter AddAt(Filter filter, int index) 
        {
            filter.Name = "filter" + index;

            if (_Filters.Count == index) { _Filters.Add(filter); }
            else { _Filters.Insert(index, filter); }
            Controls.Add(filter);

            AlignFilters();

            return filter;
        }
        
        private void AlignFilters()
        {
            // AutoScrollPosition.Y is zero or negative, so rows are placed relative to the
            // scrolled content. With a 40 pixel scroll and 27 pixel rows they land at -40, -13 and
            // 14.
            int yPos = AutoScrollPosition.Y;
            foreach (Filter filter in _Filters)
            {
                filter.Location = new Point(0, yPos);
                yPos += filter.Height;
            }
        }
        
        private int IndexOf(Filter filter)
        {
            return _Filters.IndexOf(filter);
        }
        
        /// <summary>
        /// The <b>Initialize</b> method initializes the <see cref="FilterContainer"/>
        /// with the parent form data and locations of the events responsible for
        /// handling the filtering.
        /// </summary>
        /// <param name="filterFields"><see cref="FieldList"/> object that contains
        /// the list of fields that can be filtered.  This list is displayed in the 
        /// drop down of <see cref="Filter"/> controls.</param>
        /// <param name="filterFunc"><see cref="FilterContainer.OnFilterFunc"/>function 
        /// that is called automatically when the filter expression changes.
        /// This is typically a data filtering function.
        /// <b>Usually triggered by user interaction with Filter controls.</b>
        /// </param>
        public void Initialize(FieldList filterFields, OnFilterFunc filterFunc)
        {
            FilterTmr.Enabled = false;
            // Filter.Fields is static, so the list is shared by every row of every container. It
            // must be set before the first row is created, because the row constructor reads it.
            Filter.Initialize(filterFields);
            _OnFilter = filterFunc;
                        
            NewFilter(0);
            _Filters[0].Focus();

            // The first tick compares the new row's expression with the last delivered one and
            // calls the host if they differ.
            FilterTmr.Enabled = true;
        }

        /// <summary>
        /// The <b>OnFilter</b> delegate function is called automatically if the filter
        /// expression changes.
        /// </summary>
        /// <example>Example Function: void FilterFunction(string filterExpression)</example>
        public OnFilterFunc OnFilter { set { _OnFilter = value; } }
        OnFilterFunc _OnFilter;

        internal Filter Add(Filter sender)
        {
            // A row added from another copies that row's field, constraint and value and goes
            // directly below it. With no sender, a blank row goes on top.
            if (sender != null) { return AddAt(new Filter(sender), IndexOf(sender) + 1); }
            return NewFilter(0);
        }

        internal void Remove(Filter sender)
        {
            Controls.Remove(sender);
            _Filters.RemoveAt(IndexOf(sender));
            sender.Dispose();

            // The container never stays empty: removing the last row leaves one blank row.
            if (_Filters.Count == 0) { NewFilter(0); }

            AlignFilters();
        }

        private void RemoveAll()
        {
            foreach (Filter filter in _Filters)
            {
                Controls.Remove(filter);
                filter.Dispose();
            }
            _Filters.Clear();
        }

        /// <summary>
        /// Remove all the filter rows from the container and display a blank 
        /// <see cref="Filter"/> control.
        /// </summary>
        public void Reset()
        {
            RemoveAll();
            NewFilter(0);
        }

        /// <summary>
        /// Returns the filter expression represented by the <see cref="Filter"/>
        /// controls displayed on the <b>FilterContainer</b>.
        /// </summary>
        public string FilterExpression
        {
            get
            {
                string expression = string.Empty;

                int index = 0;
                // Empty row expressions are skipped so no AND is left dangling. Rows "", "A = 1",
                // "", "B <> 2" give "A = 1 AND B <> 2", and all-empty rows give an empty string.
                for(; index < _Filters.Count; index++)
                {
                    expression = _Filters[index].FilterExpression;
                    if (expression != string.Empty) { break; }
                }
                // Steps past the row that supplied the first part.
                index++;

                for (; index < _Filters.Count; index++) 
                {
                    string newFilter = _Filters[index].FilterExpression;
                    if (newFilter != string.Empty) { expression += " AND " + newFilter; }
                }

                return expression;
            }
        }
        
        internal void FilterChanged()
        {
            // Start does nothing to a timer that is already running. Changes made before the next
            // tick (500 ms) therefore reach the host as one call.
            FilterTmr.Start();
        }

        private void FilterTmr_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_PrevFilterExp != FilterExpression)
                {
                    _OnFilter(FilterExpression);
                    _PrevFilterExp = FilterExpression;
                }
            }
            catch(Exception)
            {
                // When the host throws, _PrevFilterExp is not updated, so the next change that
                // restarts the timer delivers the expression again.
                FilterTmr.Enabled = false;
            }

            FilterTmr.Stop();
        }
        
        /// <summary>
        /// Retrieve an array of strings that represents the filter rows 
        /// in the format [[field][constraint][value]].
        /// </summary>
        /// <returns>Returns a string[][3] array consisting of 
        /// rows that were in the filter.</returns>
        public string[][] GetFilterList()
        {
            string[][] filterList = new string[_Filters.Count][];
            for (int filterNum = 0; filterNum < _Filters.Count; filterNum++) 
            {
                filterList[filterNum] = new string[3];
                filterList[filterNum][0] = _Filters[filterNum].FieldCB.Text;
                filterList[filterNum][1] = _Filters[filterNum].ConstraintCB.Text;

                // The value comes from the first visible editor in the order text, list, date,
                // decimal, up-down.
                if (_Filters[filterNum].ValueTxt.Visible)
                { filterList[filterNum][2] = _Filters[filterNum].ValueTxt.Text; }
                else if (_Filters[filterNum].ValueCB.Visible)
                { filterList[filterNum][2] = _Filters[filterNum].ValueCB.Text; }
                else if (_Filters[filterNum].ValueDT.Visible)
                { filterList[filterNum][2] = _Filters[filterNum].ValueDT.Text; }
                else if (_Filters[filterNum].ValueDec.Visible)
                { filterList[filterNum][2] = _Filters[filterNum].ValueDec.Text; }
                else if (_Filters[filterNum].ValueUD.Visible)
                { filterList[filterNum][2] = _Filters[filterNum].ValueUD.Text; }
            }
            return filterList;
        }
        
        /// <summary>
        /// Takes a filter expression (like that returned by FilterExpression) and populates 
        /// the filter from the string.
        /// </summary>
        /// <param name="expression">The filter expression string, composed of <see cref="Field"/>
        /// objects chained together by 'AND' constraints.</param>
        public void PopulateFromExpression(string expression)
        {
            FilterTmr.Enabled = false;
            // Parts are split on " AND ", the same joiner FilterExpression uses, and each part
            // becomes one row in order.
            string[] exps = expression.Split(new string[] { " AND " }, StringSplitOptions.None);
            
            RemoveAll();

            for (int index = 0; index < exps.Length; index++) 
            {
                // If a part names a column not in the field list, the row parser throws and only
                // the rows built before it remain.
                NewFilter(index).PopulateFromExpression(exps[index]);
            }

            FilterTmr.Enabled = true;
        }
    }
}
