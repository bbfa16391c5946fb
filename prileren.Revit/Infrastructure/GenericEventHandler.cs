using System;
using Autodesk.Revit.UI;

namespace prileren.Revit.Infrastructure;

/// <summary>
/// Универсальный обработчик внешнего события: окно задаёт Action, Revit выполняет его в своём контексте.
/// </summary>
public class GenericEventHandler : IExternalEventHandler
{
    public Action<UIApplication>? Action { get; set; }

    /// <summary>
    /// Revit calls this when the external event is raised. A null Action does nothing.
    /// </summary>
    public void Execute(UIApplication app)
    {
        try
        {
            Action?.Invoke(app);
        }
        catch (Exception ex)
        {
            // Exceptions are shown in a dialog instead of escaping to Revit.
            TaskDialog.Show("bim-helper: ошибка", ex.ToString());
        }
    }

    public string GetName() => "bim-helper Generic Event";
}
