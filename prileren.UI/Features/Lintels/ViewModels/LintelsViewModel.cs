/*
 * Lets the user choose a family type and two writable number parameters, then places lintels over
 * the doors selected in the model. Every family type in the active document is loaded, sorted by
 * "Family : Type", and the first is selected. Each change of type reloads the parameter names from
 * a placed instance of that type, or from the type itself if none is placed. Place reads the door
 * selection, copies the choices into the shared handler object and raises the external event, so
 * the handler must read those properties only when the event runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using prileren.UI.ViewModels;

namespace prileren.UI.Features.Lintels.ViewModels;

/// <summary>Типоразмер семейства в списке выбора перемычки.</summary>
public class LintelTypeItem
{
    public ElementId Id { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// Перемычки над дверями: выбор типоразмера перемычки и её параметров, чтение выбранных в модели дверей,
/// передача задания обработчику внешнего события.
/// </summary>
public class LintelsViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Used only through Doc and GetSelectedDoorIds, so the active document and selection are read
    /// at the time of each call.
    /// </summary>
    private readonly UIApplication _uiapp;
    private readonly ILintelPlacementHandler _handler;
    private readonly ExternalEvent _externalEvent;

    private LintelTypeItem _selectedLintelType;
    private string _lintelLengthParam;
    private string _bearingParam;
    /// <summary>
    /// Default bearing of 250, passed to the handler unchanged.
    /// </summary>
    private int _bearingValue = 250;
    private string _statusText = "Выберите двери в модели (на плане или в 3D) и нажмите «Расставить».";

    public ObservableCollection<LintelTypeItem> LintelTypes { get; } = new ObservableCollection<LintelTypeItem>();

    /// <summary>Параметры (числовые, изменяемые) выбранного типоразмера перемычки.</summary>
    public ObservableCollection<string> ParameterNames { get; } = new ObservableCollection<string>();

    public LintelTypeItem SelectedLintelType
    {
        get => _selectedLintelType;
        // Every assignment reloads the parameter names, even when the same item is set again;
        // LoadLintelTypes assigns it, so the constructor already fills the list.
        set
        {
            _selectedLintelType = value;
            OnPropertyChanged();
            LoadParameterNames();
        }
    }

    public string LintelLengthParam
    {
        get => _lintelLengthParam;
        set { _lintelLengthParam = value; OnPropertyChanged(); }
    }

    public string BearingParam
    {
        get => _bearingParam;
        set { _bearingParam = value; OnPropertyChanged(); }
    }

    /// <summary>Опирание, мм.</summary>
    public int BearingValue
    {
        get => _bearingValue;
        set { _bearingValue = value; OnPropertyChanged(); }
    }

    public string StatusText
    {
        get => _statusText;
        private set { _statusText = value; OnPropertyChanged(); }
    }

    public ICommand PlaceCommand { get; }

    public LintelsViewModel(UIApplication uiapp, ILintelPlacementHandler handler, ExternalEvent externalEvent)
    {
        _uiapp = uiapp;
        _handler = handler;
        _externalEvent = externalEvent;

        PlaceCommand = new RelayCommand(Place);

        LoadLintelTypes();
    }

    private Document Doc => _uiapp.ActiveUIDocument.Document;

    private void LoadLintelTypes()
    {
        LintelTypes.Clear();
        // Collects every FamilySymbol of any category, so the list is not limited to lintel
        // families.
        var symbols = new FilteredElementCollector(Doc)
            .OfClass(typeof(FamilySymbol))
            .Cast<FamilySymbol>()
            .Select(s => new LintelTypeItem { Id = s.Id, Name = $"{s.FamilyName} : {s.Name}" })
            .OrderBy(i => i.Name);

        foreach (var item in symbols) LintelTypes.Add(item);
        // With no family types, the selection becomes null and the parameter list stays empty.
        SelectedLintelType = LintelTypes.FirstOrDefault();
    }

    private void LoadParameterNames()
    {
        ParameterNames.Clear();
        if (SelectedLintelType == null) return;

        // FamilyInstanceFilter matches instances of the chosen type; the first one found supplies
        // instance parameters, and without one the type element itself is used.
        var doc = Doc;
        // Длина и опирание задаются у экземпляра: берём параметры уже размещённого экземпляра этого типа,
        // а если его нет — параметры самого типоразмера
        Element source = new FilteredElementCollector(doc)
            .WherePasses(new FamilyInstanceFilter(doc, SelectedLintelType.Id))
            .FirstOrDefault()
            ?? doc.GetElement(SelectedLintelType.Id);
        if (source == null) return;

        // Only writable parameters stored as doubles and having a definition are offered; names
        // are deduplicated because an element can expose more than one parameter with the same
        // name.
        var names = source.Parameters.Cast<Parameter>()
            .Where(p => p.StorageType == StorageType.Double && !p.IsReadOnly && p.Definition != null)
            .Select(p => p.Definition.Name)
            .Distinct()
            .OrderBy(n => n);

        foreach (var name in names) ParameterNames.Add(name);

        // An earlier choice is kept if the new type still has it; otherwise the first name
        // containing the length word (case-insensitive) is picked, or null if there is none. The
        // bearing parameter follows the same rule.
        if (!ParameterNames.Contains(LintelLengthParam ?? ""))
            LintelLengthParam = ParameterNames.FirstOrDefault(n => n.IndexOf("Длина", StringComparison.OrdinalIgnoreCase) >= 0);
        if (!ParameterNames.Contains(BearingParam ?? ""))
            BearingParam = ParameterNames.FirstOrDefault(n => n.IndexOf("Опирани", StringComparison.OrdinalIgnoreCase) >= 0);
    }

    private List<ElementId> GetSelectedDoorIds()
    {
        var uidoc = _uiapp.ActiveUIDocument;
        var doorsCategoryId = new ElementId(BuiltInCategory.OST_Doors);
        // Keeps only family instances in the Doors category; other selected elements are dropped
        // without a message.
        return uidoc.Selection.GetElementIds()
            .Select(id => uidoc.Document.GetElement(id))
            .Where(e => e is FamilyInstance && e.Category != null && e.Category.Id == doorsCategoryId)
            .Select(e => e.Id)
            .ToList();
    }

    private void Place()
    {
        // Missing type and empty door selection are reported in StatusText, and nothing is sent to
        // the handler.
        if (SelectedLintelType == null)
        {
            StatusText = "Выберите типоразмер перемычки.";
            return;
        }

        var doorIds = GetSelectedDoorIds();
        if (doorIds.Count == 0)
        {
            StatusText = "В модели не выбрано ни одной двери. Выберите двери на плане или в 3D.";
            return;
        }

        // The handler's properties are set before Raise because the handler reads them when the
        // event runs; BearingParam and LintelLengthParam can be null here.
        _handler.SelectedLintelTypeId = SelectedLintelType.Id;
        _handler.SelectedDoorIds = doorIds;
        _handler.BearingValue = BearingValue;
        _handler.BearingParam = BearingParam;
        _handler.LintelLengthParam = LintelLengthParam;

        // Raise only queues the work, so the status text reports how many doors were sent, not how
        // many lintels were placed.
        _externalEvent.Raise();
        StatusText = $"Перемычки расставляются над дверями: {doorIds.Count} шт.";
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
