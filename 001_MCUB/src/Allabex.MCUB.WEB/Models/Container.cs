/*
 * Page container model: a row of mcub_container plus the modules placed in it for one menu item.
 * Modules load lazily on first access from mcub_modules. They are filtered by the owning menu item
 * and this container, ordered by the orders column, and each module gets back-references to both.
 * GetModules renders the modules, with each module's elements, as nested HTML list markup.
 */
namespace Allabex.MCUB.Models
{
	using System.Collections.Generic;
	using System.Data;

	/// <summary>
	/// Контейнер для отображения модулей
	/// </summary>
	public class Container
	{
		List<Module> _modules;

		/// <summary>
		/// идентификатор контейнера;
		/// </summary>
		public int Id { get; set; }
		
		/// <summary>
		/// Ширина контейнера
		/// </summary>
		public int Width { get; set; }

		/// <summary>
		/// Номер по-порядку
		/// </summary>
		public int Orders { get; set; }

		/// <summary>
		/// Список модулей для контейнера
		/// </summary>
		public List<Module> Modules
		{
			get
			{
				// The query reads MenuItem.Id, so MenuItem must be set before the first read.
				// Later reads reuse the cached list until the setter replaces it.
				if (_modules == null)
				{
					_modules = new List<Module>();
					DataSet ds = SqlCommon.ExecuteDataSet(string.Format(@"
						SELECT *
						FROM mcub_modules
						WHERE menu_id={0} AND container_id={1}
						ORDER BY orders
					", MenuItem.Id, Id));
					foreach (DataRow dr in ds.Tables[0].Rows)
					{
						Module module = new Module() { Id = (int)dr["id"], Height = (int)dr["height"]};
						module.MenuItem = this.MenuItem;
						module.Container = this;
						module.Title = dr["title"].ToString();
						_modules.Add(module);
					}
				}
				return _modules;
			}
			set { _modules = value; }
		}

		/// <summary>
		/// Пункт меню в этом контейнере
		/// </summary>
		public MenuItem MenuItem { get; set; }

		public Container() { }
		public Container(DataRow dr)
		{
			Id = (int)dr["id"];
			Width = (int)dr["width"];
			Orders = (int)dr["orders"];
		}

		public static Container ById(int id)
		{
			DataSet ds = SqlCommon.ExecuteDataSet(string.Format("SELECT * FROM mcub_container WHERE id={0}", id));
			// Assumes the id exists; an empty result set throws on Rows[0].
			DataRow dr = ds.Tables[0].Rows[0];
			return new Container(dr);
		}

		public string GetModules() 
		{
			string modules = "";
			foreach (Module module in Modules)
			{
				modules += string.Format("<li id='id_mod{0}' class='typeModule'><a href='javascript:showModule({0})'>{1}</a>", module.Id, System.Web.HttpUtility.HtmlEncode(module.Title));
				modules += "<ul>";
				foreach (ModuleElement elem in module.Elements)
				{
					modules += string.Format("<li id='id_elem{0}' class='typeElement'><a href='javascript:showElement({0})'>{1}</a></li>", elem.Id, System.Web.HttpUtility.HtmlEncode(elem.Title));
				}
				modules += "</ul>";
				modules += "</li>";
			}
			// With no modules, an empty string is returned instead of an empty list element.
			if (modules != "")
			{
				modules = "<ul>" + modules + "</ul>";
			}
			return modules;
		}
	}
}
