/*
 * Holds one row of the browser manager list: the element's id, display text and group, plus a
 * selection flag. Only IsSelected raises PropertyChanged, and list owners subscribe to it to
 * recount selections; changing the other properties does not notify a bound view.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace prileren.UI.Features.BrowserManager.Models
{
    /// <summary>
    /// Элемент списка менеджера браузера: лист или вид.
    /// </summary>
    public class SheetItem : INotifyPropertyChanged
    {
        public ElementId ElementId { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public bool IsSheet { get; set; }
        public string GroupName { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Assigning the same value returns early, so no change event fires and selection
                // counters are not recounted needlessly.
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
