// Заглушка вычислителя формул Allabex.Core.Repmaker (библиотека разработчика, недоступна).
// Вычисляет простую строковую формулу: строковые литералы ("..." или '...') и их сцепление через "+";
// слово без кавычек берётся как есть.
using System.Text;

namespace Allabex.Core.Repmaker.Compiler
{
	public static class CalcFormula
	{
		public static string CalculateString(object context, string formula)
		{
			StringBuilder result = new StringBuilder();
			StringBuilder word = new StringBuilder();
			char quote = '\0';
			foreach (char c in (formula ?? "") + "+")
			{
				if (quote != '\0')
				{
					if (c == quote) quote = '\0'; else result.Append(c);
					continue;
				}
				if (c == '"' || c == '\'' || c == '+')
				{
					result.Append(word.ToString().Trim());
					word.Clear();
					if (c != '+') quote = c;
				}
				else word.Append(c);
			}
			return result.ToString();
		}
	}
}
