/*
 * Builds the toolbar buttons for a module from the types of its elements: one button for each
 * element whose type has a mapping, in element order. Each button pairs an image file name with a
 * JavaScript action that the page runs when clicked.
 */
using Base;
using Allabex.MCUB.Core;
using Allabex.MCUB.Models;
using System.Collections.Generic;

namespace Allabex.MCUB.Models
{
    public class ModuleButton
    {
        public string Image { get; set; }
        public string Action { get; set; }

        /// <summary>
        /// Возвращает набор кнопок для модуля
        /// </summary>
        public static List<ModuleButton> GetModuleButtons(Module module, bool isMainMenu = false)
        {
            List<ModuleButton> buttons = new List<ModuleButton>();
            foreach (var mme in module.Elements)
            {
                // Document lists get a signing button and control-panel data gets a period button.
                // HTML, report and link elements get a remove-from-main button when shown on the
                // main menu and an add-to-main button otherwise, each carrying the module id.
                // Other types add nothing, so a module with two report elements yields two
                // buttons.
                switch (mme.Type)
                {
                    case ModuleElementsTypes.DocumentList:
                        buttons.Add(new ModuleButton() { Image = "key.png", Action = "javascript:signSelectedDocuments()" });
                        break;
                    case ModuleElementsTypes.ControlPanelData:
                        buttons.Add(new ModuleButton() { Image = "report_settings.png", Action = "javascript:showPeriodForm()" });
                        break;
                    case ModuleElementsTypes.HTML:
                    case ModuleElementsTypes.Report:
                    case ModuleElementsTypes.Link:
                        if (isMainMenu)
                        {
                            buttons.Add(new ModuleButton() { Image = "delete.png", Action = "javascript:DeleteFromMain(this," + mme.ModuleId + ")" });
                        }
                        else
                        {
                            buttons.Add(new ModuleButton() { Image = "toHome.png", Action = "javascript:AddToMain(" + mme.ModuleId + ")" });
                        }
                        break;
                }
            }

            return buttons;
        }

    }
}
