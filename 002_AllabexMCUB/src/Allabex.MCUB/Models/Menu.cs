/*
 * Reads and edits the menu tree in mcub_menu, the modules in mcub_modules and their elements in
 * mcub_module_elements, plus the current user's favorites and a few mcub_parameters rows. MenuList
 * and Favorites are loaded on first read and cached per Menu instance; AddFavorite and DelFavorite
 * reset the favorites cache, while the other writes leave _list as it is, so a new Menu is needed
 * to see them. GetMenuTree renders the cached list as nested HTML items whose id and class strings
 * ModifyMenuAfterMoveNode later parses back when a node is dragged. Most writes go through
 * Command, which binds values as @p0, @p1 and so on.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Allabex.MCUB.Models
{
	/// <summary>
	/// Класс формирует объекты меню системы.
	/// </summary>
	public class Menu
    {
        /// <summary>
        /// Cache for MenuList: null until the first read, then every row of mcub_menu for the life
        /// of this instance.
        /// </summary>
        private List<MenuItem> _list;
        /// <summary>
        /// Cache for Favorites of the current user; set back to null by AddFavorite and DelFavorite
        /// so the next read reloads it.
        /// </summary>
        private List<MenuItem> _favorites;
        /// <summary>
		/// Получить меню
		/// </summary>
		/// <returns>Возвращает список обьектов Menu, заполненных данными из БД</returns>
		public List<MenuItem> MenuList
        {
            get
            {
                if (_list != null) return _list;
                var items = new List<MenuItem>();
                // Rows come sorted by parent, then orders, so SubMenuList and GetMenuTree see
                // siblings in display order without sorting again.
                var ds = SqlCommon.ExecuteDataSet("SELECT * FROM mcub_menu ORDER BY [parent],[orders]");
                // A result with an empty table still yields an empty list; only a result with no
                // table at all raises this exception.
                if (ds.Tables.Count == 0)
                    throw new Exception("Главное меню не найдено!");
                foreach (DataRow item in ds.Tables[0].Rows)
                    items.Add(new MenuItem(item));
                _list = items;
                return items;
            }
        }
        /// <summary>
        /// Дочернее меню
        /// </summary>
        /// <param name="id">ИД родительского меню</param>
        /// <returns></returns>
        public IEnumerable<MenuItem> SubMenuList(int id)
        {
            // Lazy filter over the cached list; it is evaluated on each enumeration and keeps the
            // parent-then-orders order.
            return MenuList.Where(x => x.Parent == id);
        }
        // построение дерева
        public string GetMenuTree(int ID)
        {
            // Recursive: for each item whose Parent equals ID it writes an li, then that item's
            // own subtree, and for a non-folder a ul of its template's containers. Each call scans
            // the whole cached list. With root folder 5 holding node 7, GetMenuTree(0) gives li
            // id5, then ul with li id7 and its containers, then the closing li.
            string res = "";
            foreach (MenuItem m in this.MenuList)
            {
                if (m.Parent == ID)
                {
                    // The li id is "id" plus the menu id; ModifyMenuAfterMoveNode cuts off these
                    // two characters for folders and nodes. The title is HTML-encoded, the ids are
                    // numbers.
                    res += "<li id='id" + m.Id + "' class='type" + (m.IsFolder ? "Folder" : "Node") + "'><a href='javascript:showMenuItem(" + m.Id + ")'>" + HttpUtility.HtmlEncode(m.Title) + "</a>" + GetMenuTree(m.Id);
                    if (!m.IsFolder)
                    {
                        res += "<ul>";
                        foreach (Container c in m.Template.Containers)
                        {
                            // Container ids are "id" + menu id + "_" + container id, which
                            // ModifyMenuAfterMoveNode splits at the underscore to find the menu
                            // and container of a moved module; c.GetModules() supplies the inner
                            // module markup.
                            res += "<li id='id" + m.Id + "_" + c.Id + "' class='typeContainer'><a href='javascript:showContainers(" + m.Id + "," + c.Id + ")'>Контейнер№" + c.Orders + "</a>" + c.GetModules() + "</li>";
                        }
                        res += "</ul>";
                    }
                    res += "</li>";
                }
            }
            // The top level (ID 0) gets no enclosing ul, leaving that to the caller; an item
            // without children adds nothing rather than an empty ul.
            if (res != "" && ID != 0)
            {
                res = "<ul>" + res + "</ul>";
            }
            return res;
        }


        /// <summary>
        /// Выборка избранного меню
        /// </summary>
        public List<MenuItem> Favorites
        {
            get
            {
                if (_favorites != null) return _favorites;
                var items = new List<MenuItem>();
                // Each favorite row is shaped like a mcub_menu row with parent forced to 0, so
                // MenuItem can read it; order comes from mcub_favorites, and the LEFT JOIN keeps
                // favorite rows that match no menu row, with null menu columns.
                DataSet ds = SqlCommon.ExecuteDataSet(string.Format(@"SELECT mm.[id], mm.[title], mm.[orders], mm.[is_folder], 0 as [parent], mm.[img], mm.[template_id]
																			FROM mcub_favorites mf
																			LEFT JOIN mcub_menu mm ON mm.id=mf.menu_id
																			WHERE mf.user_id={0}
																			ORDER BY mf.[orders]", Base.Vars.User.UID));
                if (ds.Tables.Count == 0)
                    throw new Exception("Ошибка получения избранного!");
                foreach (DataRow item in ds.Tables[0].Rows)
                    items.Add(new MenuItem(item));
                _favorites = items;
                return items;
            }
        }

        /// <summary>
        /// Получение пункта меню по ид
        /// </summary>
        /// <param name="id">ИД пункта меню</param>
        /// <returns>Объект класса MenuItem</returns>
        public MenuItem GetMenuById(int id)
        {
            // Looks only in the cached MenuList; returns null when no item has the id, and the
            // first match if several do.
            var menu = MenuList.Where(x => x.Id == id);
            if (menu.Count() == 0)
                return null;
            else
                return menu.First();
        }

        /// <summary>
        /// Главное меню которое показывается при заходе в системе
        /// </summary>
        /// <returns></returns>
        public static int GetMenuMainItemId()
        {
            // MainMenu defaults to "0"; on an iPhone client iPhone.MainMenu overrides it, falling
            // back to the MainMenu value.
            string paramMain = Base.GetParam("MainMenu", "0");
            if (Base.Vars.IsIPhone) paramMain = Base.GetParam("iPhone.MainMenu", paramMain);
            // A non-numeric value makes Convert.ToInt32 throw; zero, including the default when no
            // parameter exists, raises the exception below.
            int idMain = Convert.ToInt32(paramMain);
            if (idMain == 0)
                throw new Exception("Не задано меню по умолчанию");
            return idMain;
        }
        /// <summary>
        /// Cached main item; a null result from GetMenuById is not stored, so the lookup repeats on
        /// the next call.
        /// </summary>
        private MenuItem mainMenuItem;
        public MenuItem GetMenuMainItem()
        {
            if (mainMenuItem != null) return mainMenuItem;
            int idMain = GetMenuMainItemId();
            return mainMenuItem = GetMenuById(idMain);
        }
        /// <summary>
        /// Добавить пункт меню в избранное
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool AddFavorite(int id)
        {
            // Only ids present in the cached menu list are accepted; otherwise nothing is written
            // and false is returned.
            var menu = GetMenuById(id);
            if (menu != null)
            {
                // The new order is one above the largest orders in the whole favorites table,
                // across all users, or 1 when the table is empty: with a maximum of 4 the row gets
                // 5.
                SqlCommon.ExecuteDataSet(string.Format(@"
					DECLARE @MaxOrder INT
					select @MaxOrder = MAX([Orders]) from mcub_favorites
					if(@MaxOrder is null) SET @MaxOrder=0
					INSERT INTO mcub_favorites([user_id],[menu_id],[orders])VALUES({0},{1},@MaxOrder+1)
				", Base.Vars.User.UID, id));
                _favorites = null;
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Удалить избранный объект
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DelFavorite(int id)
        {
            var menu = GetMenuById(id);
            if (menu != null)
            {
                // Removes every row for this user and menu id, so duplicates go too.
                SqlCommon.ExecuteDataSet(string.Format(@"
					DELETE FROM mcub_favorites WHERE [user_id]={0} AND [menu_id]={1}
				", Base.Vars.User.UID, id));
                _favorites = null;
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Установить как главный раздел меню
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool PutToMain(int id)
        {
            var menu = GetMenuById(id);
            if (menu != null)
            {
                // GetMenuTree is not involved; GetMenuMainItem throws when no main menu parameter
                // is set.
                var mainMenu = GetMenuMainItem();
                // Writes the chosen id as the value of every module attached to the current main
                // menu item; the MainMenu parameter itself stays unchanged.
                SqlCommon.ExecuteDataSet(string.Format(@"
					UPDATE [mcub_modules] SET value='{1}' WHERE menu_id={0}
				", mainMenu.Id, id));
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Удаляет пункт меню
        /// </summary>
        /// <param name="nodeId">ИД пункта меню</param>
        /// <returns></returns>
        public int DeleteMenuItem(string nodeId)
        {
            // Result codes: 0 after deleting, -1 when a folder still has children, -2 when modules
            // are attached; in the last two cases nothing is deleted.
            int result = 0;
            // Children are counted only for folders, so a non-folder reports 0 and goes on to the
            // module check. For an unknown id @folder is null, the comparison is not true, and the
            // else branch counts children of that id.
            SqlCommand childCountSql = Command(@"declare @folder bit
				declare @count int
				select @folder=is_folder from mcub_menu where id=@p0
				if(@folder=0)
					begin
						set @count=0
					end
				else
					begin
						select @count=count(id) from mcub_menu where parent=@p0
					end
				select @count", nodeId);
            int childCount = Convert.ToInt32(SqlCommon.ExecuteScalar(childCountSql));
            if (childCount > 0)
            {
                result = -1; //есть дочерние элементы
            }
            else
            {
                int moduleCount = Convert.ToInt32(SqlCommon.ExecuteScalar(Command("select count(id) from mcub_modules where menu_id=@p0", nodeId)));
                if (moduleCount > 0)
                {
                    result = -2; //есть модули
                }
                else
                {
                    SqlCommon.ExecuteSQLCommand(Command("delete from mcub_menu where [id]=@p0", nodeId));
                }
            }
            return result;
        }
        /// <summary>
        /// Удаляет модуль
        /// </summary>
        /// <param name="nodeId">ИД модуля</param>
        /// <returns></returns>
        public bool DeleteModule(string nodeId)
        {
            // Refuses with false while any element still belongs to the module; otherwise deletes
            // the module row and returns true.
            bool result = true;
            int childCount = Convert.ToInt32(SqlCommon.ExecuteScalar(Command("select count(id) from mcub_module_elements where module_id=@p0", nodeId)));
            if (childCount > 0)
            {
                result = false; //есть дочерние элементы
            }
            else
            {
                SqlCommon.ExecuteSQLCommand(Command("delete from mcub_modules where [id]=@p0", nodeId));
            }
            return result;
        }
        /// <summary>
        /// Удаляет элемент
        /// </summary>
        /// <param name="nodeId">ИД элемента</param>
        /// <returns></returns>
        public bool DeleteElement(string nodeId)
        {
            // Returns true whatever the delete affects; no row count is checked.
            SqlCommon.ExecuteSQLCommand(Command("delete from mcub_module_elements where [id]=@p0", nodeId));
            return true;
        }
        /// <summary>
        /// Экранирует кавычки в строковом значении для SQL
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value fits inside a quoted SQL literal: a'b becomes
            // a''b; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Команда SQL, значения которой передаются параметрами @p0, @p1...
        /// </summary>
        private static SqlCommand Command(string sql, params object[] values)
        {
            // Value i is bound to @p plus i, so the SQL must name the first argument @p0, the
            // second @p1 and so on; AddWithValue infers the SQL type from the .NET value.
            var command = new SqlCommand(sql);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }
        /// <summary>
        /// Создает новый пункт меню
        /// </summary>
        /// <param name="nodeName">Название пункта</param>
        /// <returns></returns>
        public string CreateMenuItem(string nodeName)
        {
            // Adds a root folder (parent 0, is_folder 1, template 1) one past the highest root
            // orders, so a maximum of 3 gives 4, then reads its id back by matching title, flags
            // and orders.
            string sql = string.Format(@"declare @orders int
select @orders=max([orders]) from mcub_menu where parent=0 
set @orders=isnull(@orders,0)
set @orders=@orders+1
insert into mcub_menu([title],[is_folder],[parent],[orders],[template_id]) values('{0}',1,0,@orders,1)
select id from mcub_menu where [title]='{0}' and [is_folder]=1 and [parent]=0 and [orders]=@orders", EscapeSql(nodeName));
            return SqlCommon.ExecuteScalar(sql);
        }
        /// <summary>
        /// Создает новый элемент модуля
        /// </summary>
        /// <param name="elemName">Название элемента</param>
        /// <param name="moduleID">ИД модуля</param>
        /// <returns></returns>
        public string CreateElement(string elemName, int moduleID)
        {
            // Appends an HTML-type element with zero height and width and an empty value after the
            // module's last element, then reads its id back by matching title, type, module and
            // orders.
            string sql = string.Format(@"declare @orders int
select @orders=max([orders]) from mcub_module_elements where module_id={1} 
set @orders=isnull(@orders,0)
set @orders=@orders+1
insert into mcub_module_elements([title],[type],[module_id],[orders],[height],[width],[value]) values('{0}',{2},{1},@orders,0,0,'')
select id from mcub_module_elements where [title]='{0}' and [type]={2} and [module_id]={1} and [orders]=@orders", EscapeSql(elemName), moduleID, (int)ModuleElementsTypes.HTML);
            return SqlCommon.ExecuteScalar(sql);
        }
        /// <summary>
        /// Находим ИД родительского модуля  по ИД дочернего модуля
        /// </summary>
        /// <param name="elemID">ИД дочернего модуля</param>
        /// <returns>Возвращает ИД родительского модуля</returns>
        public int GetModuleIdByElemId(int elemID)
        {
            return Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format("select module_id from mcub_module_elements where id={0}", elemID)));
        }
        /// <summary>
        /// Создает новый модуль
        /// </summary>
        /// <param name="moduleName">Название модуля</param>
        /// <returns></returns>
        public string CreateModule(string moduleName, string contID, string menuID)
        {
            string sql = "declare @orders int";
            // Orders are counted within one menu and container pair; an empty pair starts at 1.
            sql += @"
select @orders=max([orders]) from mcub_modules where menu_id=@p1 and container_id=@p2
set @orders=isnull(@orders,0)
set @orders=@orders+1
insert into mcub_modules([title],[height],[menu_id],[orders],[container_id]) values(@p0,0,@p1,@orders,@p2)
select id from mcub_modules where [title]=@p0 and [menu_id]=@p1 and [container_id]=@p2 and [orders]=@orders";
            // Arguments go in as name, menuID, contID, so @p1 is the menu and @p2 the container,
            // the reverse of the method's parameter order for those two.
            return SqlCommon.ExecuteScalar(Command(sql, moduleName, menuID, contID));
        }

        /// <summary>
        /// Изменяет структуру меню
        /// </summary>
        /// <param name="menuID">ИД главного меню</param>
        /// <param name="oldParent">Старый родитель</param>
        /// <param name="newParent">Новый родитель</param>
        /// <param name="position">Позиция после или нет</param>
        /// <param name="shiftedNodeID">Вкладываемый ид</param>
        /// <param name="cssClass">Тип сдвинутого объекта</param>
        /// <returns></returns>
        public bool ModifyMenuAfterMoveNode(string menuID, string oldParent, string newParent, int position, string shiftedNodeID, string cssClass)
        {
            // cssClass picks the table; the three checks are independent, so a class holding
            // several type names runs several branches on the same ids, and a class with none
            // returns false.
            bool result = false;
            int newOrder = position;
            if (cssClass.Contains("typeFolder") || cssClass.Contains("typeNode"))
            {
                // Folder and node ids arrive as "id" plus the number, as GetMenuTree writes them;
                // strings of two characters or fewer, such as "-1", are kept as they are.
                menuID = menuID.Length > 2 ? menuID.Substring(2) : menuID;
                oldParent = oldParent.Length > 2 ? oldParent.Substring(2) : oldParent;
                newParent = newParent.Length > 2 ? newParent.Substring(2) : newParent;
                shiftedNodeID = shiftedNodeID.Length > 2 ? shiftedNodeID.Substring(2) : shiftedNodeID;
                // A shifted id of -1 means append; otherwise the moved item takes the shifted
                // node's orders and every sibling under the new parent at that order or above
                // moves down one: with orders 3 and 4 present and the shifted node at 3, they
                // become 4 and 5 and the moved item gets 3.
                if (shiftedNodeID != "-1")
                {
                    newOrder = Convert.ToInt32(SqlCommon.ExecuteScalar(Command("declare @orders int select @orders=[orders] from mcub_menu where [id]=@p0 update mcub_menu set [orders] = [orders] + 1 where parent=@p1 and [orders]>=@orders select @orders", shiftedNodeID, newParent)));
                }
                else
                {
                    // Appending takes the largest orders under the new parent plus one, or 1 when
                    // the parent is empty.
                    newOrder = Convert.ToInt32(SqlCommon.ExecuteScalar(Command("declare @orders int select @orders=max([orders]) from mcub_menu where parent=@p0 select isnull(@orders,0)", newParent))) + 1;
                }
                // Parent and order are written together, so the moved item lands in the gap opened
                // above.
                SqlCommon.ExecuteSQLCommand(Command("update mcub_menu set [parent]=@p0,[orders]=@p1 where [id]=@p2", newParent, newOrder, menuID));
                result = true;
            }
            if (cssClass.Contains("typeElement"))
            {
                // Element ids carry a seven-character prefix and module ids a six-character one,
                // which are cut off here; an element's parents are modules.
                string elementID = menuID.Length > 7 ? menuID.Substring(7) : menuID;
                string oldModuleID = oldParent.Length > 6 ? oldParent.Substring(6) : oldParent;
                string newModuleID = newParent.Length > 6 ? newParent.Substring(6) : newParent;
                string shiftedElementID = shiftedNodeID.Length > 7 ? shiftedNodeID.Substring(7) : shiftedNodeID;
                if (shiftedElementID != "-1")
                {
                    newOrder = Convert.ToInt32(SqlCommon.ExecuteScalar(Command("declare @orders int select @orders=[orders] from mcub_module_elements where [id]=@p0 update mcub_module_elements set [orders] = [orders] + 1 where module_id=@p1 and [orders]>=@orders select @orders", shiftedElementID, newModuleID)));
                }
                else
                {
                    newOrder = Convert.ToInt32(SqlCommon.ExecuteScalar(Command("declare @orders int select @orders=max([orders]) from mcub_module_elements where module_id=@p0 select isnull(@orders,0)", newModuleID))) + 1;
                }
                SqlCommon.ExecuteSQLCommand(Command("update mcub_module_elements set [module_id]=@p0,[orders]=@p1 where [id]=@p2", newModuleID, newOrder, elementID));
                result = true;
            }
            if (cssClass.Contains("typeModule"))
            {
                string moduleID = menuID.Length > 6 ? menuID.Substring(6) : menuID;
                // Parent ids here are container ids: "id7_3" splits into menu 7 and container 3.
                // Without an underscore the whole string is used for both.
                int oldIdx = oldParent.IndexOf("_");
                int newIdx = newParent.IndexOf("_");
                string oldContID = oldIdx > -1 ? oldParent.Substring(oldIdx + 1) : oldParent;
                string oldMenuID = oldIdx > -1 ? oldParent.Substring(2, oldIdx - 2) : oldParent;
                string newContID = newIdx > -1 ? newParent.Substring(newIdx + 1) : newParent;
                string newMenuID = newIdx > -1 ? newParent.Substring(2, newIdx - 2) : newParent;
                string shiftedModuleID = shiftedNodeID.Length > 6 ? shiftedNodeID.Substring(6) : shiftedNodeID;

                if (shiftedModuleID != "-1")
                {
                    // Shifting and appending are scoped to one menu and container pair, matching
                    // how CreateModule numbers modules.
                    newOrder = Convert.ToInt32(SqlCommon.ExecuteScalar(Command("declare @orders int select @orders=[orders] from mcub_modules where [id]=@p0 update mcub_modules set [orders] = [orders] + 1 where menu_id=@p1 and container_id=@p2 and [orders]>=@orders select @orders", shiftedModuleID, newMenuID, newContID)));
                }
                else
                {
                    newOrder = Convert.ToInt32(SqlCommon.ExecuteScalar(Command("declare @orders int select @orders=max([orders]) from mcub_modules where menu_id=@p0 and container_id=@p1 select isnull(@orders,0)", newMenuID, newContID))) + 1;
                }
                SqlCommon.ExecuteSQLCommand(Command("update mcub_modules set [menu_id]=@p0,[container_id]=@p1,[orders]=@p2 where [id]=@p3", newMenuID, newContID, newOrder, moduleID));
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Сохраняет данные о пункте меню
        /// </summary>
        /// <param name="id">ИД пункта меню</param>
        /// <param name="name">Название</param>
        /// <param name="isFolder">Папка или нет</param>
        /// <param name="ico">Иконка</param>
        /// <param name="templID">Ид шаблона</param>
        /// <returns></returns>
        public object[] SaveMenuItem(string id, string name, bool isFolder, string ico, int templID)
        {
            // Old folder flag, title and template are read before the update so they can be
            // returned for comparison.
            string oldisFolder = SqlCommon.ExecuteScalar(Command("select is_folder from mcub_menu where id=@p0", id));
            string oldtitle = SqlCommon.ExecuteScalar(Command("select title from mcub_menu where id=@p0", id));
            int oldTempl = Convert.ToInt32(SqlCommon.ExecuteScalar(Command("select template_id from mcub_menu where id=@p0", id)));
            // Must run before template_id changes, since @old is built from the current template.
            // Containers of each template are numbered 1, 2, ... by orders; modules in old
            // container n move to new container n, and those beyond the new count go to new
            // container 1. Old A, B, C and new X, Y send A to X, B to Y, C to X.
            SqlCommon.ExecuteSQLCommand(Command(@"declare @old table (ord int identity(1,1), menuId int, containerId int, templateId int)
declare @new table (ord int identity(1,1), menuId int, containerId int, templateId int)
declare @menuId int, @newTemplId int
set @menuId = @p4
set @newTemplId = @p3
insert @old (menuId, containerId, templateId)
select m.id, c.id, c.template_id
from mcub_menu m
inner join mcub_container c on c.template_id = m.template_id
where m.id = @menuId
order by c.orders

insert @new (menuId, containerId, templateId)
select m.id, c.id, c.template_id
from mcub_menu m
inner join mcub_container c on c.template_id = @newTemplId
where m.id = @menuId
order by c.orders

update mm
set container_id = n.containerId
from mcub_modules mm
inner join @old o on o.menuId=mm.menu_id and o.containerId=mm.container_id
left join @new n on n.ord = o.ord
where n.ord is not null

update mm
set container_id = nr.containerId
from mcub_modules mm
inner join @old o on o.menuId=mm.menu_id and o.containerId=mm.container_id
left join @new n on n.ord = o.ord
left join @new nr on nr.ord = 1 -- либо подзапрос с поиском максимального ид в новых контейнерах
where n.ord is null

update mcub_menu set title=@p0, is_folder=@p1,img=@p2,template_id=@p3 where id=@p4", name, (isFolder ? 1 : 0), ico, templID, id));//Обновляем название и признак папка
            // Returns the old and new type names, the old title, and whether template and folder
            // flag are unchanged; that last test compares the old flag text with
            // isFolder.ToString(), "True" or "False", case-sensitively.
            return new object[] { (oldisFolder.ToLower() == "true" ? "Folder" : "Node"), (isFolder ? "Folder" : "Node"), oldtitle, oldTempl == templID && oldisFolder == isFolder.ToString() };
        }
        /// <summary>
        /// Сохраняет данные о модуле
        /// </summary>
        /// <param name="id">ИД модуля</param>
        /// <param name="name">Название</param>
        /// <param name="height">Высота</param>
        /// <returns></returns>
        public string SaveModule(string id, string name, string height)
        {
            // The title is read before the update so the old one can be returned.
            string oldtitle = SqlCommon.ExecuteScalar(Command("select title from mcub_modules where id=@p0", id));
            SqlCommon.ExecuteSQLCommand(Command("update mcub_modules set title=@p0, height=@p1 where id=@p2", name, height, id));//Обновляем название модуля
            return oldtitle;
        }
        /// <summary>
        /// Сохраняет данные об элементе модуля
        /// </summary>
        /// <param name="id">ИД элемента модуля</param>
        /// <param name="name">Название</param>
        /// <param name="type">Тип (обычный блок, меню, диаграмма, почта)</param>
        /// <param name="height">Высота</param>
        /// <param name="width">Ширина</param>
        /// <param name="serv">Сервер</param>
        /// <param name="db">База данных</param>
        /// <param name="value">Значение</param>
        /// <returns></returns>
        public string SaveElement(string id, string name, string type, string height, string width, string serv, string db, string value)
        {
            // Returns the title from before the update, read in the line below.
            string oldtitle = SqlCommon.ExecuteScalar(Command("select title from mcub_module_elements where id=@p0", id));
            SqlCommon.ExecuteSQLCommand(Command("update mcub_module_elements set title=@p0, type=@p1, height=@p2, width=@p3, server=@p4, db=@p5, value=@p6 where id=@p7", name, type, height, width, serv, db, value, id));//Обновляем данные элемента
            return oldtitle;
        }
        /// <summary>
        /// Сохраняет настройки
        /// </summary>
        /// <param name="cpType">Тип панели управления</param>
        /// <param name="mainMenu">Главное меню</param>
        /// <param name="twitter">Модуль твиттера</param>
        /// <returns></returns>
        public bool SaveParams(int cpType, int mainMenu, int twitter)
        {
            // ControlPanelType and MainMenu are only updated, so a missing row stays missing.
            // Base.Params keeps its cached values until Base.Init clears them.
            SqlCommon.ExecuteNonQuery(string.Format("update mcub_parameters set [value]='{0}' where [key]='ControlPanelType'", cpType));
            SqlCommon.ExecuteNonQuery(string.Format("update mcub_parameters set [value]='{0}' where [key]='MainMenu'", mainMenu));
            string isParam = SqlCommon.GetScalar("select count(*) from mcub_parameters where [key]='TwitterDisable'");
            // TwitterDisable is inserted when no row has that key and updated otherwise; the
            // method always returns true.
            if (isParam == "0")
                SqlCommon.ExecuteNonQuery(string.Format("insert into mcub_parameters([value],[key]) values('{0}','TwitterDisable')", twitter));
            else
                SqlCommon.ExecuteNonQuery(string.Format("update mcub_parameters set [value]='{0}' where [key]='TwitterDisable'", twitter));
            return true;
        }
    }
}
