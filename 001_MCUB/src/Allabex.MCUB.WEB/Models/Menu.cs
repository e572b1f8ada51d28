/*
 * Builds the navigation menu from the mcub_menu table and manages the current user's favorites and
 * the configured main menu item. The full menu list and the favorites list are each loaded on
 * first access and cached in the instance. Adding or removing a favorite clears only the favorites
 * cache, so the next read reloads it. Id lookups, the HTML tree and the favorite and main-item
 * operations all go through the cached full list, so this instance does not see mcub_menu rows
 * changed after that first load.
 */
using Base;
using Base.Controls;
using Allabex.MCUB.Models;
using Allabex.MCUB.Models.Houser;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Allabex.MCUB.Models
{
    public class Menu
    {
        private List<MenuItem> _list;
        private List<MenuItem> _favorites;
        /// <summary>
        /// Cached result of GetMenuMainItem. It stays null when the configured id matches no item,
        /// so each call then repeats the lookup.
        /// </summary>
        private MenuItem mainMenuItem;

        /// <summary>
        /// Содержит самые общие данные для меню: все поля всех записей
        /// </summary>
        public List<MenuItem> MenuList
        {
            get
            {
                if (_list != null)
                    return _list;

                List<MenuItem> list = new List<MenuItem>();
                // Rows come ordered by parent and then orders; GetMenuTree keeps this order, so
                // siblings appear in display order.
                DataSet ds = SqlCommon.ExecuteDataSet("SELECT * FROM mcub_menu ORDER BY [parent],[orders]");
                // Only a result with no tables counts as missing; an empty table gives an empty
                // list, and that list is cached.
                if (ds.Tables.Count == 0)
                    throw new Exception("Главное меню не найдено!");

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    list.Add(new MenuItem(dr));
                }

                _list = list;
                return list;
            }
        }


        /// <summary>
        /// Возвращает дерево меню в виде набора &lt;ul&gt; с &lt;li&gt;, начиная с узла с заданным ID.
        /// </summary>
        public string GetMenuTree(int ID)
        {
            // Recursive. Each item whose Parent equals ID gets an li with a link, followed by the
            // markup for its children. Non-folder items also get an inner ul listing their
            // template's containers, each with the markup from GetModules. Example: with item 1 (a
            // folder whose parent is 0) and item 2 (a node whose parent is 1), GetMenuTree(0)
            // emits an li for 1 that holds a ul with an li for 2 and 2's containers.
            string result = "";
            foreach (MenuItem menuItem in MenuList)
            {
                if (menuItem.Parent == ID)
                {
                    result += "<li id='id" + menuItem.Id + "' class='type" + (menuItem.IsFolder ? "Folder" : "Node") + "'>"
                            + "<a href='javascript:showMenuItem(" + menuItem.Id + ")'>" + System.Web.HttpUtility.HtmlEncode(menuItem.Title) + "</a>"
                            + GetMenuTree(menuItem.Id);

                    // Non-folder items read menuItem.Template here, so each of them needs one.
                    if (!menuItem.IsFolder)
                    {
                        result += "<ul>";
                        foreach (Container stemplate in menuItem.Template.Containers)
                        {
                            result += "<li id='id" + menuItem.Id + "_" + stemplate.Id + "' class='typeContainer'>"
                                    + "<a href='javascript:showContainers(" + menuItem.Id + "," + stemplate.Id + ")'>Контейнер№" + stemplate.Orders + "</a>"
                                    + stemplate.GetModules()
                                    + "</li>";
                        }
                        result += "</ul>";
                    }

                    result += "</li>";
                }
            }
            // The top level (ID 0) is returned without a wrapping ul. Deeper levels that have
            // children are wrapped, and childless nodes add nothing.
            if (result != "" && ID != 0)
                result = "<ul>" + result + "</ul>";
            return result;
        }


        /// <summary>
        /// Избранные пункты меню текущего пользователя
        /// </summary>
        public List<MenuItem> Favorites
        {
            get
            {
                if (_favorites != null)
                    return _favorites;

                List<MenuItem> list = new List<MenuItem>();
                // Favorite rows take the shape of menu rows with parent forced to 0, so favorites
                // form a flat list ordered by the favorites table rather than by the menu.
                DataSet ds = SqlCommon.ExecuteDataSet(
                    string.Format(@"SELECT mm.[id], mm.[title], mm.[orders], mm.[is_folder], 0 as [parent], mm.[img], mm.[template_id]
													FROM mcub_favorites mf
													LEFT JOIN mcub_menu mm ON mm.id=mf.menu_id
													WHERE mf.user_id={0}
													ORDER BY mf.[orders]", Vars.User.UID));
                if (ds.Tables.Count == 0)
                    throw new Exception("Ошибка получения избранного!");

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    list.Add(new MenuItem(dr));
                }

                _favorites = list;
                return list;
            }
        }


        /// <summary>
        /// Находит пункт меню по его ид в базе
        /// </summary>
        public MenuItem GetMenuById(int id)
        {
            // Linear scan of the cached list; a missing id returns null instead of throwing.
            var enMi = from mi in MenuList
                       where mi.Id == id
                       select mi;

            if (enMi.Count() == 0)
                return null;

            return enMi.First();
        }


        /// <summary>
        /// Возвращает ИД пункта меню, задаваемый параметром MainMenu
        /// </summary>
        public static int GetMenuMainItemId()
        {
            // Reads the MainMenu parameter with "0" as its default. A missing or zero value
            // throws, and a non-numeric value makes Convert.ToInt32 throw a FormatException.
            int mainMenuItemId = Convert.ToInt32(Base.GetParam("MainMenu", "0"));
            if (mainMenuItemId == 0)
                throw new Exception("Не задано меню по умолчанию");

            return mainMenuItemId;
        }


        /// <summary>
        /// Возвращает MenuItem для пункта меню, задаваемого параметром MainMenu
        /// </summary>
        public MenuItem GetMenuMainItem()
        {
            if (mainMenuItem != null)
                return mainMenuItem;

            int id = GetMenuMainItemId();
            return mainMenuItem = GetMenuById(id);
        }


        /// <summary>
        /// Добавляет пункт меню в избранное по ID 
        /// </summary>
        public bool AddFavorite(int id)
        {
            // The id is checked only against the menu. Adding an id that is already a favorite
            // inserts another row. The new orders value is the highest in the whole mcub_favorites
            // table plus one (1 when the table is empty), not a per-user value.
            if (GetMenuById(id) != null)
            {
                SqlCommon.ExecuteDataSet(
                    string.Format(@"
					DECLARE @MaxOrder INT
					select @MaxOrder = MAX([Orders]) from mcub_favorites
					if(@MaxOrder is null) SET @MaxOrder=0
					INSERT INTO mcub_favorites([user_id],[menu_id],[orders])VALUES({0},{1},@MaxOrder+1)
				", Vars.User.UID, id));

                // Clears the favorites cache so the next Favorites read goes back to the database.
                _favorites = null;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Удаляет пункт меню из избранных по ID
        /// </summary>
        public bool DelFavorite(int id)
        {
            if (GetMenuById(id) != null)
            {
                // Removes every favorite row for this user and menu id, duplicates included.
                SqlCommon.ExecuteDataSet(
                    string.Format(@"
					DELETE FROM mcub_favorites WHERE [user_id]={0} AND [menu_id]={1}
				", Vars.User.UID, id));

                _favorites = null;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Устанавливает передаваемый пункт меню из избранных в качестве основного
        /// </summary>
        public bool PutToMain(int id)
        {
            // Stores the given id as the value of the mcub_modules rows that belong to the main
            // menu item. It returns true once the update runs, even when no row matched.
            if (GetMenuById(id) != null)
            {
                var itemMain = GetMenuMainItem();
                SqlCommon.ExecuteDataSet(
                    string.Format(@"
					UPDATE [mcub_modules] SET value='{1}' WHERE menu_id={0}
				", (object)itemMain.Id, (object)id));
                return true;
            }
            return false;
        }
    }

}
