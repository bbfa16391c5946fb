/*
 * Holds the saved settings of a room-finishing window and a bindable view model for one extra
 * category whose element types are filtered by a parameter value. RoomFinishWindowSettings groups
 * flat options with a list of DynamicTransferSaveData entries, each storing its category as an
 * int. DynamicTransferCategoryVM reads the element types of its category from a Revit document.
 * Setting its FilterParam rebuilds the sorted distinct values, selects the first one and raises
 * change notifications so bound controls refresh.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using prileren.Core.Features.Finishing.Services;
using prileren.UI.Features.Finishing.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace prileren.UI.Features.Finishing.Windows
{
    public class DynamicTransferSaveData
    {
        public bool Process { get; set; }
        public string GroupName { get; set; }
        public int CategoryInt { get; set; }
        public string FilterParam { get; set; }
        public string FilterValue { get; set; }
    }

    /// <summary>
    /// Класс модели данных окна для сохранения настроек.
    /// </summary>
    public class RoomFinishWindowSettings
    {
        public string RoomParam { get; set; }
        public bool UseAllRooms { get; set; }
        public bool ChkWalls { get; set; }
        public string WallParam { get; set; }
        public string WallValue { get; set; }
        public bool ChkFloors { get; set; }
        public string FloorParam { get; set; }
        public string FloorValue { get; set; }
        public bool ChkCeilings { get; set; }
        public string CeilingParam { get; set; }
        public string CeilingValue { get; set; }
        public string FinishParam { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null when the object is constructed.
        /// </summary>
        public List<DynamicTransferSaveData> DynamicCategories { get; set; } = new List<DynamicTransferSaveData>();
    }

    public class DynamicTransferCategoryVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string prop = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));

        private bool _process = true;
        /// <summary>
        /// Defaults to true, so a new category is processed until unchecked.
        /// </summary>
        public bool Process { get => _process; set { _process = value; OnPropertyChanged(); } }

        public string GroupName { get; set; }
        public BuiltInCategory Category { get; set; }
        public List<string> FilterParams { get; set; }

        private string _filterParam;
        public string FilterParam
        {
            get => _filterParam;
            // Any FilterValue assigned before this is overwritten, because UpdateFilterValues
            // resets it to the first value. When restoring saved data, set FilterParam first and
            // FilterValue after.
            set { _filterParam = value; OnPropertyChanged(); UpdateFilterValues(); }
        }

        private List<string> _availableFilterValues;
        public List<string> AvailableFilterValues
        {
            get => _availableFilterValues;
            set { _availableFilterValues = value; OnPropertyChanged(); }
        }

        private string _filterValue;
        public string FilterValue
        {
            get => _filterValue;
            set { _filterValue = value; OnPropertyChanged(); }
        }

        private readonly Autodesk.Revit.DB.Document _doc;
        public DynamicTransferCategoryVM(string name, BuiltInCategory cat, List<string> fParams, Autodesk.Revit.DB.Document doc)
        {
            GroupName = name; Category = cat; FilterParams = fParams;
            // Must be assigned before FilterParam, whose setter queries this document.
            _doc = doc;
            // Null when fParams is empty, which leaves AvailableFilterValues null.
            FilterParam = FilterParams.FirstOrDefault();
        }

        public void UpdateFilterValues()
        {
            // The placeholder item counts as no selection, the same as null or empty.
            if (string.IsNullOrEmpty(FilterParam) || FilterParam == "<Выберите параметр типа>") { AvailableFilterValues = null; }
            else
            {
                // Collects only element types of the category, not placed instances.
                var types = new FilteredElementCollector(_doc).OfCategory(Category).WhereElementIsElementType().ToList();
                // The set removes duplicate values, and blank values are skipped below.
                var values = new System.Collections.Generic.HashSet<string>();
                foreach (var t in types)
                {
                    var p = t.LookupParameter(FilterParam);
                    if (p != null)
                    {
                        string val = ParameterValueHelper.SafeAsValueString(p);
                        if (!string.IsNullOrWhiteSpace(val))
                            values.Add(val);
                    }
                }
                var list = values.ToList();
                // The sort is textual, so "10" comes before "9".
                list.Sort();
                AvailableFilterValues = list;
            }
            // Picks the first value, or null when there are no values.
            FilterValue = AvailableFilterValues?.FirstOrDefault();
        }
    }
}
