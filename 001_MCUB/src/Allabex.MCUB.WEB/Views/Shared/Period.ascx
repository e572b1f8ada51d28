<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl" %>
<%-- Период и текущая дата; их читает форма периода (showPeriodForm) --%>
<span id="period" data-begin="<%: Base.Time.Begin.ToString("dd.MM.yyyy") %>" data-end="<%: Base.Time.End.ToString("dd.MM.yyyy") %>"
    data-current="<%: Base.Time.Current.ToString("dd.MM.yyyy") %>">Период: <%: Base.Time.Begin.ToString("dd.MM.yyyy") %> — <%: Base.Time.End.ToString("dd.MM.yyyy") %>,
    текущая дата: <%: Base.Time.Current.ToString("dd.MM.yyyy") %></span>
