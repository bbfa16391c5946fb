/*
 * One row of the cleanup list, with a name, group, element id value, instance count and lock
 * owner. A row can be chosen (CanSelect) only when it is not locked and has no placed instances.
 * Changes to Count or IsLocked also raise a change for CanSelect, and ToString appends the count
 * and lock owner for display.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace prileren.UI.Features.ModelCleanup.ViewModels;

/// <summary>
/// Элемент списка очистки: семейство, шаблон, материал, штриховка, CAD-связь.
/// </summary>
public class CleanupItemViewModel : INotifyPropertyChanged
{
    private bool _isSelected;
    private bool _isLocked;
    private int _count;

    public string Name { get; set; }
    public string GroupName { get; set; }
    /// <summary>Число размещённых экземпляров (для семейств); используемый элемент выбрать нельзя.</summary>
    public int Count
    {
        get => _count;
        set
        {
            _count = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanSelect));
        }
    }
    public long ElementIdValue { get; set; }
    public string LockedBy { get; set; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Setting the same value raises no event, so ModelCleanupViewModel recounts
            // SelectedCount only on real changes.
            if (_isSelected == value) return;
            _isSelected = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Элемент занят другим пользователем (совместная работа) — выбрать нельзя.</summary>
    public bool IsLocked
    {
        get => _isLocked;
        set
        {
            _isLocked = value;
            // Locking also clears the selection through the IsSelected setter; unlocking does not
            // select the row again.
            if (value) IsSelected = false;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanSelect));
        }
    }

    /// <summary>
    /// For example, Count 3 with no lock gives false, and Count 0 with a lock also gives false; the
    /// IsSelected setter itself does not check this.
    /// </summary>
    public bool CanSelect => !IsLocked && Count == 0;

    public override string ToString()
    {
        // For example, a row with Count 2 that is locked reads "Name (экземпляров: 2) — занято: "
        // followed by LockedBy.
        var text = Count > 0 ? $"{Name} (экземпляров: {Count})" : Name;
        if (IsLocked) text += $" — занято: {LockedBy}";
        return text;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
