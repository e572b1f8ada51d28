/*
 * Represents a page module stored in mcub_modules, together with its ordered elements from
 * mcub_module_elements. Elements are loaded on first read, and each one is linked back to this
 * module and its menu item; ById builds a module from a single row. CopyToContainer duplicates a
 * module, plus clones of all its elements, into a container of the main menu item's template. Each
 * copy is appended after the highest existing orders value.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Allabex.MCUB.Models
{
    public class Module
    {
        private List<ModuleElement> _moduleElements;

        public int Id { get; set; }
        public int Height { get; set; }
        public string Title { get; set; }
        public MenuItem MenuItem { get; set; }
        public Container Container { get; set; }

        /// <summary>
        /// Элементы модуля
        /// </summary>
        public List<ModuleElement> Elements
        {
            get
            {
                // MenuItem must be set, because its id is added to every element row as menu_id.
                if (_moduleElements == null)
                {
                    _moduleElements = new List<ModuleElement>();
                    DataSet ds = SqlCommon.ExecuteDataSet(string.Format(@"
						SELECT *, {1} as menu_id FROM mcub_module_elements
						WHERE module_id={0}
						ORDER BY orders
					", Id, MenuItem.Id));
                    // Each element receives back-references to this module and its menu item.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        ModuleElement element = new ModuleElement(dr);
                        element.Module = this;
                        element.MenuItem = MenuItem;
                        _moduleElements.Add(element);
                    }
                }
                return _moduleElements;
            }
            set
            {
                _moduleElements = value;
            }
        }

        /// <summary>
        /// Загружает модуль по его ид
        /// </summary>
        public static Module ById(int moduleId)
        {
            DataSet ds = SqlCommon.ExecuteDataSet(string.Format(@"
						SELECT * FROM mcub_modules WHERE id={0}
					", moduleId));
            // A null result, no tables and no rows all raise the same not-found exception.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                throw new Exception("Модуль не найден");

            DataRow dr = ds.Tables[0].Rows[0];
            return new Module()
            {
                Id = (int)dr["id"],
                Height = (int)dr["height"],
                Title = dr["title"].ToString(),
                MenuItem = MenuItem.ById((int)dr["menu_id"])
            };
        }

        /// <summary>
        /// Копирует модуль со всеми элементами в контейнер главного пункта меню
        /// </summary>
        public bool CopyToContainer(int containerId)
        {
            Menu menu = new Menu();
            MenuItem mainItem = menu.GetMenuMainItem();
            // The target container must belong to the main item's template, not to this module's
            // own menu item.
            Container container = mainItem.Template.ContainerById(containerId);
            if (container == null)
                throw new Exception("Контейнер не найден");

            // Appends after the highest orders value in the target container (1 when it is empty),
            // then reads back the new id by title, menu, container and orders. Example: existing
            // modules with orders 1 and 3 give the copy orders 4.
            string query = string.Format(@"
								declare @orders int
								select @orders=max([orders]) from mcub_modules where menu_id={2} and container_id={3}
								set @orders=isnull(@orders,0)
								set @orders=@orders+1
								insert into mcub_modules([title],[height],[menu_id],[orders],[container_id]) values('{0}',{1},{2},@orders,{3})
								select id from mcub_modules where [title]='{0}' and [menu_id]={2} and [container_id]={3} and [orders]=@orders
				", Title.Replace("'", "''"), Height, mainItem.Id, container.Id);
            int newModuleId = Convert.ToInt32(SqlCommon.ExecuteScalar(query));
            Module newModule = ById(newModuleId);
            // Iterates the source module's elements; each clone is pointed at the new module id
            // before it is inserted.
            foreach (ModuleElement element in Elements)
            {
                ModuleElement copy = (ModuleElement)element.Clone();
                copy.ModuleId = newModuleId;
                newModule.AddModuleElement(copy);
            }
            return true;
        }

        private void AddModuleElement(ModuleElement me)
        {
            // Uses the same append-after-maximum pattern within the module. A null Server or
            // Database is stored as an empty string, but a null Title or Value throws when its
            // quotes are escaped.
            string query = string.Format(@"
								declare @orders int
								select @orders=max([orders]) from mcub_module_elements where module_id={2}
								set @orders=isnull(@orders,0)
								set @orders=@orders+1
								insert into mcub_module_elements([title],[type],[module_id],[orders],[server],[db],[height],[width],[value])
									values('{0}',{1},{2},@orders,'{3}','{4}',{5},{6},'{7}')
								select id from mcub_module_elements where [title]='{0}' and [type]={1} and [module_id]={2} and [orders]=@orders
				", me.Title.Replace("'", "''"),
                   (int)me.Type,
                   me.ModuleId,
                   me.Server == null ? "" : me.Server.Replace("'", "''"),
                   me.Database == null ? "" : me.Database.Replace("'", "''"),
                   me.Height,
                   me.Width,
                   me.Value.Replace("'", "''"));
            // The selected id is not used; only the insert matters.
            SqlCommon.ExecuteScalar(query);
        }

        /// <summary>
        /// Удаляет модуль
        /// </summary>
        public void Delete()
        {
            // This statement removes only the mcub_modules row, not the module's element rows.
            SqlCommon.ExecuteDataSet(string.Format("DELETE FROM mcub_modules WHERE id={0}", Id));
        }
    }
}
