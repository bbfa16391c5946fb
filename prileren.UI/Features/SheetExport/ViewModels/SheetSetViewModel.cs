/*
 * A node of a sheet-set tree used for export. It exposes the model's PDF and DWG settings as
 * notifying properties and keeps a tri-state check state in step with its sheets and subfolders.
 * Setting true or false cascades down to every sheet and subfolder. A sheet's IsEnabled change
 * recomputes this node and then each ancestor through Parent. WireEvents must be called after
 * Sheets and SubFolders are filled, because only the items present at that moment get subscribed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using prileren.Core.Features.SheetExport.Models;
using prileren.UI.ViewModels;

namespace prileren.UI.Features.SheetExport.ViewModels;

public class SheetSetViewModel : ViewModelBase
{
    private readonly SheetExportSet _model;

    /// <summary>
    /// True while this node derives its own state or pushes a value to its children. During that
    /// time, sheet notifications are ignored and the IsChecked setter does not cascade.
    /// </summary>
    private bool _isUpdatingCheckState = false;

    private ObservableCollection<SheetSetViewModel> _subFolders;
    private ObservableCollection<SheetItemViewModel> _sheets;

    private List<string> _availablePrinters;
    private List<string> _dwgConfigurations;

    // Состояние для TriState CheckBox
    private bool? _isChecked = false;

    public SheetSetViewModel(SheetExportSet model, SheetSetViewModel parent = null)
    {
        _model = model;
        Parent = parent;

        // The collections start empty and their setters are private, so callers fill them by
        // adding items.
        SubFolders = new ObservableCollection<SheetSetViewModel>();
        Sheets = new ObservableCollection<SheetItemViewModel>();
    }


    public SheetSetViewModel Parent { get; }

    public ObservableCollection<SheetSetViewModel> SubFolders
    {
        get => _subFolders;
        private set
        {
            _subFolders = value;
        }
    }

    public ObservableCollection<SheetItemViewModel> Sheets
    {
        get => _sheets;
        private set
        {
            _sheets = value;
        }
    }

    /// <summary>
    /// Возвращает плоский список всех листов во всех подмножествах рекурсивно.
    /// </summary>
    public IEnumerable<SheetItemViewModel> AllNestedSheets
        => Sheets.Concat(SubFolders.SelectMany(f => f.AllNestedSheets));

    /// <summary>
    /// Подписывается на изменения всех листов и подмножеств рекурсивно.
    /// </summary>
    public void WireEvents()
    {
        foreach (var sheet in Sheets)
        {
            sheet.PropertyChanged += OnSheetPropertyChanged;
        }

        foreach (var folder in SubFolders)
        {
            folder.WireEvents(); // Рекурсия для подмножеств
        }
    }

    /// <summary>
    /// Обработчик изменения состояния любого из дочерних листов.
    /// </summary>
    private void OnSheetPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Реагируем только на изменение состояния выбора, и только если группа не обновляет себя программно
        if (e.PropertyName == nameof(SheetItemViewModel.IsEnabled) && !_isUpdatingCheckState)
        {
            UpdateIsCheckedBasedOnChildren();
        }
    }

    /// <summary>
    /// Обновляет состояние IsChecked для текущей группы и информирует родителя.
    /// </summary>
    public void UpdateIsCheckedBasedOnChildren()
    {
        // The guard covers the whole computation, so assigning IsChecked below does not cascade
        // back into the children it was derived from.
        _isUpdatingCheckState = true;

        // Собираем состояния всех дочерних элементов
        var anyChecked = false;
        var anyUnchecked = false;

        foreach (var sheet in Sheets)
        {
            if (sheet.IsEnabled)
            {
                anyChecked = true;
            }
            else
            {
                anyUnchecked = true;
            }
        }

        // A mixed subfolder counts as both checked and unchecked, which forces this node to null.
        // For example, one enabled sheet plus a subfolder at false gives null, and two enabled
        // sheets with no subfolders give true.
        foreach (var folder in SubFolders)
        {
            if (folder.IsChecked == true)
            {
                anyChecked = true;
            }
            else if (folder.IsChecked == false)
            {
                anyUnchecked = true;
            }
            else // IsChecked == null
            {
                anyChecked = true;
                anyUnchecked = true;
            }
        }

        // Устанавливаем новое состояние для текущей группы
        if (anyChecked && !anyUnchecked)
        {
            IsChecked = true;
        }
        else if (!anyChecked && anyUnchecked)
        {
            IsChecked = false;
        }
        else if (anyChecked && anyUnchecked)
        {
            IsChecked = null; // Смешанное состояние
        }
        else // Нет детей (оставляем false)
        {
            IsChecked = false;
        }

        // The guard is cleared before the parent is told, and the recomputation then climbs one
        // ancestor at a time up to the root.
        _isUpdatingCheckState = false;

        // Уведомляем родителя, что его дочернее состояние изменилось
        Parent?.UpdateIsCheckedBasedOnChildren();
    }

    // --- Свойства для TriState CheckBox ---

    /// <summary>
    /// Состояние группы: true (все выбраны), false (ни одного), null (смешанное).
    /// </summary>
    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            // An equal value returns without notifying or cascading, so a subfolder already in the
            // target state does not push that state to its own children.
            if (_isChecked == value)
            {
                return;
            }

            _isChecked = value;
            Raise(nameof(IsChecked));

            // Если состояние установлено пользователем (не null), каскадно распространяем на потомков
            if (value.HasValue && !_isUpdatingCheckState)
            {
                // Keeping the guard on means this node's sheet handler skips the recalculation
                // that each IsEnabled change would otherwise trigger.
                _isUpdatingCheckState = true;

                SetChildrenChecked(value.Value);

                _isUpdatingCheckState = false;

                // Обновляем состояния всех родителей, так как их дети изменились
                Parent?.UpdateIsCheckedBasedOnChildren();
            }

            Raise(nameof(IsExportEnabled));
        }
    }

    private void SetChildrenChecked(bool value)
    {
        foreach (var sheet in Sheets)
        {
            sheet.IsEnabled = value;
        }

        foreach (var folder in SubFolders)
        {
            // A subfolder whose state changes cascades into its own children and then calls
            // UpdateIsCheckedBasedOnChildren on this node. As a result, this node and its
            // ancestors are recomputed once for each such subfolder during the cascade.
            folder.IsChecked = value; // Рекурсивно каскадируем
        }
    }

    /// <summary>
    /// Only false disables export, and this property is raised on every change of IsChecked.
    /// </summary>
    public bool IsExportEnabled => IsChecked == true || IsChecked == null;

    public bool IsExpanded { get; set; }

    // --- Настройки экспорта ---

    public string Name
    {
        get => _model.Name;
        // Unlike IsChecked, these setters raise their notification on every assignment, even when
        // the value is unchanged.
        set
        {
            _model.Name = value;
            Raise(nameof(Name));
        }
    }

    public bool ExportPdf
    {
        get => _model.ExportPdf;
        set
        {
            _model.ExportPdf = value;
            Raise(nameof(ExportPdf));
        }
    }

    public bool PdfMerge
    {
        get => _model.PdfMerge;
        set
        {
            _model.PdfMerge = value;
            Raise(nameof(PdfMerge));
        }
    }

    public int PdfColorMode
    {
        // The enum is exposed as an int for binding and cast back on set. The cast accepts any
        // integer.
        get => (int)_model.PdfColorMode;
        set
        {
            _model.PdfColorMode = (prileren.Core.Features.SheetExport.Models.PdfColorMode)value;
            Raise(nameof(PdfColorMode));
        }
    }

    public List<string> AvailablePrinters
    {
        // The printer and DWG configuration lists live only in this view model, while the
        // selections made from them are stored in the model.
        get => _availablePrinters;
        set
        {
            _availablePrinters = value;
            Raise(nameof(AvailablePrinters));
        }
    }

    public string SelectedPrinter
    {
        get => _model.SelectedPrinter;
        set
        {
            _model.SelectedPrinter = value;
            Raise(nameof(SelectedPrinter));
        }
    }

    public string PdfFileName
    {
        get => _model.PdfFileName;
        set
        {
            _model.PdfFileName = value;
            Raise(nameof(PdfFileName));
        }
    }

    public string PdfOutputPath
    {
        get => _model.PdfOutputPath;
        set
        {
            _model.PdfOutputPath = value;
            Raise(nameof(PdfOutputPath));
        }
    }

    public bool ExportDwg
    {
        get => _model.ExportDwg;
        set
        {
            _model.ExportDwg = value;
            Raise(nameof(ExportDwg));
        }
    }

    public string DwgOutputPath
    {
        get => _model.DwgOutputPath;
        set
        {
            _model.DwgOutputPath = value;
            Raise(nameof(DwgOutputPath));
        }
    }

    public List<string> DwgConfigurations
    {
        get => _dwgConfigurations;
        set
        {
            _dwgConfigurations = value;
            Raise(nameof(DwgConfigurations));
        }
    }

    public string SelectedDwgConfiguration
    {
        get => _model.SelectedDwgConfiguration;
        set
        {
            _model.SelectedDwgConfiguration = value;
            Raise(nameof(SelectedDwgConfiguration));
        }
    }

    public bool DwgInOneFolder
    {
        get => _model.DwgInOneFolder;
        set
        {
            _model.DwgInOneFolder = value;
            Raise(nameof(DwgInOneFolder));
        }
    }
}
