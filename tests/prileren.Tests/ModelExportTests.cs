/*
 * Tests batch model export from end to end. The Model helper writes model files to disk, and these
 * are dropped into a BatchExportViewModel and configured on its selected project. The view model's
 * private CreateTaskConfig turns that setup into a BatchExportTask, which
 * RevitBatchExportService.Export runs, and the test checks the summary counts and the files
 * written. Private methods are reached by reflection through Private. Static Revit Server paths
 * set by one test are cleared in Dispose, so later tests in the same process start without them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using prileren.Core;
using prileren.Core.Features.ModelExport.Settings;
using prileren.Core.Models;
using prileren.Core.RevitServer.Models;
using prileren.Core.Settings;
using prileren.Revit.Services;
using prileren.UI.ViewModels;
using Xunit;

namespace prileren.Tests
{
    /// <summary>Jobs 11-13: batch model export (ModelExportWindow -> BatchExportViewModel -> RevitBatchExportService),
    /// Revit Server models (RevitServerBrowserViewModel, REST stand-in), scheduled export (ScheduledExportRunner).</summary>
    public class ModelExportTests : TempAppData
    {
        /// <summary>
        /// Set only by the Revit Server test, which creates this folder under the
        /// PRILEREN_STUB_DATA directory rather than through Dir, so Dispose deletes it here and
        /// ignores any failure to delete.
        /// </summary>
        private string _serverFolder;

        /// <summary>
        /// Resets both static paths before the base cleanup runs, because statics keep their values
        /// across tests.
        /// </summary>
        public override void Dispose()
        {
            RevitServerBrowserViewModel.RsnIniPath = null;
            WorksharingUtils.RevitServerFolder = null;
            if (_serverFolder != null) try { Directory.Delete(_serverFolder, true); } catch { }
            base.Dispose();
        }

        [Fact]
        public void BatchExport_ProfileRowsToRvtNwcIfc_WorksharedModelOpensDetached()
        {
            // AR has no central (central is null, so it is not workshared). KR is workshared and
            // names a central path under Root that is never created.
            string ar = Model(Dir("models"), "AR"), kr = Model(Dir("models"), "KR", central: Path.Combine(Root, "central", "KR.rvt"));
            string outDir = Dir("out");
            var service = Service();
            var vm = new BatchExportViewModel(service, "2024");
            vm.AddDroppedFiles(new[] { ar, kr });
            var p = vm.SelectedProject;
            // RVT export is not set here, yet the counts below show two RVT files, so it is on for
            // a new project.
            p.ExportNwc = p.ExportIfc = true;
            // Every row sends all three formats to one folder, so six files are expected there.
            foreach (var m in p.Models) m.SavePath = m.SavePathNwc = m.SavePathIfc = outDir;

            var task = Config(vm);
            // Validate returns null when no row lacks a save folder.
            Assert.Null(Validate(vm, task));
            var summary = service.Export(task);

            Assert.Empty(summary.Errors);
            // Two models, each exported to RVT, NWC and IFC.
            Assert.Equal((2, 2, 2, 2), (summary.TotalModels, summary.RvtExported, summary.NwcExported, summary.IfcExported));
            Assert.Equal(new[] { "AR.ifc", "AR.nwc", "AR.rvt", "KR.ifc", "KR.nwc", "KR.rvt" },
                Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            // the workshared model was opened detached: its copy no longer names the central model
            Assert.NotEqual("", BasicFileInfo.Extract(kr).CentralPath);
            Assert.Equal("", BasicFileInfo.Extract(Path.Combine(outDir, "KR.rvt")).CentralPath);

            // IFC ZIP; a model without a 3D view type gets no NWC and IFC, and the summary says why
            string el = Model(Dir("models"), "EL", view3D: false), zipDir = Dir("zip");
            // EL joins the same selected project, so the loop below also reaches its row.
            vm.AddDroppedFiles(new[] { el });
            // File type 2 gives .ifczip output, as the file list below shows.
            p.IfcFileType = 2;
            // KR is disabled and every other row points at zipDir, so only AR and EL export.
            foreach (var m in p.Models) { m.IsEnabled = m.ModelPath != kr; m.SavePath = m.SavePathNwc = m.SavePathIfc = zipDir; }
            summary = service.Export(Config(vm));
            Assert.StartsWith("EL: 3D View Error: ", Assert.Single(summary.Errors));
            // RVT counts 2 (AR and EL), while NWC and IFC count only AR, because EL has no 3D view
            // family type.
            Assert.Equal((2, 1, 1), (summary.RvtExported, summary.NwcExported, summary.IfcExported));
            Assert.Equal(new[] { "AR.ifczip", "AR.nwc", "AR.rvt", "EL.rvt" },
                Directory.GetFiles(zipDir).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        }

        [Fact]
        public void RvtForTransmit_CleanupDeletesSchedulesAndColumnSchedulesEachByItsOwnFlag()
        {
            // The fill adds two schedules, a column schedule, a 3D view, two sheets and a sheet
            // set that holds only the sheet "Планы".
            string ar = Model(Dir("models"), "AR", fill: d =>
            {
                new ViewSchedule(d) { Name = "Двери" };
                new ViewSchedule(d) { Name = "Окна" };
                new View(d) { ViewType = ViewType.ColumnSchedule, Name = "Колонны" };
                new View3D(d) { Name = "Навис" };
                var kept = new ViewSheet(d) { Name = "Планы", SheetNumber = "А-1" };
                new ViewSheet(d) { Name = "Фасады", SheetNumber = "А-2" };
                var set = new ViewSet();
                set.Insert(kept);
                new ViewSheetSet(d) { Name = "Для заказчика", Views = set };
            });
            var service = Service();
            var vm = new BatchExportViewModel(service, "2024");
            vm.AddDroppedFiles(new[] { ar });
            var p = vm.SelectedProject;
            p.RvtForTransmit = true;
            // The schedule named here survives even in the pass that removes schedules.
            p.CleanupSettings.KeepSchedules = "Окна";
            // 3D views and sheets go, but the sheets of the kept set; the NWC is made before, from the chosen 3D view
            p.CleanupSettings.Remove3DViews = p.CleanupSettings.RemoveAllSheets = true;
            p.CleanupSettings.KeepPublishSets = "Для заказчика";
            p.ExportNwc = true;
            p.Models[0].ExportViewName = "Навис";

            // Two passes, each turning on one removal flag alone. The output folder is named after
            // the schedules flag, so the two passes write to different folders.
            foreach (var (schedules, columns) in new[] { (true, false), (false, true) })
            {
                string outDir = Dir($"out-{schedules}");
                p.Models[0].SavePath = p.Models[0].SavePathNwc = outDir;
                p.CleanupSettings.RemoveSchedules = schedules;
                p.CleanupSettings.RemoveColumnSchedules = columns;
                var task = Config(vm);
                // A copy made for transmittal is not saved as a central model.
                Assert.False(task.SaveAsCentral);
                Assert.Equal(1, service.Export(task).RvtExported);

                // The exported copy is read back from disk, and its view names are listed.
                var views = new FilteredElementCollector(Document.ReadFromFile(Path.Combine(outDir, "AR.rvt"), new Application()))
                    .OfClass(typeof(View)).Cast<View>().Select(v => v.Name).ToList();
                Assert.Equal(!schedules, views.Contains("Двери"));
                Assert.Contains("Окна", views);
                Assert.Equal(!columns, views.Contains("Колонны"));
                // The export leaves a view named bim-helper_Exported in the copy, and the test
                // requires it.
                Assert.Contains("bim-helper_Exported", views);
                // "Планы" stays because its sheet set is kept. "Фасады" is removed with the other
                // sheets, and the 3D view "Навис" is removed by Remove3DViews.
                Assert.Equal((true, false, false), (views.Contains("Планы"), views.Contains("Фасады"), views.Contains("Навис")));
                // The NWC still names "Навис", so it was written before cleanup removed that view.
                Assert.Contains("View: Навис", File.ReadAllText(Path.Combine(outDir, "AR.nwc")));
            }
        }

        [Fact]
        public void Profiles_SurviveRestartAndConfigFile_ValidationNamesRowWithoutFolder()
        {
            // No export service is passed, because only configuration, persistence and validation
            // are exercised.
            var vm = new BatchExportViewModel(null, "2024");
            // Only the .rvt file becomes a row, since the text file is ignored, as the Single
            // assertion below shows.
            vm.AddDroppedFiles(new[] { Path.Combine(Root, "АР_detached.rvt"), Path.Combine(Root, "notes.txt") });
            var p = vm.SelectedProject;
            p.Name = "Корпус 1";
            p.ExportIfc = true;
            p.RvtForTransmit = true;
            p.CleanupSettings.RemoveSchedules = true;
            // Closing the window saves the state, and a new view model reads it back.
            vm.OnWindowClosing();

            string config = Path.Combine(Root, "config.json");
            // The same projects also go through an explicit config file. The loop checks the
            // restarted view model and the loaded file alike.
            new JsonBatchExporterStateRepository().SaveToFile(new BatchExporterState { Projects = vm.Projects.ToList() }, config);
            var restarted = new BatchExportViewModel(null, "2024");
            foreach (var again in new[] { restarted.SelectedProject, new JsonBatchExporterStateRepository().LoadFromFile(config).Projects.Single() })
            {
                Assert.Equal("Корпус 1", again.Name);
                var row = Assert.Single(again.Models);
                // The "_detached" suffix is dropped from the NWC and IFC names, so
                // "АР_detached.rvt" gives "АР.nwc" and "АР.ifc".
                Assert.Equal(("АР.nwc", "АР.ifc"), (row.NwcFileName, row.IfcFileName));
                Assert.True(again.RvtForTransmit && !again.RvtAsCentral && again.CleanupSettings.RemoveSchedules);
            }

            // No save folder is set. RVT and IFC are enabled, so both are reported, while NWC is
            // off and is not mentioned.
            string issues = Validate(restarted, Config(restarted));
            Assert.Contains("АР_detached: не указана папка сохранения RVT", issues);
            Assert.Contains("АР_detached: не указана папка сохранения IFC", issues);
            Assert.DoesNotContain("NWC", issues);

            // a project removed from the middle: the next new one still gets a name (task name) of its own
            restarted.AddProjectCommand.Execute(null);
            restarted.AddProjectCommand.Execute(null);
            restarted.RemoveProjectCommand.Execute(restarted.Projects[1]);
            restarted.AddProjectCommand.Execute(null);
            Assert.Equal(new[] { "Корпус 1", "Проект 3", "Проект 4" }, restarted.Projects.Select(x => x.Name));
        }

        [Fact]
        public void RevitServer_BrowserListsModels_RsnRowExportedThroughLocalCopy()
        {
            string data = Environment.GetEnvironmentVariable("PRILEREN_STUB_DATA");
            int port = new Uri(Environment.GetEnvironmentVariable("PRILEREN_SERVER_URL")).Port;
            // A random folder name keeps this run apart from other runs sharing the stub data
            // directory.
            string folder = "ModelExport-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            _serverFolder = Path.Combine(data, "revitserver", folder);
            // A central of "" makes the model workshared and central.
            Model(_serverFolder, "AR", central: "");
            Directory.CreateDirectory(Path.Combine(_serverFolder, "Архив"));
            RevitServerBrowserViewModel.RsnIniPath = Path.Combine(Root, "RSN.ini");
            // RSN.ini lists one host:port, so the browser shows a single server root.
            File.WriteAllText(RevitServerBrowserViewModel.RsnIniPath, $"127.0.0.1:{port}\n");

            var browser = new RevitServerBrowserViewModel("2024");
            var server = Assert.Single(browser.Roots);
            // Children are loaded one level at a time, first the server and then the test folder.
            browser.LoadChildren(server);
            var node = server.Children.Single(n => n.Name == folder);
            browser.LoadChildren(node);
            Assert.Null(browser.ErrorMessage);
            // The folder is listed before the model.
            Assert.Equal(new[] { ("Архив", RsNodeType.Folder), ("AR.rvt", RsNodeType.Model) }, node.Children.Select(n => (n.Name, n.Type)));
            string rsn = node.Children.Last().ToRsnUserPath();
            Assert.Equal($"RSN://127.0.0.1:{port}/{folder}/AR.rvt", rsn);

            // the row as BatchExportViewModel fills it from the checked model; links not loaded: through a local copy
            WorksharingUtils.RevitServerFolder = Path.Combine(data, "revitserver");
            string outDir = Dir("out");
            var row = new ExportModelItem { ModelPath = rsn, IsRevitServer = true, SavePath = outDir, SavePathNwc = outDir, NwcFileName = "AR.nwc" };
            // With LoadLinks false, the RSN row is exported through a local copy, which the log
            // line checked below records.
            var summary = Service().Export(new BatchExportTask { Models = { row }, ExportRvt = true, ExportNwc = true, LoadLinks = false });
            Assert.Empty(summary.Errors);
            Assert.True(File.Exists(Path.Combine(outDir, "AR.rvt")) && File.Exists(Path.Combine(outDir, "AR.nwc")));
            Assert.Contains("Preparing model from Revit Server", File.ReadAllText(AppPaths.ModelExportLog));
        }

        [Fact]
        public void ScheduledTask_ExportsLogsAndSendsTelegramSummary()
        {
            string ar = Model(Dir("models"), "AR"), outDir = Dir("out");
            // A unique chat id lets the test pick out its own call from the shared calls.jsonl
            // file.
            string chat = "model-export-" + Guid.NewGuid().ToString("N");
            var vm = new BatchExportViewModel(null, "2024");
            vm.AddDroppedFiles(new[] { ar });
            var p = vm.SelectedProject;
            p.Name = "Корпус 2";
            p.ExportNwc = p.UseTelegram = true;
            p.TelegramChatId = chat;
            p.Models[0].SavePath = p.Models[0].SavePathNwc = outDir;

            // the file RegisterTask writes (CloseRevitAfterFinish left false: the test host stands for Revit)
            AppPaths.EnsureDirectories();
            // The task file is named Task_ plus the project name, and the Telegram text is later
            // checked for that name.
            string json = Path.Combine(AppPaths.TasksDir, $"Task_{p.Name}.json");
            File.WriteAllText(json, JsonConvert.SerializeObject(Config(vm), Formatting.Indented));
            // Without a /prileren_task: argument GetTaskPath returns null. With one, it returns
            // the path without its quotes.
            Assert.Null(ScheduledExportRunner.GetTaskPath(new[] { "Revit.exe" }));
            string taskPath = ScheduledExportRunner.GetTaskPath(new[] { "Revit.exe", $"/prileren_task:\"{json}\"" });
            Assert.Equal(json, taskPath);

            // Run reads the task file, exports, writes the scheduler log and sends the report.
            ScheduledExportRunner.Run(new UIApplication(new Application()), taskPath);

            Assert.True(File.Exists(Path.Combine(outDir, "AR.rvt")) && File.Exists(Path.Combine(outDir, "AR.nwc")));
            Assert.Contains("RVT: 1, NWC: 1, IFC: 0", File.ReadAllText(AppPaths.SchedulerLog));
            Assert.Contains("Отчёт отправлен в Telegram", File.ReadAllText(AppPaths.SchedulerLog));
            string calls = Path.Combine(Environment.GetEnvironmentVariable("PRILEREN_STUB_DATA"), "telegram", "calls.jsonl");
            // calls.jsonl holds one JSON object per line, and Single requires exactly one call for
            // this chat.
            var call = File.ReadLines(calls).Select(JObject.Parse).Single(c => (string)c["chat_id"] == chat);
            Assert.Equal("sendMessage", (string)call["method"]);
            Assert.Contains("Task_Корпус 2", (string)call["text"]);
            Assert.Contains("RVT: 1, NWC: 1, IFC: 0", (string)call["text"]);
        }

        /// <summary>
        /// CreateDirectory also accepts an existing folder, so Dir("models") can be called
        /// repeatedly and always returns the full path.
        /// </summary>
        private string Dir(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName;

        private static RevitBatchExportService Service() =>
            new RevitBatchExportService(new UIApplication(new Application()), new FileBatchExportLogger());

        // What Export/RegisterTask run before their WPF message boxes (those methods can't be compiled under Mono)
        private static BatchExportTask Config(BatchExportViewModel vm) => (BatchExportTask)Private(vm, "CreateTaskConfig");

        /// <summary>
        /// Returns null when every enabled format has a folder. Otherwise it returns text naming
        /// each row and each format that lacks a folder.
        /// </summary>
        private static string Validate(BatchExportViewModel vm, BatchExportTask task) => (string)Private(vm, "ValidateExportPaths", task);

        /// <summary>
        /// Looks up a non-public instance method by name and invokes it. If the method is
        /// overloaded, GetMethod throws AmbiguousMatchException, and exceptions thrown by the
        /// method arrive wrapped in TargetInvocationException.
        /// </summary>
        private static object Private(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

        /// <summary>A model file written by the stand-in, with the view types the export needs (3D unless view3D is false,
        /// drafting, text type);
        /// central: null for a model without worksharing, "" for a central model, else the central it names.</summary>
        private static string Model(string folder, string name, string central = null, Action<Document> fill = null, bool view3D = true)
        {
            Directory.CreateDirectory(folder);
            // Any non-null central, "" included, makes the document workshared.
            var doc = new Document(new Application(), name) { IsWorkshared = central != null, CentralModelPath = central };
            if (view3D) new ViewFamilyType(doc) { Name = "3D", ViewFamily = ViewFamily.ThreeDimensional };
            new ViewFamilyType(doc) { Name = "Чертёжный вид", ViewFamily = ViewFamily.Drafting };
            new TextNoteType(doc) { Name = "2.5 мм" };
            fill?.Invoke(doc);
            string path = Path.Combine(folder, name + ".rvt");
            // The model is saved as name.rvt in the folder, and that path is returned.
            doc.SaveAs(path, new SaveAsOptions());
            return path;
        }
    }
}
