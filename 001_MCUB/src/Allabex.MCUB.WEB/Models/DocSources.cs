/*
 * For one module element, this reads the server and database that the element points to. It then
 * runs the SET_GET_PRIMARY_IMAGE procedure there in list mode, which returns the images attached
 * to a document. Each row of the first result table becomes one DocSourceItem, and the list is
 * empty when no table comes back.
 */
using System.Collections.Generic;
using System.Data;

namespace Allabex.MCUB.Models
{
    public class DocSources
    {
        public string Server { get; set; }
        public string Database { get; set; }

        public DocSources(int moduleElementId)
        {
            var element = ModuleElement.ById(moduleElementId);
            // An id with no matching row throws here. So no instance ever exists without a loaded
            // element, although Server and Database can still be null.
            if (element == null) throw new System.ArgumentException("Элемент модуля с таким ID не существует", "moduleElementId");
            Server = element.Server;
            Database = element.Database;
        }


        /// <summary>
        /// в гриде с доками - выпадашка с первичными образами - показывает все присоединенные образы
        /// </summary>
        public List<DocSourceItem> GetList(int DocId)
        {
            List<DocSourceItem> list = new List<DocSourceItem>();

            string selectStr = string.Format("exec SET_GET_PRIMARY_IMAGE @cMode = 'list', @linkdoc={0}", DocId);
            DataSet ds = SqlCommon.ExecuteDataSet(SqlCommon.getConnString(Server, Database), selectStr);
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                    list.Add(new DocSourceItem(dr));
            }
            return list;
        }
    }
}
