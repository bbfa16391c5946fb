using System.ComponentModel;

namespace prileren.UI.ViewModels
{
    /// <summary>
    /// Базовый класс ViewModel: уведомление интерфейса об изменении свойств
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Call after the backing field is set, because handlers read the new value. With no
        /// subscribers this does nothing.
        /// </summary>
        protected void Raise(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
