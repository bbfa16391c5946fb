/*
 * Part of the ribbon builder that adds each tool's push button to a given panel. Every method
 * binds a button to a command class by its full name inside the assembly at assemblyPath, sets
 * caption and tooltip, then passes the created button to SetIcons with a small and a large image
 * file name. Only the model export and feedback buttons set AvailabilityClassName to
 * NoDocumentAvailability; the others keep Revit's default availability.
 */
using Autodesk.Revit.UI;

namespace prileren.Revit.Ribbon;

internal static partial class RibbonBuilder
{
    /// <summary>
    /// Full type name that Revit looks up in the add-in assembly; it must match that class's
    /// namespace and name exactly for the availability check to be found.
    /// </summary>
    private const string NoDocumentAvailability = "prileren.Revit.Availability.NoDocumentAvailability";

    // =====================================================================
    // BIM: экспорт моделей, очистка модели
    // =====================================================================
    private static void AddModelExportButton(RibbonPanel panel, string assemblyPath)
    {
        // The first argument is the button's internal name, which must be unique within the panel;
        // the newline in the caption splits the label over two lines on a large button.
        var data = new PushButtonData("ModelExport", "Экспорт\nмоделей",
            assemblyPath, "prileren.Revit.Commands.ModelExportCommand")
        {
            ToolTip = "Пакетный экспорт моделей в RVT, NWC и IFC",
            LongDescription = "Профили проектов со списком моделей (в том числе с Revit Server), экспорт по расписанию и отчёт в Telegram.",
            AvailabilityClassName = NoDocumentAvailability
        };
        // AddItem returns the base RibbonItem, so it is cast to PushButton before SetIcons gets
        // it.
        SetIcons(panel.AddItem(data) as PushButton, "model_export_16.png", "model_export_32.png");
    }

    private static void AddModelCleanupButton(RibbonPanel panel, string assemblyPath)
    {
        // No AvailabilityClassName here, so this button follows the default availability rather
        // than the no-document class.
        var data = new PushButtonData("ModelCleanup", "Очистка\nмодели",
            assemblyPath, "prileren.Revit.Commands.ModelCleanupCommand")
        {
            ToolTip = "Удаление неиспользуемых семейств, шаблонов, фильтров, стилей и связей с отчётом"
        };
        SetIcons(panel.AddItem(data) as PushButton, "model_cleanup_16.png", "model_cleanup_32.png");
    }

    // =====================================================================
    // Диспетчер: экспорт листов
    // =====================================================================
    private static void AddSheetExportButton(RibbonPanel panel, string assemblyPath)
    {
        var data = new PushButtonData("SheetExport", "Экспорт\nлистов",
            assemblyPath, "prileren.Revit.Commands.SheetExportCommand")
        {
            ToolTip = "Экспорт наборов листов в PDF и DWG"
        };
        // The icon names are plain file names paired as 16 and 32, the small one listed first.
        SetIcons(panel.AddItem(data) as PushButton, "sheet_export_16.png", "sheet_export_32.png");
    }

    // =====================================================================
    // Инструменты: копирование стандартов
    // =====================================================================
    private static void AddFilterCopyButton(RibbonPanel panel, string assemblyPath)
    {
        var data = new PushButtonData("FilterCopy", "Копирование\nстандартов",
            assemblyPath, "prileren.Revit.Commands.FilterCopyCommand")
        {
            ToolTip = "Копирование фильтров, шаблонов видов, параметров и листов между документами"
        };
        SetIcons(panel.AddItem(data) as PushButton, "filter_copy_16.png", "filter_copy_32.png");
    }

    // =====================================================================
    // Отделка: номер помещения, списки помещений, ведомость отделки
    // =====================================================================
    private static void AddFinishingButtons(RibbonPanel panel, string assemblyPath)
    {
        // These three buttons go onto one panel in this order, so reordering the statements
        // reorders them on the ribbon.
        var btnRoomFinish = new PushButtonData("RoomFinish", "Номер\nпомещения",
            assemblyPath, "prileren.Revit.Commands.RoomFinishCmd")
        { ToolTip = "Запись номера помещения в элементы отделки" };
        SetIcons(panel.AddItem(btnRoomFinish) as PushButton, "room_finish_16.png", "room_finish_32.png");

        var btnRoomList = new PushButtonData("RoomList", "Список\nпомещений",
            assemblyPath, "prileren.Revit.Commands.RoomListCmd")
        { ToolTip = "Списки помещений с одинаковой отделкой" };
        SetIcons(panel.AddItem(btnRoomList) as PushButton, "room_list_16.png", "room_list_32.png");

        var btnSchedule = new PushButtonData("RoomFinishSchedule", "Ведомость\nотделки",
            assemblyPath, "prileren.Revit.Commands.RoomFinishScheduleCmd")
        { ToolTip = "Ведомость отделки помещений" };
        SetIcons(panel.AddItem(btnSchedule) as PushButton, "finish_schedule_16.png", "finish_schedule_32.png");
    }

    // =====================================================================
    // Помощь: обратная связь
    // =====================================================================
    private static void AddFeedbackButton(RibbonPanel panel, string assemblyPath)
    {
        // Like the model export button, this one uses the no-document availability class.
        var data = new PushButtonData("Feedback", "Обратная\nсвязь",
            assemblyPath, "prileren.Revit.Commands.FeedbackCommand")
        {
            ToolTip = "Сообщить об ошибке или задать вопрос разработчику",
            AvailabilityClassName = NoDocumentAvailability
        };
        SetIcons(panel.AddItem(data) as PushButton, "feedback_16.png", "feedback_32.png");
    }
}
