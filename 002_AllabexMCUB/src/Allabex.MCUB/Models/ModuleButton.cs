/*
 * Builds the toolbar buttons for a module by walking its elements in order and adding one button
 * for each element whose type is handled; other element types add nothing, so the list can be
 * empty or hold several buttons.
 */
using System;
using System.Collections.Generic;

namespace Allabex.MCUB.Models
{
    /// <summary>
    /// Кнопка модуля, который может обрабатывать домашние модели
    /// </summary>
    public class ModuleButton
    {
        /// <summary>
        /// Картинка
        /// </summary>
        public string Image { get; set; }
        /// <summary>
        /// JS действие
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Возвращает кнопки для модуля главного меню
        /// </summary>
        public static List<ModuleButton> GetModuleButtons( Module module, bool isMainMenu = false )
        {
            var buttons = new List<ModuleButton>();

            // Each Action is a javascript: URL, and the module id is written straight into the
            // script text.
            foreach ( var e in module.Elements )
            {
                switch( e.Type )
                {
                    case ModuleElementsTypes.DocumentList:
                        //Кнопка подписания документов
                        buttons.Add( new ModuleButton { Image = "key.png", Action = "javascript:signSelectedDocuments()" } );
                        break;
                    case ModuleElementsTypes.ControlPanelData:
                        //Кнопка смены периода
                        buttons.Add( new ModuleButton { Image = "report_settings.png", Action = "javascript:showPeriodForm()" } );
                        break;
                    // HTML, report and link elements share one branch: on the main menu the button
                    // removes the module by passing the clicked element and module id to
                    // DeleteFromMain, elsewhere it calls AddToMain with the id.
                    case ModuleElementsTypes.HTML:
                    case ModuleElementsTypes.Report:
                    case ModuleElementsTypes.Link:
                        //Добавление элемента в главное меню
                        if ( isMainMenu )
                            buttons.Add( new ModuleButton { Image = "delete.png", Action = "javascript:DeleteFromMain(this," + e.ModuleId + ")" } );
                        else
                            buttons.Add( new ModuleButton { Image = "toHome.png", Action = "javascript:AddToMain(" + e.ModuleId + ")" } );
                        break;
                }
            }

            return buttons;
        }
    }
}
