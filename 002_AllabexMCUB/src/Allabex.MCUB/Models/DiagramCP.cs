/*
 * Builds a time series of one indicator's values for a control-panel chart. LoadByElem reads a
 * module element's settings string to get the indicator code and an optional colour, then passes
 * them to Load. Load sets the date window, fetches the documents dated within it and reads each
 * one's indicator column through a shared Indicators instance. The values land in Data keyed by
 * document date, and Title comes from the control-panel rows table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Data;
using System.Web;

namespace Allabex.MCUB.Models
{
    /// <summary>
    /// Измерение панели управления.
    /// </summary>
    public class DiagramCP
    {
        /// <summary>
        /// Created on first use by GetDocValue and reused for every later row.
        /// </summary>
        private Indicators _indicators;

        /// <summary>
        /// Название индикатора.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Код индикатора.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Тип построения визуализации.
        /// </summary>
        public DiagramCPTypes Type { get; set; }
        /// <summary>
        /// Период 
        /// </summary>
        public DiagramCPPeriods Period { get; set; }
        /// <summary>
        /// Дата визуализации (дата на которую приходится последнее значение индикатора).
        /// </summary>
        public DateTime InitialDate { get; set; }
        /// <summary>
        /// Значения
        /// </summary>
        public Dictionary<DateTime, decimal> Data { get; set; }
        /// <summary>
        /// Дата начала визуализации.
        /// </summary>
        public DateTime DateBegin { get; set; }

        public Color Color { get; set; }

        /// <summary>
        /// Загрузка панели по элементу(параметру на панели)
        /// </summary>
        /// <param name="ElemId">ID элемента</param>
        public bool LoadByElem(
            string ElemId, 
            DateTime Date, 
            DiagramCPPeriods Period = DiagramCPPeriods.D7, 
            DiagramCPTypes Type = DiagramCPTypes.Bar)
        {
            // A non-numeric id returns false before any query runs.
            long elemId;
            if (!long.TryParse(ElemId, out elemId))
            {
                return false;
            }
            var par = SqlCommon.GetScalar("select value from mcub_module_elements where id="+elemId);
            string indicator = "";
            string color = "";
            // The settings string is split into "key:value" pairs on ';'. Keys are matched
            // case-insensitively, and values are trimmed and lowercased, so "Indicator: ABC;
            // Color:#00FF00" gives indicator "abc" and color "#00ff00". Pairs with no colon or
            // with more than one colon are ignored.
            var ss = par.Split(';');
            foreach (var s in ss)
            {
                var m = s.Split(':');
                if (m.Length == 2)
                {
                    if (m[0].Trim().ToLower() == "indicator")
                    {
                        indicator = m[1].Trim().ToLower();
                    }

                    if (m[0].Trim().ToLower() == "color")
                    {
                        color = m[1].Trim().ToLower();
                    }
                }
            }

            if (indicator == "")
            {
                Allabex.MCUB.Core.Logger.Error("Некорректный параметр Code при получении диаграммы. Значение параметра: "+par);
                return false;
            }

            // построение цвета (непрозрачного)
            if (color != "")
            {
                // For "#00ff00" the hex text parses to 0x00FF00, and Color.FromArgb(int) would
                // give that alpha 0, so the alpha is then forced to 255.
                int clr = Convert.ToInt32(color.TrimStart('#'), 16);
                Color = Color.FromArgb(255, Color.FromArgb(clr));
            }

            return Load(indicator, Date, Period, Type);
        }

        /// <param name="Code">код показателя</param>
        /// <param name="Date">конечная дата</param>
        /// <param name="Period">период построения</param>
        /// <param name="Type">тип визуализации</param>
        public bool Load(string Code, DateTime Date, DiagramCPPeriods Period = DiagramCPPeriods.D7, DiagramCPTypes Type = DiagramCPTypes.Bar)
        {
            this.Code = Code;
            this.Title = Core.ControlPanelRowsManager.GetNameByCode(Code);
            this.InitialDate = Date;
            // D7 goes back seven days. For any other period, the enum's integer value is used as
            // the number of months before Date.
            if (Period == DiagramCPPeriods.D7)
            {
                this.DateBegin = InitialDate.AddDays(-7);
            }
            else
            {
                this.DateBegin = InitialDate.AddMonths(-(int)Period);
            }

            DataSet ds = GetData(DateBegin, InitialDate);

            // A result with no tables leaves Data unchanged and reports failure.
            if (ds.Tables.Count == 0)
            {
                return false;
            }

            Data = new Dictionary<DateTime, decimal>();

            foreach (DataRow r in ds.Tables[0].Rows)
            {
                // There is one entry per document date, and a later row with the same date
                // overwrites the earlier one. The column must hold a boxed decimal, since it is
                // unboxed directly.
                Data[(DateTime)r["date"]] = (decimal)GetDocValue((int)r["link"], this.Code);
            }

            return true;
        }

        DataSet GetData(DateTime DateBegin, DateTime DateEnd)
        {
            string sql;
            
            // Panel type 0 runs a stored procedure with a date filter and an account filter, with
            // quotes removed from MainAcc first. When MainAcc is empty, the ''='' test is true and
            // every account passes.
            if (Base.Vars.ControlPanelType == 0)
            {
                sql = string.Format(@"Declare @cWhere varchar(200)
				Declare @dDateBegin datetime
				Declare @dDateEnd datetime
				set @dDateBegin = convert(datetime,'{0}')
				set @dDateEnd = convert(datetime,'{1}')
				select @cWhere = ' ((exists (select * from dbo.s_account bbb where bbb.link=r1.baccount and bbb.account=''{2}'')) OR ''{2}''='''') AND R1.DATE between ''' + convert(varchar, @dDateBegin, 112) + ''' AND ''' + convert(varchar, @dDateEnd, 112) + ''''
				exec D0512884_SELECT @cWhere_Add = @cWhere",
                DateBegin.ToString("yyyyMMdd"),
                DateEnd.ToString("yyyyMMdd"),
                Base.Vars.MainAcc.Replace("'", "")
                );
            }
            else
            {
                // Other panel types collect the document links in the range into sys_link under a
                // fresh RID, list them, then delete that RID's rows.
                sql = string.Format(@"declare @RID uniqueidentifier, @DOCUMENTS_0531775 int
				set @DOCUMENTS_0531775 = dbo.obj_id('DOCUMENTS_0531775')
				set @RID=newid()
				insert dbo.sys_link(RID,link)

				select @RID,link
				from dbo.rem1 where object = @DOCUMENTS_0531775 and date between '{0}' AND '{1}'

				exec dbo.list @cObjCode = 'DOCUMENTS_0531775', @RID = @RID

				exec sys_link_delete @RID=@RID",
                DateBegin.ToString("yyyyMMdd"),
                DateEnd.ToString("yyyyMMdd")
                );
            }

            return SqlCommon.ExecuteDataSet(sql);
        }

        public Object GetDocValue(int Link, string Code)
        {
            if (_indicators == null)
            {
                _indicators = new Indicators();
            }

            // The date window is copied on every call because the one shared instance serves every
            // row.
            _indicators.DateBegin = this.DateBegin;
            _indicators.DateEnd = this.InitialDate;

            DataRow r = _indicators.GetDocument(Link);

            // Returns the column whose name equals the indicator code.
            return r[Code];
        }

    }
}
