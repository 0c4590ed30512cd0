/*
 * Prepares a Filter's controls for fields whose values lie in a range, and loads them from a
 * stored filter expression. FillFilter shows one value editor, hides the other four and binds the
 * constraint list. FillFilterFromExpression calls FillFilter first, so the constraint list is
 * bound before a constraint is selected in it. It then calls ParseExpression to split the
 * expression into a ParsedExpression and writes the field, constraint and value into the controls.
 * Decimal and float fields use the base behaviour, while integer and date fields override it to
 * use the up-down control or the date picker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace FilterControl
{
    public class ContinousFilterField<T> : FilterField
    {
        /// <summary>
        /// Range bounds: IntegerFilterField applies them to the up-down control and
        /// DateTimeFilterField to the date picker.
        /// </summary>
        protected T _MinValue;
        protected T _MaxValue;

        public ContinousFilterField(string displayName, string dataName, T minValue, T maxValue) : base (displayName,dataName)
        {
            _MinValue = minValue;
            _MaxValue = maxValue;
        }

        internal override void FillFilter(Filter filter)
        {
            filter.ValueCB.Visible = false;
            filter.ValueUD.Visible = false;
            filter.ValueDT.Visible = false;
            filter.ValueTxt.Visible = false;
            filter.ValueDec.Visible = true;

            // Every numeric field binds this one shared static list.
            filter.ConstraintCB.DataSource = NumericConstraints;
            
        }

        internal override void FillFilterFromExpression(string expression, Filter filter)
        {
            FillFilter(filter);

            ParsedExpression parsedExpression = ParseExpression(expression);

            filter.FieldCB.SelectedIndex = filter.FieldCB.FindString(DisplayName);
            // FindString returns the first item starting with the text, so "greater than" selects
            // "greater than" because it comes before "greater than or equal to" in
            // NumericConstraints.
            filter.ConstraintCB.SelectedIndex = filter.ConstraintCB.FindString(parsedExpression.Constraint);
            filter.ValueDec.Text = parsedExpression.Value;
        }

        /// <summary>
        /// Must be of format: "year = 2" or start with "ISNULL"
        /// </summary>
        internal override ParsedExpression ParseExpression(string expression)
        {
            ParsedExpression parsedExpression = new ParsedExpression() { DataName= DataName };

            // For ISNULL expressions, any "=" in the text gives EQUALS and anything else gives
            // DOESNT_EQUAL, with an empty value.
            if (expression.StartsWith("ISNULL"))
            {
                parsedExpression.Constraint = expression.Contains("=") ? EQUALS : DOESNT_EQUAL;
                parsedExpression.Value = String.Empty;
            }
            else
            {
                // Splitting "year = 2" on spaces gives ["year", "=", "2"]: token 1 is the operator
                // and token 2 the value, so only the first word of a value is kept.
                string[] splitStr = expression.Split(' ');

                // An operator not listed here leaves Constraint null.
                switch (splitStr[1])
                {
                    case "=":
                        parsedExpression.Constraint = EQUALS;
                        break;
                    case "<>":
                        parsedExpression.Constraint = DOESNT_EQUAL;
                        break;
                    case ">":
                        parsedExpression.Constraint = GREATER_THAN;
                        break;
                    case "<":
                        parsedExpression.Constraint = LESS_THAN;
                        break;
                    case ">=":
                        parsedExpression.Constraint = GREATER_THAN_OR_EQUAL_TO;
                        break;
                    case "<=":
                        parsedExpression.Constraint = LESS_THAN_OR_EQUAL_TO;
                        break;
                }

                parsedExpression.Value = splitStr[2];
            }
            return parsedExpression;
        }
    }
    /// <summary>
    /// Uses the decimal editor and numeric constraints from the base class unchanged.
    /// </summary>
    public class DecimalFilterField : ContinousFilterField<decimal>
    {
        public DecimalFilterField(string displayName, string dataName, decimal minValue, decimal maxValue)
            : base(displayName, dataName, minValue, maxValue)
        {
        }
    }

    public class FloatFilterField : ContinousFilterField<float>
    {
        public FloatFilterField(string displayName, string dataName, float minValue, float maxValue)
            : base(displayName, dataName, minValue, maxValue)
        {
        }
    }

    public class IntegerFilterField : ContinousFilterField<int>
    {
        /// <summary>
        /// Holds a reference to the shared NumericConstraints list, not a copy.
        /// </summary>
        public readonly List<string> Constraints;

        public IntegerFilterField(string displayName, string dataName, int minValue, int maxValue)
            : base(displayName, dataName, minValue, maxValue)
        {
            Constraints = NumericConstraints;
        }

        internal override void FillFilter(Filter filter)
        {
            filter.ValueCB.Visible = false;
            filter.ValueUD.Visible = true;
            filter.ValueDT.Visible = false;
            filter.ValueTxt.Visible = false;
            filter.ValueDec.Visible = false;

            filter.ConstraintCB.DataSource = Constraints;

            // The int bounds widen implicitly to the decimal Minimum and Maximum.
            filter.ValueUD.Minimum = _MinValue;
            filter.ValueUD.Maximum = _MaxValue;
        }

        internal override void FillFilterFromExpression(string expression, Filter filter)
        {
            FillFilter(filter);

            ParsedExpression parsedExpression = ParseExpression(expression);

            filter.FieldCB.SelectedIndex = filter.FieldCB.FindString(DisplayName);
            filter.ConstraintCB.SelectedIndex = filter.ConstraintCB.FindString(parsedExpression.Constraint);
            filter.ValueUD.Text = parsedExpression.Value;
        }
    }

    public class DateTimeFilterField : ContinousFilterField<DateTime>
    {
        public DateTimeFilterField(string displayName, string dataName, DateTime start, DateTime end) 
            : base(displayName, dataName, start, end)
        {
        }

        internal override void FillFilter(Filter filter)
        {
            filter.ValueCB.Visible = false;
            filter.ValueUD.Visible = false;
            filter.ValueDT.Visible = true;
            filter.ValueTxt.Visible = false;
            filter.ValueDec.Visible = false;

            filter.ConstraintCB.DataSource = DateTimeConstraints;

            // The limits left by a previously shown date field are widened first, so the new value
            // and limits lie inside them whatever range that field had.
            filter.ValueDT.MinDate = DateTimePicker.MinimumDateTime;
            filter.ValueDT.MaxDate = DateTimePicker.MaximumDateTime;
            // The value is set to the start first, so it already lies inside the range when
            // MinDate and MaxDate are narrowed.
            filter.ValueDT.Value = _MinValue;
            filter.ValueDT.MinDate = _MinValue;
            filter.ValueDT.MaxDate = _MaxValue;
        }

        internal override void FillFilterFromExpression(string expression, Filter filter)
        {
            FillFilter(filter);

            ParsedExpression parsedExpression = ParseExpression(expression);

            filter.FieldCB.SelectedIndex = filter.FieldCB.FindString(DisplayName);
            // FindStringExact is needed here because "is" is a prefix of "is after and includes"
            // and "isn't", which come before it in DateTimeConstraints.
            filter.ConstraintCB.SelectedIndex = filter.ConstraintCB.FindStringExact(parsedExpression.Constraint);
            // The expression holds the date in the invariant culture, month first, as
            // Filter.FilterExpression writes it and the DataView reads it.
            filter.ValueDT.Value = DateTime.Parse(parsedExpression.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Expression must be of format: "DateDiscovered = #2/11/1043#"
        /// </summary>
        internal override ParsedExpression ParseExpression(string expression)
        {
            ParsedExpression parsedExpression = new ParsedExpression() { DataName = DataName };


            // Takes the operator as the text between the first space and the space before the
            // first '#': for "DateDiscovered = #2/11/1043#", firstSpace is 14 and pound is 17, so
            // Substring(15, 1) gives "=".
            int firstSpace = expression.IndexOf(' '); //find position of first space
            int pound = expression.IndexOf('#', firstSpace + 1); //find position of first pound
            int lastPos = pound - 1;
            string oper = expression.Substring(firstSpace + 1, lastPos - firstSpace - 1); //get all text in between

            // An operator not listed here leaves Constraint null.
            switch (oper)
            {
                case ">=":
                    parsedExpression.Constraint = IS_AFTER_AND_INCLUDES;
                    break;
                case "<=":
                    parsedExpression.Constraint = IS_BEFORE_AND_INCLUDES;
                    break;
                case "=":
                    parsedExpression.Constraint = IS;
                    break;
                case "<>":
                    parsedExpression.Constraint = ISNT;
                    break;
            }

            // Takes the text between the first and last '#': in the example, the length is 27 - 1
            // - 17 = 9, giving "2/11/1043".
            parsedExpression.Value = expression.Substring(pound + 1, expression.LastIndexOf('#') - 1 - pound);

            return parsedExpression;
        }
    }

    /// <summary>
    /// Holds the column name, the constraint's display text and the value text as a
    /// FillFilterFromExpression override writes them into the controls.
    /// </summary>
    public class ParsedExpression
    {
        public string DataName;
        public string Constraint;
        public string Value;
    }
}
