/*
 * Wraps one sheet export item for binding. Name and number are read from the model, while the
 * format and enabled flag are written back into it, raising a notification only when the new value
 * differs from the stored one.
 */
using System.Collections.ObjectModel;
using prileren.Core.Features.SheetExport.Models;
using prileren.UI.ViewModels;

namespace prileren.UI.Features.SheetExport.ViewModels;

public class SheetItemViewModel
    : ViewModelBase
{
    private readonly SheetExportItem _model;

    // Список доступных форматов (фиксированный набор)
    public ObservableCollection<string> AvailableFormats { get; } = new ObservableCollection<string>
    {
        "A6", "A5", "A4", "A3", "A2", "A1", "A0",
        "A3x2", "A3x3", "A3x4", "A2x2", "A2x3", "A1x2", "A1x3", "A0x2", "A0x3"
    };

    public SheetItemViewModel(SheetExportItem model)
    {
        _model = model;

        // Если у листа уже был нестандартный формат, добавим его в список, чтобы он корректно выделился
        if (!string.IsNullOrEmpty(_model.Format) && !AvailableFormats.Contains(_model.Format))
        {
            // The format is inserted at index 0 so it is listed first. The list belongs to this
            // instance, so other sheets are unaffected.
            AvailableFormats.Insert(0, _model.Format);
        }
    }


    public string Name => _model.Name;
    public string SheetNumber => _model.SheetNumber;

    public string SelectedFormat
    {
        get
        {
            // Нормализуем: если в старых данных буквы кириллицей, отображаем латиницей
            if (!string.IsNullOrEmpty(_model.Format))
            {
                // Only the Cyrillic capital and small A are swapped for Latin ones, and a null or
                // empty format shows as A4. The setter compares against the raw stored value, so
                // picking the Latin form of a Cyrillic entry rewrites the model.
                return _model.Format.Replace('А', 'A').Replace('а', 'a');
            }

            return "A4";
        }
        set
        {
            if (_model.Format != value)
            {
                _model.Format = value;
                Raise(nameof(SelectedFormat));
            }
        }
    }

    public bool IsEnabled
    {
        get => _model.IsSelected;
        set
        {
            if (_model.IsSelected != value)
            {
                _model.IsSelected = value;
                Raise(nameof(IsEnabled));
            }
        }
    }

    public SheetExportItem Model => _model;
}
