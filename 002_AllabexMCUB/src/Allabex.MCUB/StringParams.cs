/*
 * Parses "key:value" pairs separated by ';' into a dictionary exposed through dict.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Allabex.MCUB
{
	/// <summary>
	/// Выделяет парамтры из строки и возвращает в виде словаря.
	/// </summary>
	public class StringParams
	{
		Dictionary<string, string> _dict;

		public StringParams(string s)
		{
			_dict = new Dictionary<string, string>();

			// Keys are word characters or hyphens, and values run untrimmed to the next ';'. A
			// repeated key keeps its last value.
			Regex regex = new Regex(@"([\w\-]+):([^;]*)", RegexOptions.Singleline);
			MatchCollection matches = regex.Matches(s);

			foreach (Match m in matches)
			{
				_dict[m.Groups[1].Value] = m.Groups[2].Value;
			}
		}

		public Dictionary<string, string> dict
		{
			get
			{
				return _dict;
			}
		}
	}
}
