/*
 * Defines the view-model types for a copy dialog. A source entry pairs a Revit Document with a
 * name and a label whose prefix depends on whether it is a link. An enum lists the copyable
 * categories. A per-item row holds the element's data and raises PropertyChanged, then calls the
 * owner's callback, each time its selection actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace prileren.UI.Features.FilterCopy.ViewModels
{
    public class SourceItemViewModel
    {
        public string Name { get; set; }
        public Document SourceDoc { get; set; }
        public bool IsLink { get; set; }

        /// <summary>
        /// IsLink picks the bracketed prefix, and Name follows it unchanged.
        /// </summary>
        public string DisplayName => IsLink ? $"[Связь] {Name}" : $"[Открыт] {Name}";
    }

    public enum CopyCategory
    {
        Filters,
        ViewTemplates,
        Parameters,
        Sheets
    }

    public class CopyItemViewModel : INotifyPropertyChanged
    {
        private readonly System.Action _onSelectionChanged;
        private bool _isSelected;

        /// <summary>
        /// The callback may be null; the setter then only raises PropertyChanged.
        /// </summary>
        public CopyItemViewModel(System.Action onSelectionChanged)
        {
            _onSelectionChanged = onSelectionChanged;
        }

        public ElementId Id { get; set; }
        public string Name { get; set; }
        public string GroupName { get; set; }
        public string Status { get; set; }
        public bool ExistsInTarget { get; set; }
        public bool IsEnabled { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Writing the current value does nothing, so bulk updates call the owner only for
                // rows that really change.
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged();
                // The callback runs after the UI notification, so the owner sees the new value.
                _onSelectionChanged?.Invoke();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
