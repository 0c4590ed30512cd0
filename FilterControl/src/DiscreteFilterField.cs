using System;
using System.Windows.Forms;
using System.Data;

namespace FilterControl
{
    public class DiscreteFilterField : FilterField
    {
        /// <summary>
        /// The values the drop-down offers: plain strings, or a DataTable or DataView whose DataName column holds them.
        /// </summary>
        private readonly object _Values;

        public DiscreteFilterField(string displayName, string dataName, object values) : base(displayName, dataName) { _Values = values; }

        internal override void FillFilter(Filter filter)
        {
            filter.ValueCB.Visible = true;
            filter.ValueUD.Visible = false;
            filter.ValueDT.Visible = false;
            filter.ValueTxt.Visible = false;
            filter.ValueDec.Visible = false;

            filter.ConstraintCB.DataSource = ComboBoxConstraints;
            // For plain strings the display member does not bind and the ComboBox leaves it empty.
            filter.ValueCB.DataSource = _Values;
            filter.ValueCB.DisplayMember = DataName;
        }


        internal override void FillFilterFromExpression(string expression, Filter filter)
        {
            // Runs first so the constraint list is bound before FindString searches it below.
            FillFilter(filter);

            ParsedExpression expr = ParseExpression(expression);

            filter.FieldCB.SelectedIndex = filter.FieldCB.FindString(this.DisplayName);
            filter.ConstraintCB.SelectedIndex = filter.ConstraintCB.FindString(expr.Constraint);
            
            // Items are plain strings or, when the list is data-bound, DataRowView rows whose
            // DataName column holds the value.
            foreach (object item in filter.ValueCB.Items)
            {
                if (item is string)
                {
                    if (item.ToString() == expr.Value)
                    {
                        filter.ValueCB.SelectedItem = item;
                        break;
                    }
                }

                if (item is DataRowView)
                {
                    if ((item as DataRowView)[DataName].ToString() == expr.Value)
                    {
                        filter.ValueCB.SelectedItem = item;
                        break;
                    }
                }
            }

        }

        internal override ParsedExpression ParseExpression(string expression)
        {
            ParsedExpression expr = new ParsedExpression();
            expr.DataName = this.DataName;
            
            //find first space
            int firstspace = expression.IndexOf(' ');
            // For "field = 'value'" the spaces are at 5 and 7, so the constraint is Substring(6,
            // 1), "=".
            int secondspace = expression.IndexOf(' ', firstspace + 1);
            string constraint = expression.Substring(firstspace +1, secondspace - firstspace -1);
            // Only "=" and "<>" map to a constraint.
            switch (constraint)
            {
                case "=":
                    expr.Constraint = IS;
                    break;
                case "<>":
                    expr.Constraint  = ISNT;
                    break;
            }

            // The value runs from the first quote after the operator to the last quote in the
            // string, with doubled quotes undone, so "'it''s'" yields "it's".
            int firstquote = expression.IndexOf('\'', secondspace);
            int lastquote = expression.LastIndexOf('\'');
            expr.Value = expression.Substring(firstquote + 1, lastquote - firstquote -1).Replace("''", "'");


            return expr;
        }
    }
}
