/*
 * Holds every cleanup row from four lists in Items and shows the rows whose name contains the
 * search text in FilteredItems. Each row's IsSelected change raises SelectedCount, which counts
 * over all Items. Delete and Cancel only set IsProceed and raise RequestClose; the chosen rows
 * stay in Items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using prileren.UI.ViewModels;

namespace prileren.UI.Features.ModelCleanup.ViewModels;

public class ModelCleanupViewModel : INotifyPropertyChanged
{
    private string _searchText = "";

    /// <summary>Все элементы всех групп; удаляется то, что выбрано здесь.</summary>
    public ObservableCollection<CleanupItemViewModel> Items { get; } = new ObservableCollection<CleanupItemViewModel>();

    /// <summary>Элементы, подходящие под поиск (показываются в окне, группируются по GroupName).</summary>
    public ObservableCollection<CleanupItemViewModel> FilteredItems { get; } = new ObservableCollection<CleanupItemViewModel>();

    public bool IsProceed { get; private set; }

    public event Action RequestClose;

    public string SearchText
    {
        get => _searchText;
        set
        {
            _searchText = value;
            OnPropertyChanged();
            ApplyFilter();
        }
    }

    /// <summary>
    /// Counts over Items rather than FilteredItems, so rows hidden by the search still count when
    /// selected.
    /// </summary>
    public int SelectedCount => Items.Count(i => i.IsSelected);

    public ICommand DeleteCommand { get; }
    public ICommand CancelCommand { get; }

    public ModelCleanupViewModel()
    {
        // Delete does not check whether anything is selected; it only records the choice and
        // closes.
        DeleteCommand = new RelayCommand(() =>
        {
            IsProceed = true;
            RequestClose?.Invoke();
        });
        CancelCommand = new RelayCommand(() =>
        {
            IsProceed = false;
            RequestClose?.Invoke();
        });
    }

    public void InitializeAllData(List<CleanupItemViewModel> families, List<CleanupItemViewModel> templates,
        List<CleanupItemViewModel> styles, List<CleanupItemViewModel> links)
    {
        Items.Clear();
        // Rows are added in the order families, templates, styles, links, and each gets a handler
        // that raises SelectedCount when its IsSelected changes.
        foreach (var item in families.Concat(templates).Concat(styles).Concat(links))
        {
            item.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(CleanupItemViewModel.IsSelected))
                    OnPropertyChanged(nameof(SelectedCount));
            };
            Items.Add(item);
        }
        ApplyFilter();
    }

    private void ApplyFilter()
    {
        FilteredItems.Clear();
        // An empty or whitespace search shows all rows; otherwise the trimmed text is matched
        // case-insensitively anywhere in the name, and a null name counts as empty.
        foreach (var item in Items.Where(i => string.IsNullOrWhiteSpace(SearchText)
                     || (i.Name ?? "").IndexOf(SearchText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
        {
            FilteredItems.Add(item);
        }
        // Raised after every rebuild so that a bound count refreshes after InitializeAllData as
        // well.
        OnPropertyChanged(nameof(SelectedCount));
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
