<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<Allabex.MCUB.Models.ModuleElement>" %>
<%-- Показатель из значения элемента (indicator:КОД;color:#цвет) или первый показатель панели за последнюю неделю --%>
<% var indicators = (Allabex.MCUB.Models.Indicators)ViewData["indicators"];
   var sp = new Allabex.MCUB.StringParams(Model.Value);
   string code = sp.dict.ContainsKey("indicator") ? sp.dict["indicator"] : Allabex.MCUB.Core.ControlPanelRowsManager.GetFirstCode();
   ViewData["color"] = sp.dict.ContainsKey("color") ? sp.dict["color"] : null;
   var bars = indicators.Data.AsEnumerable().Reverse().Select(day => day.Value.Where(x => x.Key == code).Select(x => new KeyValuePair<string, decimal>(
       day.Key.ToString("dd.MM"), x.Value["Value"] is DBNull ? 0 : Convert.ToDecimal(x.Value["Value"])))).SelectMany(x => x).ToList(); %>
<!DOCTYPE html>
<html>
<head>
    <meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
    <title><%: Model.Title %></title>
</head>
<body>
    <h4><%: Allabex.MCUB.Core.ControlPanelRowsManager.GetNameByCode(code) %></h4>
    <% Html.RenderPartial("Bars", bars); %>
</body>
</html>
