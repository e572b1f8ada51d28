/*
 * Parses a string of key:value pairs separated by semicolons into a dictionary.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Allabex.MCUB
{
    public class StringParams
    {
        private Dictionary<string, string> _dict;

        public StringParams(string s)
        {
            _dict = new Dictionary<string, string>();
            // A key is word characters or hyphens, and its value runs to the next semicolon. For
            // example, "sp:dbo.Chart;color:red" gives sp=dbo.Chart.
            Regex regex = new Regex("([\\w\\-]+):([^;]*)", RegexOptions.Singleline);
            MatchCollection matches = regex.Matches(s);
            foreach (Match match in matches)
            {
                // A repeated key keeps its last value.
                _dict[match.Groups[1].Value] = match.Groups[2].Value;
            }
        }

        public Dictionary<string, string> dict
        {
            get { return _dict; }
        }
    }
}
