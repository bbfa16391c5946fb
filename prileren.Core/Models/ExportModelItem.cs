/*
 * Bindable row of the batch model export list: each setter stores its field and raises
 * PropertyChanged with the property's own name, so a bound view refreshes. The int and bool
 * properties notify only when the value really changes, while the string properties notify on
 * every assignment, even of the same text. A new item starts enabled; all other fields start at
 * their defaults.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace prileren.Core.Models
{
    /// <summary>
    /// Модель в списке пакетного экспорта: исходный файл, папки сохранения и имена выходных файлов
    /// </summary>
    public class ExportModelItem : INotifyPropertyChanged
    {
        private int _index;
        private bool _isEnabled = true;
        private string _modelPath;
        private bool _isRevitServer;
        private string _savePath;
        private string _savePathNwc;
        private string _savePathIfc;
        private bool _isCommonFolder;
        private string _exportViewName;
        private string _nwcFileName;
        private string _ifcFileName;

        public int Index
        {
            get => _index;
            // Assigning the current index raises nothing, so renumbering unchanged rows causes no
            // refresh.
            set { if (_index != value) { _index = value; OnPropertyChanged(); } }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set { if (_isEnabled != value) { _isEnabled = value; OnPropertyChanged(); } }
        }

        public string ModelPath
        {
            get => _modelPath;
            // No equality check here: assigning the same path still notifies, which reruns any
            // bindings or handlers attached to this property.
            set { _modelPath = value; OnPropertyChanged(); }
        }

        public bool IsRevitServer
        {
            get => _isRevitServer;
            set { if (_isRevitServer != value) { _isRevitServer = value; OnPropertyChanged(); } }
        }

        public string SavePath
        {
            get => _savePath;
            set { _savePath = value; OnPropertyChanged(); }
        }

        public string SavePathNwc
        {
            get => _savePathNwc;
            set { _savePathNwc = value; OnPropertyChanged(); }
        }

        public string SavePathIfc
        {
            get => _savePathIfc;
            set { _savePathIfc = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Одна папка для всех форматов: выбор папки RVT задаёт и папки NWC/IFC
        /// </summary>
        public bool IsCommonFolder
        {
            get => _isCommonFolder;
            set { if (_isCommonFolder != value) { _isCommonFolder = value; OnPropertyChanged(); } }
        }

        public string ExportViewName
        {
            get => _exportViewName;
            set { _exportViewName = value; OnPropertyChanged(); }
        }

        public string NwcFileName
        {
            get => _nwcFileName;
            set { _nwcFileName = value; OnPropertyChanged(); }
        }

        public string IfcFileName
        {
            get => _ifcFileName;
            set { _ifcFileName = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, e.g. the IsEnabled setter raises
        /// PropertyChanged with "IsEnabled"; the null-conditional call does nothing while no one
        /// has subscribed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
