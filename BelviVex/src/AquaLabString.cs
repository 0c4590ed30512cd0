/*
 * Converts text between the device's single-byte character codes and Unicode. Two tables mirror
 * each other: codes 130 to 185 stand for accented Latin letters, backtick stands for comma and
 * underscore for space. Record text fields are decoded with ConvertStringForUnicode after the line
 * has been split on commas, so a comma inside a field travels as a backtick and is not taken as a
 * separator. ConvertStringForAquaLab encodes the other way.
 */
using System.Collections.Generic;

namespace BelviVex {
    public static class AquaLabString {
        /// <summary>
        /// Keys are device codes, and no value is also a key, so a character that has already been
        /// replaced is never translated a second time.
        /// </summary>
        private static readonly Dictionary<char, char> AquaLabToUnicode = new Dictionary<char, char>() { 
            { (char)130 /*\u0082*/, 'Ă' }, 
            { (char)131 /*\u0083*/, 'Ā' }, 
            { (char)132 /*\u0084*/, 'Ĕ' }, 
            { (char)133 /*\u0085*/, 'Ē' }, 
            { (char)134 /*\u0086*/, 'Ĭ' }, 
            { (char)135 /*\u0087*/, 'Ī' }, 
            { (char)136 /*\u0088*/, 'Ŏ' }, 
            { (char)138 /*\u008A*/, 'Ō' }, 
            { (char)139 /*\u008B*/, 'Ŭ' }, 
            { (char)140 /*\u008C*/, 'Ū' }, 
            { (char)142 /*\u008E*/, 'Ǘ' }, 
            { (char)143 /*\u008F*/, 'Ǜ' }, 
            { (char)152 /*\u0098*/, 'Ǚ' }, 
            { (char)153 /*\u0099*/, 'Ǖ' }, 
            { (char)162 /*\u00A2*/, 'ă' }, 
            { (char)163 /*\u00A3*/, 'ā' }, 
            { (char)164 /*\u00A4*/, 'ĕ' }, 
            { (char)165 /*\u00A5*/, 'ē' }, 
            { (char)166 /*\u00A6*/, 'ĭ' }, 
            { (char)167 /*\u00A7*/, 'ī' }, 
            { (char)168 /*\u00A8*/, 'ŏ' }, 
            { (char)170 /*\u00AA*/, 'ō' }, 
            { (char)171 /*\u00AB*/, 'ŭ' }, 
            { (char)172 /*\u00AC*/, 'ū' }, 
            { (char)174 /*\u00AE*/, 'ǘ' }, 
            { (char)175 /*\u00AF*/, 'ǜ' }, 
            { (char)184 /*\u00B8*/, 'ǚ' }, 
            { (char)185 /*\u00B9*/, 'ǖ' },
            { (char)96 /*\u0060*/,  ',' }, 
            { (char)95 /*\u005F*/, ' ' }};
        
        /// <summary>
        /// Must stay the exact inverse of AquaLabToUnicode for text to convert back and forth, so
        /// any new pair belongs in both tables.
        /// </summary>
        private static readonly Dictionary<char, char> UnicodeToAquaLab = new Dictionary<char, char>() { 
            { 'Ă', (char)130 /*\u0082*/ }, 
            { 'Ā', (char)131 /*\u0083*/ }, 
            { 'Ĕ', (char)132 /*\u0084*/ }, 
            { 'Ē', (char)133 /*\u0085*/ }, 
            { 'Ĭ', (char)134 /*\u0086*/ }, 
            { 'Ī', (char)135 /*\u0087*/ }, 
            { 'Ŏ', (char)136 /*\u0088*/ }, 
            { 'Ō', (char)138 /*\u008A*/ }, 
            { 'Ŭ', (char)139 /*\u008B*/ }, 
            { 'Ū', (char)140 /*\u008C*/ }, 
            { 'Ǘ', (char)142 /*\u008E*/ }, 
            { 'Ǜ', (char)143 /*\u008F*/ }, 
            { 'Ǚ', (char)152 /*\u0098*/ }, 
            { 'Ǖ', (char)153 /*\u0099*/ }, 
            { 'ă', (char)162 /*\u00A2*/ }, 
            { 'ā', (char)163 /*\u00A3*/ }, 
            { 'ĕ', (char)164 /*\u00A4*/ }, 
            { 'ē', (char)165 /*\u00A5*/ }, 
            { 'ĭ', (char)166 /*\u00A6*/ }, 
            { 'ī', (char)167 /*\u00A7*/ }, 
            { 'ŏ', (char)168 /*\u00A8*/ }, 
            { 'ō', (char)170 /*\u00AA*/ }, 
            { 'ŭ', (char)171 /*\u00AB*/ }, 
            { 'ū', (char)172 /*\u00AC*/ }, 
            { 'ǘ', (char)174 /*\u00AE*/ }, 
            { 'ǜ', (char)175 /*\u00AF*/ }, 
            { 'ǚ', (char)184 /*\u00B8*/ }, 
            { 'ǖ', (char)185 /*\u00B9*/ },
            { ',', (char)96 /*\u0060*/}, 
            { ' ', (char)95 /*\u005F*/ }};

        /// <summary>
        /// Each mapped character found in the input replaces all of its occurrences in result at
        /// once, so repeated characters only redo the same replacement, and unmapped characters
        /// pass through. Example: "a_b`c" becomes "a b,c". A null input throws
        /// NullReferenceException, and an empty one is returned as is.
        /// </summary>
        public static string ConvertStringForUnicode(string input)
        {
            var result = input;
            for (var i = 0; i < input.Length; i++)
            {
                char unicodeChar;
                if (AquaLabToUnicode.TryGetValue(input[i], out unicodeChar))
                {
                    result = result.Replace(input[i], unicodeChar);
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same scheme in reverse, so "a b,c" becomes "a_b`c"; an underscore or backtick
        /// already in the input has no entry here and is left alone.
        /// </summary>
        public static string ConvertStringForAquaLab(string input)
        {
            var result = input;
            for (var i = 0; i < input.Length; i++)
            {
                char aqualabChar;
                if (UnicodeToAquaLab.TryGetValue(input[i], out aqualabChar))
                {
                    result = result.Replace(input[i], aqualabChar);
                }
            }
            return result;
        }
    }
}
