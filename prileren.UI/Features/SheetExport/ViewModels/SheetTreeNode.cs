using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using prileren.UI.ViewModels;

namespace prileren.UI.Features.SheetExport.ViewModels;

/// <summary>
/// Узел дерева выбора листов: папка диспетчера проекта или лист (если задан ElementId)
/// </summary>
public class SheetTreeNode : ViewModelBase
{
    private bool? _isChecked = false;

    /// <summary>
    /// A node made with only a name is a folder. It becomes a sheet once ElementId is set.
    /// </summary>
    public SheetTreeNode(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public string SheetNumber { get; set; }

    public string SheetName { get; set; }

    public ElementId ElementId { get; set; }

    public ObservableCollection<SheetTreeNode> Children { get; } = new ObservableCollection<SheetTreeNode>();

    public bool IsSheet => ElementId != null;

    /// <summary>
    /// Галочка узла; у папки передаётся всем вложенным узлам
    /// </summary>
    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            // The equality guard suppresses repeat notifications and stops the downward cascade at
            // subtrees that already hold the value.
            if (_isChecked == value) return;
            _isChecked = value;
            Raise(nameof(IsChecked));

            // Only true or false is pushed to children; null leaves them unchanged. Nothing here
            // updates the parent's state.
            if (value.HasValue)
            {
                foreach (var child in Children)
                {
                    child.IsChecked = value;
                }
            }
        }
    }
}
