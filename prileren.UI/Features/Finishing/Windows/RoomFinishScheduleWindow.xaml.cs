/*
 * Collects the options for a room finish schedule in Revit and hands them to
 * RoomFinishScheduleLogic through an external event. Walls, floors and ceilings have fixed
 * controls, and the user can add any number of extra category groups (DynamicCategoryVM). The
 * constructor fills the combo boxes from the parameter lists it is given and then restores saved
 * choices from a JSON file. Change handlers are attached only in Window_Loaded, so the values set
 * while restoring do not rebuild the preview one by one. Settings are saved again on closing and
 * before each run. The run sets a handler action first and then raises the event.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.Core;
using prileren.Core.Features.Finishing.Services;
using prileren.Core.Features.Finishing.Settings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ComboBox = System.Windows.Controls.ComboBox;

namespace prileren.UI.Features.Finishing.Windows
{
    public partial class RoomFinishScheduleWindow : Window
    {
        /// <summary>
        /// Raised at the end of BtnExecute_Click. The Revit work happens only when Revit processes
        /// this event, not during the click.
        /// </summary>
        private readonly ExternalEvent _externalEvent;
        /// <summary>
        /// Installs the action the external event handler will run. It must be called before
        /// _externalEvent.Raise so the raised event runs the current settings.
        /// </summary>
        private readonly Action<Action<UIApplication>> _setHandlerAction;

        /// <summary>
        /// Category → parameter name → set of distinct values. UpdateCategoryValues reads it to
        /// fill the filter value lists, and it is shared with every DynamicCategoryVM.
        /// </summary>
        private readonly Dictionary<BuiltInCategory, Dictionary<string, HashSet<string>>> _categoryData;
        /// <summary>
        /// Filter parameters with a "no filter" entry at index 0. UpdateCategoryValues treats index
        /// 0, and no selection, as no filter.
        /// </summary>
        private List<string> _filterParamsBase;
        /// <summary>
        /// The same list instance as the finishParams constructor argument, not a copy.
        /// </summary>
        private List<string> _descParamsBase;
        private readonly string _settingsPath = AppPaths.FinishScheduleConfig;

        /// <summary>
        /// User-added category groups. Each adds two preview columns and, when Process is set, one
        /// entry to the run settings.
        /// </summary>
        public ObservableCollection<DynamicCategoryVM> DynamicCategories { get; set; } = new ObservableCollection<DynamicCategoryVM>();

        /// <summary>
        /// Display labels mapped to the categories that can be picked for a new dynamic group.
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

        public RoomFinishScheduleWindow(ExternalEvent externalEvent, Action<Action<UIApplication>> setHandlerAction, List<string> roomParams, List<string> finishParams, Dictionary<BuiltInCategory, Dictionary<string, HashSet<string>>> categoryData)
        {
            InitializeComponent();
            this.DataContext = this;

            _externalEvent = externalEvent;
            _setHandlerAction = setHandlerAction;
            _categoryData = categoryData;

            // The sentinel goes in first so its index is 0, which is the index
            // UpdateCategoryValues checks for "no filter".
            _filterParamsBase = new List<string>();
            _filterParamsBase.Add("-- не фильтровать --");
            _filterParamsBase.AddRange(finishParams);

            _descParamsBase = finishParams;

            CmbNewCategory.ItemsSource = AvailableRevitCategories;
            CmbNewCategory.SelectedIndex = 0;

            CmbRoomListParam.ItemsSource = finishParams;
            CmbRoomLinkParam.ItemsSource = roomParams;
            CmbFinishLinkParam.ItemsSource = finishParams;
            CmbWallFilterParam.ItemsSource = _filterParamsBase;
            CmbFloorFilterParam.ItemsSource = _filterParamsBase;
            CmbCeilingFilterParam.ItemsSource = _filterParamsBase;
            CmbWallDescParam.ItemsSource = _descParamsBase;
            CmbFloorDescParam.ItemsSource = _descParamsBase;
            CmbCeilingDescParam.ItemsSource = _descParamsBase;

            CmbRoomListParam.SelectedIndex = 0;
            CmbRoomLinkParam.SelectedIndex = 0;
            CmbFinishLinkParam.SelectedIndex = 0;
            CmbWallFilterParam.SelectedIndex = 0;
            CmbFloorFilterParam.SelectedIndex = 0;
            CmbCeilingFilterParam.SelectedIndex = 0;

            // Prefers the "Описание" parameter for descriptions when the model has it.
            // LoadSettings can still override this choice.
            if (finishParams.Contains("Описание"))
            {
                CmbWallDescParam.SelectedItem = "Описание";
                CmbFloorDescParam.SelectedItem = "Описание";
                CmbCeilingDescParam.SelectedItem = "Описание";
            }

            // Runs last because its Items.Contains checks need the ItemsSource lists assigned
            // above, and its saved values must overwrite the defaults.
            LoadSettings();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ChkGroupByList.Checked += UI_Changed; ChkGroupByList.Unchecked += UI_Changed;
            ChkWalls.Checked += UI_Changed; ChkWalls.Unchecked += UI_Changed;
            ChkFloors.Checked += UI_Changed; ChkFloors.Unchecked += UI_Changed;
            ChkCeilings.Checked += UI_Changed; ChkCeilings.Unchecked += UI_Changed;

            TxtWallMatPrefix.TextChanged += UI_Changed; TxtWallAreaPrefix.TextChanged += UI_Changed;
            TxtFloorMatPrefix.TextChanged += UI_Changed; TxtFloorAreaPrefix.TextChanged += UI_Changed;
            TxtCeilingMatPrefix.TextChanged += UI_Changed; TxtCeilingAreaPrefix.TextChanged += UI_Changed;

            // Applies the toggle state that LoadSettings may have restored, which also sizes the
            // window.
            TogglePreviewState(BtnTogglePreview.IsChecked == true);
        }

        /// <summary>
        /// Shared by CheckBox and TextBox events. TextChanged passes TextChangedEventArgs, which
        /// derives from RoutedEventArgs, so one handler fits both.
        /// </summary>
        private void UI_Changed(object sender, RoutedEventArgs e) => UpdatePreview();

        private void BtnTogglePreview_Click(object sender, RoutedEventArgs e) => TogglePreviewState(BtnTogglePreview.IsChecked == true);

        /// <summary>
        /// Showing the preview gives the preview column a star width and widens the window to 1150
        /// (minimum 1000), then redraws the table. Hiding it collapses the column, fixes the width
        /// at 680 and sets Height to NaN so the height sizes to content.
        /// </summary>
        private void TogglePreviewState(bool isVisible)
        {
            if (isVisible)
            {
                this.ResizeMode = ResizeMode.CanResize;
                PreviewColumn.Width = new GridLength(1, GridUnitType.Star);
                PreviewBorder.Visibility = Visibility.Visible;
                this.MinWidth = 1000;
                this.Width = 1150;
                UpdatePreview();
            }
            else
            {
                this.ResizeMode = ResizeMode.NoResize;
                PreviewColumn.Width = new GridLength(0);
                PreviewBorder.Visibility = Visibility.Collapsed;
                this.MinWidth = 680;
                this.Width = 680;
                this.Height = double.NaN;
            }
        }

        /// <summary>
        /// Rebuilds the sample table from scratch on every call. There is one column per enabled
        /// category prefix, plus the room column, filled with two rows of made-up values.
        /// </summary>
        private void UpdatePreview()
        {
            // Guards calls made before the named preview grid has been created.
            if (PreviewGrid == null) return;

            DataTable dt = new DataTable();

            // The first column reflects grouping: a list of rooms per row, or one room number per
            // row.
            AddColumnSafe(dt, ChkGroupByList.IsChecked == true ? "Список помещений" : "Номер помещения");

            if (ChkWalls.IsChecked == true) { AddColumnSafe(dt, TxtWallMatPrefix.Text); AddColumnSafe(dt, TxtWallAreaPrefix.Text); }
            if (ChkFloors.IsChecked == true) { AddColumnSafe(dt, TxtFloorMatPrefix.Text); AddColumnSafe(dt, TxtFloorAreaPrefix.Text); }
            if (ChkCeilings.IsChecked == true) { AddColumnSafe(dt, TxtCeilingMatPrefix.Text); AddColumnSafe(dt, TxtCeilingAreaPrefix.Text); }

            foreach (var cat in DynamicCategories)
            {
                if (cat.Process)
                {
                    AddColumnSafe(dt, cat.MatPrefix);
                    AddColumnSafe(dt, cat.AreaPrefix);
                }
            }

            // Rows are added only if at least one column exists. With only the room column, each
            // row gets just the sample room value.
            if (dt.Columns.Count > 0)
            {
                DataRow row1 = dt.NewRow();
                DataRow row2 = dt.NewRow();
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string colName = dt.Columns[i].ColumnName.ToLower();

                    if (i == 0)
                    {
                        // Index 0 is always the room column because it is added first, so it gets
                        // room samples rather than finish samples.
                        row1[i] = ChkGroupByList.IsChecked == true ? "1, 2, 3" : "101";
                        row2[i] = ChkGroupByList.IsChecked == true ? "4, 5" : "102";
                    }
                    else if (colName.Contains("площадь") || colName.Contains("area"))
                    {
                        row1[i] = "14,50"; row2[i] = "8,20";
                    }
                    else
                    {
                        row1[i] = "Пример: Декоративная штукатурка..."; row2[i] = "Пример: Керамогранит...";
                    }
                }
                dt.Rows.Add(row1); dt.Rows.Add(row2);
            }

            PreviewGrid.ItemsSource = dt.DefaultView;
        }

        /// <summary>
        /// DataTable rejects duplicate column names, so clashes get a numbered suffix. For example,
        /// adding "Стены" three times yields "Стены", "Стены (1)" and "Стены (2)". A blank or
        /// whitespace name becomes "Без имени" and is numbered the same way.
        /// </summary>
        private void AddColumnSafe(DataTable dt, string colName)
        {
            string baseName = string.IsNullOrWhiteSpace(colName) ? "Без имени" : colName.Trim();
            int count = 1;
            string finalName = baseName;
            // The counter restarts at 1 on each call. The loop tries suffixes until one is free,
            // so an existing "X (1)" pushes the new column to "X (2)".
            while (dt.Columns.Contains(finalName)) { finalName = $"{baseName} ({count})"; count++; }
            dt.Columns.Add(finalName);
        }

        /// <summary>
        /// Needs a non-blank group name and a selected category. The new group shares the base
        /// parameter lists and the category data with the window.
        /// </summary>
        private void BtnAddDynamicCategory_Click(object sender, RoutedEventArgs e)
        {
            string groupName = TxtNewGroupName.Text.Trim();
            if (string.IsNullOrEmpty(groupName)) { MessageBox.Show("Введите название группы!", "Внимание"); return; }

            // Returns without a message if nothing is selected. The typed group name stays in the
            // box.
            if (CmbNewCategory.SelectedValue == null) return;
            BuiltInCategory selectedCat = (BuiltInCategory)CmbNewCategory.SelectedValue;

            // UpdatePreview is handed to the view model as a callback.
            DynamicCategoryVM newCat = new DynamicCategoryVM(groupName, selectedCat, _filterParamsBase, _descParamsBase, _categoryData, UpdatePreview);
            DynamicCategories.Add(newCat);

            TxtNewGroupName.Text = "";
            UpdatePreview();
        }

        /// <summary>
        /// The row's remove button carries its DynamicCategoryVM in Tag, so the item comes from the
        /// button that raised the click.
        /// </summary>
        private void BtnRemoveDynamicCategory_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is DynamicCategoryVM item)
            {
                DynamicCategories.Remove(item);
                UpdatePreview();
            }
        }

        /// <summary>
        /// Restores choices from the JSON file if it exists. A missing file or a null result leaves
        /// the defaults. Any exception ends restoring silently, and controls already set keep their
        /// restored values.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                if (File.Exists(_settingsPath))
                {
                    string json = File.ReadAllText(_settingsPath);
                    var settings = JsonConvert.DeserializeObject<RoomFinishScheduleWindowSettings>(json);
                    if (settings != null)
                    {
                        if (settings.GroupByList.HasValue) ChkGroupByList.IsChecked = settings.GroupByList.Value;
                        // A saved parameter is selected only if it appears in the list built from
                        // the constructor arguments. A parameter missing from the current lists
                        // keeps the default selection.
                        if (settings.RoomListParam != null && CmbRoomListParam.Items.Contains(settings.RoomListParam)) CmbRoomListParam.SelectedItem = settings.RoomListParam;
                        if (settings.RoomLinkParam != null && CmbRoomLinkParam.Items.Contains(settings.RoomLinkParam)) CmbRoomLinkParam.SelectedItem = settings.RoomLinkParam;
                        if (settings.FinishLinkParam != null && CmbFinishLinkParam.Items.Contains(settings.FinishLinkParam)) CmbFinishLinkParam.SelectedItem = settings.FinishLinkParam;

                        ChkWalls.IsChecked = settings.ChkWalls;
                        if (settings.WallFilterParam != null && CmbWallFilterParam.Items.Contains(settings.WallFilterParam)) CmbWallFilterParam.SelectedItem = settings.WallFilterParam;
                        // The filter value is assigned as text after its parameter, not matched
                        // against the value list.
                        if (settings.WallFilterValue != null) CmbWallFilterValue.Text = settings.WallFilterValue;
                        if (settings.WallDescParam != null && CmbWallDescParam.Items.Contains(settings.WallDescParam)) CmbWallDescParam.SelectedItem = settings.WallDescParam;
                        if (settings.WallMatPrefix != null) TxtWallMatPrefix.Text = settings.WallMatPrefix;
                        if (settings.WallAreaPrefix != null) TxtWallAreaPrefix.Text = settings.WallAreaPrefix;

                        ChkFloors.IsChecked = settings.ChkFloors;
                        if (settings.FloorFilterParam != null && CmbFloorFilterParam.Items.Contains(settings.FloorFilterParam)) CmbFloorFilterParam.SelectedItem = settings.FloorFilterParam;
                        if (settings.FloorFilterValue != null) CmbFloorFilterValue.Text = settings.FloorFilterValue;
                        if (settings.FloorDescParam != null && CmbFloorDescParam.Items.Contains(settings.FloorDescParam)) CmbFloorDescParam.SelectedItem = settings.FloorDescParam;
                        if (settings.FloorMatPrefix != null) TxtFloorMatPrefix.Text = settings.FloorMatPrefix;
                        if (settings.FloorAreaPrefix != null) TxtFloorAreaPrefix.Text = settings.FloorAreaPrefix;

                        ChkCeilings.IsChecked = settings.ChkCeilings;
                        if (settings.CeilingFilterParam != null && CmbCeilingFilterParam.Items.Contains(settings.CeilingFilterParam)) CmbCeilingFilterParam.SelectedItem = settings.CeilingFilterParam;
                        if (settings.CeilingFilterValue != null) CmbCeilingFilterValue.Text = settings.CeilingFilterValue;
                        if (settings.CeilingDescParam != null && CmbCeilingDescParam.Items.Contains(settings.CeilingDescParam)) CmbCeilingDescParam.SelectedItem = settings.CeilingDescParam;
                        if (settings.CeilingMatPrefix != null) TxtCeilingMatPrefix.Text = settings.CeilingMatPrefix;
                        if (settings.CeilingAreaPrefix != null) TxtCeilingAreaPrefix.Text = settings.CeilingAreaPrefix;

                        if (settings.CreateSchedule.HasValue) ChkCreateSchedule.IsChecked = settings.CreateSchedule.Value;
                        if (settings.ShowPreview.HasValue) BtnTogglePreview.IsChecked = settings.ShowPreview.Value;

                        if (settings.DynamicCategories != null)
                        {
                            foreach (var savedCat in settings.DynamicCategories)
                            {
                                // The category is stored as an int and cast back here, so any int
                                // becomes a BuiltInCategory value without a range check.
                                DynamicCategoryVM vm = new DynamicCategoryVM(savedCat.GroupName, (BuiltInCategory)savedCat.CategoryInt, _filterParamsBase, _descParamsBase, _categoryData, UpdatePreview);
                                vm.Process = savedCat.Process;

                                // Order matters: the filter parameter is set first, then
                                // UpdateFilterValues rebuilds AvailableFilterValues, and only then
                                // can the saved value be checked against that list.
                                if (_filterParamsBase.Contains(savedCat.FilterParam)) vm.FilterParam = savedCat.FilterParam;
                                vm.UpdateFilterValues();
                                if (vm.AvailableFilterValues != null && vm.AvailableFilterValues.Contains(savedCat.FilterValue)) vm.FilterValue = savedCat.FilterValue;
                                if (_descParamsBase.Contains(savedCat.DescParam)) vm.DescParam = savedCat.DescParam;

                                // Prefixes are applied as saved, with no check against any list.
                                vm.MatPrefix = savedCat.MatPrefix;
                                vm.AreaPrefix = savedCat.AreaPrefix;

                                DynamicCategories.Add(vm);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes the current state of every control, with text trimmed, plus each dynamic group,
        /// as JSON. The directory is created if missing. Any failure is swallowed and the file is
        /// left as it was or partly written.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                var settings = new RoomFinishScheduleWindowSettings
                {
                    GroupByList = ChkGroupByList.IsChecked == true,
                    RoomListParam = CmbRoomListParam.SelectedItem?.ToString().Trim(),
                    RoomLinkParam = CmbRoomLinkParam.SelectedItem?.ToString().Trim(),
                    FinishLinkParam = CmbFinishLinkParam.SelectedItem?.ToString().Trim(),

                    ChkWalls = ChkWalls.IsChecked == true,
                    WallFilterParam = CmbWallFilterParam.SelectedItem?.ToString().Trim(),
                    WallFilterValue = CmbWallFilterValue.Text.Trim(),
                    WallDescParam = CmbWallDescParam.SelectedItem?.ToString().Trim(),
                    WallMatPrefix = TxtWallMatPrefix.Text.Trim(),
                    WallAreaPrefix = TxtWallAreaPrefix.Text.Trim(),

                    ChkFloors = ChkFloors.IsChecked == true,
                    FloorFilterParam = CmbFloorFilterParam.SelectedItem?.ToString().Trim(),
                    FloorFilterValue = CmbFloorFilterValue.Text.Trim(),
                    FloorDescParam = CmbFloorDescParam.SelectedItem?.ToString().Trim(),
                    FloorMatPrefix = TxtFloorMatPrefix.Text.Trim(),
                    FloorAreaPrefix = TxtFloorAreaPrefix.Text.Trim(),

                    ChkCeilings = ChkCeilings.IsChecked == true,
                    CeilingFilterParam = CmbCeilingFilterParam.SelectedItem?.ToString().Trim(),
                    CeilingFilterValue = CmbCeilingFilterValue.Text.Trim(),
                    CeilingDescParam = CmbCeilingDescParam.SelectedItem?.ToString().Trim(),
                    CeilingMatPrefix = TxtCeilingMatPrefix.Text.Trim(),
                    CeilingAreaPrefix = TxtCeilingAreaPrefix.Text.Trim(),

                    CreateSchedule = ChkCreateSchedule.IsChecked == true,
                    ShowPreview = BtnTogglePreview.IsChecked == true,

                    DynamicCategories = DynamicCategories.Select(x => new DynamicCategorySaveData
                    {
                        Process = x.Process,
                        GroupName = x.GroupName,
                        CategoryInt = (int)x.Category,
                        FilterParam = x.FilterParam,
                        FilterValue = x.FilterValue,
                        DescParam = x.DescParam,
                        MatPrefix = x.MatPrefix,
                        AreaPrefix = x.AreaPrefix
                    }).ToList()
                };

                // The settings path may point into a folder that does not exist yet, and
                // WriteAllText does not create folders.
                string dir = Path.GetDirectoryName(_settingsPath);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(_settingsPath, JsonConvert.SerializeObject(settings));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Closing, whether through Cancel or the window frame, persists the current choices.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e) => SaveSettings();

        /// <summary>
        /// One handler serves the three fixed filter combos. The sender picks the matching value
        /// combo and category.
        /// </summary>
        private void FilterParam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == CmbWallFilterParam) UpdateCategoryValues(CmbWallFilterParam, CmbWallFilterValue, BuiltInCategory.OST_Walls);
            else if (sender == CmbFloorFilterParam) UpdateCategoryValues(CmbFloorFilterParam, CmbFloorFilterValue, BuiltInCategory.OST_Floors);
            else if (sender == CmbCeilingFilterParam) UpdateCategoryValues(CmbCeilingFilterParam, CmbCeilingFilterValue, BuiltInCategory.OST_Ceilings);
        }

        /// <summary>
        /// Refills the value list for one fixed category. Index 0 (the "no filter" sentinel) or -1
        /// (nothing selected) clears it. Otherwise the values stored for that category and
        /// parameter are copied, sorted and the first one selected. For example, {"Б","А"} becomes
        /// ["А","Б"] with "А" selected. Unknown categories or parameters also clear the list.
        /// </summary>
        private void UpdateCategoryValues(ComboBox paramCmb, ComboBox valueCmb, BuiltInCategory category)
        {
            if (paramCmb.SelectedIndex <= 0) { valueCmb.ItemsSource = null; return; }
            string param = paramCmb.SelectedItem.ToString();

            if (_categoryData.ContainsKey(category) && _categoryData[category].ContainsKey(param))
            {
                var list = _categoryData[category][param].ToList();
                list.Sort();
                valueCmb.ItemsSource = list;
                if (list.Count > 0) valueCmb.SelectedIndex = 0;
            }
            else valueCmb.ItemsSource = null;
        }

        private void BtnExecute_Click(object sender, RoutedEventArgs e)
        {
            // Only the two link parameters are required. The room list parameter and the filters
            // may be empty.
            if (CmbRoomLinkParam.SelectedItem == null || CmbFinishLinkParam.SelectedItem == null)
            {
                MessageBox.Show("Укажите параметры связи!", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Saves even if the run later fails, so the next opening shows these choices.
            SaveSettings();

            // The room list parameter uses ?. because it may have no selection. The link
            // parameters were checked for null above.
            var settings = new RoomFinishScheduleSettings
            {
                GroupByRoomList = ChkGroupByList.IsChecked == true,
                RoomListParamName = CmbRoomListParam.SelectedItem?.ToString().Trim(),
                RoomLinkParam = CmbRoomLinkParam.SelectedItem.ToString().Trim(),
                FinishLinkParam = CmbFinishLinkParam.SelectedItem.ToString().Trim(),
                CreateSchedule = ChkCreateSchedule.IsChecked == true
            };

            // Entries go into Categories in a fixed order: walls, floors, ceilings, then dynamic
            // groups in collection order.
            if (ChkWalls.IsChecked == true)
            {
                settings.Categories.Add(new CategoryScheduleSettings
                {
                    Category = BuiltInCategory.OST_Walls,
                    FilterParam = CmbWallFilterParam.SelectedItem?.ToString().Trim(),
                    FilterValue = CmbWallFilterValue.Text.Trim(),
                    DescParam = CmbWallDescParam.SelectedItem?.ToString().Trim(),
                    MatPrefix = TxtWallMatPrefix.Text.Trim(),
                    AreaPrefix = TxtWallAreaPrefix.Text.Trim()
                });
            }
            if (ChkFloors.IsChecked == true)
            {
                settings.Categories.Add(new CategoryScheduleSettings
                {
                    Category = BuiltInCategory.OST_Floors,
                    FilterParam = CmbFloorFilterParam.SelectedItem?.ToString().Trim(),
                    FilterValue = CmbFloorFilterValue.Text.Trim(),
                    DescParam = CmbFloorDescParam.SelectedItem?.ToString().Trim(),
                    MatPrefix = TxtFloorMatPrefix.Text.Trim(),
                    AreaPrefix = TxtFloorAreaPrefix.Text.Trim()
                });
            }
            if (ChkCeilings.IsChecked == true)
            {
                settings.Categories.Add(new CategoryScheduleSettings
                {
                    Category = BuiltInCategory.OST_Ceilings,
                    FilterParam = CmbCeilingFilterParam.SelectedItem?.ToString().Trim(),
                    FilterValue = CmbCeilingFilterValue.Text.Trim(),
                    DescParam = CmbCeilingDescParam.SelectedItem?.ToString().Trim(),
                    MatPrefix = TxtCeilingMatPrefix.Text.Trim(),
                    AreaPrefix = TxtCeilingAreaPrefix.Text.Trim()
                });
            }

            // Only groups with Process set are sent. The ?. trims keep nulls as null, for example
            // a FilterValue that was never set.
            foreach (var dyn in DynamicCategories)
            {
                if (dyn.Process)
                {
                    settings.Categories.Add(new CategoryScheduleSettings
                    {
                        Category = dyn.Category,
                        FilterParam = dyn.FilterParam?.Trim(),
                        FilterValue = dyn.FilterValue?.Trim(),
                        DescParam = dyn.DescParam?.Trim(),
                        MatPrefix = dyn.MatPrefix?.Trim(),
                        AreaPrefix = dyn.AreaPrefix?.Trim()
                    });
                }
            }

            // Lowered so the TaskDialog shown by the handler is not hidden behind this window. It
            // is set back after the dialog closes.
            this.Topmost = false;

            // The lambda captures the settings built above and runs later inside Revit's handler.
            // TaskDialog.Show blocks until dismissed, and Dispatcher.Invoke moves the Topmost
            // reset back onto this window's thread.
            _setHandlerAction(app =>
            {
                string resMsg = new RoomFinishScheduleLogic().ExecuteScheduling(app, settings);
                TaskDialog.Show("bim-helper", resMsg);
                this.Dispatcher.Invoke(() => this.Topmost = true);
            });
            // Only queues the request and returns at once. The window stays responsive until Revit
            // runs the handler.
            _externalEvent.Raise();
        }

        /// <summary>
        /// Closing raises Window_Closing, so Cancel also saves the current settings.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e) => this.Close();
    }
}
