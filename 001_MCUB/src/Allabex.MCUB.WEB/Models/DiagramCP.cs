/*
 * Builds a date-to-value series for one control panel indicator code over a period ending at a
 * given date. Load works out the period start and fetches the panel-type-specific document list
 * for that range. For each listed document it then reads the indicator column through a lazily
 * created Indicators instance that is reused across calls.
 */
using Allabex.MCUB.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Allabex.MCUB.Models
{
    public class DiagramCP
    {
        Indicators _indicators;
        
        public string Title { get; set; }
        public string Code { get; set; }

        public DiagramCPTypes Type { get; set; }
        public DiagramCPPeriods Period { get; set; }

        public DateTime InitialDate { get; set; }

        public Dictionary<DateTime, decimal> Data { get; set; }


        public DateTime DateBegin { get; set; }

        public bool Load(string Code, DateTime Date, DiagramCPPeriods Period = DiagramCPPeriods.D7, DiagramCPTypes Type = DiagramCPTypes.Bar)
        {
            this.Code = Code;
            this.Title = ControlPanelRowsManager.GetNameByCode(Code);
            this.InitialDate = Date;
            switch (Period)
            {
                case DiagramCPPeriods.D7:
                    DateBegin = InitialDate.AddDays(-7);
                    break;
                default:
                    // Other periods step back by the enum member's integer value in months, so a
                    // member valued 3 starts the range three months before InitialDate.
                    DateBegin = InitialDate.AddMonths(-(int)Period);
                    break;
            }

            var d = GetData(DateBegin, InitialDate);
            if (d.Tables.Count == 0) return false;

            Data = new Dictionary<DateTime, decimal>();
            foreach (System.Data.DataRow row in d.Tables[0].Rows)
            {
                // Rows with the same date overwrite each other, and the last one is kept. The cell
                // must hold a boxed decimal, because the cast unboxes rather than converts.
                Data[(DateTime)row["date"]] = (decimal)GetDocValue((int)row["link"], this.Code);
            }
            return true;
        }

        System.Data.DataSet GetData(DateTime DateBegin, DateTime DateEnd)
        {
            string listquery;

            // For panel type 0 the stored procedure gets a where clause that limits dates to the
            // range. When the main account is not empty, it also limits rows to those whose
            // account matches it. Quotes are removed from the account before it is embedded.
            if (Base.Vars.ControlPanelType == 0)
            {
                listquery = 
    string.Format(@"Declare @cWhere varchar(200)
				Declare @dDateBegin datetime
				Declare @dDateEnd datetime
				set @dDateBegin = convert(datetime,'{0}')
				set @dDateEnd = convert(datetime,'{1}')
				select @cWhere = ' ((exists (select * from dbo.s_account bbb where bbb.link=r1.baccount and bbb.account=''{2}'')) OR ''{2}''='''') AND R1.DATE between ''' + convert(varchar, @dDateBegin, 112) + ''' AND ''' + convert(varchar, @dDateEnd, 112) + ''''
				exec D0512884_SELECT @cWhere_Add = @cWhere",
	DateBegin.ToString("yyyyMMdd"),
	DateEnd.ToString("yyyyMMdd"),
	Base.Vars.MainAcc.Replace("'", ""));
            }
            else
            {
                // Other panel types register the links of documents dated in the range under a
                // fresh id, list them through that id and then delete the registration. The insert
                // must come before the list call.
                listquery =
    string.Format(@"declare @RID uniqueidentifier, @DOCUMENTS_0531775 int
				set @DOCUMENTS_0531775 = dbo.obj_id('DOCUMENTS_0531775')
				set @RID=newid()
				insert dbo.sys_link(RID,link)

				select @RID,link
				from dbo.rem1 where object = @DOCUMENTS_0531775 and date between '{0}' AND '{1}'

				exec dbo.list @cObjCode = 'DOCUMENTS_0531775', @RID = @RID

				exec sys_link_delete @RID=@RID",
DateBegin.ToString("yyyyMMdd"),
DateEnd.ToString("yyyyMMdd"));
            }


            
            System.Data.DataSet ds = SqlCommon.ExecuteDataSet(listquery);
            
            return ds;

        }


        public object GetDocValue(int Link, string Code)
        {
            // The Indicators instance caches its document list after the first fetch, so the range
            // set here only shapes the query on the first call for this DiagramCP.
            if (_indicators == null) _indicators = new Indicators();
            _indicators.DateBegin = DateBegin;
            _indicators.DateEnd = InitialDate;
            System.Data.DataRow row = _indicators.GetDocument(Link);
            return row[Code];
        }
    }
}
