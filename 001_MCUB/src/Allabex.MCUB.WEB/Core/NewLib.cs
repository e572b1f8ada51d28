namespace Allabex.MCUB.Core
{
	using System;
	using System.Linq;
	using System.Data;
	using System.Data.SqlClient;
	using Allabex.Core.Functions;
	using Allabex.Core.Repmaker.Compiler;

	/// <summary>
	/// Собрание функций, указанных в заданиях.
	/// </summary>
	public class NewLib
	{
		/// <summary>
		/// СУММАПРОПWEB
		/// 
		/// Сравнение с БЛ: + 
		/// </summary>
		/// <param name="summa1">преобразуемая сумма BCL: Double NOT NULL
		/// </param>
		/// <param name="nm_propis">по умолчанию <b>.t.</b>
		/// 
		/// <ul>
		/// Варианты использования параметра:
		/// <li>если <b>.T.</b> или не задан функция выводит прописью полный формат строки "3242,24" - "три тысячи двести сорок два рубля 24 копейки"</li>
		/// <li>если <b>.F.</b> выводит только целую часть прописью "три тысячи двести сорок два рубля 24 копейки"</li>
		/// </ul>
		/// 
		/// BCL: L Функция возвращает сумму прописью с учетом копеек/центов и параметра надписи копейки/цента/десятые (и т.п.), 
		/// которые устанавливаются в окне настройки БЛ. Если параметр имеет значение .T. или не задан, то функция преобразует 
		/// полностью строковое представление рублевой суммы, введенной пользователем. Для примера, сумма 3242,24руб. будет 
		/// выведена как: "три тысячи двести сорок два рубля 24 копейки". При значении параметра .F. функция возвращает сумму в прописном 
		/// виде только для целой части суммы, т.е. уже "три тысячи двести сорок два рубля".
		/// </ul>
		/// 
		/// <param name="nm_padeg"><b>P</b> по умолчанию <b>.t.</b> BCL: L Параметр определяет вывод рублей прописью: в именительном или родительном падеже. Варианты использования параметра:
		/// <ul>
		/// <li>если .T. или не задан, то выводится в именительном падеже. Например, 2435.45 - Две тысячи четыреста тридцать пять 00 копеек;</li>
		/// <li>если .F., то в родительном падеже. Например, 2435.45 - Две тысячи четыреста тридцать пять 00 копеек;</li>
		/// </ul> </param>
		/// <param name="nm_equ"> 	
		/// по умолчанию <b>.f.</b> 
		/// BCL: L При значении .T. и если дробная часть равна, скажем, 00, то возвращается "00 рублей", вместо "ноль рублей". 
		/// При значении .F. и при нулевой дробной части будет возвращено "ноль рублей".
		/// </param>
		/// <returns>Целую и дробную части суммы (если преобразуется полная сумма).
		///  Например, 2435,45 в рублях = Две тысячи четыреста тридцать пять рублей 00 копеек. 
		/// Сумма "с точностью до" денежной единицы - это выражения типа 2434.25 RUB (2 тысячи четыреста тридцать четыре 25/100 рубля). 
		/// В этом случае возвращает - "две тысячи четыреста тридцать четыре 25/100 рубля"
		/// 
		/// BFL: Character Возвращает строку, представляющую собой денежную сумму прописью.
		/// Подходит и для символьных полей - например, "124,55" и т.п.
		/// </returns>
		public static string summaprop1(double summa1, bool nm_propis, bool nm_padeg, bool nm_equ)
		{
			// This passes all three flags unchanged to ЧИСЛОПРОП.
			return Allabex.Core.Functions.TemplateFunctions.ЧИСЛОПРОП(summa1, nm_propis, nm_padeg, nm_equ);
		}

		/// <summary>
		/// DATEPROPWEB
		/// </summary>
		/// <param name="dat">преобразуемая дата BCL: Дата</param>
		/// <param name="dt_long_year">dt_long_year задает вывод года (2006 или 6) BCL: Логический</param>
		/// <param name="dt_m_word">dt_m_word задает вывод месяца - словом (октября) или числом 10. BCL: Логический</param>
		/// <returns>Возвращает полную дату прописью. Например, DATEPROP(16.10:06) = "Шестнадцатое октября 2006г.". BCL: Символьная строка.</returns>
		public static string dateprop1(DateTime dat, bool dt_long_year, bool dt_m_word)
		{
			// Both flags false gives mode 2, and a long year with a numeric month gives 4.
			// Whenever dt_m_word is true the mode stays 0, whatever dt_long_year is.
			int mode = 0;
			if (!dt_long_year && !dt_m_word)
			{
				mode = 2;
			}
			if (dt_long_year && !dt_m_word)
			{
				mode = 4;
			}
			return TemplateFunctions.ДАТАПРОП(dat, mode);
		}

		/// <summary>
		/// clearOVR
		/// </summary>
		/// <param name="sc">Соединение с базой</param>
		/// <param name="link">линк</param>
		public static void clearOVR(SqlConnection sc, string link)
		{
			// link is placed into the SQL text unchanged, so it must already be a valid SQL
			// literal.
			SqlCommon.ExecuteNonQuery(sc, string.Format("delete from object_var_records where link_up={0}", link));
		}

		/// <summary>
		/// addOVR
		/// </summary>
		/// <param name="sc">Соединение с базой</param>
		/// <param name="link">линк</param>
		/// <param name="rec"> запись в таблицу</param>
		public static void addOVR(SqlConnection sc, string link, string rec)
		{
			// link and rec go into the SQL text as they are, so rec must carry its own quotes if
			// it is text.
			SqlCommon.ExecuteNonQuery(sc, string.Format("insert into object_var_records (LINK_UP,RECORD) values ({0},{1})", link, rec));
		}

		/// <summary>
		/// Имитация ф-ии replaceCsIS в C#
		/// </summary>
		/// <param name="source">Исходная строка</param>
		/// <param name="oldVal">Заменяемая строка</param>
		/// <param name="newVal">Не заменяемая строка</param>
		/// <returns>Строка в которой заменены все обнаруженные значения</returns>
		public static string replaceCsIS(string source, string oldVal, string newVal)
		{
			string newVariable = source;
			// This is a case-insensitive replace of every occurrence. An empty oldVal returns
			// source unchanged instead of looping forever.
			int index = oldVal.Length == 0 ? -1 : newVariable.ToUpper().IndexOf(oldVal.ToUpper());
			while (index > -1)
			{
				newVariable = newVariable.Substring(0, index) + newVal + newVariable.Substring(index + (oldVal.Length));
				// The search resumes after the inserted text, so a newVal that contains oldVal is
				// not replaced again. For example, ("aXbx","x","yy") gives "ayybyy".
				index = newVariable.ToUpper().IndexOf(oldVal.ToUpper(), index + newVal.Length);
			}
			return newVariable;
		}

		/// <summary>
		/// Получение Настроек Печати из VarRecords
		/// </summary>
		/// <param name="link">линк</param>
		/// <param name="sc">соединение с базой</param>
		/// <returns>Настройки печати</returns>
		public static DataTable getRepNastr(int link, SqlConnection sc)
		{
			// Only the first result table is returned.
			DataSet ds = SqlCommon.ExecuteDataSet(sc, "exec m_get_print_nastr @nVar=" + link);
			return ds.Tables[0];
		}

		/// <summary>
		/// Получение Настроек Печати из VarRecords
		/// </summary>
		/// <param name="link">код документа</param>
		/// <param name="sc">соединение с базой</param>
		/// <returns>Настройки печати</returns>
		public static DataTable getRepNastr(string docCode, SqlConnection sc)
		{
			// docCode is inserted into the command unchanged, so it must already be a quoted SQL
			// literal.
			DataSet ds = SqlCommon.ExecuteDataSet(sc, "exec m_get_print_nastr @cObj=" + docCode);
			return ds.Tables[0];
		}

		/// <summary>
		/// ReplParam1        
		/// </summary>
		/// <param name="str">Строка в которой идёт замена</param>
		/// <param name="dt">Таблица с данными</param>
		/// <returns>Первоначальная строка с подстановкой вместо имён параметров, содержащихся в ней их значений.</returns>
		public static string replParam(string str, DataTable dt)
		{
			string result = str;
			foreach (DataRow dr in dt.Rows)
			{
				// Rows whose value equals the name, ignoring case and outer spaces, are skipped.
				if (dr["nastr"].ToString().Trim().ToUpper() != dr["value"].ToString().Trim().ToUpper())
				{
					result = replaceCsIS(result, dr["nastr"].ToString().Trim(), dr["value"].ToString().Trim());
				}
			}
			// REPMAKER_FORMAT is always forced to 3 at the end. A setting with that name would
			// already have been substituted above and so takes precedence.
			result = replaceCsIS(result, "REPMAKER_FORMAT", "3");
			return result;
		}
		private static string replParam(string str, DataTable dt, int mode)
		{
			string result = str;
			foreach (DataRow dr in dt.Rows)
			{
				if (dr["nastr"].ToString().Trim().ToUpper() != dr["value"].ToString().Trim().ToUpper())
				{
					// For character settings, @name and "name" are first reduced to the bare name.
					// Every form then ends up with exactly one pair of quotes, so @X, "X" and X
					// with value abc all become "abc".
					if (dr["ftype"].ToString().Trim() == "C")
					{
						result = replaceCsIS(result, "@" + dr["nastr"].ToString().Trim(), dr["nastr"].ToString().Trim());
						result = replaceCsIS(result, "\"" + dr["nastr"].ToString().Trim() + "\"", dr["nastr"].ToString().Trim());
						result = replaceCsIS(result, dr["nastr"].ToString().Trim(), "\"" + dr["value"].ToString().Trim() + "\"");
					}
					else
					{
						result = replaceCsIS(result, dr["nastr"].ToString().Trim(), dr["value"].ToString().Trim());
					}
				}
			}
			result = replaceCsIS(result, "REPMAKER_FORMAT", "3");
			return result;
		}

		/// <summary>
		/// The template name is resolved in this order: the user template setting, then the common
		/// one, then an explicit cShablon that overrides both. Only then is it computed from the
		/// report's query formula.
		/// </summary>
		public static string CalcTemplName(string repNum, string mode, string cShablon, DataTable dt, SqlConnection sc)
		{
			string sTempl;
			string repCode = repNum;
			// With a mode, repNum is an object_var link, and the object's code is looked up from
			// it.
			if (!string.IsNullOrEmpty(mode))
			{
				repCode = SqlCommon.ExecuteScalar(sc, string.Format("select code from s_objects where link=(select object from object_var where link={0})", repNum));
			}
			string shablon = SqlCommon.GetUserObjectPropertyValue(repCode, "NASTR_XL_USER_SHABLON", sc);
			if (shablon == "") shablon = SqlCommon.GetUserObjectPropertyValue(repCode, "NASTR_XL_SHABLON", sc);

			if (!string.IsNullOrEmpty(cShablon))
			{
				shablon = cShablon;
			}
			if (shablon == "")
			{
				// An empty but non-null mode skips the code lookup above, yet still reaches the
				// formula branch.
				if (mode!=null)
				{
					shablon = getTemplName(repNum, sc);
					if (shablon == "")
					{
						Logger.Error("Не указан шаблон печати документа:" + repCode + "(" + repCode + ")");
						// Null, not an empty string, signals that no print template is set.
						return null;
					}
					string formula = replParam(shablon, dt, 1);
					formula = formula.Replace("@", "");
					sTempl = CalcFormula.CalculateString(null, formula.Replace(';', ',').Replace(".t.", "ИСТИНА").Replace(".T.", "ИСТИНА").Replace(".f.", "ЛОЖЬ").Replace(".F.", "ЛОЖЬ"));
					// ".xlt" is appended only when it appears nowhere in the name, ignoring case.
					// So "act" becomes "act.xlt", while "act.XLT" is kept.
					if (sTempl.ToLower().IndexOf(".xlt") == -1) { sTempl = sTempl + ".xlt"; }
				}
				else
				{
					Logger.Error("Не указан шаблон печати документа:" + repCode + "(" + repCode + ")");
					return null;
				}
			}
			else
			{
				sTempl = shablon;
				if (sTempl.ToLower().IndexOf(".xlt") == -1) { sTempl = sTempl + ".xlt"; }
			}
			return sTempl;
		}

		#region getDocData
		/// <summary>
		/// Вспомогательная функция для получения Текстового представления шаблона для печати
		/// </summary>
		/// <param name="repNum">линк</param>
		/// <param name="sc">соединение с базой</param>
		/// <returns>репоерт заполненый</returns>
		private static string getTemplName(string repNum, SqlConnection sc)
		{
			// This matches a value stored under either the SQUERY_REPORT or the QUERY_REPORT
			// property. Placeholders {0} and {2} are the two property ids, and {1} is the link.
			return SqlCommon.ExecuteScalar(sc, string.Format("select value from object_var_values where (property={0}or property={2})and link_up={1}", SqlCommon.GetObjectId("SQUERY_REPORT"), repNum, SqlCommon.GetObjectId("QUERY_REPORT")));
		}
		private static DataSet OldGetData(string doc_code, string print, string nMode, string cShablon, SqlConnection sc)
		{
			Logger.Debug(string.Format("Получение данных документа старым способом:{0}", doc_code));
			DataSet ds;
			string query = SqlCommon.GetUserObjectPropertyValue(doc_code, "PRINT_SELECT_RECORDS_SQL", sc);
			// Links come comma-separated and each becomes its own parameter. An empty print still
			// yields one empty-string link.
			string[] pArr = print.Split(',');
			string tempTable = "#table";
			string queryIn = "";
			SqlParameter[] links = new SqlParameter[pArr.Length];
			int i = 0;
			foreach (string p in pArr)
			{
				i++;
				// Each link is stored with its 1-based position as REC_ORDER, so the query can
				// keep the caller's order.
				queryIn += string.Format("INSERT INTO {0} (link,REC_ORDER) VALUES(@link{1},{1})\r\n", tempTable, i);
				links[i - 1] = new SqlParameter("@link" + i, p);
			}
			query = query.Replace("[m.TempTable]", tempTable);
			// A query that starts with none of these keywords is treated as a procedure name and
			// called with exec. nMode is added as an extra argument only when a template is also
			// given.
			if (!query.Trim().ToLower().StartsWith("create") && !query.Trim().ToLower().StartsWith("select ") && !query.Trim().ToLower().StartsWith("declare ") && !query.Trim().ToLower().StartsWith("execute ") && !query.Trim().ToLower().StartsWith("exec "))
			{
				query = "exec " + query;
				if (!string.IsNullOrEmpty(nMode) && !string.IsNullOrEmpty(cShablon))
				{
					query = query + ", " + nMode;
				}
			}
			// The create, inserts, query and drop run as one batch, so #table exists while the
			// stored query runs.
			query = string.Format("CREATE TABLE {0}(link int, REC_ORDER int)\r\n", tempTable) + queryIn + query + string.Format("\r\n DROP TABLE {0}", tempTable);
			query = query.Replace("\"", "''");
			ds = SqlCommon.GetDS(query, sc, links);
			if (ds != null)
			{
				foreach (DataTable dt in ds.Tables)
				{
					// Result table names have "table" replaced by "data" in any case, so Table1
					// becomes data1.
					dt.TableName = replaceCsIS(dt.TableName, "table", "data");
				}
			}
			else
			{
				Logger.Error("Ошибка получения данных");
			}
			Logger.Debug(string.Format("Завершение получение данных документа старым способом:{0}", doc_code));
			return ds;
		}
		private static DataSet NewGetData(string doc_code, string print, string nMode, string cShablon, SqlConnection sc)
		{
			Logger.Debug(string.Format("Получение данных документа новым способом:{0}", doc_code));
			DataSet ds;
			string query = SqlCommon.GetUserObjectPropertyValue(doc_code, "SQL_PRINT");
			string[] pArr = print.Split(',');
			// A fresh RID per call keeps this call's links in sys_link apart from other calls.
			string RID = System.Guid.NewGuid().ToString();
			string queryIn = "";
			SqlParameter[] links = new SqlParameter[pArr.Length];
			int i = 0;
			foreach (string p in pArr)
			{
				i++;
				queryIn += string.Format("INSERT INTO sys_link (RID,link) VALUES('{0}',@link{1})\r\n", RID, i);
				links[i - 1] = new SqlParameter("@link" + i, p);
			}
			// @RID and @ObjCode are declared ahead of the stored SQL_PRINT text so it can refer to
			// them.
			query = string.Format("Declare @RID uniqueidentifier\r\n set @RID='{0}'\r\n Declare @ObjCode varchar(30)\r\n set @ObjCode='{1}'\r\n", RID, doc_code) + queryIn + query;
			query = query.Replace("\"", "''");
			ds = SqlCommon.GetDS(query, sc, links);
			if (ds != null)
			{
				foreach (DataTable dt in ds.Tables)
				{
					dt.TableName = replaceCsIS(dt.TableName, "table", "data");
				}
			}
			else
			{
				Logger.Error("Ошибка получения данных");
			}
			Logger.Debug(string.Format("Завершение получение данных документа новым способом:{0}", doc_code));
			return ds;
		}
		public static DataSet getDocData(string doc_code, string print, string nMode, string cShablon, SqlConnection sc)
		{
			Logger.Debug(string.Format("Получение данных документа:{0}", doc_code));
			DataSet ds;
			// A non-empty SQL_PRINT setting selects the new method. Otherwise
			// PRINT_SELECT_RECORDS_SQL is used.
			string sqlPrint = SqlCommon.GetUserObjectPropertyValue(doc_code, "SQL_PRINT");
			if (!string.IsNullOrEmpty(sqlPrint))
			{
				ds = NewGetData(doc_code, print, nMode, cShablon, sc);
			}
			else
			{
				ds = OldGetData(doc_code, print, nMode, cShablon, sc);
			}
			Logger.Debug(string.Format("Завершение получение данных документа:{0} ",doc_code));
			return ds;
		}
		#endregion
	}
}
