using System;
using System.Collections.Generic;

namespace FilterControl
{
    /// <summary>
    /// This is list of FilterField objects
    /// </summary>
    public class FieldList : List<FilterField>
    {
        /// <summary>
        /// This finds the FilterField within the list with the given DisplayName.
        /// Returns null if one is not found.
        /// </summary>
        /// <param name="displayName">DisplayName</param>
        /// <returns>FilterField object</returns>
        public FilterField FindUsingDisplayName(string displayName)
        {
            // The comparison is ordinal and case-sensitive, and when several fields share a
            // display name the first one in list order is returned.
            return Find(f => f.DisplayName == displayName);
        }

        /// <summary>
        /// This finds the FilterFIeld within the list with the given DataName
        /// Returns null if one is not found.
        /// </summary>
        /// <param name="dataName">DataName</param>
        /// <returns>FilterField object</returns>
        public FilterField FindUsingDataName(string dataName)
        {
            // Matching is exact and case-sensitive, so "year" will not find a field whose DataName
            // is "Year".
            return Find(f => f.DataName == dataName);
        }

        /// <summary>
        /// This finds the index of the FilterField within the list with the given DataName.
        /// Returns -1 if one is not found.
        /// </summary>
        /// <param name="dataName">DataName</param>
        /// <returns>Index</returns>
        public int FindIndexUsingDataName(string dataName)
        {
            // The first match wins, so a duplicate DataName added later can never be found by
            // index.
            return FindIndex(f => f.DataName == dataName);
        }
    }
}
