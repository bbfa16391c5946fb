/*
 * Builds the subject list for a feedback form from the captions of ribbon items on the
 * "bim-helper" tab, then shows the feedback window modally with that list and the Revit user name.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.UI.Features.Feedback.Windows;
using System.Collections.Generic;
using System.Linq;

namespace prileren.Revit.Commands;

[Transaction(TransactionMode.Manual)]
public class FeedbackCommand : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        var modulesList = new List<string>();
        
        // Ищем все кнопки в панели bim-helper
        try
        {
            var panels = commandData.Application.GetRibbonPanels("bim-helper");
            
            foreach (var panel in panels)
            {
                var items = panel.GetItems();
                
                foreach (var item in items)
                {
                    // Items with no caption are skipped; a two-line caption such as
                    // "Copy\r\nFilters" becomes "Copy Filters", because "\n" turns into a space
                    // before "\r" is removed.
                    if (!string.IsNullOrEmpty(item.ItemText))
                    {
                        // Очищаем от переносов строк, если они есть
                        var cleanName = item.ItemText.Replace("\n", " ").Replace("\r", "");
                        modulesList.Add(cleanName);
                    }
                }
            }
        }
        catch (System.Exception)
        {
        }
        
        // This entry is added after the scan, so the list is never empty, even when the panel
        // lookup throws and nothing was collected.
        modulesList.Add("Общие вопросы / Другое");
        
        string userName = commandData.Application.Application.Username;
        
        var window = new FeedbackWindow(modulesList.Distinct().ToList(), userName);
        window.ShowDialog();
        
        return Result.Succeeded;
    }
}
