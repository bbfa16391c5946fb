/*
 * Backs the batch export window: it keeps a list of project profiles, each with an ordered list of
 * model rows, and turns the selected profile into export jobs. A job either runs now or is
 * registered with the Windows Task Scheduler. The constructor wires each command to a private
 * method and then loads saved profiles from a JSON state repository. Most edits afterwards end
 * with SaveState, which rewrites the whole profile list. The view feeds grid selection through
 * SetSelectedModels into _selectedModels, which the remove and move commands act on. Export and
 * RegisterTask both build a BatchExportTask from the selected profile and validate its paths.
 * Export then calls the export service once per model, while RegisterTask writes the task to JSON
 * and schedules the current executable with an argument pointing at that file.
 */
using System.Linq;

namespace prileren.UI.ViewModels
{
    // ==========================================
    // 1. UI РЕАЛИЗАЦИЯ (СИСТЕМЫ ИНТЕРФЕЙСА)
    // ==========================================
    public class BatchExportViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Does the actual export work. Export calls it once per model with a single-model task and
        /// a progress callback. A null service is reported in a message box rather than thrown.
        /// </summary>
        private readonly prileren.Core.Services.IBatchExportService _exportService;
        /// <summary>
        /// Persists the full project list together with the index of the selected project. The
        /// constructor always creates the JSON implementation; it is not passed in.
        /// </summary>
        private readonly prileren.Core.Settings.IBatchExporterStateRepository _stateRepository;
        /// <summary>
        /// Passed unchanged to the Revit Server browser window; nothing else here reads it.
        /// </summary>
        private readonly string _revitVersion;

        // --- ГРУППА: Управление панелью прогресса ---
        private bool _isExporting;
        /// <summary> Флаг выполнения экспорта (показывает или скрывает полосу прогресса) </summary>
        public bool IsExporting
        {
            get { return _isExporting; }
            // Raises PropertyChanged on every assignment, even when the value does not change.
            // SelectedProject and SelectedModel compare before notifying; this setter does not.
            set { _isExporting = value; OnPropertyChanged(nameof(IsExporting)); }
        }

        /// <summary>
        /// Counts finished format steps, not models. Export sets it to the model index times
        /// formatsCount plus the step the service reports, measured against ProgressMax.
        /// </summary>
        private int _progressValue;
        /// <summary> Текущее значение шкалы прогресса (пройдено файлов) </summary>
        public int ProgressValue
        {
            get { return _progressValue; }
            set { _progressValue = value; OnPropertyChanged(nameof(ProgressValue)); }
        }

        /// <summary>
        /// Total steps are the model count times the number of chosen formats. For example, 3
        /// models with RVT and NWC give 6.
        /// </summary>
        private int _progressMax;
        /// <summary> Максимальное значение шкалы прогресса (всего файлов для экспорта) </summary>
        public int ProgressMax
        {
            get { return _progressMax; }
            set { _progressMax = value; OnPropertyChanged(nameof(ProgressMax)); }
        }

        /// <summary>
        /// During export the progress callback prefixes this text with the model position, for
        /// example [2/5], followed by the service's own message.
        /// </summary>
        private string _progressMessage;
        /// <summary> Текстовое описание текущего этапа или работы плагина </summary>
        public string ProgressMessage
        {
            get { return _progressMessage; }
            set { _progressMessage = value; OnPropertyChanged(nameof(ProgressMessage)); }
        }

        /// <summary> 
        /// Делегат обратного вызова для принудительного обновления интерфейса во время экспорта.
        /// Необходим для корректной отрисовки полосы прогресса.
        /// </summary>
        public UiUpdateDelegate UIUpdater { get; set; }

        // --- ГРУППА: Управление коллекциями ---
        /// <summary> Список всех доступных профилей экспорта </summary>
        public System.Collections.ObjectModel.ObservableCollection<prileren.Core.Models.ProjectProfile> Projects { get; } = new System.Collections.ObjectModel.ObservableCollection<prileren.Core.Models.ProjectProfile>();

        /// <summary>
        /// Mirrors the rows highlighted in the grid and is filled by SetSelectedModels.
        /// RemoveModel, MoveUp and MoveDown act on this list, not on SelectedModel. It is cleared
        /// whenever the project changes, so rows from another project are never moved or removed.
        /// </summary>
        private readonly System.Collections.Generic.List<prileren.Core.Models.ExportModelItem> _selectedModels = new System.Collections.Generic.List<prileren.Core.Models.ExportModelItem>();

        private prileren.Core.Models.ProjectProfile _selectedProject;
        /// <summary> Профиль проекта, выбранный в левой колонке </summary>
        public prileren.Core.Models.ProjectProfile SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                // The equality check makes re-assigning the same project a no-op, so the current
                // model selection survives repeated bindings.
                if (_selectedProject != value)
                {
                    _selectedProject = value;
                    OnPropertyChanged(nameof(SelectedProject));
                    SelectedModel = null; // Сбрасываем фокус выделенной модели при смене проекта
                    // The multi-selection is dropped as well, because its rows belong to the
                    // previous project's Models collection.
                    _selectedModels.Clear();
                }
            }
        }
        
        /// <summary>
        /// SetSelectedModels sets this to the first highlighted row, or to null when nothing is
        /// highlighted.
        /// </summary>
        private prileren.Core.Models.ExportModelItem _selectedModel;
        /// <summary> Конкретная модель из списка выбранного проекта </summary>
        public prileren.Core.Models.ExportModelItem SelectedModel
        {
            get { return _selectedModel; }
            set { if (_selectedModel != value) { _selectedModel = value; OnPropertyChanged(nameof(SelectedModel)); } }
        }
        
        // --- ГРУППА: Расписание (Календарь / Task Scheduler) ---
        public int RunDayOfMonth { get; set; } = 1;
        /// <summary>
        /// Only the time of day is used. RegisterTask combines TimeOfDay with today's date, so the
        /// date captured at construction has no effect. The default is 23:00.
        /// </summary>
        public System.DateTime ScheduledTime { get; set; } = System.DateTime.Today.AddHours(23);
        /// <summary>
        /// These weekday flags are read only by GetSelectedDays for the weekly trigger. Monday to
        /// Friday are on by default. If every flag is cleared, the trigger falls back to all days.
        /// </summary>
        public bool RunMon { get; set; } = true;
        public bool RunTue { get; set; } = true;
        public bool RunWed { get; set; } = true;
        public bool RunThu { get; set; } = true;
        public bool RunFri { get; set; } = true;
        public bool RunSat { get; set; } = false;
        public bool RunSun { get; set; } = false;

        private prileren.Core.Settings.TaskFrequency _scheduleFrequency;
        /// <summary> Периодичность авто-запуска (Ежедневно / Еженедельно / Ежемесячно) </summary>
        public prileren.Core.Settings.TaskFrequency ScheduleFrequency
        {
            get { return _scheduleFrequency; }
            set
            {
                if (_scheduleFrequency != value)
                {
                    _scheduleFrequency = value;
                    OnPropertyChanged(nameof(ScheduleFrequency));
                    // IsWeekly and IsMonthly are computed from ScheduleFrequency and have no
                    // setters. Their change notifications must be raised here, or bound controls
                    // would not react to a new frequency.
                    OnPropertyChanged(nameof(IsWeekly));
                    OnPropertyChanged(nameof(IsMonthly));
                }
            }
        }
        public bool IsWeekly => ScheduleFrequency == prileren.Core.Settings.TaskFrequency.Weekly;
        public bool IsMonthly => ScheduleFrequency == prileren.Core.Settings.TaskFrequency.Monthly;
        /// <summary>
        /// Reads ScheduledTime when called and formats it as HH:mm, so 23:00 yields the launch text
        /// ending in 23:00.
        /// </summary>
        public string ScheduledTimeString => $"Запуск в {ScheduledTime:HH:mm}";

        /// <summary>
        /// CheckCurrentTask fills this with one of three things: the next run time, a note that no
        /// task exists, or the exception message from a failed check.
        /// </summary>
        private string _currentTaskStatus;
        /// <summary> Статус текущей задачи Windows (находится ли в заданном расписании) </summary>
        public string CurrentTaskStatus
        {
            get { return _currentTaskStatus; }
            set { _currentTaskStatus = value; OnPropertyChanged(nameof(CurrentTaskStatus)); }
        }

        /// <summary>
        /// True only when the scheduler lookup found this project's task. A failed lookup also sets
        /// it to false.
        /// </summary>
        private bool _hasActiveTask;
        /// <summary> Есть ли активная задача в планировщике Windows для текущего проекта </summary>
        public bool HasActiveTask
        {
            get { return _hasActiveTask; }
            set { _hasActiveTask = value; OnPropertyChanged(nameof(HasActiveTask)); }
        }

        // ==========================================
        // 2. КОМАНДЫ (ПРИВЯЗКА К КНОПКАМ UI)
        // ==========================================

        // Команды работы с файлами и проектами
        public System.Windows.Input.ICommand SelectUserPsetsFileCommand { get; }
        public System.Windows.Input.ICommand SelectMappingTableFileCommand { get; }
        /// <summary>
        /// AddProject generates a unique numbered name. RemoveProject receives the profile from the
        /// command parameter.
        /// </summary>
        public System.Windows.Input.ICommand AddProjectCommand { get; }
        public System.Windows.Input.ICommand RemoveProjectCommand { get; }

        // Управление подмоделями проекта
        public System.Windows.Input.ICommand AddModelCommand { get; }
        /// <summary>
        /// These four commands act on the highlighted rows of the selected project, then renumber
        /// and save.
        /// </summary>
        public System.Windows.Input.ICommand RemoveModelCommand { get; }
        public System.Windows.Input.ICommand MoveUpCommand { get; }
        public System.Windows.Input.ICommand MoveDownCommand { get; }

        // Главные рабочие команды
        public System.Windows.Input.ICommand ExportCommand { get; }
        /// <summary>
        /// Opens the schedule dialog, which edits this view model directly. RegisterTask runs only
        /// when the dialog is confirmed.
        /// </summary>
        public System.Windows.Input.ICommand ScheduleTaskCommand { get; }
        /// <summary>
        /// Import replaces the whole project list from a JSON file. Export writes the list in the
        /// same shape the state repository stores.
        /// </summary>
        public System.Windows.Input.ICommand ImportConfigCommand { get; }
        public System.Windows.Input.ICommand ExportConfigCommand { get; }

        // Выбор путей сохранения и исходных файлов
        public System.Windows.Input.ICommand SelectLocalModelCommand { get; }
        public System.Windows.Input.ICommand SelectRevitServerModelCommand { get; }
        /// <summary>
        /// Each folder command takes the row as its parameter. The plain save-folder command also
        /// copies the picked folder into the NWC and IFC paths when the row's IsCommonFolder is
        /// set.
        /// </summary>
        public System.Windows.Input.ICommand SelectLocalSaveFolderCommand { get; }
        public System.Windows.Input.ICommand SelectLocalSaveFolderNwcCommand { get; }
        public System.Windows.Input.ICommand SelectLocalSaveFolderIfcCommand { get; }

        // Открытие окон настроек подфильтров
        public System.Windows.Input.ICommand OpenNwcSettingsCommand { get; }
        public System.Windows.Input.ICommand OpenIfcSettingsCommand { get; }
        public System.Windows.Input.ICommand OpenCleanupSettingsCommand { get; }
        /// <summary>
        /// Deletes the scheduler entry whose name is built from the selected project's name.
        /// </summary>
        public System.Windows.Input.ICommand DeleteTaskCommand { get; }


        // ==========================================
        // 3. КОНСТРУКТОР И ИНИЦИАЛИЗАЦИЯ
        // ==========================================
        /// <summary>
        /// Основной конструктор ViewModel панели экспорта. Привязывает команды и загружает состояние.
        /// </summary>
        /// <param name="exportService">Сервис, выполняющий обработку Revit API (экспорт)</param>
        /// <param name="revitVersion">Версия открытого Revit</param>
        public BatchExportViewModel(
            prileren.Core.Services.IBatchExportService exportService,
            string revitVersion)
        {
            _exportService = exportService;
            _revitVersion = revitVersion;
            // The repository is fixed to the JSON implementation here. State is read from it only
            // at the end of the constructor.
            _stateRepository = new prileren.Core.Features.ModelExport.Settings.JsonBatchExporterStateRepository();
            // =========================================================
            // INITIALIZE COMMANDS
            // =========================================================
            AddProjectCommand = new RelayCommand(() => AddProject());
            // The generic RelayCommand passes the command parameter, here the profile the button
            // belongs to, directly to RemoveProject.
            RemoveProjectCommand = new RelayCommand<prileren.Core.Models.ProjectProfile>(RemoveProject);

            AddModelCommand = new RelayCommand(() => AddModel());
            RemoveModelCommand = new RelayCommand(() => RemoveModel());
            MoveUpCommand = new RelayCommand(() => MoveUp());
            MoveDownCommand = new RelayCommand(() => MoveDown());
            ExportCommand = new RelayCommand(() => Export());
            // Scheduler
            ScheduleTaskCommand = new RelayCommand(() => OpenScheduleSettings());
            // Import / Export
            ImportConfigCommand = new RelayCommand(() => ImportConfig());
            ExportConfigCommand = new RelayCommand(() => ExportConfig());
            // Settings Windows
            OpenNwcSettingsCommand = new RelayCommand(() => OpenNwcSettings());
            OpenIfcSettingsCommand = new RelayCommand(() => OpenIfcSettings());
            OpenCleanupSettingsCommand = new RelayCommand(() => OpenCleanupSettings());
            DeleteTaskCommand = new RelayCommand(() => DeleteCurrentTask());

            // Selectors
            SelectLocalModelCommand = new RelayCommand<prileren.Core.Models.ExportModelItem>(SelectLocalModel);
            SelectRevitServerModelCommand = new RelayCommand<prileren.Core.Models.ExportModelItem>(OpenRevitServerBrowser);
            // With IsCommonFolder set, a single pick fills all three save paths: SavePath,
            // SavePathNwc and SavePathIfc all receive the same folder.
            SelectLocalSaveFolderCommand = new RelayCommand<prileren.Core.Models.ExportModelItem>(m => PickFolder(m, p => { m.SavePath = p; if (m.IsCommonFolder) { m.SavePathNwc = p; m.SavePathIfc = p; } }));
            SelectLocalSaveFolderNwcCommand = new RelayCommand<prileren.Core.Models.ExportModelItem>(m => PickFolder(m, p => m.SavePathNwc = p));
            SelectLocalSaveFolderIfcCommand = new RelayCommand<prileren.Core.Models.ExportModelItem>(m => PickFolder(m, p => m.SavePathIfc = p));

            // Dialog Selectors
            SelectUserPsetsFileCommand = new RelayCommand(() => SelectTxtFile(p => { if (SelectedProject != null) SelectedProject.IfcUserDefinedPsetsPath = p; }));
            SelectMappingTableFileCommand = new RelayCommand(() => SelectTxtFile(p => { if (SelectedProject != null) SelectedProject.IfcMappingTablePath = p; }));

            // Runs last. If nothing was saved, or the saved list is empty, it creates a first
            // project, so the window never opens with zero profiles.
            LoadState();
        }

        /// <summary>
        /// Сбрасывает текущий выбор моделей в DataGrid (при клике в пустое пространство библиотеки).
        /// </summary>
        public void ClearSelection()
        {
            // Clears both the focused row and the multi-selection, so the move and remove commands
            // then do nothing until rows are picked again.
            SelectedModel = null;
            _selectedModels.Clear();
        }

        /// <summary>
        /// Синхронизирует список выделенных в таблице файлов библиотеки.
        /// </summary>
        /// <param name="items">Коллекция выделенных строк (ExportModelItem)</param>
        public void SetSelectedModels(System.Collections.IEnumerable items)
        {
            // Rebuilds the list from scratch on each call, so it always matches the grid's current
            // selection. Null input leaves it empty.
            _selectedModels.Clear();
            if (items != null)
            {
                // OfType skips nulls and items of any other type, so only real model rows are
                // kept.
                foreach (var item in items.OfType<prileren.Core.Models.ExportModelItem>())
                {
                    _selectedModels.Add(item);
                }
            }
            // The focused row becomes the first item in the order the grid enumerates its
            // selection, or null when there is none.
            SelectedModel = _selectedModels.FirstOrDefault();
        }

        /// <summary> Событие закрытия окна - сохраняет состояние </summary>
        public void OnWindowClosing()
        {
            // Saves the full state, including which project was last active, so the next LoadState
            // re-selects it.
            SaveState();
        }

        /// <summary> Добавляет перетащенные в интерфейс файлы (.rvt) в список выбранного проекта </summary>
        public void AddDroppedFiles(string[] files)
        {
            // Drops are ignored without a selected project. A project with null Models gets an
            // empty collection before rows are added.
            if (SelectedProject == null || files == null) return;

            if (SelectedProject.Models == null) SelectedProject.Models = new System.Collections.ObjectModel.ObservableCollection<prileren.Core.Models.ExportModelItem>();

            // New rows inherit the save folders of the project's first existing row, so a
            // configured project needs no extra folder picking. In an empty project the paths stay
            // empty, and ValidateExportPaths will flag them later.
            string lastSavePath = SelectedProject.Models.FirstOrDefault()?.SavePath ?? "";
            string lastSavePathNwc = SelectedProject.Models.FirstOrDefault()?.SavePathNwc ?? "";
            string lastSavePathIfc = SelectedProject.Models.FirstOrDefault()?.SavePathIfc ?? "";
            bool added = false;
            foreach (var file in files)
            {
                // Only files with the .rvt extension, compared case-insensitively, are accepted.
                // Any other dropped file is skipped without a message.
                if (System.IO.Path.GetExtension(file).Equals(".rvt", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Both suffixes are removed from the base name before output names are built.
                    // For example, Tower_detached.rvt gives Tower.nwc and Tower.ifc.
                    var name = System.IO.Path.GetFileNameWithoutExtension(file).Replace("_detached", "").Replace("_отсоединено", "");
                    SelectedProject.Models.Add(new prileren.Core.Models.ExportModelItem
                    {
                        ModelPath = file,
                        IsEnabled = true,
                        SavePath = lastSavePath,
                        SavePathNwc = lastSavePathNwc,
                        SavePathIfc = lastSavePathIfc,
                        ExportViewName = "bim-helper_AutoExport_3D",
                        NwcFileName = name + ".nwc",
                        IfcFileName = name + ".ifc",
                        Index = SelectedProject.Models.Count + 1
                    });
                    added = true;
                }
            }
            // Renumbering and saving happen only when at least one file was accepted, so a drop of
            // non-model files changes nothing.
            if (added) { Reindex(); SaveState(); }
        }

        /// <summary> Удаляет выделенные в таблице модели из текущего проекта </summary>
        private void RemoveModel()
        {
            if (SelectedProject?.Models == null || !_selectedModels.Any()) return;
            // Loops over a copy of the selection and skips rows no longer in the project, so
            // removing several rows at once stays consistent.
            foreach (var m in _selectedModels.ToList()) if (SelectedProject.Models.Contains(m)) SelectedProject.Models.Remove(m);
            _selectedModels.Clear();
            Reindex(); SaveState();
        }

        /// <summary> Перемещает выделенные модели вверх по списку (приоритетность экспорта) </summary>
        private void MoveUp()
        {
            if (SelectedProject?.Models == null || !_selectedModels.Any()) return;

            // Selected rows are processed from top to bottom, so each one moves into the gap left
            // by the row above it. For example, rows at positions 2 and 3 end up at 1 and 2
            // instead of swapping with each other.
            var sorted = _selectedModels.OrderBy(x => SelectedProject.Models.IndexOf(x)).ToList();
            int firstIdx = SelectedProject.Models.IndexOf(sorted.First());
            // If the topmost selected row is already first, nothing moves. The group keeps its
            // shape instead of being compressed against the top.
            if (firstIdx == 0) return;

            // Each index is looked up again after the previous move, because Move shifts positions
            // within the collection.
            foreach (var item in sorted) { int idx = SelectedProject.Models.IndexOf(item); if (idx > 0) SelectedProject.Models.Move(idx, idx - 1); }
            Reindex(); SaveState();
        }

        /// <summary> Перемещает выделенные модели вниз по списку (приоритетность экспорта) </summary>
        private void MoveDown()
        {
            if (SelectedProject?.Models == null || !_selectedModels.Any()) return;

            // Mirror of MoveUp: rows are processed from the bottom up, so each one moves into the
            // gap left below it.
            var sorted = _selectedModels.OrderByDescending(x => SelectedProject.Models.IndexOf(x)).ToList();
            int lastIdx = SelectedProject.Models.IndexOf(sorted.First());
            // If the lowest selected row is already last, the whole selection stays in place.
            if (lastIdx == SelectedProject.Models.Count - 1) return;

            foreach (var item in sorted) { int idx = SelectedProject.Models.IndexOf(item); if (idx < SelectedProject.Models.Count - 1) SelectedProject.Models.Move(idx, idx + 1); }
            Reindex(); SaveState();
        }

        /// <summary> 
        /// Основной метод запуска экспорта в интерфейсе.
        /// 1. Проводит валидацию выбранных путей.
        /// 2. Включает прогресс-бар и порционно запускает делегат сервиса экспорта.
        /// 3. Отображает итоговый отчет в конце.
        /// </summary>
        private void Export()
        {
            int formatsCount = 1;
            System.Collections.Generic.List<prileren.Core.Models.ExportModelItem> modelsToExport;
            int totalModels;

            try
            {
                // A missing service is reported and the run stops before any progress state is
                // touched.
                if (_exportService == null) { System.Windows.MessageBox.Show("Сервис экспорта не инициализирован."); return; }
                
                var config = CreateTaskConfig();
                // CreateTaskConfig returns null when no project is selected. Disabled rows are
                // already filtered out, so a project with every row disabled also stops here.
                if (config == null || !config.Models.Any()) { System.Windows.MessageBox.Show("Нет активных моделей."); return; }

                // Проверка путей перед запуском
                string pathValidation = ValidateExportPaths(config);
                // Validation happens before IsExporting is set, so a rejected run never shows the
                // progress bar.
                if (pathValidation != null)
                {
                    System.Windows.MessageBox.Show(pathValidation, "Проверка настроек", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return;
                }

                modelsToExport = config.Models.ToList();
                // Counts the chosen formats to size the progress bar. For example, RVT plus IFC
                // gives 2.
                formatsCount = (config.ExportRvt ? 1 : 0) + (config.ExportNwc ? 1 : 0) + (config.ExportIfc ? 1 : 0);
                // Validation has already rejected runs with no format, so this only keeps the step
                // arithmetic from using zero.
                if (formatsCount == 0) formatsCount = 1;
                // For example, 4 models times 2 formats gives 8 progress steps.
                totalModels = modelsToExport.Count * formatsCount;
                
                // UI: Начало
                IsExporting = true;
                ProgressMax = totalModels;
                ProgressValue = 0;
                // UIUpdater is called right after this so the bar and text are drawn before the
                // first model opens.
                ProgressMessage = "Открытие модели...";

                // Принудительно обновляем UI
                UIUpdater?.Invoke();
                // Выполняем экспорт по одной модели с возможностью обновления UI
                var combinedSummary = new prileren.Core.Models.BatchExportSummary();
                // Times the whole per-model loop; the elapsed time becomes the report's Duration.
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();

                // One service call per model lets progress refresh between models and yields a
                // summary per model, which is merged below.
                for (int i = 0; i < modelsToExport.Count; i++)
                {
                    var singleModel = modelsToExport[i];
                    // A fresh task is built from the current profile each time and narrowed to one
                    // model, so every call carries the same format and option settings.
                    var singleConfig = CreateTaskConfig();
                    singleConfig.Models = new System.Collections.Generic.List<prileren.Core.Models.ExportModelItem> { singleModel };
                    
                    // Callback для обновления прогресса - шагает с учётом текущей модели и размера пачки
                    void ProgressCallback(int current, int total, string msg)
                    {
                        // Progress is offset by the steps of models already finished. With 2
                        // formats, step 1 of the third model (i = 2) shows 2×2+1 = 5.
                        int baseValue = i * formatsCount;
                        ProgressValue = baseValue + current;
                        ProgressMessage = $"[{i + 1}/{modelsToExport.Count}] {msg}";
                        UIUpdater?.Invoke();
                    }
                    
                    var summary = _exportService.Export(singleConfig, ProgressCallback);
                    
                    // Накапливаем результат
                    if (summary != null)
                    {
                        // Counts are added across models, so the report shows totals for the whole
                        // batch. A null summary adds nothing.
                        combinedSummary.TotalModels += summary.TotalModels;
                        combinedSummary.RvtExported += summary.RvtExported;
                        combinedSummary.NwcExported += summary.NwcExported;
                        combinedSummary.IfcExported += summary.IfcExported;
                        if (summary.Errors != null && summary.Errors.Any())
                        {
                            // Errors from every model are gathered into one list in export order.
                            combinedSummary.Errors.AddRange(summary.Errors);
                        }
                    }
                }
                
                stopwatch.Stop();
                // The wall-clock time for all models, including time spent in UI refresh
                // callbacks.
                combinedSummary.Duration = stopwatch.Elapsed;
                
                // Hides the bar before the report opens, so the modal report is not shown over an
                // active progress display.
                IsExporting = false;
                ProgressMessage = "Готово!";
                // The bar is forced to full even if the service reported fewer steps than
                // expected.
                ProgressValue = ProgressMax;
                UIUpdater?.Invoke();

                // Показываем отчет
                if (combinedSummary.TotalModels > 0)
                {
                    // The report appears only when the service counted at least one model.
                    var reportWin = new prileren.UI.Windows.ExportReportWindow(combinedSummary);
                    try 
                    { 
                        // Making the host process's main window the owner keeps the report in
                        // front of it. Any failure here is swallowed, and the report opens without
                        // an owner.
                        if (System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle != System.IntPtr.Zero) 
                            new System.Windows.Interop.WindowInteropHelper(reportWin).Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle; 
                    } 
                    catch { }
                    
                    reportWin.ShowDialog();
                }
            }
            catch (System.Exception ex) { IsExporting = false; System.Windows.MessageBox.Show("Ошибка: " + ex.Message); }
        }

        /// <summary>
        /// Copies the selected profile's settings into a new BatchExportTask, or returns null when
        /// no project is selected. Only non-null, enabled rows are included, in list order.
        /// </summary>
        private prileren.Core.Models.BatchExportTask CreateTaskConfig()
        {
            if (SelectedProject == null) return null;
            
            // A null Models collection is treated as empty, which gives a task with no models.
            var activeModels = (SelectedProject.Models ?? new System.Collections.ObjectModel.ObservableCollection<prileren.Core.Models.ExportModelItem>())
                .Where(m => m != null && m.IsEnabled)
                .ToList();

            // Настройки чистки передаются только при сохранении RVT для передачи
            var cleanConfig = SelectedProject.RvtForTransmit ? SelectedProject.CleanupSettings : null;

            // Telegram fields are filled only when the profile enables Telegram; otherwise both
            // are null. CloseRevitAfterFinish is false here for manual runs, and RegisterTask sets
            // it to true for scheduled ones.
            return new prileren.Core.Models.BatchExportTask
            {
                Models = activeModels,
                TelegramChatId = SelectedProject.UseTelegram ? SelectedProject.TelegramChatId : null,
                TelegramToken = SelectedProject.UseTelegram ? prileren.Core.Constants.SharedBotToken : null,
                ExportRvt = SelectedProject.ExportRvt,
                ExportNwc = SelectedProject.ExportNwc,
                ExportIfc = SelectedProject.ExportIfc,
                SaveAsCentral = SelectedProject.RvtAsCentral,
                LoadLinks = SelectedProject.LoadLinks,
                CloseRevitAfterFinish = false, 
                Frequency = ScheduleFrequency,
                CleanupSettings = cleanConfig,
                
                // NWC
                NwcCoordinates = SelectedProject.NwcCoordinates,
                NwcExportElementIds = SelectedProject.NwcExportElementIds,
                NwcConvertElementProperties = SelectedProject.NwcConvertElementProperties,
                NwcFacetingFactor = SelectedProject.NwcFacetingFactor,
                NwcDivideFileIntoLevels = SelectedProject.NwcDivideFileIntoLevels,
                NwcFindMissingMaterials = SelectedProject.NwcFindMissingMaterials,
                NwcExportLinks = SelectedProject.NwcExportLinks,
                NwcExportParts = SelectedProject.NwcExportParts,
                NwcExportRoomGeometry = SelectedProject.NwcExportRoomGeometry,
                NwcExportRoomAsAttribute = SelectedProject.NwcExportRoomAsAttribute,
                NwcConvertLinkedCADFormats = SelectedProject.NwcConvertLinkedCADFormats,
                NwcExportUrls = SelectedProject.NwcExportUrls,
                NwcConvertLights = SelectedProject.NwcConvertLights,
                
                // IFC
                IfcVersion = SelectedProject.IfcVersion,
                IfcSplitWallsColumns = SelectedProject.IfcSplitWallsColumns,
                IfcExportBaseQuantities = SelectedProject.IfcExportBaseQuantities,
                IfcIncludeSteelElements = SelectedProject.IfcIncludeSteelElements,
                IfcSpaceBoundaryLevel = SelectedProject.IfcSpaceBoundaryLevel,
                IfcExportInternalRevitPropertySets = SelectedProject.IfcExportInternalRevitPropertySets,
                IfcExportIFCCommonPropertySets = SelectedProject.IfcExportIFCCommonPropertySets,
                IfcExportSchedulesAsPsets = SelectedProject.IfcExportSchedulesAsPsets,
                IfcExport2DElements = SelectedProject.IfcExport2DElements,
                IfcExportLinkedFiles = SelectedProject.IfcExportLinkedFiles,
                IfcExportBoundingBox = SelectedProject.IfcExportBoundingBox,
                IfcCoordinateBase = SelectedProject.IfcCoordinateBase,
                IfcLevelOfDetail = SelectedProject.IfcLevelOfDetail,
                IfcUseActiveViewGeometry = SelectedProject.IfcUseActiveViewGeometry,
                IfcExportPartsAsBuildingElements = SelectedProject.IfcExportPartsAsBuildingElements,
                IfcStoreIFCGUID = SelectedProject.IfcStoreIFCGUID,
                IfcFileType = SelectedProject.IfcFileType,
                IfcIncludeAllSites = SelectedProject.IfcIncludeAllSites,
                IfcExportRoomsIn3D = SelectedProject.IfcExportRoomsIn3D,
                IfcAllowSolidModelMixedRepresentation = SelectedProject.IfcAllowSolidModelMixedRepresentation,
                IfcUseFamilyAndTypeNameForReference = SelectedProject.IfcUseFamilyAndTypeNameForReference,
                IfcUse2DRoomBoundariesForVolume = SelectedProject.IfcUse2DRoomBoundariesForVolume,
                IfcIncludeSiteElevation = SelectedProject.IfcIncludeSiteElevation,
                IfcTessellationAsTriangulation = SelectedProject.IfcTessellationAsTriangulation,
                IfcUseTypeNameOnlyForIfcEntity = SelectedProject.IfcUseTypeNameOnlyForIfcEntity,
                IfcUseVisibleRevitNameForIfcEntity = SelectedProject.IfcUseVisibleRevitNameForIfcEntity,
                IfcExportMaterialPropertySets = SelectedProject.IfcExportMaterialPropertySets,
                IfcExportOnlySchedulesContainingPset = SelectedProject.IfcExportOnlySchedulesContainingPset,
                IfcExportUserDefinedPsets = SelectedProject.IfcExportUserDefinedPsets,
                IfcUserDefinedPsetsPath = SelectedProject.IfcUserDefinedPsetsPath,
                IfcExportMappingTable = SelectedProject.IfcExportMappingTable,
                IfcMappingTablePath = SelectedProject.IfcMappingTablePath
            };
        }
        /// <summary>
        /// Collects every problem into one message instead of stopping at the first. It returns
        /// null when nothing is wrong, and callers treat null as a pass.
        /// </summary>
        private string ValidateExportPaths(prileren.Core.Models.BatchExportTask config)
        {
            var issues = new System.Collections.Generic.List<string>();
            
            foreach (var model in config.Models)
            {
                // The name is taken before the empty-path check. For a null path it is null, and
                // that row is then reported by its Index instead.
                string modelName = System.IO.Path.GetFileNameWithoutExtension(model.ModelPath);
                
                if (string.IsNullOrWhiteSpace(model.ModelPath))
                {
                    // A row without a model path skips the folder checks, so it produces one
                    // message rather than several.
                    issues.Add($"Модель №{model.Index}: не указан путь к файлу");
                    continue;
                }
                
                // Проверяем каждый включённый формат
                if (config.ExportRvt && string.IsNullOrWhiteSpace(model.SavePath))
                    issues.Add($"{modelName}: не указана папка сохранения RVT");
                
                // Only formats enabled for the run are checked, so an empty NWC folder is accepted
                // while NWC is off.
                if (config.ExportNwc && string.IsNullOrWhiteSpace(model.SavePathNwc))
                    issues.Add($"{modelName}: не указана папка сохранения NWC");
                
                if (config.ExportIfc && string.IsNullOrWhiteSpace(model.SavePathIfc))
                    issues.Add($"{modelName}: не указана папка сохранения IFC");
            }
            
            // Проверяем что хотя бы один формат выбран
            if (!config.ExportRvt && !config.ExportNwc && !config.ExportIfc)
            {
                // Checked after the per-row loop, so this message appears after any row problems.
                issues.Add("Не выбран ни один формат экспорта");
            }
            
            if (issues.Count == 0) return null;
            
            // For example, two issues produce the heading, a blank line, then two bullet lines.
            return "Обнаружены проблемы:\n\n" + string.Join("\n", issues.Select(i => "• " + i));
        }

        /// <summary>
        /// Reads a file in the same shape the state repository stores. It replaces every profile,
        /// re-selects the stored index, then persists the result as the current state.
        /// </summary>
        private void ImportConfig()
        {
            try
            {
                var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "JSON Config (*.json)|*.json", Title = "Импорт" };
                if (dlg.ShowDialog() == true)
                {
                    var state = Newtonsoft.Json.JsonConvert.DeserializeObject<prileren.Core.Settings.BatchExporterState>(System.IO.File.ReadAllText(dlg.FileName));
                    // A file that parses without Projects changes nothing and shows no message.
                    if (state != null && state.Projects != null)
                    {
                        // Setting SelectedProject afterwards clears the model selection, so no
                        // stale rows from old profiles remain selected.
                        Projects.Clear(); foreach (var p in state.Projects) Projects.Add(p);
                        // An out-of-range index falls back to the first project. For example,
                        // index 5 with 3 projects selects the first. An empty list leaves
                        // SelectedProject null.
                        SelectedProject = (state.LastActiveProjectIndex >= 0 && state.LastActiveProjectIndex < Projects.Count) ? Projects[state.LastActiveProjectIndex] : Projects.FirstOrDefault();
                        System.Windows.MessageBox.Show("Конфигурация загружена!"); SaveState();
                    }
                }
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show("Ошибка: " + ex.Message); }
        }

        /// <summary>
        /// The default file name carries the current date in yyyy-MM-dd form. The index written is
        /// -1 when no project is selected, and loading treats -1 as out of range.
        /// </summary>
        private void ExportConfig()
        {
            try
            {
                var dlg = new Microsoft.Win32.SaveFileDialog { Filter = "JSON Config (*.json)|*.json", FileName = $"prileren_Config_{System.DateTime.Now:yyyy-MM-dd}.json", Title = "Экспорт" };
                if (dlg.ShowDialog() == true)
                {
                    var state = new prileren.Core.Settings.BatchExporterState { Projects = Projects.ToList(), LastActiveProjectIndex = Projects.IndexOf(SelectedProject) };
                    System.IO.File.WriteAllText(dlg.FileName, Newtonsoft.Json.JsonConvert.SerializeObject(state, Newtonsoft.Json.Formatting.Indented));
                    System.Windows.MessageBox.Show("Конфигурация сохранена!");
                }
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show("Ошибка: " + ex.Message); }
        }

        /// <summary>
        /// setPath decides which profile field receives the file. SaveState runs only after a
        /// confirmed pick.
        /// </summary>
        private void SelectTxtFile(System.Action<string> setPath)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*", Title = "Выберите файл" };
            if (dlg.ShowDialog() == true) { setPath(dlg.FileName); SaveState(); }
        }

        /// <summary>
        /// Uses the same index fallback as ImportConfig, but reads from the repository instead of a
        /// chosen file.
        /// </summary>
        private void LoadState()
        {
            // A null state, or one without Projects, leaves the list empty, and the check below
            // then creates a project.
            var state = _stateRepository.Load();
            if (state != null && state.Projects != null)
            {
                Projects.Clear(); foreach (var p in state.Projects) Projects.Add(p);
                SelectedProject = (state.LastActiveProjectIndex >= 0 && state.LastActiveProjectIndex < Projects.Count) ? Projects[state.LastActiveProjectIndex] : Projects.FirstOrDefault();
            }
            // Guarantees at least one profile after startup. AddProject also selects and saves it.
            if (!Projects.Any()) AddProject();
        }

        /// <summary>
        /// Rewrites the full list on every call. IndexOf returns -1 when no project is selected.
        /// </summary>
        private void SaveState() => _stateRepository.Save(new prileren.Core.Settings.BatchExporterState { Projects = Projects.ToList(), LastActiveProjectIndex = Projects.IndexOf(SelectedProject) });

        private void AddProject()
        {
            // Starts at count plus one and steps past names already taken. For example, with
            // projects numbered 1 and 3, the count gives 3, which is taken, so the new project
            // gets 4.
            int number = Projects.Count + 1;
            while (Projects.Any(p => p.Name == $"Проект {number}")) number++;
            var newProj = new prileren.Core.Models.ProjectProfile
            {
                Name = $"Проект {number}",
                Models = new System.Collections.ObjectModel.ObservableCollection<prileren.Core.Models.ExportModelItem>()
            };
            Projects.Add(newProj);
            // Selecting the new project clears the model selection and makes it the target of
            // later model commands.
            SelectedProject = newProj;
            SaveState();
        }

        private void RemoveProject(prileren.Core.Models.ProjectProfile projectToRemove)
        {
            if (projectToRemove == null || !Projects.Contains(projectToRemove)) return;
            
            // Only removing the selected project needs a new selection. Removing any other project
            // leaves the current selection alone.
            if (SelectedProject == projectToRemove)
            {
                int removedIdx = Projects.IndexOf(projectToRemove);
                Projects.Remove(projectToRemove);
                if (Projects.Any())
                {
                    // Selects the project that moved into the removed slot, or the last one when
                    // the removed project was last. For example, removing index 1 of A, B, C
                    // selects C.
                    SelectedProject = Projects.ElementAtOrDefault(removedIdx) ?? Projects.Last();
                }
                else
                {
                    // Removing the only project creates a fresh one, which AddProject selects and
                    // saves.
                    AddProject();
                }
            }
            else
            {
                // Removing an unselected project leaves SelectedProject and the model selection
                // unchanged.
                Projects.Remove(projectToRemove);
            }
            
            SaveState();
        }

        private void AddModel()
        {
            if (SelectedProject == null) return;
            if (SelectedProject.Models == null) SelectedProject.Models = new System.Collections.ObjectModel.ObservableCollection<prileren.Core.Models.ExportModelItem>();
            // Adds a blank row at the end; its model and save paths are filled later through the
            // pickers.
            SelectedProject.Models.Add(new prileren.Core.Models.ExportModelItem { Index = SelectedProject.Models.Count + 1 });
            Reindex(); SaveState();
        }

        /// <summary>
        /// Sets 1-based Index values that match list positions. It runs after every add, remove or
        /// move, so validation messages and the grid show the current order.
        /// </summary>
        private void Reindex() { if (SelectedProject?.Models != null) for (int i = 0; i < SelectedProject.Models.Count; i++) SelectedProject.Models[i].Index = i + 1; }

        private void OpenScheduleSettings()
        {
            CheckCurrentTask(); // Обновляем статус перед открытием
            // The window receives this view model itself, so it edits the frequency, time and day
            // properties directly.
            var win = new prileren.UI.Windows.ScheduleSettingsWindow(this);
            if (win.ShowDialog() == true) RegisterTask();
        }
        /// <summary>
        /// Both settings windows bind directly to the selected profile, so edits land on it at
        /// once. Nothing is saved here; the next SaveState persists the changes.
        /// </summary>
        private void OpenNwcSettings() { var win = new prileren.UI.Windows.NwcSettingsWindow { DataContext = SelectedProject }; win.ShowDialog(); }
        private void OpenIfcSettings() { var win = new prileren.UI.Windows.IfcSettingsWindow { DataContext = SelectedProject }; win.ShowDialog(); }

        private void OpenCleanupSettings()
        {
            if (SelectedProject == null) return;
            // Cleanup settings are created on first use, so the window always receives a non-null
            // object.
            if (SelectedProject.CleanupSettings == null) SelectedProject.CleanupSettings = new prileren.Core.Models.TransmitSettings();
            var win = new prileren.UI.Windows.CleanupSettingsWindow(SelectedProject.CleanupSettings);
            if (win.ShowDialog() == true)
            {
                // State is saved only when the dialog is confirmed.
                SaveState();
            }
        }

        /// <summary>
        /// setPath decides which of the row's paths receives the folder. SaveState runs only after
        /// a confirmed pick.
        /// </summary>
        private void PickFolder(prileren.Core.Models.ExportModelItem m, System.Action<string> setPath) { var dialog = new prileren.UI.Utils.ModernFolderDialog(); if (dialog.ShowDialog(null)==true) { setPath(dialog.SelectedPath); SaveState(); } }
        private void SelectLocalModel(prileren.Core.Models.ExportModelItem m)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "*.rvt|*.rvt" };
            if (dialog.ShowDialog() == true)
            {
                m.ModelPath = dialog.FileName;
                // Output names are derived the same way as for dropped files, with both suffixes
                // removed, for example Tower_detached gives Tower.
                var name = System.IO.Path.GetFileNameWithoutExtension(dialog.FileName).Replace("_detached", "").Replace("_отсоединено", "");
                m.NwcFileName = name + ".nwc"; m.IfcFileName = name + ".ifc";
                SaveState();
            }
        }

        private void OpenRevitServerBrowser(prileren.Core.Models.ExportModelItem m)
        {
            var dialog = new prileren.UI.Windows.RevitServerBrowserWindow(_revitVersion);
            if (dialog.ShowDialog() == true && dialog.SelectedModels.Any())
            {
                // 1. Заполняем текущую строку (в которой открыли окно)
                var firstNode = dialog.SelectedModels.First();
                // The first chosen model fills the row where the button was clicked, and that row
                // keeps its save folders and view name.
                m.ModelPath = firstNode.ToRsnUserPath();
                m.IsRevitServer = true;

                var firstName = System.IO.Path.GetFileNameWithoutExtension(firstNode.Name).Replace("_detached", "").Replace("_отсоединено", "");
                m.NwcFileName = firstName + ".nwc"; m.IfcFileName = firstName + ".ifc";

                // 2. Если выбрано больше одного файла, добавляем остальные как новые строки
                for (int i = 1; i < dialog.SelectedModels.Count; i++)
                {
                    // Every further chosen model becomes a new row at the end of the project. Each
                    // copies the clicked row's save folders and view name.
                    var node = dialog.SelectedModels[i];
                    var fileName = System.IO.Path.GetFileNameWithoutExtension(node.Name).Replace("_detached", "").Replace("_отсоединено", "");

                    SelectedProject.Models.Add(new prileren.Core.Models.ExportModelItem
                    {
                        ModelPath = node.ToRsnUserPath(),
                        IsEnabled = true,
                        SavePath = m.SavePath,
                        SavePathNwc = m.SavePathNwc,
                        SavePathIfc = m.SavePathIfc,
                        ExportViewName = m.ExportViewName,
                        NwcFileName = fileName + ".nwc",
                        IfcFileName = fileName + ".ifc",
                        IsRevitServer = true
                    });
                }

                // Reindex assigns Index values to the appended rows, which are created without
                // one.
                Reindex();
                SaveState();
            }
        }

        private void CheckCurrentTask()
        {
            if (SelectedProject == null) return;
            // The task name is built from the current project name, so the task found here depends
            // on what the project is called now.
            string taskName = "prileren_" + SelectedProject.Name;
            try
            {
                using (var ts = new Microsoft.Win32.TaskScheduler.TaskService())
                {
                    // The true argument searches all scheduler folders, not only the root folder.
                    var task = ts.FindTask(taskName, true);
                    if (task != null)
                    {
                        System.DateTime nextRun = task.NextRunTime;
                        // The library returns DateTime.MinValue when the scheduler reports no
                        // upcoming run.
                        string nextRunStr = nextRun == System.DateTime.MinValue ? "Не запланировано" : nextRun.ToString("dd.MM.yyyy HH:mm");

                        CurrentTaskStatus = $"✅ ЗАДАЧА АКТИВНА\nСледующий запуск: {nextRunStr}";
                        HasActiveTask = true;
                    }
                    else
                    {
                        CurrentTaskStatus = "ℹ️ Нет активных задач для этого проекта.";
                        HasActiveTask = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any scheduler access failure is shown as status text instead of a message box,
                // and HasActiveTask is reported as false.
                CurrentTaskStatus = "Ошибка проверки: " + ex.Message;
                HasActiveTask = false;
            }
        }

        private void DeleteCurrentTask()
        {
            if (SelectedProject == null) return;
            // Stops unless the user answers Yes.
            if (System.Windows.MessageBox.Show($"Удалить задачу авто-экспорта для проекта '{SelectedProject.Name}'?", "Подтверждение", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes) return;

            string taskName = "prileren_" + SelectedProject.Name;
            try
            {
                using (var ts = new Microsoft.Win32.TaskScheduler.TaskService())
                {
                    // The false argument means a missing task does not throw. Other failures go to
                    // the catch below.
                    ts.RootFolder.DeleteTask(taskName, false);
                    System.Windows.MessageBox.Show("Задача успешно удалена.", "Планировщик", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    // Refreshes the status text and HasActiveTask so the window reflects the
                    // deletion.
                    CheckCurrentTask();
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Ошибка при удалении: " + ex.Message, "Ошибка", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Регистрирует в Windows Task Scheduler (Планировщике задач) запуск авто-экспорта.
        /// 1. Создает BatchExportTask
        /// 2. Сохраняет его в JSON 
        /// 3. Регистрирует задачу в корневой папке планировщика
        /// </summary>
        public void RegisterTask()
        {
            try
            {
                var config = CreateTaskConfig();
                // Same null and empty checks as Export, so a project with every row disabled
                // cannot be scheduled.
                if (config == null || !config.Models.Any()) { System.Windows.MessageBox.Show("Нет моделей для экспорта."); return; }

                // Проверка путей
                string pathValidation = ValidateExportPaths(config);
                if (pathValidation != null)
                {
                    System.Windows.MessageBox.Show(pathValidation, "Проверка настроек", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return;
                }

                // Scheduled runs close Revit when finished. Manual runs from Export keep it open.
                config.CloseRevitAfterFinish = true;
                prileren.Core.AppPaths.EnsureDirectories();
                // One JSON file per project name in the tasks folder. Registering again overwrites
                // it.
                string jsonPath = System.IO.Path.Combine(prileren.Core.AppPaths.TasksDir, $"Task_{SelectedProject.Name}.json");
                System.IO.File.WriteAllText(jsonPath, Newtonsoft.Json.JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented));

                using (var ts = new Microsoft.Win32.TaskScheduler.TaskService())
                {
                    string taskName = "prileren_" + SelectedProject.Name;
                    // Removes any task with the same name before creating the new one. Any error
                    // here is ignored and registration continues.
                    try { ts.RootFolder.DeleteTask(taskName, false); } catch { }
                    var td = ts.NewTask();
                    td.RegistrationInfo.Description = $"Авто-экспорт: {SelectedProject.Name}";
                    td.RegistrationInfo.Author = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                    // InteractiveToken runs the task only while this user is logged on, inside
                    // their session, so no password is passed at registration.
                    td.Principal.LogonType = Microsoft.Win32.TaskScheduler.TaskLogonType.InteractiveToken;
                    td.Principal.UserId = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                    td.Settings.Priority = System.Diagnostics.ProcessPriorityClass.Normal;
                    // The scheduler stops the run after four hours, and WakeToRun lets it wake the
                    // machine for the start time.
                    td.Settings.ExecutionTimeLimit = System.TimeSpan.FromHours(4);
                    td.Settings.WakeToRun = true;
                    td.Settings.Enabled = true;

                    // Uses today at the chosen time, moved one day ahead if that time has passed.
                    // For example, at 23:30 with 23:00 chosen, the first start is tomorrow at
                    // 23:00.
                    System.DateTime targetTime = System.DateTime.Today.Add(ScheduledTime.TimeOfDay);
                    if (targetTime < System.DateTime.Now) targetTime = targetTime.AddDays(1);

                    // One trigger per frequency. A frequency outside these three adds no trigger.
                    if (ScheduleFrequency == prileren.Core.Settings.TaskFrequency.Daily)
                        td.Triggers.Add(new Microsoft.Win32.TaskScheduler.DailyTrigger { DaysInterval = 1, StartBoundary = targetTime });
                    else if (ScheduleFrequency == prileren.Core.Settings.TaskFrequency.Weekly)
                        td.Triggers.Add(new Microsoft.Win32.TaskScheduler.WeeklyTrigger { WeeksInterval = 1, DaysOfWeek = GetSelectedDays(), StartBoundary = targetTime });
                    else if (ScheduleFrequency == prileren.Core.Settings.TaskFrequency.Monthly)
                        td.Triggers.Add(new Microsoft.Win32.TaskScheduler.MonthlyTrigger { DaysOfMonth = new[] { RunDayOfMonth }, MonthsOfYear = Microsoft.Win32.TaskScheduler.MonthsOfTheYear.AllMonths, StartBoundary = targetTime });

                    // The current process executable is relaunched with the task argument pointing
                    // at the JSON file. The quotes keep paths containing spaces in one argument.
                    string appPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                    td.Actions.Add(new Microsoft.Win32.TaskScheduler.ExecAction(appPath, $"/prileren_task:\"{jsonPath}\""));
                    // CreateOrUpdate, together with the delete above, leaves exactly one task
                    // under this name, registered for the current user.
                    ts.RootFolder.RegisterTaskDefinition(taskName, td, Microsoft.Win32.TaskScheduler.TaskCreation.CreateOrUpdate, td.Principal.UserId, null, Microsoft.Win32.TaskScheduler.TaskLogonType.InteractiveToken);
                }

                System.Windows.MessageBox.Show($"Задача успешно создана!\nЗапуск: {ScheduledTime:HH:mm}", "Планировщик", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                // Refreshes the status so the next run time shows right after registration.
                CheckCurrentTask();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show($"Ошибка создания задачи:\n{ex.Message}\n\nПопробуйте запустить Revit от имени Администратора.", "Ошибка", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private Microsoft.Win32.TaskScheduler.DaysOfTheWeek GetSelectedDays()
        {
            // Starts from an empty mask and adds one bit per checked day.
            Microsoft.Win32.TaskScheduler.DaysOfTheWeek days = 0;
            if (RunMon) days |= Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Monday;
            if (RunTue) days |= Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Tuesday;
            if (RunWed) days |= Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Wednesday;
            if (RunThu) days |= Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Thursday;
            if (RunFri) days |= Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Friday;
            if (RunSat) days |= Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Saturday;
            if (RunSun) days |= Microsoft.Win32.TaskScheduler.DaysOfTheWeek.Sunday;
            // For example, Monday and Wednesday give a two-day mask. No checked days gives
            // AllDays, so the weekly trigger is never left without days.
            return days == 0 ? Microsoft.Win32.TaskScheduler.DaysOfTheWeek.AllDays : days;
        }

        // ==========================================
        // 4. СИСТЕМНЫЕ МЕТОДЫ
        // ==========================================
        /// <summary> Событие для уведомления элементов UI об изменениях свойств (MVVM) </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter here passes the name explicitly with nameof. CallerMemberName fills it in
        /// only when the argument is omitted.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
