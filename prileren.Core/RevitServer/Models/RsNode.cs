using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace prileren.Core.RevitServer.Models
{
    public enum RsNodeType { Server, Folder, Model }

    /// <summary>
    /// Узел дерева Revit Server: сервер, папка или модель (.rvt)
    /// </summary>
    public class RsNode : INotifyPropertyChanged
    {
        private bool _isChecked;
        private bool _isExpanded;

        /// <param name="name">Имя узла (для модели — имя файла .rvt)</param>
        /// <param name="type">Тип узла</param>
        /// <param name="parent">Родительский узел (null для сервера)</param>
        /// <param name="host">Адрес сервера; если не задан — берётся у родителя, у сервера — его имя</param>
        public RsNode(string name, RsNodeType type, RsNode parent = null, string host = null)
        {
            Name = name;
            Type = type;
            Parent = parent;
            // Host is resolved from the explicit host, then the parent's host, then the node's own
            // name. For example, new RsNode("srv1", RsNodeType.Server) gets Host "srv1", and its
            // descendants inherit it.
            Host = host ?? parent?.Host ?? name;

            // Путь от корня сервера: "Папка/Подпапка/Модель.rvt" (у сервера пустой)
            var parentPath = parent?.Path ?? "";
            // A server's Path is always empty. A folder "A" under it gets "A", and a model "m.rvt"
            // inside gets "A/m.rvt". A non-server node without a parent gets just its name.
            Path = type == RsNodeType.Server ? "" : (string.IsNullOrEmpty(parentPath) ? name : parentPath + "/" + name);
        }

        public string Name { get; }
        public RsNodeType Type { get; }
        public RsNode Parent { get; }
        public string Host { get; }
        public string Path { get; }

        /// <summary>
        /// Settable, so the whole child list can be replaced without a change notification.
        /// </summary>
        public ObservableCollection<RsNode> Children { get; set; } = new ObservableCollection<RsNode>();

        public bool IsChecked
        {
            get => _isChecked;
            // Checking a node does not change its children or its parent.
            set { if (_isChecked != value) { _isChecked = value; OnPropertyChanged(); } }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set { if (_isExpanded != value) { _isExpanded = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Путь модели в формате Revit: RSN://сервер/папка/модель.rvt
        /// </summary>
        public string ToRsnUserPath()
        {
            // Trimming drops leading and trailing slashes. The null-conditional guards against a
            // null Path.
            var fullPath = Path?.Trim('/');

            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return $"RSN://{Host}";
            }

            return $"RSN://{Host}/{fullPath}";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
