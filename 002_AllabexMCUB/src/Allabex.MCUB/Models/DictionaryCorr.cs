/*
 * Loads one correspondent dictionary record by numeric id through a single SQL batch. It copies
 * the record's contact columns into a plain DictionaryCorrItem and returns null when no row comes
 * back.
 */
using System;
using System.Linq;
using Allabex.MCUB;

namespace Allabex.MCUB.Models
{
    public class DictionaryCorr
    {
        public static DictionaryCorrItem GetItemById(long id)
        {
            var item = new DictionaryCorrItem();
            // The id reaches dbo.list only through dbo.sys_link. It is stored there under a fresh
            // GUID, that GUID is passed as @RID, and the link row is removed in the same batch.
            var ds = SqlCommon.ExecuteDataSet(
                          string.Format(@"declare @rid uniqueidentifier
                set @rid=newid()
                insert dbo.sys_link(link,rid) values({0},@rid)
                exec dbo.list @RID=@RID,@cObjCode='DICTIONARY_CORR'
                exec dbo.sys_link_delete @rid",id)
            );
            if (ds == null || ds.Tables[0].Rows.Count < 1)
            {
                return null;
            }

            var r = ds.Tables[0].Rows[0];
            // The "as string" cast yields null for DBNull or non-string columns instead of
            // throwing.
            item.shortName = r["CORR_SNAME"] as string;
            item.longName = r["CORR_NAME"] as string;
            item.address = r["ADDRESS"] as string;
            item.phone = r["PHONE"] as string;
            item.fax = r["FAX"] as string;
            item.email = r["EMAIL"] as string;
            item.http = r["H_ADDRESS"] as string;
            item.boss = r["FIO_BOSS"] as string;

            return item;
        }

        public class DictionaryCorrItem
        {
            public string shortName;
            public string longName;
            public string address;
            public string phone;
            public string fax;
            public string email;
            public string http;
            public string boss;
        }
    }


}
