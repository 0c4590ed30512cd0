/*
 * Each row of the filter editor is one condition made of a field list, a constraint list and a
 * value editor, and the chosen field's FillFilter leaves one editor visible. All rows share the
 * static field list, which the static Initialize must set before any row is built, and each row
 * reports edits to its FilterContainer, whose timer later rebuilds the combined expression.
 * FilterExpression turns the row into a DataView filter clause from the visible editor.
 * PopulateFromExpression goes the other way: it finds the field by column name and hands the
 * clause to that field to parse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace FilterControl
{
    /// <summary>
    /// The Filter class represents the control.
    /// </summary>
    internal partial class Filter : UserControl
    {
        /// <summary>
        /// Shared by every row; an entry's index matches the index of its display name in each
        /// row's FieldCB, which the constructors and FilterExpression rely on.
        /// </summary>
        internal static FieldList Fields;
        FilterContainer _Container;

        internal static void Initialize(FieldList fields)
        {
            FilterControl.Filter.Fields = fields;
        }

        /// <summary>
        /// Shared set-up for both constructors; the loop over Fields throws if the static field
        /// list has not been set.
        /// </summary>
        void Initialize(FilterContainer container)
        {
            // Stored before any value is assigned, since the value editors' change handlers call
            // into the container.
            _Container = container;
            InitializeComponent();

            // The container's format is read only here, so a later change to DateTimeFormat
            // affects only rows created afterwards.
            ValueDT.CustomFormat = _Container.DateTimeFormat;

            foreach (FilterField field in Fields)
            {
                FieldCB.Items.Add(field.DisplayName);
            }
        }

        internal Filter(Filter previousFilter)
        {
            Initialize(previousFilter._Container);

            // add the correct current value type
            Fields[previousFilter.FieldCB.SelectedIndex].FillFilter(this);
            
            // The new FieldCB starts unselected, so this raises SelectedIndexChanged, which calls
            // FillFilter again and resets the constraint to the first entry; the constraint is
            // therefore copied only after this line.
            FieldCB.SelectedIndex = previousFilter.FieldCB.SelectedIndex;
            ConstraintCB.SelectedIndex = previousFilter.ConstraintCB.SelectedIndex;
            ValueCB.Visible = previousFilter.ValueCB.Visible;
            ValueTxt.Visible = previousFilter.ValueTxt.Visible;
            ValueUD.Visible = previousFilter.ValueUD.Visible;
            ValueDec.Visible = previousFilter.ValueDec.Visible;
            ValueDT.Visible = previousFilter.ValueDT.Visible;
            
            // Only one value is copied, from the first visible editor in the order list, text,
            // up-down, decimal, date.
            if (ValueCB.Visible) { ValueCB.SelectedIndex = previousFilter.ValueCB.SelectedIndex; }
            else if (ValueTxt.Visible) { ValueTxt.Text = previousFilter.ValueTxt.Text; }
            else if (ValueUD.Visible) { ValueUD.Value = previousFilter.ValueUD.Value; }
            else if (ValueDec.Visible) { ValueDec.Text = previousFilter.ValueDec.Text; }
            else if (ValueDT.Visible) { ValueDT.Value = previousFilter.ValueDT.Value; }
        }

        internal Filter(FilterContainer container)
        {
            Initialize(container);

            // This raises SelectedIndexChanged, which fills the constraints and value editor; an
            // empty field list makes this assignment throw.
            FieldCB.SelectedIndex = 0;
        }

        private void FieldCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo index is used directly as an index into Fields, since both were filled in
            // the same order.
            FilterField field = Fields[FieldCB.SelectedIndex];
            field.FillFilter(this);                        
            // Runs on every field change, including the programmatic ones in the constructors, so
            // a new field always starts on its first constraint.
            ConstraintCB.SelectedIndex = 0;      
            
            Application.DoEvents();
        }

        private void AddFilterBtn_Click(object sender, EventArgs e)
        {
            // The container inserts a copy of this row, built by the copying constructor, directly
            // below it.
            _Container.Add(this);
            Application.DoEvents();
        }
        
        private void RemoveFilterBtn_Click(object sender, EventArgs e)
        {
            // The container disposes this row and adds a fresh blank row if none remain, so at
            // least one row is always shown.
            _Container.Remove(this);
            _Container.FilterChanged();
            Application.DoEvents();
        }

        internal string FilterExpression
        {
            get
            {
                string expression = string.Empty;

                #region Decimal Value Visible
                // Editors are tested in the order decimal, text, list, up-down, date, and the
                // first visible one decides the clause.
                if (ValueDec.Visible)
                {
                    if (ValueDec.Text == string.Empty)
                    {
                        // An empty decimal with < or > leaves the expression empty, and the
                        // container skips empty clauses, so the row drops out.
                        if (FilterField.OperLookup[ConstraintCB.Text] == "<" |
                            FilterField.OperLookup[ConstraintCB.Text] == ">")
                        {
                            // Empty string so we'll see all records
                            expression = string.Empty;
                        }
                        else if (FilterField.OperLookup[ConstraintCB.Text] == "<>")
                        {
                            // ISNULL swaps a null for 1, so with an empty value "=" matches rows
                            // whose column is null or 1, and "<>" matches the rest.
                            expression = string.Format("ISNULL({0}, 1) <> 1",
                                Filter.Fields[FieldCB.SelectedIndex].DataName);
                        }
                        else if (FilterField.OperLookup[ConstraintCB.Text] == "=")
                        {
                            expression = string.Format("ISNULL({0}, 1) = 1",
                                Filter.Fields[FieldCB.SelectedIndex].DataName);
                        }
                        else
                        {
                            expression = string.Empty;
                        }
                    }
                    else
                    {
                        // Decimal text goes in unquoted, for example "Price > 12.5".
                        expression = string.Format("{0} {1} {2}",
                            Filter.Fields[FieldCB.SelectedIndex].DataName,
                            FilterField.OperLookup[ConstraintCB.Text],
                            ValueDec.Text);
                    }
                }
                #endregion
                #region Text Value Visible
                else if (ValueTxt.Visible)
                {
                    if (ValueTxt.Text == string.Empty)
                    {
                        // An empty text with "is" or "isn't" compares against ''; any other
                        // constraint leaves the expression empty, so the row is skipped.
                        if (ConstraintCB.Text == "is" | ConstraintCB.Text == "isn't")
                        {
                            expression = string.Format("{0} {1} ''",
                                Filter.Fields[FieldCB.SelectedIndex].DataName,
                                FilterField.OperLookup[ConstraintCB.Text]);
                        }
                    }
                    
                    if (ValueTxt.Text != string.Empty)
                    {
                        // Quotes are doubled first. For LIKE, '[' is escaped before '*' because the
                        // star escape adds a '[' that must not be escaped again; "is" and "isn't"
                        // compare the text as it is. With "contains", a*b becomes '*a[*]b*'.
                        string val = ValueTxt.Text.Replace("'", "''");
                        if (FilterField.OperLookup[ConstraintCB.Text].EndsWith("LIKE")) { val = val.Replace("[", "[[]").Replace("*", "[*]"); }

                        // "begins with" turns a into 'a*' and "ends with" into '*a'; "is" and
                        // "isn't" keep the escaped value without wildcards.
                        switch(ConstraintCB.Text)
                        {
                            case "contains":
                            case "doesn't contain":
                                val = '*' + val + '*';
                                break;

                            case "begins with":
                                val = val + '*';
                                break;
                            
                            case "ends with":
                                val = '*' + val;
                                break;
                        }

                        expression = string.Format("{0} {1} '{2}'",
                            Filter.Fields[FieldCB.SelectedIndex].DataName,
                            FilterField.OperLookup[ConstraintCB.Text],
                            val);
                    }
                }
                #endregion
                #region Combo Box Value Visible
                else if (ValueCB.Visible)
                {
                    // Quotes in the value are doubled, as in the text value above.
                    expression = string.Format("{0} {1} '{2}'",
                        Filter.Fields[FieldCB.SelectedIndex].DataName,
                        FilterField.OperLookup[ConstraintCB.Text],
                        ValueCB.Text.Replace("'", "''"));
                }
                #endregion
                #region Conversion Factor Value Visible
                else if (ValueUD.Visible)
                {
                    // The up-down's displayed Text is used, unquoted.
                    expression = string.Format("{0} {1} {2}",
                        Filter.Fields[FieldCB.SelectedIndex].DataName,
                        FilterField.OperLookup[ConstraintCB.Text],
                        ValueUD.Text);
                }
                #endregion
                #region Date Time Picker Value Visible
                else if (ValueDT.Visible)
                {
                    // The date is written in the invariant culture, month first, which a date
                    // literal of a DataView filter takes, not in DateTimeFormat.
                    expression = string.Format(CultureInfo.InvariantCulture, "{0} {1} #{2}#",
                        Filter.Fields[FieldCB.SelectedIndex].DataName,
                        FilterField.OperLookup[ConstraintCB.Text],
                        ValueDT.Value);
                }
                #endregion
                return expression;
            }
        }

        /// <summary>
        /// Expects one clause as FilterExpression builds it, which is what the container passes
        /// after splitting on " AND ".
        /// </summary>
        internal void PopulateFromExpression(string expression)
        {
            string fieldName;
            if (expression.StartsWith("ISNULL"))
            {
                // Finds the field from this: ISNULL(End, 1) = 1
                int commaIdx = expression.IndexOf(',');
                
                // "ISNULL(" is seven characters, so in "ISNULL(End, 1) = 1" the comma is at index
                // 10 and the name is "End".
                fieldName = expression.Substring(7, commaIdx - 7);
            }
            else
            {
                // Finds the field from this: ExtendedName LIKE '*G*'
                //      OR this: Log_Interval = 300
                int idx = expression.IndexOf(' ');
                
                // The name runs up to the first space, so "Log_Interval = 300" gives
                // "Log_Interval"; a clause with no space makes Substring throw.
                fieldName = expression.Substring(0, idx);
            }

            FilterField field = Fields.FindUsingDataName(fieldName);

            if (field == null)
            { throw new Exception(string.Format("No filter field containing the column name '{0}'.", fieldName)); }

            // The field sets this row's editor visibility, selections and value itself.
            field.FillFilterFromExpression(expression, this);
        }

        private void ConstraintCB_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SelectionChangeCommitted is raised only by user choices, so the constructors'
            // programmatic selections do not start the timer.
            _Container.FilterChanged();
        }

        private void FieldCB_SelectionChangeCommitted(object sender, EventArgs e)
        {
            _Container.FilterChanged();
        }

        /// <summary>
        /// Shared by all five value editors; unlike the combo events, these fire when code sets a
        /// value too, such as when a row is copied.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            _Container.FilterChanged();
        }
    }
}
