/*
 * Each object holds one row of mcub_module_elements. ById reads the row by id together with its
 * module's menu_id, the DataRow constructor copies the columns, and ById then loads the MenuItem
 * when a menu id is present. Types enumerates every ModuleElementsTypes value, and Clone returns a
 * shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Allabex.MCUB.Models
{
    /// <summary>
    /// Элемент модуля (строка таблицы mcub_module_elements)
    /// </summary>
    public class ModuleElement : ICloneable
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public ModuleElementsTypes Type { get; set; }
        public int ModuleId { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public string Server { get; set; }
        public string Database { get; set; }
        public string Value { get; set; }
        public Module Module { get; set; }
        public MenuItem MenuItem { get; set; }

        /// <summary>
        /// Все типы элементов модуля
        /// </summary>
        public static IEnumerable<ModuleElementsTypes> Types
        {
            get { return Enum.GetValues(typeof(ModuleElementsTypes)).Cast<ModuleElementsTypes>(); }
        }

        public ModuleElement(DataRow dr)
        {
            Id = (int)dr["id"];
            Title = dr["title"] as string;
            Type = (ModuleElementsTypes)(int)dr["type"];
            ModuleId = (int)dr["module_id"];
            // A DBNull height or width becomes 0. Title, server and db become null for DBNull,
            // because "as string" yields null for it, while value falls back to an empty string.
            Height = dr["height"] == DBNull.Value ? 0 : (int)dr["height"];
            Width = dr["width"] == DBNull.Value ? 0 : (int)dr["width"];
            Server = dr["server"] as string;
            Database = dr["db"] as string;
            Value = dr["value"] as string ?? "";
        }

        /// <summary>
        /// Загружает элемент модуля по его ид, null - если его нет
        /// </summary>
        public static ModuleElement ById(int id)
        {
            DataSet ds = SqlCommon.ExecuteDataSet(string.Format(@"
				SELECT e.*, m.menu_id FROM mcub_module_elements e
				LEFT JOIN mcub_modules m ON m.id=e.module_id
				WHERE e.id={0}", id));
            // The LEFT JOIN still returns an element whose module is missing, but menu_id is then
            // DBNull, so MenuItem stays unset.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return null;
            DataRow dr = ds.Tables[0].Rows[0];
            ModuleElement element = new ModuleElement(dr);
            if (dr["menu_id"] != DBNull.Value)
                element.MenuItem = MenuItem.ById((int)dr["menu_id"]);
            return element;
        }

        public object Clone()
        {
            // The copy shares its Module and MenuItem objects with the original.
            return MemberwiseClone();
        }
    }
}
