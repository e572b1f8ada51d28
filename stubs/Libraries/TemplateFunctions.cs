// Заглушка функций шаблонов Allabex.Core.Functions (библиотека разработчика, недоступна):
// ЧИСЛОПРОП - сумма прописью с рублями и копейками, ДАТАПРОП - дата прописью.
// Сумма выводится в именительном падеже (признак падежа не различается).
using System;
using System.Collections.Generic;

namespace Allabex.Core.Functions
{
	public static class TemplateFunctions
	{
		static readonly string[] Units = { "", "один", "два", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять",
			"десять", "одиннадцать", "двенадцать", "тринадцать", "четырнадцать", "пятнадцать", "шестнадцать", "семнадцать", "восемнадцать", "девятнадцать" };
		static readonly string[] Tens = { "", "", "двадцать", "тридцать", "сорок", "пятьдесят", "шестьдесят", "семьдесят", "восемьдесят", "девяносто" };
		static readonly string[] Hundreds = { "", "сто", "двести", "триста", "четыреста", "пятьсот", "шестьсот", "семьсот", "восемьсот", "девятьсот" };
		// формы: 1, 2-4, 5-20; признак женского рода
		static readonly string[][] Orders = {
			new[] { "рубль", "рубля", "рублей", "" },
			new[] { "тысяча", "тысячи", "тысяч", "ж" },
			new[] { "миллион", "миллиона", "миллионов", "" },
			new[] { "миллиард", "миллиарда", "миллиардов", "" } };
		static readonly string[] Months = { "января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря" };
		static readonly string[] DayUnits = { "", "первое", "второе", "третье", "четвертое", "пятое", "шестое", "седьмое", "восьмое", "девятое",
			"десятое", "одиннадцатое", "двенадцатое", "тринадцатое", "четырнадцатое", "пятнадцатое", "шестнадцатое", "семнадцатое", "восемнадцатое", "девятнадцатое" };

		static string Form(long n, string one, string few, string many)
		{
			n %= 100;
			if (n >= 11 && n <= 19) return many;
			n %= 10;
			return n == 1 ? one : (n >= 2 && n <= 4 ? few : many);
		}

		static void Triad(int n, bool feminine, List<string> words)
		{
			if (n >= 100) words.Add(Hundreds[n / 100]);
			n %= 100;
			if (n >= 20) { words.Add(Tens[n / 10]); n %= 10; }
			if (n == 0) return;
			words.Add(feminine && n == 1 ? "одна" : feminine && n == 2 ? "две" : Units[n]);
		}

		/// <summary>Сумма прописью: "три тысячи двести сорок два рубля 24 копейки"</summary>
		public static string ЧИСЛОПРОП(double summa, bool propis, bool padeg, bool equ)
		{
			long kopecks = (long)Math.Round(Math.Abs(summa) * 100, MidpointRounding.AwayFromZero);
			long rubles = kopecks / 100;
			kopecks %= 100;
			List<string> words = new List<string>();
			if (summa < 0) words.Add("минус");
			if (rubles == 0)
				words.Add((equ ? "00 " : "ноль ") + Orders[0][2]);
			else
			{
				for (int order = Orders.Length - 1; order >= 0; order--)
				{
					int triad = (int)(rubles / (long)Math.Pow(1000, order) % 1000);
					if (triad == 0 && order > 0) continue;
					Triad(triad, Orders[order][3] == "ж", words);
					words.Add(Form(order == 0 ? rubles : triad, Orders[order][0], Orders[order][1], Orders[order][2]));
				}
			}
			if (propis)
				words.Add(string.Format("{0:00} {1}", kopecks, Form(kopecks, "копейка", "копейки", "копеек")));
			string result = string.Join(" ", words.FindAll(w => w != ""));
			return char.ToUpper(result[0]) + result.Substring(1);
		}

		/// <summary>
		/// Дата прописью. mode 0: "Шестнадцатое октября 2006г."; 2: "16.10.06"; 4: "16.10.2006"
		/// </summary>
		public static string ДАТАПРОП(DateTime date, int mode)
		{
			if (mode == 2) return date.ToString("dd.MM.yy");
			if (mode == 4) return date.ToString("dd.MM.yyyy");
			int day = date.Day;
			string dayWords = day < 20 ? DayUnits[day]
				: day % 10 == 0 ? (day == 20 ? "двадцатое" : "тридцатое")
				: Tens[day / 10] + " " + DayUnits[day % 10];
			return string.Format("{0}{1} {2} {3}г.", char.ToUpper(dayWords[0]), dayWords.Substring(1), Months[date.Month - 1], date.Year);
		}
	}
}
