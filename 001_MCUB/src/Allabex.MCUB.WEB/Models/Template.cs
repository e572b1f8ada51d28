/*
 * Loads a page template with its containers in order, and lists every template by id and name.
 * Each container receives the template's menu item.
 */
using System.Collections.Generic;
using System.Data;

namespace Allabex.MCUB.Models
{
    public class Template
    {
        public MenuItem MenuItem { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public List<Container> Containers { get; set; }

        /// <summary>
        /// Загружает шаблон страницы и его контейнеры
        /// </summary>
        public Template(int templateId, MenuItem mi)
        {
            MenuItem = mi;
            // One row per container. A template without containers returns no rows, leaving Id at
            // 0, Name null and Containers empty.
            DataSet ds = SqlCommon.ExecuteDataSet(string.Format(@"
				SELECT t.id as template_id, t.name as template_name, c.id as container_id, c.orders, c.width
				FROM mcub_container c
				LEFT JOIN mcub_templates t ON t.id=c.template_id
				WHERE t.id={0}
				ORDER BY orders", templateId));
            DataTable table = ds.Tables[0];
            if (table.Rows.Count > 0)
            {
                DataRow first = table.Rows[0];
                Id = (int)first["template_id"];
                // The as cast turns a DBNull name into null instead of throwing.
                Name = first["template_name"] as string;
            }

            Containers = new List<Container>();
            foreach (DataRow dr in table.Rows)
            {
                Container container = new Container() { Id = (int)dr["container_id"], Width = (int)dr["width"], Orders = (int)dr["orders"] };
                container.MenuItem = MenuItem;
                Containers.Add(container);
            }
        }

        /// <summary>
        /// Находит контейнер шаблона по его ид
        /// </summary>
        public Container ContainerById(int id)
        {
            // Linear search; returns null when no container has the id.
            foreach (Container container in Containers)
            {
                if (container.Id == id)
                    return container;
            }
            return null;
        }
    }

    /// <summary>
    /// Список шаблонов страниц: ид шаблона => название
    /// </summary>
    public class TemplateList
    {
        public Dictionary<int, string> ListTemplates { get; private set; }

        public TemplateList()
        {
            ListTemplates = new Dictionary<int, string>();
            DataSet ds = SqlCommon.ExecuteDataSet("SELECT id, name FROM mcub_templates ORDER BY id");
            // Indexer assignment, so a repeated id keeps the last name instead of throwing.
            foreach (DataRow dr in ds.Tables[0].Rows)
                ListTemplates[(int)dr["id"]] = dr["name"] as string;
        }
    }
}
