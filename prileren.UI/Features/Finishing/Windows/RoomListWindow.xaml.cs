/*
 * Window code-behind for writing room lists onto finish elements. The user picks the categories
 * (walls, floors, ceilings and user-added groups), a grouping mode, the source and target
 * parameter names and whether to write to the type. These choices are restored from a JSON file at
 * AppPaths.RoomListConfig and saved back on execute and on close. Execute builds a
 * RoomListSettings object, installs a closure through setHandlerAction and raises the external
 * event. The closure later runs with a UIApplication, reads the selection if needed, calls
 * RoomListLogic.ExecuteListAggregation and shows the returned text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using prileren.Core;
using prileren.Core.Features.Finishing.Services;
using prileren.Core.Features.Finishing.Settings;

namespace prileren.UI.Features.Finishing.Windows
{
    public partial class RoomListWindow : Window
    {
        /// <summary>
        /// Placeholder that is prepended only to the two grouping combos. It is a real item, so
        /// choosing it yields this string rather than null from SelectedItem?.ToString().
        /// </summary>
        private const string NoParam = "-- не выбрано --";

        /// <summary>
        /// Rows for user-added category groups, bound through DataContext = this; each row carries
        /// a name, a category and a Process flag, and rows are restored from saved settings.
        /// </summary>
        public ObservableCollection<SimpleDynamicCategoryVM> DynamicCategories { get; set; } = new ObservableCollection<SimpleDynamicCategoryVM>();

        /// <summary>
        /// Display name to category map bound to CmbNewCategory; BtnAddDynamicCategory_Click casts
        /// the combo's SelectedValue to BuiltInCategory, so the binding has to expose each pair's
        /// value.
        /// </summary>
        public Dictionary<string, BuiltInCategory> AvailableRevitCategories { get; set; } = new Dictionary<string, BuiltInCategory>
        {
            { "Колонны", BuiltInCategory.OST_Columns },
            { "Несущие колонны", BuiltInCategory.OST_StructuralColumns },
            { "Двери", BuiltInCategory.OST_Doors },
            { "Окна", BuiltInCategory.OST_Windows },
            { "Обобщенные модели", BuiltInCategory.OST_GenericModel },
            { "Каркас несущий", BuiltInCategory.OST_StructuralFraming },
            { "Стены", BuiltInCategory.OST_Walls },
            { "Полы", BuiltInCategory.OST_Floors },
            { "Потолки", BuiltInCategory.OST_Ceilings },
            { "Крыши", BuiltInCategory.OST_Roofs },
            { "Фундамент", BuiltInCategory.OST_StructuralFoundation }
        };

        private readonly ExternalEvent _externalEvent;
        /// <summary>
        /// Installs the work the external event handler will run; it has to be called before
        /// _externalEvent.Raise so that the raised event executes the newest closure.
        /// </summary>
        private readonly Action<Action<UIApplication>> _setHandlerAction;
        private readonly string _settingsPath = AppPaths.RoomListConfig;

        public RoomListWindow(ExternalEvent externalEvent, Action<Action<UIApplication>> setHandlerAction, List<string> paramNames,
                              int selRooms, int totalRooms, int selAreas, int totalAreas, int selSpaces, int totalSpaces)
        {
            InitializeComponent();
            DataContext = this;
            _externalEvent = externalEvent;
            _setHandlerAction = setHandlerAction;

            // The six counts are used only for this summary line.
            TxtSelectionInfo.Text = $"Выбрано: помещений {selRooms} из {totalRooms}, зон {selAreas} из {totalAreas}, пространств {selSpaces} из {totalSpaces}";

            // One list object is shared by both grouping combos; the source and target combos get
            // the parameter names without the placeholder.
            var groupParams = new List<string> { NoParam };
            groupParams.AddRange(paramNames);
            CmbGroupParam1.ItemsSource = groupParams;
            CmbGroupParam2.ItemsSource = groupParams;
            CmbSourceParam.ItemsSource = paramNames;
            CmbTargetParam.ItemsSource = paramNames;

            CmbNewCategory.ItemsSource = AvailableRevitCategories;
            CmbNewCategory.SelectedIndex = 0;

            // Must run after the ItemsSource assignments, because LoadSettings checks
            // CmbGroupParam1.Items.Contains and sets the combos' text.
            LoadSettings();

            // Fallbacks when no file exists or a saved name is not in the current list: the
            // grouping combos drop to the placeholder, and source and target drop to the first
            // parameter only if there is one.
            if (CmbGroupParam1.SelectedItem == null) CmbGroupParam1.SelectedIndex = 0;
            if (CmbGroupParam2.SelectedItem == null) CmbGroupParam2.SelectedIndex = 0;
            if (string.IsNullOrEmpty(CmbSourceParam.Text) && paramNames.Count > 0) CmbSourceParam.SelectedIndex = 0;
            if (string.IsNullOrEmpty(CmbTargetParam.Text) && paramNames.Count > 0) CmbTargetParam.SelectedIndex = 0;

            // Called by hand to sync the combos' enabled state with the radio button that
            // LoadSettings just restored.
            Grouping_Changed(null, null);
        }

        private void Grouping_Changed(object sender, RoutedEventArgs e)
        {
            // A radio button's event can fire while InitializeComponent is still building the
            // window, before these combos exist, so the handler exits until they do.
            if (CmbGroupParam1 == null || CmbGroupParam2 == null) return;
            // Only custom grouping uses the two parameter combos; level and project grouping
            // disable them.
            bool custom = RbGroupCustom.IsChecked == true;
            CmbGroupParam1.IsEnabled = custom;
            CmbGroupParam2.IsEnabled = custom;
        }

        private void BtnAddDynamicCategory_Click(object sender, RoutedEventArgs e)
        {
            // The name is trimmed and must not be empty. Duplicate names and categories are
            // allowed here, and BtnExecute_Click removes repeated categories later.
            string name = TxtNewGroupName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show("Введите название группы!", "Внимание");
                return;
            }

            // With no category chosen, the click does nothing and shows no message.
            if (CmbNewCategory.SelectedValue == null) return;
            BuiltInCategory cat = (BuiltInCategory)CmbNewCategory.SelectedValue;

            DynamicCategories.Add(new SimpleDynamicCategoryVM(name, cat));
            // Only the name box is cleared; the chosen category stays for the next add.
            TxtNewGroupName.Text = "";
        }

        private void BtnRemoveDynamicCategory_Click(object sender, RoutedEventArgs e)
        {
            // The remove button's Tag holds its row; if the Tag is anything else, nothing is
            // removed.
            if ((sender as Button)?.Tag is SimpleDynamicCategoryVM cat)
            {
                DynamicCategories.Remove(cat);
            }
        }

        private void LoadSettings()
        {
            try
            {
                // A missing file leaves the controls unchanged, and any read or JSON error is
                // swallowed, so the window opens with its defaults.
                if (File.Exists(_settingsPath))
                {
                    string json = File.ReadAllText(_settingsPath);
                    RoomListWindowSettings settings = JsonConvert.DeserializeObject<RoomListWindowSettings>(json);

                    if (settings != null)
                    {
                        RbAllElements.IsChecked = settings.UseAllElements;
                        // Both radio buttons are set explicitly rather than relying on group
                        // exclusion.
                        RbSelectedElements.IsChecked = !settings.UseAllElements;

                        ChkWalls.IsChecked = settings.ChkWalls;
                        ChkFloors.IsChecked = settings.ChkFloors;
                        ChkCeilings.IsChecked = settings.ChkCeilings;

                        // If several flags are saved, Level wins over Custom; if none is set,
                        // Project is used.
                        if (settings.RbGroupLevel) RbGroupLevel.IsChecked = true;
                        else if (settings.RbGroupCustom) RbGroupCustom.IsChecked = true;
                        else RbGroupProject.IsChecked = true;

                        // A saved grouping parameter is restored only if the current list still
                        // has it; otherwise the selection stays empty and the constructor falls
                        // back to the placeholder.
                        if (settings.GroupParam1 != null && CmbGroupParam1.Items.Contains(settings.GroupParam1)) CmbGroupParam1.SelectedItem = settings.GroupParam1;
                        if (settings.GroupParam2 != null && CmbGroupParam2.Items.Contains(settings.GroupParam2)) CmbGroupParam2.SelectedItem = settings.GroupParam2;

                        // Source and target are set through Text, so a saved name comes back even
                        // when the current parameter list does not contain it.
                        if (settings.SourceParam != null) CmbSourceParam.Text = settings.SourceParam;
                        if (settings.TargetParam != null) CmbTargetParam.Text = settings.TargetParam;
                        ChkWriteToType.IsChecked = settings.WriteToType;

                        if (settings.DynamicCategories != null)
                        {
                            foreach (var savedCat in settings.DynamicCategories)
                            {
                                // The saved integer is cast back to BuiltInCategory, and the saved
                                // Process flag is restored on each row.
                                DynamicCategories.Add(new SimpleDynamicCategoryVM(savedCat.GroupName, (BuiltInCategory)savedCat.CategoryInt)
                                {
                                    Process = savedCat.Process
                                });
                            }
                        }
                    }
                }
            }
            catch { }
        }

        private void SaveSettings()
        {
            try
            {
                // Snapshot of the controls; each IsChecked is compared with true, so null counts
                // as false. Parameter texts are trimmed, and categories are stored as integers.
                var settings = new RoomListWindowSettings
                {
                    UseAllElements = RbAllElements.IsChecked == true,

                    ChkWalls = ChkWalls.IsChecked == true,
                    ChkFloors = ChkFloors.IsChecked == true,
                    ChkCeilings = ChkCeilings.IsChecked == true,

                    RbGroupProject = RbGroupProject.IsChecked == true,
                    RbGroupLevel = RbGroupLevel.IsChecked == true,
                    RbGroupCustom = RbGroupCustom.IsChecked == true,

                    GroupParam1 = CmbGroupParam1.SelectedItem?.ToString(),
                    GroupParam2 = CmbGroupParam2.SelectedItem?.ToString(),

                    SourceParam = CmbSourceParam.Text.Trim(),
                    WriteToType = ChkWriteToType.IsChecked == true,
                    TargetParam = CmbTargetParam.Text.Trim(),

                    DynamicCategories = DynamicCategories.Select(x => new SimpleCategorySaveData
                    {
                        Process = x.Process,
                        GroupName = x.GroupName,
                        CategoryInt = (int)x.Category
                    }).ToList()
                };

                // The folder is created first because WriteAllText fails when the directory is
                // missing.
                string dir = Path.GetDirectoryName(_settingsPath);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                // Replaces the whole file; any error is swallowed so that closing the window is
                // never blocked.
                File.WriteAllText(_settingsPath, JsonConvert.SerializeObject(settings));
            }
            catch { }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Because saving happens on closing, leaving with Cancel also keeps the current
            // choices.
            SaveSettings();
        }

        private void BtnExecute_Click(object sender, RoutedEventArgs e)
        {
            // The fixed categories come first, then dynamic groups with Process set. Contains
            // stops repeats: a dynamic group for walls with ChkWalls ticked adds OST_Walls once.
            var categories = new List<BuiltInCategory>();
            if (ChkWalls.IsChecked == true) categories.Add(BuiltInCategory.OST_Walls);
            if (ChkFloors.IsChecked == true) categories.Add(BuiltInCategory.OST_Floors);
            if (ChkCeilings.IsChecked == true) categories.Add(BuiltInCategory.OST_Ceilings);
            foreach (var cat in DynamicCategories)
            {
                if (cat.Process && !categories.Contains(cat.Category)) categories.Add(cat.Category);
            }

            // With no category, a warning is shown and nothing is saved or raised.
            if (categories.Count == 0)
            {
                MessageBox.Show("Выберите хотя бы одну категорию отделки для обработки.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string sourceParam = CmbSourceParam.Text.Trim();
            string targetParam = CmbTargetParam.Text.Trim();
            if (string.IsNullOrEmpty(sourceParam) || string.IsNullOrEmpty(targetParam))
            {
                MessageBox.Show("Укажите параметр номера помещения и параметр для записи списка.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Saved here as well as on close, so the choices used for this run are on disk before
            // the work starts.
            SaveSettings();

            // Grouping mode uses the same precedence as LoadSettings: Level, then Custom, then
            // Project. CustomParam1 and CustomParam2 are filled in every mode and may hold the
            // placeholder text.
            RoomListSettings settings = new RoomListSettings
            {
                UseAllElements = RbAllElements.IsChecked == true,
                Categories = categories,
                WriteToType = ChkWriteToType.IsChecked == true,
                GroupMode = RbGroupLevel.IsChecked == true ? GroupingMode.Level
                          : RbGroupCustom.IsChecked == true ? GroupingMode.Custom
                          : GroupingMode.Project,
                CustomParam1 = CmbGroupParam1.SelectedItem?.ToString(),
                CustomParam2 = CmbGroupParam2.SelectedItem?.ToString(),
                SourceParamName = sourceParam,
                TargetParamName = targetParam
            };

            // Topmost is switched off before the job and switched on again by the closure only
            // after TaskDialog.Show returns.
            this.Topmost = false;

            // The closure runs later, when Revit handles the external event, and captures the
            // settings object built above.
            _setHandlerAction(app =>
            {
                Document doc = app.ActiveUIDocument.Document;
                // The selection is read when the closure runs, not when the button was clicked.
                if (!settings.UseAllElements)
                {
                    settings.SelectedElementIds = app.ActiveUIDocument.Selection.GetElementIds();
                }

                RoomListLogic logic = new RoomListLogic();
                string result = logic.ExecuteListAggregation(doc, settings);

                TaskDialog.Show("bim-helper", result);
                // The window's Topmost is set through its Dispatcher so that the change runs on
                // the window's own thread.
                Dispatcher.Invoke(() => this.Topmost = true);
            });

            // Raise only queues the event, so this method returns before the aggregation has run.
            _externalEvent.Raise();
        }

        /// <summary>
        /// Closing fires Window_Closing, which saves the settings.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e) => this.Close();
    }
}
