/*
 * Lists the kinds of element a module can hold; PageController publishes a file when a template's
 * first element is LocalFile.
 */
using Allabex.MCUB.Core;


namespace Allabex.MCUB.Models
{
    #region Типы элементов модуля
    /// <summary>
    /// Типы элементов модуля
    /// </summary>
    public enum ModuleElementsTypes {
        HTML,
        Report,        
        LocalFile,
        Link,
        DocumentList,
        Delo,
        AccState,
        ControlPanelDiagram,
        ControlPanelData,
        DWHDiagram
    }
    #endregion
}
