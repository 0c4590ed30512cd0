using System;
using System.Windows.Forms;

namespace FilterControl
{
    /// <summary>
    /// The TextFilterField class provides general filtering functions for filtering
    /// based upon fields containing text.
    /// </summary>
    public class TextFilterField : FilterField
    {
        /// <summary>
        /// Constructor for the <b>TextFilterField</b> class.
        /// </summary>
        /// <param name="displayName">This parameter specifies the name of the 
        /// data field to use as a filter.  This is the name that will be displayed
        /// in the filter drop down.</param>
        /// <param name="dataName">This paramer specifies the name of the data
        /// field that will be used to populate the list of Constraints 
        /// and any other classes that contain a DataName property.
        /// <b>Provided for base class calling.</b></param>
        public TextFilterField(string displayName, string dataName) : base(displayName, dataName) { }

        /// <summary>
        /// Fills the specified filter object with the valid constraints for 
        /// <b>TextFilterField</b>.
        /// </summary>
        /// <param name="filter"><see cref="Filter"/> object to fill.
        /// <b>Used internally.</b></param>
        internal override void FillFilter(Filter filter)
        {
            filter.ValueCB.Visible = false;
            filter.ValueUD.Visible = false;
            filter.ValueDT.Visible = false;
            filter.ValueTxt.Visible = true;
            filter.ValueDec.Visible = false;

            filter.ConstraintCB.DataSource = TextBoxConstraints;
        }

        /// <summary>
        /// FillFilter runs first so the constraint list already holds the text constraints when
        /// FindString searches it.
        /// </summary>
        internal override void FillFilterFromExpression(string expression, Filter filter)
        {
            FillFilter(filter);

            ParsedExpression pexp = ParseExpression(expression);

            // Setting the field raises SelectedIndexChanged, which refills the row and resets the
            // constraint to the first entry, so the constraint has to be set after the field.
            filter.FieldCB.SelectedIndex = filter.FieldCB.FindString(this.DisplayName);
            filter.ConstraintCB.SelectedIndex = filter.ConstraintCB.FindString(pexp.Constraint);
            filter.ValueTxt.Text = pexp.Value;
        }

        internal override ParsedExpression ParseExpression(string expression)
        {
            ParsedExpression pexp = new ParsedExpression();
            pexp.DataName = this.DataName;

            // For "Name NOT LIKE '*a*'", the operator is the text between the first space and the
            // space before the first quote ("NOT LIKE"). The value lies between that quote and the
            // last quote, so doubled quotes inside the value are kept.
            int idx = expression.IndexOf(' ');
            int start = expression.IndexOf('\'', idx);
            int end = start - 1;
            int last = expression.LastIndexOf('\'');

            string oper = expression.Substring(idx + 1, end - idx - 1);
            string val = expression.Substring(start + 1, last - start - 1);
            // Bare '*' wildcards are trimmed before unescaping, so an escaped "[*]" at either end
            // survives as a literal star. An "=" or "<>" value has no wildcards or escapes.
            pexp.Value = oper.EndsWith("LIKE") ? val.Trim(new char[] { '*' }).Replace("[*]", "*").Replace("[[]", "[").Replace("''", "'") : val.Replace("''", "'");

            switch (oper)
            {
                case "LIKE":
                    // A LIKE value with no star at either end leaves Constraint unset.
                    if (val.StartsWith("*") && val.EndsWith("*")) { pexp.Constraint = CONTAINS; }
                    else if (val.StartsWith("*")) { pexp.Constraint = ENDS_WITH; }
                    else if (val.EndsWith("*")) { pexp.Constraint = BEGINS_WITH; }
                    break;

                case "NOT LIKE":
                    pexp.Constraint = DOESNT_CONTAIN;
                    break;

                case "=":
                    pexp.Constraint = IS;
                    break;

                case "<>":
                    pexp.Constraint = ISNT;
                    break;
            }
            return pexp;
        }
    }
}
