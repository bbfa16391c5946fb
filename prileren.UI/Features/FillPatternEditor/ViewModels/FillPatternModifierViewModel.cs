/*
 * Collects the settings for deriving a new fill pattern from an existing one: the source pattern,
 * a new name, a scale and an angle typed as text, a target and a host orientation. Initialize
 * fills Patterns and selects the first one, and every selection resets the other fields from that
 * pattern. Ok checks the fields in order, parses the texts into ScaleMultiplier and RotationAngle,
 * sets IsProceed and raises RequestClose. Cancel only clears IsProceed and raises RequestClose, so
 * the parsed values change only on a successful Ok.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Autodesk.Revit.DB;
using prileren.UI.ViewModels;

namespace prileren.UI.Features.FillPatternEditor.ViewModels;

/// <summary>
/// Генератор штриховок: новая штриховка на основе выбранной (масштаб, поворот, тип, ориентация).
/// </summary>
public class FillPatternModifierViewModel : INotifyPropertyChanged
{
    private FillPatternElement _selectedPattern;
    private string _newPatternName = "";
    private string _scaleText = "1";
    private string _angleText = "0";
    private FillPatternTarget _selectedTarget;
    private FillPatternHostOrientation _selectedOrientation;
    private string _errorMessage = "";

    public ObservableCollection<FillPatternElement> Patterns { get; } = new ObservableCollection<FillPatternElement>();

    /// <summary>
    /// Has one key for every FillPatternTarget value; Drafting and Model get Russian labels, and
    /// any other value shows its enum name.
    /// </summary>
    public Dictionary<FillPatternTarget, string> Targets { get; } = Enum.GetValues(typeof(FillPatternTarget)).Cast<FillPatternTarget>()
        .ToDictionary(t => t, t => t.ToString() == "Drafting" ? "Чертёжная" : t.ToString() == "Model" ? "Модельная" : t.ToString());

    /// <summary>
    /// ToView, ToHost and AsText get Russian labels; any other orientation value falls back to its
    /// enum name.
    /// </summary>
    public Dictionary<FillPatternHostOrientation, string> Orientations { get; } = Enum.GetValues(typeof(FillPatternHostOrientation)).Cast<FillPatternHostOrientation>()
        .ToDictionary(o => o, o => o.ToString() == "ToView" ? "Ориентация по виду"
                                 : o.ToString() == "ToHost" ? "Выравнивание по элементу"
                                 : o.ToString() == "AsText" ? "Сохранять читаемость" : o.ToString());

    public FillPatternElement SelectedPattern
    {
        get => _selectedPattern;
        set
        {
            _selectedPattern = value;
            OnPropertyChanged();
            // Clearing the selection leaves the name, texts, target and orientation as they were.
            if (value == null) return;

            // Значения по умолчанию — из выбранной штриховки
            var pattern = value.GetFillPattern();
            // Whatever the user already typed is overwritten each time a pattern is assigned, even
            // the same one: the name becomes the source name plus a suffix, scale becomes 1, angle
            // 0, and target and orientation are copied from the source pattern.
            NewPatternName = value.Name + " (изм.)";
            ScaleText = "1";
            AngleText = "0";
            SelectedTarget = pattern.Target;
            SelectedOrientation = pattern.HostOrientation;
        }
    }

    public string NewPatternName
    {
        get => _newPatternName;
        set { _newPatternName = value; OnPropertyChanged(); }
    }

    /// <summary>Множитель масштаба (текст поля ввода; допускается запятая).</summary>
    public string ScaleText
    {
        get => _scaleText;
        set { _scaleText = value; OnPropertyChanged(); }
    }

    /// <summary>Угол поворота в градусах (текст поля ввода; допускается запятая).</summary>
    public string AngleText
    {
        get => _angleText;
        set { _angleText = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Starts at 1 and is updated only by a successful Ok; ScaleText is the field the user edits.
    /// </summary>
    public double ScaleMultiplier { get; private set; } = 1.0;

    /// <summary>Угол поворота в градусах.</summary>
    public double RotationAngle { get; private set; }

    public FillPatternTarget SelectedTarget
    {
        get => _selectedTarget;
        set { _selectedTarget = value; OnPropertyChanged(); }
    }

    public FillPatternHostOrientation SelectedOrientation
    {
        get => _selectedOrientation;
        set { _selectedOrientation = value; OnPropertyChanged(); }
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        private set { _errorMessage = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// True only after Ok passes every check; Cancel sets it back to false.
    /// </summary>
    public bool IsProceed { get; private set; }

    /// <summary>
    /// The window subscribes its Close method here, so raising this event closes the dialog.
    /// </summary>
    public event Action RequestClose;

    public ICommand OkCommand { get; }
    public ICommand CancelCommand { get; }

    public FillPatternModifierViewModel()
    {
        OkCommand = new RelayCommand(Ok);
        CancelCommand = new RelayCommand(() =>
        {
            IsProceed = false;
            RequestClose?.Invoke();
        });
    }

    public void Initialize(List<FillPatternElement> patterns)
    {
        Patterns.Clear();
        foreach (var p in patterns) Patterns.Add(p);
        // An empty list leaves SelectedPattern null, and Ok then reports that no source pattern is
        // chosen.
        SelectedPattern = Patterns.FirstOrDefault();
    }

    private static bool TryParse(string text, out double value)
    {
        // Null is treated as empty and fails. Commas become dots and the invariant culture is
        // used, so "1,5" and " 1.5 " both give 1.5 whatever the system locale. A text like
        // "1,000.5" becomes "1.000.5" and fails.
        return double.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    private void Ok()
    {
        // The checks run in this order and stop at the first failure; the message stays in
        // ErrorMessage and the window stays open.
        if (SelectedPattern == null)
        {
            ErrorMessage = "Выберите исходную штриховку.";
            return;
        }
        if (string.IsNullOrWhiteSpace(NewPatternName))
        {
            ErrorMessage = "Введите имя новой штриховки.";
            return;
        }
        // Zero and negative scales are rejected: "0,5" passes as 0.5, while "-2" and "0" fail.
        if (!TryParse(ScaleText, out var scale) || scale <= 0)
        {
            ErrorMessage = "Масштаб должен быть положительным числом.";
            return;
        }
        // Any number is accepted as the angle, including negative values and values above 360.
        if (!TryParse(AngleText, out var angle))
        {
            ErrorMessage = "Угол поворота должен быть числом (в градусах).";
            return;
        }

        ScaleMultiplier = scale;
        RotationAngle = angle;
        // The name is trimmed only on success, so surrounding spaces never reach the result.
        NewPatternName = NewPatternName.Trim();
        // Clears a message left by an earlier failed attempt before the window closes.
        ErrorMessage = "";
        IsProceed = true;
        RequestClose?.Invoke();
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
