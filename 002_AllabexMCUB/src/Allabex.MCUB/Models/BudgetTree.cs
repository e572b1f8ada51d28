/*
 * Builds a budget tree from the BUDGET_TREE procedure and serves it as child lists, jsTree-style
 * JSON and text search, plus static helpers for a remote summary service. The first read of the
 * private data property loads every row once per instance, computes each node's path and child
 * count, and sorts the list. Search, Next and Prev walk that sorted list and return a path with
 * its index, which the caller passes back as the next start position. The static helpers render
 * deserialized result lists as HTML tables, cache correspondence maps and forms, and format period
 * labels. TwStatus maps a status row to display fields.
 */
using MCUB.Models.Common;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using Base.UI;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Web.Script.Serialization;
using System;

namespace Allabex.MCUB.Models
{
	public class BudgetTree
	{
		/// <summary>
		/// Taken from the SvodService app setting when it is present and non-empty, otherwise the
		/// built-in default address is used.
		/// </summary>
		public static string SvodAshx = string.IsNullOrEmpty(ConfigurationManager.AppSettings["SvodService"]) ?
				"http://svod-server.example/svod0/ebudget.ashx" : ConfigurationManager.AppSettings["SvodService"];
		private static Dictionary<long, long> _bcorrbkssvod = null;
		/// <summary>
		/// Keyed by periodType; each value is an object array holding the fetch time and the
		/// deserialized response.
		/// </summary>
		private static System.Collections.Concurrent.ConcurrentDictionary<int, object> _GetSvodFormsForBCorr_dict = new System.Collections.Concurrent.ConcurrentDictionary<int, object>();
		public class BudgetTreeDBStruct
		{
			public int link;
			public int? link_self;
			public int? id;
			public string type;
			public string name;
			public string path;
			public int childs;
		}
		private List<BudgetTreeDBStruct> _data;

		private List<BudgetTreeDBStruct> data
		{
			get
			{
				if (_data != null) return _data;
				_data = new List<BudgetTreeDBStruct>();
				DataSet DS = SqlCommon.ExecuteDataSet("exec BUDGET_TREE");
				foreach (DataRow dr in DS.Tables[0].Rows)
				{
					BudgetTreeDBStruct s = new BudgetTreeDBStruct();
					s.link = (int)dr["link"];
					s.link_self = dr["link_self"] as int?;
					if (s.link_self != null)
					{
						s.path = dataitemByLink(s.link_self.Value).path + "_" + s.link;
					}
					else
					{
						s.path = s.link.ToString();
					}
					s.id = dr["id"] as int?;
					s.type = dr["type"] as string;
					s.name = dr["name"] as string;
					_data.Add(s);
				}
				foreach (BudgetTreeDBStruct element in _data)
				{
					// BudgetTreeDBStruct is a class, so this assignment updates the stored element
					// itself.
					BudgetTreeDBStruct temp = element;
					temp.childs = _data.Where(x => x.link_self == element.link).Count();
				}
				_data.Sort(new BudgetComparer());
				return _data;
			}
		}


		private BudgetTreeDBStruct dataitemByLink(int link)
		{
			return data.Where(x => x.link == link).FirstOrDefault();
		}

		public BudgetTreeDBStruct DataitemById(int id)
		{
			return data.Where(x => x.id == id).FirstOrDefault();
		}

		public List<BudgetTreeDBStruct> GetData(int? parent)
		{
			return data.Where(x => x.link_self == parent).ToList();
		}

		public static string ObjectToTable(object t1)
		{
			ArrayList el1 = (ArrayList)t1;
			string str = "<TABLE class='border1 svodtable'>";
			bool bFirst = true;
			// The first dictionary supplies the header row from its values, not its keys. Later
			// numeric cells are formatted with N, with grouping and two decimals.
			foreach (Dictionary<string, object> D1 in el1)
			{
				str += "<TR>";
				foreach (string k in D1.Keys)
				{
					if (bFirst) str += "<TH>" + D1[k].ToString() + "</TH>"; else
					{
						string val = D1[k].ToString();
						if (D1[k] is decimal || D1[k] is int || D1[k] is long)
						{
							val = string.Format("{0:N}", D1[k]);
						}
						str += "<TD>" + val + "</TD>";
					}
				}
				str += "</TR>";
				bFirst = false;
			}
			str += "</TABLE>";
			return str;
		}

		public static string ObjectToTable(object t1, object t2)
		{
			ArrayList el1 = (ArrayList)t1, el2 = (ArrayList)t2;
			// A null second list falls back to the single-list table.
			if (el2 == null || el1 == null) return ObjectToTable(t1);

			string str = "<TABLE>";
			for (int q = 0; q < el1.Count; q++)
			{
				Dictionary<string, object> D1 = el1[q] as Dictionary<string, object>;
				Dictionary<string, object> D2 = null;
				foreach (Dictionary<string, object> D2_ in el2)
				{
					// Counts how many leading string values of D2_ equal D1's at the same
					// positions, stopping at the first non-string value. Any mismatch resets the
					// count, so a row matches only when at least one leading string exists and all
					// of them agree. Example: ("A1","X",7) matches ("A1","X",10), since both
					// strings agree before the number stops the count.
					int count_of_string_similars = 0;
					for (int w = 0; w < D2_.Count; w++)
					{
						KeyValuePair<string, object> dd2 = D2_.ElementAt(w);
						if (!(dd2.Value is string)) break;
						KeyValuePair<string, object> kd2 = D2_.ElementAt(w);
						if ((kd2.Value as string).CompareTo(D1.ElementAt(w).Value as string) == 0)
						{
							count_of_string_similars++;
						}
						else
						{
							count_of_string_similars = 0;
							break;
						}
					}
					if (count_of_string_similars > 0)
					{
						D2 = D2_;
						break;
					}
				}
				str += "<TR>";
				foreach (string k in D1.Keys)
				{
					// Only the first row is treated as headers, and it is never compared against
					// the second list.
					if (q == 0)
						str += "<TH>" + D1[k].ToString() + "</TH>";
					else
					{
						string val = D1[k].ToString();
						if (D1[k] is decimal || D1[k] is int || D1[k] is long)
						{
							if (D2 != null)
								val = string.Format("{0:N}<br/><span style='color:#999'>{1:N}</span>", D1[k], D2[k]);
							else
								val = string.Format("{0:N}", D1[k]);
						}
						str += "<TD>" + val + "</TD>";
					}
				}
				str += "</TR>";
			}
			str += "</TABLE>";
			return str;
		}

		public static Dictionary<long, long> GetBCorrBKSSvod()
		{
			// The map is loaded on the first call and kept for the life of the process. Any later
			// duplicate bks_bcorr overwrites an earlier one.
			if (_bcorrbkssvod != null) return _bcorrbkssvod;
			DataSet DS1=SqlCommon.ExecuteDataSet("select * from mcub_eb_bcorrs");
			var bcorrbkssvod = new Dictionary<long, long>();
			foreach (DataRow dr in DS1.Tables[0].Rows)
			{
				bcorrbkssvod[(long)dr["bks_bcorr"]] = (long)dr["svod_bcorr"];
			}
			return _bcorrbkssvod = bcorrbkssvod;
		}

		public static Dictionary<long, string> GetBCorrsToCompare()
		{
			Dictionary<long, string> result = new Dictionary<long, string>();
			// Puts every bks_bcorr into sys_link under a fresh GUID, runs dbo.list over that set,
			// then deletes the temporary links.
			DataSet DS = SqlCommon.ExecuteDataSet(@"
				declare @rid uniqueidentifier
				set @rid=newid()
				insert dbo.sys_link(link,rid)
				select bks_bcorr,@rid FROM [mcub_eb_bcorrs]
				exec dbo.list @RID=@RID,@cObjCode='DICTIONARY_BUDJET_EXP'
				exec dbo.sys_link_delete @rid
			");
			foreach (DataRow dr in DS.Tables[0].Rows)
			{
				result[Convert.ToInt64(dr["LINK"])] = dr["BCORR_BN"] as string;
			}
			return result;
		}

		public static JsonResult GetSvodFormsForBCorr(int periodType=1)
		{
			JsonResult result = new JsonResult();
			result.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
			// A cached response newer than five minutes is returned without contacting the
			// service.
			if (_GetSvodFormsForBCorr_dict.ContainsKey(periodType) && 
				DateTime.Now - ((DateTime)((object[])_GetSvodFormsForBCorr_dict[periodType])[0]) < TimeSpan.FromMinutes(5))
			{
				result.Data = ((object[])_GetSvodFormsForBCorr_dict[periodType])[1];
				return result;
			}
			else
			{
				string downloadedString;
				using (WebClient client = new WebClient())
				{
					downloadedString = client.DownloadString(string.Format("{0}?getForms={1}",SvodAshx,periodType));
					// A non-JSON response returns an error object and leaves the cache unchanged,
					// so the next call retries.
					if (!client.ResponseHeaders["Content-Type"].ToLower().Contains("json"))
					{
						result.Data = new f<string>("Ошибка при загрузке данных");
						return result;
					}
				}
				JavaScriptSerializer js = new JavaScriptSerializer();
				object res1 = js.Deserialize<object>(downloadedString);
				_GetSvodFormsForBCorr_dict[periodType] = new object[] { DateTime.Now, res1 };
				result.Data = res1;
				return result;
			}
		}
		public static string[] Months = new string[]{
				"Январь","Февраль","Март","Апрель","Май","Июнь","Июль","Август","Сентябрь","Октябрь",
				"Ноябрь","Декабрь"
			};
		/// <summary>
		/// Type 1 is a year, 2 a quarter number, and 4 a month, where periodNumber 3 selects
		/// Months[2]. Any other type gives "N/A".
		/// </summary>
		public static string GetTextSvodPeriod(int year,int periodType,int periodNumber)
		{
			switch (periodType)
			{
				case 1:return string.Format("{0} год",year);
				case 2:return string.Format("{0} кв. {1} года",periodNumber,year);
				case 4:return string.Format("{0} {1} года",Months[periodNumber-1],year);
			}
			return "N/A";
		}
		public List<BudgetTreeDBStruct> GetAllData()
		{
			return data;
		}

		/// <summary>
		/// Joins the ids of the direct children with commas. A null id adds an empty entry between
		/// commas.
		/// </summary>
		string GetChilds(int? parent)
		{
			string res = "";
			List<BudgetTreeDBStruct> ls = GetData(parent);
			foreach (BudgetTreeDBStruct st in ls)
			{
				res += st.id + ",";
			}
			return res.Trim(',');
		}

		/// <summary>
		/// Recurses through link, while attr.id carries the separate id column. Double quotes in
		/// names become apostrophes so they do not close the JSON string. Nodes without children
		/// get no state or children keys.
		/// </summary>
		public string GetAllDataJSON(int? parent)
		{
			string res = "";
			List<BudgetTreeDBStruct> ls = GetData(parent);
			res = "[";
			foreach (BudgetTreeDBStruct st in ls)
			{
				if (st.childs > 0)
					res += string.Format(
								@"{{
	    ""data"" : ""{2}"",
	    ""attr"" : {{ ""id"" : ""{0}""}},
	    ""state"" : ""closed"", 
	    ""children"" : {1}
	}},", st.id, GetAllDataJSON(st.link), (st.name ?? "").Replace('"', '\''));
				else
					res += string.Format(
								@"{{
	    ""data"" : ""{1}"",
	    ""attr"" : {{ ""id"" : ""{0}""}}
	}},", st.id, (st.name ?? "").Replace('"', '\''));
			}
			return res.Trim(',') + "]";
		}
		public string Search(string SearchText)
		{
			int i = 0;
			bool stop = false;
			string r = "";
			// Matching is a case-insensitive substring test over the sorted list. The result
			// "path|index" is empty when nothing matches.
			for (; i < data.Count && stop == false; i++)
			{
				if (data[i].name.ToLower().Contains(SearchText.ToLower()))
				{
					r = data[i].path + "|" + i;
					stop = true;
				}
			}
			return r;
		}

		public string Next(string SearchText, int pos)
		{
			// Starts just after pos and returns the next hit in list order.
			int i = pos + 1;
			bool stop = false;
			string r = "";
			for (; i < data.Count && stop == false; i++)
			{
				if (data[i].name.ToLower().Contains(SearchText.ToLower()))
				{
					r = data[i].path + "|" + i;
					stop = true;
				}
			}
			return r;
		}

		public string Prev(string SearchText, int pos)
		{
			// Scans backward from pos - 1 down to index 0.
			int i = pos - 1;
			bool stop = false;
			string r = "";
			for (; i > -1 && stop == false; i--)
			{
				if (data[i].name.ToLower().Contains(SearchText.ToLower()))
				{
					r = data[i].path + "|" + i;
					stop = true;
				}
			}
			return r;
		}
	}
	public class TwStatus
	{
		public long Id { get; set; }
		public string CreatedDate { get; set; }
		public long? InReplyToStatusId { get; set; }
		public string Text { get; set; }
		public long UserId { get; set; }
		public string UserName { get; set; }
		public string UserScreenName { get; set; }
		public bool IsFavorited { get; set; }
		public long? TopStatusId { get; set; }
		private string ProfileImageUrl { get; set; }
		public string ImageUrl { get; set; }
		public bool IsRead { get; set; }
		public int Replies { get; set; }
		public int CountOfReadReplies { get; set; }

		public string GetLocalTwitterImage(string Url)
		{
			Match M = Regex.Match(Url, @"http://[^/]*/(.*)");
			if (!M.Success) return null;
			string physpath = Base.Vars.BaseDir + @"TEMP\Twitter\" + M.Groups[1];
			physpath = physpath.Replace("/", @"\");
			string webpath = Base.Vars.BaseAppPath + @"TEMP/Twitter/" + M.Groups[1];
			webpath = webpath.Replace(@"\", @"/");
			FileInfo F = new FileInfo(physpath);
			// A file already on disk is reused without downloading.
			if (F.Exists) return webpath;
			try
			{
				Directory.CreateDirectory(F.Directory.FullName);
				WebClient W = new WebClient();
				W.DownloadFile(Url, physpath);
			}catch (Exception) { }
			return webpath;
		}

		public TwStatus(DataRow dr)
		{
			Id = (long)dr["Id"];
			CreatedDate = ((DateTime)dr["CreatedDate"]).ToString("dd-MM-yyyy HH:mm");
			InReplyToStatusId = dr["InReplyToStatusId"] as long?;
			Text = dr["Text"] as string; 
			UserId = (long)dr["UserId"];
			UserName = dr["UserName"] as string;
			UserScreenName = dr["UserScreenName"] as string;
			IsFavorited = (bool)dr["IsFavorited"];
			TopStatusId = dr["TopStatusId"] as long?;
			ProfileImageUrl = dr["ProfileImageUrl"] as string;
			ImageUrl = GetLocalTwitterImage(ProfileImageUrl);
			IsRead = (bool)dr["IsRead"];
			// Removes @mentions first. Encoding HTML before adding links keeps the inserted anchor
			// tags intact.
			Text = Regex.Replace(Text, @"@\w+\s*", "");
			Text = Regex.Replace(System.Web.HttpUtility.HtmlEncode(Text), @"https?://[^\s]+", "<a href=\"$0\">$0</a>");
		}
	}
}
