/*
 * Holds the settings for one category column of the finishing dialog and raises change
 * notifications for a bound view. Most setters also run the shared preview callback. Picking a
 * filter parameter rebuilds the sorted list of its values from the shared category data and
 * selects the first one. The constructor needs non-null FilterParams and DescParams.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace prileren.UI.Features.Finishing.Windows
{
	// ViewModel одной колонки (категории)
	public class DynamicCategoryVM : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged([CallerMemberName] string prop = null) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop)); }

		private bool _process = true;
		public bool Process
		{
			get { return _process; }
			set { _process = value; OnPropertyChanged(); UpdatePreviewAction?.Invoke(); }
		}

		public string GroupName { get; set; }
		public BuiltInCategory Category { get; set; }
		public List<string> FilterParams { get; set; }
		public List<string> DescParams { get; set; }

		private string _filterParam;
		public string FilterParam
		{
			get { return _filterParam; }
			// UpdateFilterValues sets FilterValue, whose setter already runs the preview, so one
			// filter change refreshes the preview twice.
			set { _filterParam = value; OnPropertyChanged(); UpdateFilterValues(); UpdatePreviewAction?.Invoke(); }
		}

		private List<string> _availableFilterValues;
		public List<string> AvailableFilterValues
		{
			get { return _availableFilterValues; }
			set { _availableFilterValues = value; OnPropertyChanged(); }
		}

		private string _filterValue;
		public string FilterValue
		{
			get { return _filterValue; }
			set { _filterValue = value; OnPropertyChanged(); UpdatePreviewAction?.Invoke(); }
		}

		private string _descParam;
		public string DescParam
		{
			get { return _descParam; }
			// Unlike the other settings, changing the description parameter does not refresh the
			// preview.
			set { _descParam = value; OnPropertyChanged(); }
		}

		private string _matPrefix;
		public string MatPrefix
		{
			get { return _matPrefix; }
			set { _matPrefix = value; OnPropertyChanged(); UpdatePreviewAction?.Invoke(); }
		}

		private string _areaPrefix;
		public string AreaPrefix
		{
			get { return _areaPrefix; }
			set { _areaPrefix = value; OnPropertyChanged(); UpdatePreviewAction?.Invoke(); }
		}

		public Action UpdatePreviewAction { get; set; }

		/// <summary>
		/// Maps category to parameter name to its distinct values; the caller's dictionary is
		/// stored, not copied.
		/// </summary>
		private readonly Dictionary<BuiltInCategory, Dictionary<string, HashSet<string>>> _catData;

		public DynamicCategoryVM(string name, BuiltInCategory cat, List<string> fParams, List<string> dParams,
			 Dictionary<BuiltInCategory, Dictionary<string, HashSet<string>>> data, Action updatePreview)
		{
			GroupName = name;
			Category = cat;
			FilterParams = fParams;
			DescParams = dParams;
			_catData = data;
			// The callback is stored before the prefixes are set, so those setters already refresh
			// the preview.
			UpdatePreviewAction = updatePreview;

			// For name "Walls" this gives "BH_Walls_Материал".
			MatPrefix = "BH_" + name + "_Материал";
			AreaPrefix = "BH_" + name + "_Площадь";

			// An empty FilterParams gives a null parameter, so the value list and FilterValue stay
			// null.
			FilterParam = FilterParams.FirstOrDefault();
			DescParam = DescParams.Contains("Описание") ? "Описание" : DescParams.FirstOrDefault();
		}

		public void UpdateFilterValues()
		{
			if (string.IsNullOrEmpty(FilterParam) || FilterParam == "-- не фильтровать --")
			{
				AvailableFilterValues = null;
			}
			else
			{
				if (_catData.ContainsKey(Category) && _catData[Category].ContainsKey(FilterParam))
				{
					// ToList copies the set, so sorting leaves the shared data untouched.
					var vals = _catData[Category][FilterParam].ToList();
					vals.Sort();
					AvailableFilterValues = vals;
				}
				else
				{
					AvailableFilterValues = null;
				}
			}
			// Null when there is no list or it is empty.
			FilterValue = AvailableFilterValues?.FirstOrDefault();
		}
	}
}
