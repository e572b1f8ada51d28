/*
 * Serves the JSON endpoints that a browser calls over AJAX: chart series, editing of a three-level
 * tree (menu items, modules and module elements), HTML editor fragments for each node kind, saving
 * of edits and parameters, favorites, account statements, document signing and the working period.
 * Most tree actions build T-SQL text with string.Format, run it through SqlCommon, and pass
 * numeric input through SqlNumber and text through SqlText first. Siblings are kept in order by an
 * [orders] column: creation appends at max+1, and a move either shifts later siblings up by one or
 * appends at the end. Several actions read with one call and then write with another, so the order
 * of those calls decides what is checked and what is returned.
 */
using System;
using System.Collections.Generic;
using Allabex.WCF.Common;
using System.Data;
using System.Web.Mvc;
using Allabex.MCUB.Models;
using System.Xml.Xsl;

namespace Allabex.MCUB.Controllers
{
	/// <summary>
	/// Every action returns Json with JsonRequestBehavior.AllowGet, so each one also answers plain
	/// GET requests.
	/// </summary>
	public class AjaxController : BaseController
	{
		/// <summary>
		/// Turns request text into a numeric SQL literal by parsing it as a decimal under
		/// NumberStyles.Number and the invariant culture, then printing it back in that culture.
		/// For example, "1,000" becomes "1000" and " 42 " becomes "42". Null, empty or non-numeric
		/// text yields the bare word null, which is spliced into the query as the SQL null literal.
		/// </summary>
		private static string SqlNumber(string value)
		{
			decimal number;
			return decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out number)
				? number.ToString(System.Globalization.CultureInfo.InvariantCulture)
				: "null";
		}

		/// <summary>
		/// Doubles every apostrophe so the value can sit inside a '...' T-SQL literal, for example
		/// O'Neil becomes O''Neil. A null input returns null, and string.Format prints that as
		/// nothing, so the query gets ''.
		/// </summary>
		private static string SqlText(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}
			
		#region Diagram
		
		/// <summary>
		/// DiagramCP is loaded as a bar chart for the current time in Base.Time, and the incoming
		/// int is cast straight to DiagramCPPeriods.
		/// </summary>
		public ActionResult DiagramData(string Code, int Period)
		{			
			var diag = new Models.DiagramCP();
			diag.Load(Code, Base.Time.Current, (DiagramCPPeriods)Period, DiagramCPTypes.Bar);
			
			// Splits the date-to-value dictionary into two parallel lists, filled in key
			// enumeration order, so cats[i] labels data[i]; dates are printed as dd.MM.yyyy.
			var cats = new List<string>();
			var data = new List<decimal>();
			foreach (var date in diag.Data.Keys){
				cats.Add(date.ToString("dd.MM.yyyy"));
				data.Add(diag.Data[date]);
			}
			var res = new { cats, data };					
			return Json(res, JsonRequestBehavior.AllowGet);
		}
		
		#endregion

		#region MenuItemManipulate
		public ActionResult GetMenuList()
		{
            var m = new Models.Menu();
			return Json(m.MenuList, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Returns 0 when the item was deleted, -1 when it is a folder that still has children, and
		/// -2 when modules still refer to it; in both refusal cases nothing is deleted.
		/// </summary>
		public ActionResult DeleteMenuItem(string nodeId)
		{
			int result = 0;
			// A non-folder reports a count of 0. Any other item, including one whose row is
			// missing and whose @folder therefore stays null, goes to the else branch and counts
			// rows whose parent is this id.
			int count = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format(@"declare @folder bit
																declare @count int
																select @folder=is_folder from mcub_menu where id={0}
																if(@folder=0)
																begin
																	set @count=0
																end
																else
																begin
																	select @count=count(id) from mcub_menu where parent={0}
																end
																select @count",SqlNumber(nodeId))));
			if (count > 0) result = -1;
			else
			{
				// Runs only after the child check passes, so a folder with both children and
				// modules reports -1, not -2.
				int containerCount = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format("select count(id) from mcub_modules where menu_id={0}", SqlNumber(nodeId))));
				if (containerCount > 0) result = -2;
				else
				{
					SqlCommon.ExecuteNonQuery(string.Format("delete from mcub_menu where [id]={0}", SqlNumber(nodeId)));
				}
			}
			return Json(result, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Returns false and leaves the row in place while any element still has this module_id; it
		/// returns true once the delete statement has run.
		/// </summary>
		public ActionResult DeleteModule(string nodeId)
		{
			bool isSuccess = true;
			
			int elementCount = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format("select count(id) from mcub_module_elements where module_id={0}", SqlNumber(nodeId))));
			
			if (elementCount > 0) isSuccess = false;
			else
			{
				SqlCommon.ExecuteNonQuery(string.Format("delete from mcub_modules where [id]={0}", SqlNumber(nodeId)));
			}

			return Json(isSuccess, JsonRequestBehavior.AllowGet);
		}
		public ActionResult DeleteElement(string nodeId)
		{
			// Deletes with no check and always answers true, even when no row matched.
			SqlCommon.ExecuteNonQuery(string.Format("delete from mcub_module_elements where [id]={0}", SqlNumber(nodeId)));
			return Json(true, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Appends a new root folder (parent 0, is_folder 1, template_id 1) at max(orders)+1 among
		/// the root items; with no root items, isnull turns the max into 0, so the first one gets
		/// 1.
		/// </summary>
		public ActionResult CreateMenuItem(string nodeName)
		{
			// The new id is found by matching title, flags and the computed order rather than by
			// reading an identity value, and it is returned as the scalar's string.
			string result = SqlCommon.ExecuteScalar(string.Format(@"declare @orders int
																select @orders=max([orders]) from mcub_menu where parent=0 
																set @orders=isnull(@orders,0)
																set @orders=@orders+1
																insert into mcub_menu([title],[is_folder],[parent],[orders],[template_id]) values('{0}',1,0,@orders,1)
																select id from mcub_menu where [title]='{0}' and [is_folder]=1 and [parent]=0 and [orders]=@orders", SqlText(nodeName)));
			return Json(result, JsonRequestBehavior.AllowGet);
		}

        /// <summary>
        /// Works like CreateMenuItem, but the order is counted inside one module and the new
        /// element gets the HTML type, zero height and width, and an empty value.
        /// </summary>
        public ActionResult CreateElement(string elemName,int moduleID)
        {
            string result = SqlCommon.ExecuteScalar(string.Format(@"declare @orders int
																select @orders=max([orders]) from mcub_module_elements where module_id={1} 
																set @orders=isnull(@orders,0)
																set @orders=@orders+1
																insert into mcub_module_elements([title],[type],[module_id],[orders],[height],[width],[value]) values('{0}',{2},{1},@orders,0,0,'')
																select id from mcub_module_elements where [title]='{0}' and [type]={2} and [module_id]={1} and [orders]=@orders", SqlText(elemName), moduleID, (int)ModuleElementsTypes.HTML));
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetModuleIdByElemId(int elemID)
        {
            // elemID is an int, so it goes into the query directly without SqlNumber.
            int result = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format("select module_id from mcub_module_elements where id={0}", elemID)));
            return Json(result, JsonRequestBehavior.AllowGet);
        }

		/// <summary>
		/// Order numbers are counted per pair of menu_id and container_id, so the same module title
		/// can be created in another container with its own sequence.
		/// </summary>
		public ActionResult CreateModule(string moduleName, string contID,string menuID)
		{
			string query = @"declare @orders int";
			query+=string.Format(@"
								select @orders=max([orders]) from mcub_modules where menu_id={1} and container_id={2}
								set @orders=isnull(@orders,0)
								set @orders=@orders+1
								insert into mcub_modules([title],[height],[menu_id],[orders],[container_id]) values('{0}',0,{1},@orders,{2})
								select id from mcub_modules where [title]='{0}' and [menu_id]={1} and [container_id]={2} and [orders]=@orders", SqlText(moduleName), SqlNumber(menuID), SqlNumber(contID));
			string result = SqlCommon.ExecuteScalar(query);
			return Json(result, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Stores the result of a drag and drop in the tree. cssClass picks the node kind, and each
		/// kind strips a fixed-length prefix from the ids it receives. shiftedNodeID is the sibling
		/// the node was dropped before, or "-1" for the end of the list. Each block that matches
		/// writes the new parent and order, and the method returns false only when no kind matched.
		/// </summary>
		public ActionResult ModifyMenuAfterMoveNode(string menuID,string oldParent,string newParent,int position,string shiftedNodeID,string cssClass)
		{
			bool isSuccess = false;
			int newPosition = position;
			// Menu ids lose their first two characters, so "ab123" becomes "123". Ids of two
			// characters or fewer are kept, so "-1" reaches the check below unchanged.
			if (cssClass.Contains("typeFolder") || cssClass.Contains("typeNode"))
			{
				menuID = menuID.Length>2?menuID.Substring(2):menuID;
				oldParent = oldParent.Length > 2 ? oldParent.Substring(2) : oldParent;
				newParent = newParent.Length > 2 ? newParent.Substring(2) : newParent;
				shiftedNodeID = shiftedNodeID.Length>2?shiftedNodeID.Substring(2):shiftedNodeID;

				if (shiftedNodeID != "-1")
				{ //если сдвиг произошел перед элементом
					// Before an existing sibling: reads that sibling's order, adds one to every
					// sibling in the new parent at that order or above, and gives the freed order
					// to the moved node. Example: siblings at 1,2,3 and a drop before the one at 2
					// gives 1,3,4, and the node takes 2.
					newPosition = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format(@"declare @orders int 
									select @orders=[orders] from mcub_menu where [id]={0}
								update mcub_menu set [orders] = [orders] + 1 where parent={1} and [orders]>=@orders
									select @orders", SqlNumber(shiftedNodeID), SqlNumber(newParent))));
				}
				else
				{ //если сдвиг произошел в конец
					// At the end: max(orders)+1 under the new parent; an empty parent gives 0+1 =
					// 1.
					newPosition = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format(@"
									declare @orders int
									select @orders=max([orders]) from mcub_menu where parent={0}
									select isnull(@orders,0)", SqlNumber(newParent))))+1;
				}
				// Written last, so if the moved node was already among the siblings that were
				// shifted, the extra increment is overwritten here.
				SqlCommon.ExecuteNonQuery(string.Format("update mcub_menu set [parent]={0},[orders]={1} where [id]={2}", SqlNumber(newParent), newPosition, SqlNumber(menuID)));
				isSuccess = true;
			}
			if (cssClass.Contains("typeElement"))
			{
				// Element ids and sibling ids lose seven characters and the parent module id loses
				// six. A "-1" is shorter than either prefix, so it stays "-1".
				string elemId = menuID.Length > 7 ? menuID.Substring(7) : menuID;
				string newId = newParent.Length > 6 ? newParent.Substring(6) : newParent;
				string posId = shiftedNodeID.Length > 7 ? shiftedNodeID.Substring(7) : shiftedNodeID;

				if (posId != "-1")
				{ //если сдвиг произошел перед элементом
					newPosition = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format(@"declare @orders int
									select @orders=[orders] from mcub_module_elements where [id]={0}
								update mcub_module_elements set [orders] = [orders] + 1 where module_id={1} and [orders]>=@orders
									select @orders", SqlNumber(posId), SqlNumber(newId))));
				}
				else
				{ //если сдвиг произошел в конец
					newPosition = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format(@"
									declare @orders int
									select @orders=max([orders]) from mcub_module_elements where module_id={0}
									select isnull(@orders,0)", SqlNumber(newId)))) + 1;
				}

				SqlCommon.ExecuteNonQuery(string.Format("update mcub_module_elements set [module_id]={0},[orders]={1} where [id]={2}", SqlNumber(newId), newPosition, SqlNumber(elemId)));
				isSuccess = true;
			}
			if (cssClass.Contains("typeModule"))
			{ 
				// For modules, newParent carries both ids: the text from index 2 up to the first
				// underscore is the menu id, and the text after it is the container id, so "ab7_3"
				// gives menu 7 and container 3. Without an underscore, both take the whole string.
				string moduleId = menuID.Length>6?menuID.Substring(6):menuID;
				int idxNewOne = newParent.IndexOf("_");
				string newContId = idxNewOne > -1 ? newParent.Substring(idxNewOne + 1) : newParent;
				string newMenuId = idxNewOne > -1 ? newParent.Substring(2, idxNewOne - 2) : newParent;
				string posId = shiftedNodeID.Length > 6 ? shiftedNodeID.Substring(6) : shiftedNodeID;
				if (posId != "-1")
				{ //если сдвиг произошел перед элементом
					// Same shift-or-append rule as for menu items, but siblings are the modules
					// sharing both menu_id and container_id.
					newPosition = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format(@"declare @orders int 
									select @orders=[orders] from mcub_modules where [id]={0}
								update mcub_modules set [orders] = [orders] + 1 where menu_id={1} and container_id={2} and [orders]>=@orders
									select @orders", SqlNumber(posId), SqlNumber(newMenuId), SqlNumber(newContId))));
				}
				else
				{ //если сдвиг произошел в конец
					newPosition = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format(@"declare @orders int select @orders=max([orders]) from mcub_modules where menu_id={0} and container_id={1} select isnull(@orders,0)", SqlNumber(newMenuId), SqlNumber(newContId)))) + 1;
				}
				SqlCommon.ExecuteNonQuery(string.Format("update mcub_modules set [menu_id]={0},[container_id]={1},[orders]={2} where [id]={3}", SqlNumber(newMenuId), SqlNumber(newContId), newPosition, SqlNumber(moduleId)));
				isSuccess = true;
			}
			return Json(isSuccess, JsonRequestBehavior.AllowGet);
		}
		#endregion

		#region Info
		
		/// <summary>
		/// Returns an HTML editing form as a JSON string. The title and icon are HTML-encoded, and
		/// the template list marks the option whose key equals the item's template id as selected.
		/// The hidden fields idControl and idMenu both carry the menu id, and idType is "Menu". The
		/// save button calls the client-side SaveMenuItem.
		/// </summary>
		public ActionResult GetMenuByID(int menuId)
		{
			var menuItem = MenuItem.ById(menuId);			
			string result=string.Format(@"<table style='width:100%;height:100%;'>
								<tr>
									<td style='width:25%'>
										Наименование
									</td>
									<td style='width:75%'>
										<input type='text' id='nameControl' value='{0}' style='width:95%'/>
									</td>
								</tr>
								<tr>
									<td>
										<label for='typeControl'>Каталог</label>
									</td>
									<td align='left'>
										<input type='checkbox' id='typeControl' {1}/>
									</td>
								</tr>
								<tr>
									<td>
										Иконка
									</td>
									<td>
										<input type='text' id='iconControl' value='{2}' style='width:95%'/>
									</td>
								</tr>
								<tr>
									<td>
										Шаблон
									</td>
									<td>
										<select size='1' id='templateControl' style='width:95%'>
											<option disabled>Выберите шаблон</option>", Server.HtmlEncode(menuItem.Title), menuItem.IsFolder? "checked='checked'" : "", Server.HtmlEncode(menuItem.Img));
			var listTemplates = new TemplateList();
			foreach (var key in listTemplates.ListTemplates.Keys)
			{
				result += string.Format("<option {0} value='{1}'>{2}</option>", menuItem.Template.Id == key ? "selected" : "", key,listTemplates.ListTemplates[key]);
			}
			result+=string.Format(@"</select>
									</td>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idControl' value='{0}'/>
									</td>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idMenu' value='{1}'/>
									</td>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idType' value='{2}'/>
									</td>
								</tr>
							</table>
										<input type='button' id='buttonSave' value='Сохранить' onclick='SaveMenuItem();'/>
										", menuItem.Id, menuItem.Id, "Menu");

			return Json(result, JsonRequestBehavior.AllowGet);

		}

		/// <summary>
		/// The name box is disabled and shows the container's Orders value after the fixed label;
		/// hidden fields carry the container id, the menu id and the type "Container".
		/// </summary>
		public ActionResult GetContainerByID(int menuID, int containerID)
		{						
			var cont = Container.ById(containerID);
			
			string result = string.Format(@"<table style='width:100%;height:100%;'>
								<tr>
									<td style='width:25%'>
										Наименование
									</td>
									<td style='width:75%'>
										<input type='text' disabled id='nameControl' value='Контейнер№{0}' style='width:95%'/>
									</td>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idControl' value='{1}'/>
									</td>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idMenu' value='{2}'/>
									</td>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idType' value='{3}'/>
									</td>
								</tr>
							</table>", cont.Orders,containerID, menuID, "Container");
			return Json(result, JsonRequestBehavior.AllowGet);

		}

		/// <summary>
		/// idMenu is always written as 0 for modules; the height is written unencoded because it
		/// comes from the model's numeric property.
		/// </summary>
		public ActionResult GetModuleByID(int moduleId)
		{
			var m = Module.ById(moduleId);
			string result = string.Format(@"<table style='width:100%;height:100%;'>
								<tr>
									<td style='width:25%'>
										Наименование
									</td>
									<td style='width:75%'>
										<input type='text' id='nameControl' value='{0}' style='width:95%'/>
									</td>
								</tr>
								<tr>
									<td>
										Высота
									</td>
									<td>
										<input type='text' id='heightControl' value='{1}' style='width:95%'/>
									</td>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idControl' value='{2}'/>
									</td>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idMenu' value='{3}'/>
									</td>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idType' value='{4}'/>
									</td>
								</tr>
							</table>
										<input type='button' id='buttonSave' value='Сохранить' onclick='SaveModule();'/>
										",Server.HtmlEncode(m.Title), m.Height, m.Id, 0, "Module");
			return Json(result, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// The type list holds one option per ModuleElement.Types value, with the enum's int as the
		/// value and its name as the text. Server, database and value are HTML-encoded before they
		/// go into the inputs and the textarea.
		/// </summary>
		public ActionResult GetElementByID(int elementId)
		{
			var element = ModuleElement.ById(elementId);
			string result = string.Format(@"<table style='width:100%;height:100%;'>
								<tr>
									<td style='width:25%'>
										Наименование
									</td>
									<td style='width:75%'>
										<input type='text' id='nameControl' value='{0}' style='width:95%'/>
									</td>
								</tr>
								<tr>
									<td>
										Высота
									</td>
									<td>
										<input type='text' id='heightControl' value='{1}' style='width:95%'/>
									</td>
								</tr>
								<tr>
									<td>
										Ширина
									</td>
									<td>
										<input type='text' id='widthControl' value='{2}' style='width:95%'/>
									</td>
								</tr>
								<tr>
									<td>
										Тип элемента
									</td>
									<td>
										<select size='1' id='typeControl' style='width:95%'>
											<option disabled>Выберите тип</option>", Server.HtmlEncode(element.Title), element.Height, element.Width);
            foreach (var t in ModuleElement.Types )
            {
                result += string.Format("<option {0} value='{1}'>{2}</option>", element.Type == t ? "selected" : "", (int)t, t);
            }
            result += string.Format(@"</select>
									</td>
								<tr>
									<td style='width:25%'>
										Сервер
									</td>
									<td style='width:75%'>
										<input type='text' id='servControl' value='{0}' style='width:95%'/>
									</td>
								</tr>
								<tr>
									<td>
										База
									</td>
									<td>
										<input type='text' id='dbControl' value='{1}' style='width:95%'/>
									</td>
								</tr>
								<tr>
									<td>
										Значение
									</td>
									<td nowrap='nowrap'><nobr>
										<TEXTAREA id='valueControl' ROWS='5' style='width:95%'>{2}</TEXTAREA>
										<input type='button' value='...' onclick='admin_me_value_change()' /></nobr>
									</td>
								</tr>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idControl' value='{3}'/>
									</td>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idMenu' value='{4}'/>
									</td>
								</tr>
								<tr>
									<td colspan='2'>
										<input type='hidden' id='idType' value='{5}'/>
									</td>
								</tr>
							</table>
	<div id='dialog_select' style='padding: 0px'>
	<table id='flex11' style='display:none'></table>
	</div>
										<input type='button' id='buttonSave' value='Сохранить' onclick='SaveElement();'/>
										", Server.HtmlEncode(element.Server),Server.HtmlEncode(element.Database),Server.HtmlEncode(element.Value), element.Id, 0, "Element");
			return Json(result, JsonRequestBehavior.AllowGet);

		}
		#endregion
		
		#region SaveOnModify

		/// <summary>
		/// Reads the old folder flag, title and template before the update batch runs, because the
		/// response reports the state before the save.
		/// </summary>
		public ActionResult SaveMenuItem(string id,string name, bool isFolder, string ico,int templID)
		{
			string isFolderBefore = SqlCommon.ExecuteScalar(string.Format("select is_folder from mcub_menu where id={0}", SqlNumber(id)));
			string title = SqlCommon.ExecuteScalar(string.Format("select title from mcub_menu where id={0}", SqlNumber(id)));
			int before_TemplID = Convert.ToInt32(SqlCommon.ExecuteScalar(string.Format("select template_id from mcub_menu where id={0}", SqlNumber(id))));

			// When the menu changes template, its modules are moved between containers by
			// position. @old numbers the current template's containers 1..n in container order,
			// and @new does the same for the new template. A module in old container k goes to new
			// container k, or to new container 1 when the new template has fewer. Example: old
			// A,B,C and new D,E send A to D, B to E and C to D. The menu row is updated last, so
			// the joins still see the old template_id. With the template unchanged, each module
			// maps back to its own container.
			SqlCommon.ExecuteNonQuery(string.Format(
@"declare @old table (ord int identity(1,1), menuId int, containerId int, templateId int)
declare @new table (ord int identity(1,1), menuId int, containerId int, templateId int)
declare @menuId int, @newTemplId int
set @menuId = {4}
set @newTemplId = {3}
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

update mcub_menu set title='{0}', is_folder={1},img='{2}',template_id={3} where id={4}", SqlText(name), (isFolder ? 1 : 0), SqlText(ico), templID,SqlNumber(id)));
			// op and np are "Folder" or "Node" before and after the save. isFolderTypeEq is true
			// only when both the template and the folder flag are unchanged; it compares the
			// stored flag's text with bool.ToString, which gives "True" or "False".
			var response = new
			{			
				op = (isFolderBefore.ToLower()=="true"?"Folder":"Node"),
				np = (isFolder ? "Folder" : "Node"),
				old_title = title,
				isFolderTypeEq = before_TemplID == templID && isFolderBefore == isFolder.ToString()
			};
			return Json(response, JsonRequestBehavior.AllowGet);
		}

		public ActionResult SaveModule(string id, string name, string height)
		{
			// The title is read before the update so the old one can be returned to the caller.
			string oldtitle = SqlCommon.ExecuteScalar(string.Format("select title from mcub_modules where id={0}", SqlNumber(id)));
			SqlCommon.ExecuteNonQuery(string.Format("update mcub_modules set title='{0}', height={1} where id={2}", SqlText(name),SqlNumber(height),SqlNumber(id)));
			return Json(oldtitle, JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Switches off ASP.NET request validation for this action so that the value field may
		/// carry markup, which would otherwise be rejected before the action runs.
		/// </summary>
		[ValidateInput(false)]
		public ActionResult SaveElement(string id, string name, string type, string height, string width, string serv, string db, string value)
		{
			string oldtitle = SqlCommon.ExecuteScalar(string.Format("select title from mcub_module_elements where id={0}", SqlNumber(id)));
			// The update binds server and db to the serv and db parameters, and type, height and
			// width go through SqlNumber, so non-numeric text is stored as SQL null.
			SqlCommon.ExecuteNonQuery(string.Format("update mcub_module_elements set title='{0}', type={1}, height={2}, width={3}, server='{4}', db='{5}', value='{6}' where id={7}", SqlText(name), SqlNumber(type),SqlNumber(height),SqlNumber(width),SqlText(serv),SqlText(db),SqlText(value),SqlNumber(id)));
			return Json(oldtitle, JsonRequestBehavior.AllowGet);
		}

		public ActionResult SaveParams(int cpType, int mainMenu, int twitter)
		{
			// ControlPanelType and MainMenu are only updated, so if their rows are missing nothing
			// is written. TwitterDisable below is inserted when absent and updated otherwise.
			SqlCommon.ExecuteNonQuery(string.Format("update mcub_parameters set [value]='{0}' where [key]='ControlPanelType'", cpType));
			SqlCommon.ExecuteNonQuery(string.Format("update mcub_parameters set [value]='{0}' where [key]='MainMenu'", mainMenu));

			// The count comes back as text and is compared with "0" as a string.
			string res = SqlCommon.GetScalar("select count(*) from mcub_parameters where [key]='TwitterDisable'");
			if (res == "0")
			{
				SqlCommon.ExecuteNonQuery(string.Format(
					"insert into mcub_parameters([value],[key]) values('{0}','TwitterDisable')",
					twitter));
			}
			else
			{
				SqlCommon.ExecuteNonQuery(string.Format(
					"update mcub_parameters set [value]='{0}' where [key]='TwitterDisable'",
					twitter));
			}


			return Json(true, JsonRequestBehavior.AllowGet);
		}
		#endregion

		#region Docs

		///<summary>Получает список источников, в которые пишутся документы</summary>
		///<param name="MenuId">Идентификатор корневого меню</param>
		///<param name="DocId">Идентификатор документа, до которого надо срезать список</param>
		/// <returns>Json ответ, обновление списка источников для элемента меню</returns>
		public ActionResult GetDocSources(int MenuId, int DocId)
		{
			//найти меню среди меню пользователя
			var element = ModuleElement.ById(MenuId);
			// The id is looked up as a module element, and a missing one stops the request with an
			// ArgumentException.
			if (element == null) throw new ArgumentException("Меню с таким ID не существует", "MenuId");

			// DocSources is built for the same id; GetList receives DocId, the document at which
			// the list is cut.
			var sources = new DocSources(MenuId); 
			return Json(sources.GetList(DocId), JsonRequestBehavior.AllowGet);
		}

		#endregion

		#region Favorites

		///<summary> Возвращает список избранных документов</summary>
        ///<returns> Json ответ, обновление списка избранных документов</returns>
        public ActionResult GetFavorites()
        {
            // A new Menu model is created for each request, and its Favorites list is the
            // response.
            var m = new Models.Menu();
            return Json(m.Favorites, JsonRequestBehavior.AllowGet);
        }

        ///<summary> Добавление документа в избранные</summary>
        ///<param name="id">Просмотренный документ которого необходимо добавить в избранные</param>
        ///<returns> Json ответ, обновление списка избранных документов</returns>
        public ActionResult AddFavorite(int id)
        {
            var m = new Models.Menu();
            // The list is read from the same Menu instance after the change, so the response
            // already contains the added document.
            m.AddFavorite(id);
            return Json(m.Favorites, JsonRequestBehavior.AllowGet);
        }
        public ActionResult DelFavorite(int id)
        {
            var m = new Models.Menu();
            // As in AddFavorite, the returned list is read after the removal on the same instance.
            m.DelFavorite(id);

            return Json(m.Favorites, JsonRequestBehavior.AllowGet);
        }

		///<summary> На главную</summary>
        ///<param name="id">Идентификатор меню, которое выводится первым</param>
        ///<returns> Json ответ, обновление данных на экране пользователя</returns>
        public ActionResult PutToMain(int id)
        {
            var m = new Models.Menu();
            // Answers true whenever PutToMain returns without throwing.
            m.PutToMain(id);

            return Json(true, JsonRequestBehavior.AllowGet);
        }
		#endregion

		#region AccState

		/// <summary>Выписка по счету, получаем HTML</summary>
		/// <param name="id">Идентификатор</param>
		/// <param name="sdate">Дата Sdate for period</param>
		/// <param name="account">Счет</param>
		/// <param name="corr">Корреспондирующий счет</param>
		public ActionResult GetAccStateHtml(int id, string sdate, long account, long corr)
		{
			var rep = new AccState();
			// GetData takes its arguments as id, account, corr, sdate, which is not the order of
			// this action's parameters.
			string data = rep.GetData(id, account, corr, sdate);

			return Json(new { Data = data }, JsonRequestBehavior.AllowGet);
		}

		#endregion

		#region Docs sign
		/// <summary>Получение данных для составления ЭЦП</summary>
		/// <param name="links">номера документов для выборки данных</param>
		/// <param name="meid">Идентификатор элемента меню, в котором лежат ддокументы</param>
		/// <returns>Данные, необходимые для составления ЭЦП</returns>
		/// <exception cref="System.ArgumentException">Такого Id не существует</exception>
		/// <exception cref="System.ArgumentException">Тип не соответствует ожидаемому</exception>
		public ActionResult SignGetTexts(string links, int meid)
		{
			// Both checks must pass before anything is read: the element must exist and must be of
			// the DocumentList type, or an ArgumentException stops the request.
			var item = ModuleElement.ById(meid);
			if (item == null)
				throw new ArgumentException("Элемента меню с таким ID не существует", "meid");
			if (item.Type != ModuleElementsTypes.DocumentList)
				throw new ArgumentException("Тип элемента меню не соответсвует типу списка документов", "meid");

			// The element's Value, Server and Database together say where its documents are
			// stored.
			var dbid = item.Value;
			var srv = item.Server;
			var db = item.Database;

			// links is split on commas; an empty string still yields one empty entry.
			var linkList = links.Split(',');
			return Json(Document.GetTextToSigning(srv, db, dbid, linkList), JsonRequestBehavior.AllowGet);
		}

		/// <summary>Сохранение ЭЦП документов</summary>
		/// <param name="links">номера документов для выборки данных</param>
		/// <param name="signs">ЭЦП документов</param>
		/// <param name="meid">Идентификатор элемента меню, в котором лежат ддокументы</param>
		/// <returns>Сообщение об ошибке</returns>
		/// <exception cref="System.ArgumentException">Такого Id не существует</exception>
		/// <exception cref="System.ArgumentException">Тип не соответствует ожидаемому</exception>
		public ActionResult SignSetSigns(string links, string signs, int meid)
		{
			// Uses the same existence and type checks as SignGetTexts, with the same exceptions.
			var item = ModuleElement.ById(meid);
			if (item == null)
				throw new ArgumentException("Элемента меню с таким ID не существует", "meid");
			if (item.Type != ModuleElementsTypes.DocumentList)
				throw new ArgumentException("Тип элемента меню не соответсвует типу списка документов", "meid");

			var dbid = item.Value;
			var srv = item.Server;
			var db = item.Database;

			// Links and signatures are split on commas independently and passed in the order
			// received, so a comma inside a signature would break it into two entries.
			var linkList = links.Split(',');
			var signList = signs.Split(',');

			var answer = Document.SetSignature(srv, db,dbid, linkList, signList);

			// The message from SetSignature is returned as errmsg.
			var obj = new { errmsg = answer };
			return Json(obj, JsonRequestBehavior.AllowGet);
		}

		#endregion

		#region Time

		/// <summary>Устанавливает диапазон периода и текущую дату</summary>
		/// <param name="begin">Начало</param>
		/// <param name="end">Конец</param>
		/// <param name="current">Текущая дата</param>
		/// <returns>Успешно или нет</returns>
		/// <exception cref="System.ApplicationException">Дата вне заявленного диапазона</exception>
		public ActionResult SetPeriodAndDate(string begin, string end, string current)
		{
			// Each date must be exactly two-digit day, two-digit month and four-digit year
			// separated by dots; any other form makes ParseExact throw a FormatException before
			// anything is set.
			var BeginDate = DateTime.ParseExact(begin, "dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
			var EndDate = DateTime.ParseExact(end, "dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);
			var CurDate = DateTime.ParseExact(current, "dd.MM.yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo);

			// Base.Time.SetDates decides whether the three dates are accepted, and its bool is
			// returned as isSuccess.
			var isSuccess = Base.Time.SetDates(BeginDate, EndDate, CurDate);
			return Json(new { isSuccess }, JsonRequestBehavior.AllowGet);
		}

		#endregion

        /// <summary>
        /// Passes the field list and document code straight to the model and answers true once that
        /// call returns.
        /// </summary>
        public ActionResult SaveDocListProps(string fields, string docCode)
        {
            Models.Document.SaveDocListProps(fields, docCode);
            return Json(true, JsonRequestBehavior.AllowGet);
        }
		
		public ActionResult AddModuleToMain(int moduleId, int containerId)
		{
			// Success and Message both follow the bool returned by CopyToContainer.
			bool result = Models.Module.ById(moduleId).CopyToContainer(containerId);
			return Json(new { Success = result, Message = result ? "Успешно добавлено" : "Ошибка добавления" }, JsonRequestBehavior.AllowGet);
		}
		
		public ActionResult DeleteModuleFromMain(int moduleId)
		{
			// The module is removed from the menu's main item, found through GetMenuMainItem, and
			// its bool result becomes Success.
			var m = new Models.Menu();
            var mainM = m.GetMenuMainItem();
			bool result=mainM.DeleteModule(moduleId);
			return Json(new { Success = result, Message = result ? "Успешно удалено" : "Ошибка удаления" }, JsonRequestBehavior.AllowGet);
		}
		
	}
}
