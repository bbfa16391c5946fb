/*
 * Builds the bim-helper ribbon tab with five panels and fills them with buttons. Each button names
 * its command by the full class name inside this assembly. Panels are looked up before being
 * created, so a repeated call reuses the existing ones. Icons are read from embedded resources,
 * and a missing or failing icon leaves a button without an image rather than stopping the ribbon
 * build.
 */
using System.Reflection;
using Autodesk.Revit.UI;
using prileren.Revit.Utils;

namespace prileren.Revit.Ribbon;

internal static partial class RibbonBuilder
{
    private const string TabName = "bim-helper";
    private const string PanelBim = "BIM";
    private const string PanelBrowser = "Диспетчер";
    private const string PanelTools = "Инструменты";
    private const string PanelFinishing = "Отделка";
    private const string PanelHelp = "Помощь";
    private const string ResourcePath = "prileren.Revit.Resources.Icons.";

    public static void CreateRibbon(UIControlledApplication app)
    {
        // Any exception, such as the one raised when the tab already exists, is ignored so that
        // panels can still be added to the existing tab.
        try { app.CreateRibbonTab(TabName); } catch { }

        var panelBim = GetOrCreatePanel(app, PanelBim);
        var panelBrowser = GetOrCreatePanel(app, PanelBrowser);
        var panelTools = GetOrCreatePanel(app, PanelTools);
        var panelFinishing = GetOrCreatePanel(app, PanelFinishing);
        var panelHelp = GetOrCreatePanel(app, PanelHelp);

        // Every PushButtonData receives this path so that Revit loads the command classes from
        // this DLL.
        string assemblyPath = Assembly.GetExecutingAssembly().Location;

        // BIM
        AddModelExportButton(panelBim, assemblyPath);
        AddModelCleanupButton(panelBim, assemblyPath);

        // Диспетчер
        AddSheetExportButton(panelBrowser, assemblyPath);
        AddBrowserToolsStack(panelBrowser, assemblyPath);

        // Инструменты
        AddFilterCopyButton(panelTools, assemblyPath);
        AddToolsStack(panelTools, assemblyPath);

        // Отделка
        AddFinishingButtons(panelFinishing, assemblyPath);

        // Помощь
        AddFeedbackButton(panelHelp, assemblyPath);
    }

    /// <summary>
    /// Matches panel names exactly within this tab, so an existing panel is reused instead of being
    /// created a second time.
    /// </summary>
    private static RibbonPanel GetOrCreatePanel(UIControlledApplication app, string panelName)
    {
        foreach (var panel in app.GetRibbonPanels(TabName))
            if (panel.Name == panelName) return panel;
        return app.CreateRibbonPanel(TabName, panelName);
    }

    // =====================================================================
    // Диспетчер: стек из 3 кнопок (листы, виды, перенумерация)
    // =====================================================================
    private static void AddBrowserToolsStack(RibbonPanel panel, string assemblyPath)
    {
        // The first argument is the button's internal name and must be unique; the class string
        // must match the command's full class name exactly.
        var btnCopySheets = new PushButtonData("CopySheets", "Копировать листы",
            assemblyPath, "prileren.Revit.Commands.CopySheetsCommand")
        { ToolTip = "Копирование листов между документами" };
        // The same file fills both image slots because stacked buttons are drawn small.
        SetIcons(btnCopySheets, "copy_sheets_16.png", "copy_sheets_16.png");

        var btnCopyViews = new PushButtonData("CopyViews", "Копировать виды",
            assemblyPath, "prileren.Revit.Commands.CopyViewsCommand")
        { ToolTip = "Копирование видов между документами" };
        SetIcons(btnCopyViews, "copy_views_16.png", "copy_views_16.png");

        var btnRenumber = new PushButtonData("RenumberSheets", "Перенумерация",
            assemblyPath, "prileren.Revit.Commands.RenumberSheetsCommand")
        { ToolTip = "Массовая перенумерация листов" };
        SetIcons(btnRenumber, "renumber_16.png", "renumber_16.png");

        // The three buttons go into one column; AddStackedItems accepts either two or three items.
        panel.AddStackedItems(btnCopySheets, btnCopyViews, btnRenumber);
    }

    // =====================================================================
    // Инструменты: стек из 3 кнопок (строки, перемычки, штриховки)
    // =====================================================================
    private static void AddToolsStack(RibbonPanel panel, string assemblyPath)
    {
        var btnRowHeight = new PushButtonData("RowHeightFix", "Строки 8 мм",
            assemblyPath, "prileren.Revit.Commands.RowHeightFixCommand")
        { ToolTip = "Фиксация высоты строк спецификации" };
        SetIcons(btnRowHeight, "row_16.png", "row_16.png");

        // Points to LintelsCommand, the command that opens the window; LintelPlacementHandler is
        // only the event handler behind it.
        var btnLintel = new PushButtonData("LintelPlacement", "Расстановка перемычек",
            assemblyPath, "prileren.Revit.Commands.LintelsCommand")
        {
            ToolTip = "Автоматическая расстановка перемычек над выбранными дверями",
            LongDescription = "Позволяет выбрать тип перемычки и считать двери, выделенные в 3D или на плане, для последующей установки перемычек."
        };
        SetIcons(btnLintel, "lintel_16.png", "lintel_16.png");

        // Points to FillPatternModifierCommand, which refuses to run in family documents.
        var btnFillPatterns = new PushButtonData("FillPatternEditor", "Генератор штриховок",
            assemblyPath, "prileren.Revit.Commands.FillPatternModifierCommand")
        { ToolTip = "Визуальный редактор: масштабирование и поворот существующих штриховок" };
        SetIcons(btnFillPatterns, "pattern_16.png", "pattern_16.png");

        panel.AddStackedItems(btnRowHeight, btnLintel, btnFillPatterns);
    }

    /// <summary>
    /// Overload for buttons already on the ribbon, while the ButtonData overload sets images before
    /// a button exists. A null image from a missing resource is assigned as is, and exceptions are
    /// swallowed.
    /// </summary>
    private static void SetIcons(RibbonButton button, string small, string large)
    {
        if (button == null) return;
        try
        {
            button.Image = ImageUtils.LoadEmbeddedImage(ResourcePath + small);
            button.LargeImage = ImageUtils.LoadEmbeddedImage(ResourcePath + large);
        }
        catch { }
    }

    private static void SetIcons(ButtonData buttonData, string small, string large)
    {
        if (buttonData == null) return;
        try
        {
            buttonData.Image = ImageUtils.LoadEmbeddedImage(ResourcePath + small);
            buttonData.LargeImage = ImageUtils.LoadEmbeddedImage(ResourcePath + large);
        }
        catch { }
    }
}
