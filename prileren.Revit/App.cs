/*
 * Revit add-in entry point. On startup it prepares paths and the session log, then checks the
 * license: if it is not valid, a dialog shows the status and no ribbon or background work is set
 * up. Otherwise it builds the ribbon, starts the update check and the server license check on the
 * thread pool, and, if the command line names a scheduled task, runs it once Revit finishes
 * initializing. On shutdown a downloaded update, if any, is launched.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using prileren.Core;
using prileren.Core.Helpers;
using prileren.Core.Services;
using prileren.Revit.Ribbon;

namespace prileren.Revit;

/// <summary>
/// Точка входа надстройки (prileren.addin): проверка лицензии, лента, проверка обновлений.
/// </summary>
public class App : IExternalApplication
{
    public Result OnStartup(UIControlledApplication application)
    {
        try
        {
            AppPaths.MigrateFromOldPath();
            DebugLogger.ResetSession();
            DebugLogger.Log($"Запуск bim-helper {UpdateManager.CurrentVersion}");

            if (!Utils.LicenseManager.IsLicenseValid())
            {
                string text = Utils.LicenseManager.GetStatusDisplayText();
                DateTime? expiration = Utils.LicenseManager.GetExpirationDate();
                if (expiration.HasValue)
                    text += $"\nДата окончания: {expiration.Value:dd.MM.yyyy}";

                DebugLogger.Log($"Лицензия недействительна: {text.Replace("\n", " ")}. Лента не создана.");
                TaskDialog.Show("bim-helper — лицензия", text);
                // Startup still ends with Succeeded here; only the ribbon and the later steps are
                // withheld.
                return Result.Succeeded;
            }

            RibbonBuilder.CreateRibbon(application);
            DebugLogger.Log("Лента создана");

            // Neither task is awaited, so startup does not wait on the network and their results
            // are not observed here.
            Task.Run(() => new UpdateManager().CheckAndDownloadAsync());
            Task.Run(() => Core.Services.LicenseManager.ValidateOnServerAsync());

            // Экспорт по расписанию: Revit, запущенный задачей с /prileren_task:"<json>", выполняет её после запуска
            string taskPath = Services.ScheduledExportRunner.GetTaskPath(Environment.GetCommandLineArgs());
            if (taskPath != null)
                application.ControlledApplication.ApplicationInitialized += (sender, e) =>
                    Services.ScheduledExportRunner.Run(new UIApplication((Autodesk.Revit.ApplicationServices.Application)sender), taskPath);

            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            DebugLogger.Log($"Ошибка запуска: {ex}");
            return Result.Failed;
        }
    }

    public Result OnShutdown(UIControlledApplication application)
    {
        try
        {
            if (!string.IsNullOrEmpty(UpdateManager.PendingUpdatePath))
                UpdateManager.LaunchUpdater();
        }
        catch (Exception ex)
        {
            DebugLogger.Log($"Ошибка запуска обновления: {ex}");
        }
        return Result.Succeeded;
    }
}
