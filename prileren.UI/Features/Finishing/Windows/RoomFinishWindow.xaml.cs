/*
 * Collects the options for copying finish values into rooms and hands them to Revit as a deferred
 * action. The constructor fills the combo boxes first. It then restores the last saved choices
 * from a JSON file and finally picks defaults for anything still unselected. Settings are written
 * back on close and before each run. Running builds a FinishTransferSettings with one
 * CategoryFilter per usable wall, floor, ceiling or user-added group, stores a closure through
 * _setHandlerAction and raises the external event, so FinishTransferLogic runs inside Revit's API
 * context. The file also declares save and view-model shapes for a room list window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using prileren.Core;

using prileren.Core.Features.Finishing.Settings;
using prileren.Core.Features.Finishing.Services;

using ComboBox = System.Windows.Controls.ComboBox;

namespace prileren.UI.Features.Finishing.Windows
{
    public partial class RoomFinishWindow : Window
    {
        /// <summary>
        /// Groups the user added at runtime, bound through DataContext; each item carries its own
        /// category, filter parameter and value, and is saved as a DynamicTransferSaveData.
        /// </summary>
        public ObservableCollection<DynamicTransferCategoryVM> DynamicCategories { get; set; } = new ObservableCollection<DynamicTransferCategoryVM>();

        /// <summary>
        /// Display name to Revit category for the add-group combo; the add handler casts the
        /// combo's selected value straight to BuiltInCategory.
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

        /// <summary>
        /// Read on the UI thread to list type parameter values; the execute closure uses the
        /// document from UIApplication instead.
        /// </summary>
        private readonly Document _doc;
        private readonly ExternalEvent _externalEvent;
        /// <summary>
        /// Stores the action the external event handler will run; it must be called before
        /// _externalEvent.Raise so the raised event picks up the current action.
        /// </summary>
        private readonly Action<Action<UIApplication>> _setHandlerAction;
        private readonly string _settingsPath = AppPaths.FinishTransferConfig;

        /// <summary>
        /// A placeholder at index 0 followed by the type parameter names; the same list instance
        /// feeds all three filter combos and every dynamic group, and index 0 means "no filter".
        /// </summary>
        private List<string> _filterParamsBase;

        public RoomFinishWindow(Document doc, ExternalEvent externalEvent, Action<Action<UIApplication>> setHandlerAction,
                               List<string> roomParams, List<string> finishInstanceParams, List<string> finishTypeParams)
        {
            InitializeComponent();
            // Lets the XAML bind to DynamicCategories and the other public properties of the
            // window.
            DataContext = this;
            _doc = doc;
            _externalEvent = externalEvent;
            _setHandlerAction = setHandlerAction;

            // Item sources must be set before LoadSettings, because assigning SelectedItem only
            // takes effect when the item is already in the source.
            CmbRoomParams.ItemsSource = roomParams;
            CmbFinishParams.ItemsSource = finishInstanceParams;

            _filterParamsBase = new List<string> { "<Выберите параметр типа>" };
            _filterParamsBase.AddRange(finishTypeParams);

            CmbWallParam.ItemsSource = _filterParamsBase;
            CmbFloorParam.ItemsSource = _filterParamsBase;
            CmbCeilingParam.ItemsSource = _filterParamsBase;

            CmbNewCategory.ItemsSource = AvailableRevitCategories;
            CmbNewCategory.SelectedIndex = 0;

            LoadSettings();

            // Falls back when no saved choice matched: "Номер" if present, else the first room
            // parameter, else nothing.
            if (CmbRoomParams.SelectedItem == null)
            {
                if (roomParams.Contains("Номер")) CmbRoomParams.SelectedItem = "Номер";
                else if (roomParams.Count > 0) CmbRoomParams.SelectedIndex = 0;
            }

            if (CmbFinishParams.SelectedItem == null && finishInstanceParams.Count > 0) CmbFinishParams.SelectedIndex = 0;

            // Index 0 is the placeholder, so these combos start with no filter chosen.
            if (CmbWallParam.SelectedItem == null) CmbWallParam.SelectedIndex = 0;
            if (CmbFloorParam.SelectedItem == null) CmbFloorParam.SelectedIndex = 0;
            if (CmbCeilingParam.SelectedItem == null) CmbCeilingParam.SelectedIndex = 0;
        }

        private void BtnAddDynamicCategory_Click(object sender, RoutedEventArgs e)
        {
            string name = TxtNewGroupName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show("Введите название группы!", "Внимание");
                return;
            }

            // Nothing is added, and no message shown, when no category is selected.
            if (CmbNewCategory.SelectedValue == null) return;
            BuiltInCategory cat = (BuiltInCategory)CmbNewCategory.SelectedValue;

            // The group gets the shared parameter list and the document so it can compute its own
            // value list.
            var newCategory = new DynamicTransferCategoryVM(name, cat, _filterParamsBase, _doc);
            DynamicCategories.Add(newCategory);
            // Group names are not checked for uniqueness, so two groups can share a name and a
            // category.
            TxtNewGroupName.Text = "";
        }

        private void BtnRemoveDynamicCategory_Click(object sender, RoutedEventArgs e)
        {
            // The remove button's Tag carries the group it belongs to; a button without one does
            // nothing.
            if ((sender as Button)?.Tag is DynamicTransferCategoryVM cat)
            {
                DynamicCategories.Remove(cat);
            }
        }

        /// <summary>
        /// Any error (missing folder, bad JSON, unknown value) is swallowed, leaving whatever was
        /// already applied plus the constructor defaults.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                if (File.Exists(_settingsPath))
                {
                    string json = File.ReadAllText(_settingsPath);
                    RoomFinishWindowSettings settings = JsonConvert.DeserializeObject<RoomFinishWindowSettings>(json);

                    if (settings != null)
                    {
                        // A saved name no longer in the room parameter list leaves the selection
                        // unchanged, so the constructor fallback applies.
                        if (settings.RoomParam != null) CmbRoomParams.SelectedItem = settings.RoomParam;
                        RbAllRooms.IsChecked = settings.UseAllRooms;
                        RbSelectedRooms.IsChecked = !settings.UseAllRooms;

                        ChkWalls.IsChecked = settings.ChkWalls;
                        // FilterParam_SelectionChanged fills CmbWallValue from the newly selected
                        // parameter, so the Items check below can only find the saved value once
                        // that has run; the same order holds for floors and ceilings.
                        if (settings.WallParam != null) CmbWallParam.SelectedItem = settings.WallParam;
                        if (settings.WallValue != null && CmbWallValue.Items.Contains(settings.WallValue)) CmbWallValue.SelectedItem = settings.WallValue;

                        ChkFloors.IsChecked = settings.ChkFloors;
                        if (settings.FloorParam != null) CmbFloorParam.SelectedItem = settings.FloorParam;
                        if (settings.FloorValue != null && CmbFloorValue.Items.Contains(settings.FloorValue)) CmbFloorValue.SelectedItem = settings.FloorValue;

                        ChkCeilings.IsChecked = settings.ChkCeilings;
                        if (settings.CeilingParam != null) CmbCeilingParam.SelectedItem = settings.CeilingParam;
                        if (settings.CeilingValue != null && CmbCeilingValue.Items.Contains(settings.CeilingValue)) CmbCeilingValue.SelectedItem = settings.CeilingValue;

                        if (settings.FinishParam != null) CmbFinishParams.SelectedItem = settings.FinishParam;

                        if (settings.DynamicCategories != null)
                        {
                            foreach (var savedCat in settings.DynamicCategories)
                            {
                                // CategoryInt is cast back without a range check, so any stored
                                // integer becomes a BuiltInCategory value.
                                var cat = new DynamicTransferCategoryVM(savedCat.GroupName, (BuiltInCategory)savedCat.CategoryInt, _filterParamsBase, _doc);
                                cat.Process = savedCat.Process;

                                // The saved parameter is kept only if the current document still
                                // offers it; UpdateFilterValues then rebuilds the value list, and
                                // the saved value is restored only if it is in that list.
                                if (_filterParamsBase.Contains(savedCat.FilterParam)) cat.FilterParam = savedCat.FilterParam;
                                cat.UpdateFilterValues();
                                if (cat.AvailableFilterValues != null && cat.AvailableFilterValues.Contains(savedCat.FilterValue))
                                    cat.FilterValue = savedCat.FilterValue;

                                DynamicCategories.Add(cat);
                            }
                        }
                    }
                }
            }
            catch {  }
        }

        /// <summary>
        /// Snapshots the current UI state as strings and flags, creates the folder if needed and
        /// overwrites the whole file; failures are swallowed.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                var settings = new RoomFinishWindowSettings
                {
                    RoomParam = CmbRoomParams.SelectedItem?.ToString(),
                    UseAllRooms = RbAllRooms.IsChecked == true,

                    ChkWalls = ChkWalls.IsChecked == true,
                    WallParam = CmbWallParam.SelectedItem?.ToString(),
                    WallValue = CmbWallValue.SelectedItem?.ToString(),

                    ChkFloors = ChkFloors.IsChecked == true,
                    FloorParam = CmbFloorParam.SelectedItem?.ToString(),
                    FloorValue = CmbFloorValue.SelectedItem?.ToString(),

                    ChkCeilings = ChkCeilings.IsChecked == true,
                    CeilingParam = CmbCeilingParam.SelectedItem?.ToString(),
                    CeilingValue = CmbCeilingValue.SelectedItem?.ToString(),

                    FinishParam = CmbFinishParams.SelectedItem?.ToString(),

                    DynamicCategories = DynamicCategories.Select(x => new DynamicTransferSaveData
                    {
                        Process = x.Process,
                        GroupName = x.GroupName,
                        CategoryInt = (int)x.Category,
                        FilterParam = x.FilterParam,
                        FilterValue = x.FilterValue
                    }).ToList()
                };

                string dir = Path.GetDirectoryName(_settingsPath);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                File.WriteAllText(_settingsPath, JsonConvert.SerializeObject(settings));
            }
            catch {  }
        }

        /// <summary>
        /// Runs on every close, including Cancel, so choices persist even when nothing was
        /// executed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();
        }

        /// <summary>
        /// Unchecking a category disables its parameter combo and resets it to the placeholder;
        /// that selection change then clears and disables the matching value combo through
        /// UpdateCategoryValues.
        /// </summary>
        private void Category_Toggled(object sender, RoutedEventArgs e)
        {
            if (ChkWalls.IsChecked == true) CmbWallParam.IsEnabled = true;
            else { CmbWallParam.IsEnabled = false; CmbWallParam.SelectedIndex = 0; }

            if (ChkFloors.IsChecked == true) CmbFloorParam.IsEnabled = true;
            else { CmbFloorParam.IsEnabled = false; CmbFloorParam.SelectedIndex = 0; }

            if (ChkCeilings.IsChecked == true) CmbCeilingParam.IsEnabled = true;
            else { CmbCeilingParam.IsEnabled = false; CmbCeilingParam.SelectedIndex = 0; }
        }

        /// <summary>
        /// One handler serves the three fixed parameter combos; the sender picks the category whose
        /// types are read.
        /// </summary>
        private void FilterParam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == CmbWallParam) UpdateCategoryValues(CmbWallParam, CmbWallValue, BuiltInCategory.OST_Walls);
            else if (sender == CmbFloorParam) UpdateCategoryValues(CmbFloorParam, CmbFloorValue, BuiltInCategory.OST_Floors);
            else if (sender == CmbCeilingParam) UpdateCategoryValues(CmbCeilingParam, CmbCeilingValue, BuiltInCategory.OST_Ceilings);
        }

        /// <summary>
        /// Fills the value combo with the distinct, non-blank values of the chosen type parameter
        /// across all element types of the category. For example, types holding "B", "A", "A" and
        /// "" give ["A", "B"], and "A" is selected.
        /// </summary>
        private void UpdateCategoryValues(ComboBox paramCmb, ComboBox valueCmb, BuiltInCategory category)
        {
            // Covers both the placeholder (0) and no selection (-1); the value combo is emptied
            // and disabled so execution skips this category.
            if (paramCmb.SelectedIndex <= 0)
            {
                valueCmb.ItemsSource = null;
                valueCmb.IsEnabled = false;
                return;
            }

            string paramName = paramCmb.SelectedItem.ToString();
            // Only element types are read, so the values come from type parameters, not from
            // placed instances.
            var types = new FilteredElementCollector(_doc).OfCategory(category).WhereElementIsElementType().ToList();
            var values = new HashSet<string>();

            foreach (var type in types)
            {
                Parameter p = type.LookupParameter(paramName);
                if (p != null)
                {
                    // Each value is read as display text, and the saved filter compares against
                    // that same text.
                    string stringValue = ParameterValueHelper.SafeAsValueString(p);
                    if (!string.IsNullOrWhiteSpace(stringValue)) values.Add(stringValue);
                }
            }

            var sortedList = values.ToList();
            sortedList.Sort();

            valueCmb.ItemsSource = sortedList;
            valueCmb.IsEnabled = true;
            // An empty result leaves the combo enabled with no selection, and BtnExecute_Click
            // then adds no filter for it.
            if (sortedList.Count > 0) valueCmb.SelectedIndex = 0;
        }

        private void BtnExecute_Click(object sender, RoutedEventArgs e)
        {
            // Passes if any fixed category is checked or any group has Process set, even when none
            // of them has a usable filter, so the settings sent can carry zero filters.
            if (ChkWalls.IsChecked != true && ChkFloors.IsChecked != true && ChkCeilings.IsChecked != true &&
                DynamicCategories.Count(x => x.Process) == 0)
            {
                MessageBox.Show("Выберите хотя бы одну категорию отделки для обработки.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (CmbRoomParams.SelectedItem == null || CmbFinishParams.SelectedItem == null)
            {
                MessageBox.Show("Выберите параметр помещения и параметр отделки.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Persists the choices before the run, so they survive even if Revit fails during the
            // transfer.
            SaveSettings();

            FinishTransferSettings settings = new FinishTransferSettings
            {
                UseAllRooms = RbAllRooms.IsChecked == true,
                RoomParamName = CmbRoomParams.SelectedItem.ToString(),
                FinishParamName = CmbFinishParams.SelectedItem.ToString()
            };

            // A filter is added only when the category is checked, a real parameter (index above
            // 0) is chosen and a value is selected.
            if (ChkWalls.IsChecked == true && CmbWallParam.SelectedIndex > 0 && CmbWallValue.SelectedItem != null)
            {
                settings.Filters.Add(new CategoryFilter { Category = BuiltInCategory.OST_Walls, TypeParamName = CmbWallParam.SelectedItem.ToString(), TargetValue = CmbWallValue.SelectedItem.ToString() });
            }
            if (ChkFloors.IsChecked == true && CmbFloorParam.SelectedIndex > 0 && CmbFloorValue.SelectedItem != null)
            {
                settings.Filters.Add(new CategoryFilter { Category = BuiltInCategory.OST_Floors, TypeParamName = CmbFloorParam.SelectedItem.ToString(), TargetValue = CmbFloorValue.SelectedItem.ToString() });
            }
            if (ChkCeilings.IsChecked == true && CmbCeilingParam.SelectedIndex > 0 && CmbCeilingValue.SelectedItem != null)
            {
                settings.Filters.Add(new CategoryFilter { Category = BuiltInCategory.OST_Ceilings, TypeParamName = CmbCeilingParam.SelectedItem.ToString(), TargetValue = CmbCeilingValue.SelectedItem.ToString() });
            }

            foreach (var cat in DynamicCategories)
            {
                // Here the placeholder is caught by comparing text, since each group holds its
                // parameter as a string rather than an index.
                if (cat.Process && !string.IsNullOrEmpty(cat.FilterParam) && !string.IsNullOrEmpty(cat.FilterValue) && cat.FilterParam != "<Выберите параметр типа>")
                {
                    settings.Filters.Add(new CategoryFilter
                    {
                        Category = cat.Category,
                        TypeParamName = cat.FilterParam,
                        TargetValue = cat.FilterValue
                    });
                }
            }

            // Drops the window from the top so Revit's result dialog is not hidden behind it; it
            // is restored after the run.
            this.Topmost = false;

            // The closure captures settings now but runs later, when Revit handles the external
            // event, so the selection is read at run time, not at click time.
            _setHandlerAction(app => 
            {
                Document doc = app.ActiveUIDocument.Document;
                if (!settings.UseAllRooms)
                {
                    // Takes every selected element id as is; any check that these are rooms is
                    // left to ExecuteTransfer.
                    settings.SelectedRoomIds = app.ActiveUIDocument.Selection.GetElementIds();
                }

                FinishTransferLogic logic = new FinishTransferLogic();
                string result = logic.ExecuteTransfer(doc, settings);

                TaskDialog.Show("bim-helper", result);
                // The handler runs outside the window's dispatcher, so restoring Topmost is sent
                // back to the window's thread.
                Dispatcher.Invoke(() => this.Topmost = true);
            });
            
            // Only queues the request; the window stays open and this method returns before the
            // transfer runs.
            _externalEvent.Raise();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => this.Close();
    }

    /// <summary>
    /// JSON shape for one user-added group, with the category stored as its integer value.
    /// </summary>
    public class SimpleCategorySaveData
    {
        public bool Process { get; set; }
        public string GroupName { get; set; }
        public int CategoryInt { get; set; }
    }

    /// <summary>
    /// Flat JSON record of a room list window's choices; the three grouping flags are separate
    /// booleans rather than one enum.
    /// </summary>
    public class RoomListWindowSettings
    {
        public bool UseAllElements { get; set; }

        public bool ChkWalls { get; set; }
        public bool ChkFloors { get; set; }
        public bool ChkCeilings { get; set; }

        public bool RbGroupProject { get; set; }
        public bool RbGroupLevel { get; set; }
        public bool RbGroupCustom { get; set; }

        public string GroupParam1 { get; set; }
        public string GroupParam2 { get; set; }

        public string SourceParam { get; set; }
        public bool WriteToType { get; set; }
        public string TargetParam { get; set; }

        public List<SimpleCategorySaveData> DynamicCategories { get; set; } = new List<SimpleCategorySaveData>();
    }

    /// <summary>
    /// View model for a user-added group in which only Process raises change notifications;
    /// GroupName and Category are set once in the constructor, and Process starts as true.
    /// </summary>
    public class SimpleDynamicCategoryVM : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = null) =>
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(prop));

        public string GroupName { get; set; }
        public BuiltInCategory Category { get; set; }

        private bool _process = true;
        public bool Process { get => _process; set { _process = value; OnPropertyChanged(); } }

        public SimpleDynamicCategoryVM(string name, BuiltInCategory cat)
        {
            GroupName = name;
            Category = cat;
        }
    }
}
