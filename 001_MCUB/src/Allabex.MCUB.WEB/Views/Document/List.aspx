<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage<Allabex.MCUB.Models.DocumentList>" %>
<% Html.RenderPartial("DocTable", Model); %>
