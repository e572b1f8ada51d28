using System;
using System.Data;
using System.Web.Script.Serialization;

namespace Allabex.MCUB.Models 
{
    /// <summary>
    /// Типы пунктов меню
    /// </summary>
    public enum MenuItemTypes
    {
        // папка с подчиненными пунктами меню
        Folder = 0,
        // отчет, сформированный Репмейкером
        Report = 1,
        // локальный файл из директории Repfiles
        LocalFile = 2,
        // ссылка на внешний адрес
        Link = 3,
        // список документов (сущностей ДМС), с возможностью переключения на другие списки или представления
        DocumentList = 4,
        Delo = 5,
        AccState = 6,
        // особенные пункты меню, которые расположены в сайдбаре
        ControlPanel = 7 
    }

    /// <summary>
    /// Пункт меню (строка таблицы mcub_menu)
    /// </summary>
    public class MenuItem
    {
        /// <summary>
        /// Filled lazily from templateId on the first read of Template.
        /// </summary>
        private Template _template;
        private int templateId;

        public int Id { get; set; }
        public string Title { get; set; }
        public bool IsFolder { get; set; }
        public string Img { get; set; }
        public int Parent { get; set; }

        /// <summary>
        /// Шаблон страницы пункта меню с его контейнерами
        /// </summary>
        [ScriptIgnore]
        public Template Template
        {
            get
            {
                // The template is loaded only once per instance, so later changes to template_id
                // in the database are not seen. ScriptIgnore keeps serialization from triggering
                // this load.
                if (_template == null)
                    _template = new Template(templateId, this);
                return _template;
            }
        }

        public MenuItem(DataRow dr)
        {
            Id = (int)dr["id"];
            Title = dr["title"] as string;
            IsFolder = (bool)dr["is_folder"];
            Img = dr["img"] as string;
            Parent = (int)dr["parent"];
            // A null template_id becomes 0, and Template is still built and queried with id 0.
            templateId = dr["template_id"] == DBNull.Value ? 0 : (int)dr["template_id"];
        }

        /// <summary>
        /// Загружает пункт меню по его ид, null - если его нет
        /// </summary>
        public static MenuItem ById(int id)
        {
            DataSet ds = SqlCommon.ExecuteDataSet(string.Format("SELECT * FROM mcub_menu WHERE id={0}", id));
            // Returns null when there is no row, rather than throwing.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return null;
            return new MenuItem(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// Удаляет модуль из контейнеров этого пункта меню
        /// </summary>
        public bool DeleteModule(int moduleId)
        {
            // Reading Template loads the containers from the database. Only the first module with
            // a matching id is deleted. The method returns false when no container holds that
            // module.
            foreach (Container container in Template.Containers)
            {
                foreach (Module module in container.Modules)
                {
                    if (module.Id == moduleId)
                    {
                        module.Delete();
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
