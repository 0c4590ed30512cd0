using System;
using System.Collections.Generic;
using System.Linq;

namespace FilterControl
{
    /// <summary>
    /// This class is used in conjunction with the Filter class.
    /// New QueryParamater objects are defined with the DisplayName and DataNames for columns/properties of data.
    /// They are then added to the FieldsList object in the FilterControl so the filter control is aware of all valid columns for querying.
    /// Valid query parameters. method Fill was put into one place to make updating/adding new constraints easy. This should
    /// be overriden on all concrete FilterField classes to provide specialized constraints
    /// </summary>
    public abstract class FilterField
    {
        /*Common constraints*/
        internal const string IS = "is";
        /// <summary>
        /// These strings double as the items in the constraint combo box and as keys in OperLookup,
        /// so changing one breaks both the lookup and FindString selection.
        /// </summary>
        internal const string ISNT = "isn't";
        internal const string IS_AFTER_AND_INCLUDES = "is after and includes";
        internal const string IS_BEFORE_AND_INCLUDES = "is before and includes";

        /*String constraints*/
        internal const string CONTAINS = "contains";
        internal const string DOESNT_CONTAIN = "doesn't contain";
        internal const string BEGINS_WITH = "begins with";
        internal const string ENDS_WITH = "ends with";

        /*Decimal constraints*/
        internal const string EQUALS = "equals";
        internal const string DOESNT_EQUAL = "doesn't equal";
        internal const string GREATER_THAN = "greater than";
        internal const string LESS_THAN = "less than";
        internal const string GREATER_THAN_OR_EQUAL_TO = "greater than or equal to";
        internal const string LESS_THAN_OR_EQUAL_TO = "less than or equal to";

        /// <summary>
        /// Display name.  This is how it is displayed in the control as the field user selects.
        /// </summary>
        private readonly string _DisplayName;
        public string DisplayName { get { return _DisplayName; } }

        /// <summary>
        /// DataName.  This is how it will appear in the query.  Ex@ "SELECT Name FROM Student WHERE Year = ...", Year is the second
        /// paramter here
        /// </summary>
        private readonly string _DataName;
        public string DataName { get { return _DataName; } }

        /// <summary>
        /// DisplayName and DataName are fixed at construction, so a field cannot be renamed after
        /// it is added to a FieldList.
        /// </summary>
        protected FilterField(string displayName, string dataName)
        {
            _DisplayName = displayName;
            _DataName = dataName;
        }

        /// <summary>
        /// These lists are static and shared by every field instance, so anything that adds to or
        /// removes from them changes the choices for all fields of that kind.
        /// </summary>
        protected static readonly List<string> TextBoxConstraints =
            new List<string>(new string[] { "contains", "doesn't contain", "is", "isn't", "begins with", "ends with" });

        protected static readonly List<string> NumericConstraints =
            new List<string>(new string[] { "doesn't equal", "equals", "greater than", "less than", "greater than or equal to", "less than or equal to" });

        public static readonly List<string> ComboBoxConstraints = new List<string>(new string[] { "is", "isn't" });

        /// <summary>
        /// Unlike the other lists this one is not readonly, so the reference can be replaced for
        /// every date field at once.
        /// </summary>
        protected static List<string> DateTimeConstraints = new List<string>(new string[] { "is after and includes", "is before and includes", "is", "isn't" });

        /// <summary>
        /// Fills the filter with the constraints and hides unneeded controls
        /// </summary>
        /// <param name="filter">Filter control</param>
        internal abstract void FillFilter(Filter filter);

        /// <summary>
        /// Parses an expression that was added from another control and populates the filter with it.
        /// Also fills the filter with the constraints and hides unneeded controls.
        /// Expression needs to be in syntax: (Year = 3) or (Name LIKE 'David')
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="filter"></param>
        internal abstract void FillFilterFromExpression(string expression, Filter filter);

        /// <summary>
        /// Parses an expression for each of the fields paramters.
        /// Must be of format: "year = 2"
        /// </summary>
        internal abstract ParsedExpression ParseExpression(string expression);

        /// <summary>
        /// This was put in here because we need the values that get passed in to the control to match what we 
        /// are using in our controls
        /// </summary>
        internal static readonly Dictionary<string, string> OperLookup = new Dictionary<string, string>()
        {
            {IS,"="},
            {ISNT,"<>"},
            {IS_AFTER_AND_INCLUDES,">="},
            {IS_BEFORE_AND_INCLUDES,"<="},
            {CONTAINS,"LIKE"},
            {DOESNT_CONTAIN,"NOT LIKE"},
            {BEGINS_WITH,"LIKE"},
            {ENDS_WITH,"LIKE"},
            {EQUALS,"="},
            {DOESNT_EQUAL,"<>"},
            {GREATER_THAN,">"},
            {LESS_THAN,"<"},
            {GREATER_THAN_OR_EQUAL_TO,">="},
            {LESS_THAN_OR_EQUAL_TO,"<="},
        };
    }
}
