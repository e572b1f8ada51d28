using System;
using System.Collections.Generic;
using BaseReportTypes = System.Collections.Generic.KeyValuePair<System.DateTime, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.Dictionary<string, object>>>>;

namespace Allabex.MCUB.Models
{
    public struct DiagramTable
    {
        public string TableName;
        public List<KeyValuePair<string, double>> TableData;
    }

    /// <summary>
    /// Every value except D7 equals its number of months (M6 = 6, M12 = 12); D7 is 0, so it needs
    /// separate handling wherever a value is used as a month count.
    /// </summary>
    public enum DiagramCPPeriods
    {
        D7 = 0,
        M1 = 1,
        M2 = 2,
        M3 = 3,
        M6 = 6,
        M12 = 12
    }

    public enum DiagramCPTypes
    {
        Bar = 0,
        Line = 1
    }

    public enum ModuleViewType
    {
        Block = 0,
        Simple = 1
    }

    /// <summary>
    /// Each member has an explicit number, so reordering members leaves the integer values
    /// unchanged.
    /// </summary>
    public enum ModuleElementsTypes
    {
        HTML = 0, // HTML-блок
        Report = 1, // Отчет
        LocalFile = 2, // локальный файл
        Link = 3, // Ссылка
        DocumentList = 4, // Список документов
        Delo = 5, // Дело
        AccState = 6, // Остатки по лицевым счетам
        ControlPanelDiagram = 7, // Диаграмма исполнения доходной части
        ControlPanelData = 8, // Данные по исполнению бюджета
        DWHDiagram = 9, // Диаграммы из ХранилищаДанных
        MenuList = 10, // Перечень пунков из каркаса
        BudgetTree = 11 // Дерево бюджета
    }
}
