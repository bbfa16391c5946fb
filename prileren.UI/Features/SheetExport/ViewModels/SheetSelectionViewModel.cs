/*
 * Builds a tree of the document's sheets, grouped by their folder path in the sheet browser, and
 * sorts it for display. The constructor loads the tree once from the Revit document. The confirm
 * command receives the dialog window, refills SelectedSheets by walking every node, sets the
 * dialog result to true and closes the window. Folder nodes are reused by name at each level, so
 * sheets with the same path share one branch.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autodesk.Revit.DB;
using prileren.Core.Features.SheetExport.Models;
using prileren.Core.Helpers; // Нужен для NaturalStringComparer
using prileren.UI.ViewModels;

namespace prileren.UI.Features.SheetExport.ViewModels;

public class SheetSelectionViewModel : ViewModelBase
{
    public ObservableCollection<SheetTreeNode> RootNodes { get; set; } =
        new ObservableCollection<SheetTreeNode>();

    public List<SheetExportItem> SelectedSheets { get; private set; } =
        new List<SheetExportItem>();

    public ICommand ConfirmCommand { get; private set; }

    public SheetSelectionViewModel(Document doc)
    {
        LoadTree(doc);
        ConfirmCommand = new RelayCommand<Window>(Confirm);
    }

    private void LoadTree(Document doc)
    {
        var sheets = new FilteredElementCollector(doc)
                     .OfClass(typeof(ViewSheet))
                     .WhereElementIsNotElementType()
                     .Cast<ViewSheet>()
                     .ToList();

        BrowserOrganization browserOrg = BrowserOrganization.GetCurrentBrowserOrganizationForSheets(doc);

        var root = new SheetTreeNode("Root");

        // 1. Строим дерево
        foreach (var sheet in sheets)
        {
            // Placeholder sheets are skipped, so they never appear in the tree or in the
            // selection.
            if (sheet.IsPlaceholder)
            {
                continue;
            }

            var folderPath = new List<string>();
            // With no browser organization, or no folder items for the sheet, the path stays empty
            // and the sheet goes into a single catch-all folder at the top level.
            if (browserOrg != null)
            {
                var items = browserOrg.GetFolderItems(sheet.Id);
                if (items != null)
                {
                    folderPath = items.Select(i => i.Name).ToList();
                }
            }

            if (folderPath.Count == 0)
            {
                folderPath.Add("??? (Без папки)");
            }

            var folderNode = GetOrCreateFolderNode(root, folderPath);

            // The leaf keeps the number, name and element id that CollectCheckedSheets later
            // copies into an export item.
            var sheetNode = new SheetTreeNode($"{sheet.SheetNumber} - {sheet.Name}")
            {
                SheetNumber = sheet.SheetNumber,
                SheetName = sheet.Name,
                ElementId = sheet.Id
            };

            folderNode.Children.Add(sheetNode);
        }

        // 2. Сортируем рекурсивно все уровни
        SortTreeRecursive(root.Children);

        // 3. Переносим в ObservableCollection для UI
        foreach (var child in root.Children)
        {
            RootNodes.Add(child);
        }
    }

    /// <summary>
    /// Рекурсивная сортировка. 
    /// Правило: Сначала все папки (по алфавиту), потом все листы (по номеру).
    /// </summary>
    private void SortTreeRecursive(ObservableCollection<SheetTreeNode> nodes)
    {
        var comparer = new NaturalStringComparer();

        // False sorts before true, so folders come before sheets. Folders are then ordered by name
        // and sheets by number, both with NaturalStringComparer.
        var sorted = nodes
                     .OrderBy(x => x.IsSheet)
                     .ThenBy(x => x.IsSheet ? x.SheetNumber : x.Name, comparer)
                     .ToList();

        // Перезаписываем коллекцию
        nodes.Clear();
        foreach (var item in sorted)
        {
            // The sorted list is built before the collection is cleared, so clearing does not
            // disturb the enumeration. Each child branch is sorted before its node is added back.
            if (item.Children.Count > 0)
            {
                SortTreeRecursive(item.Children);
            }

            nodes.Add(item);
        }
    }

    private SheetTreeNode GetOrCreateFolderNode(SheetTreeNode root, List<string> path)
    {
        var currentNode = root;
        foreach (var folderName in path)
        {
            // Matching is by exact, case-sensitive name at each level. Missing levels are created,
            // so the returned node is the deepest folder of the path.
            var existing = currentNode.Children
                                      .FirstOrDefault(c => c.Name == folderName);
            if (existing == null)
            {
                existing = new SheetTreeNode(folderName);
                currentNode.Children.Add(existing);
            }

            currentNode = existing;
        }

        return currentNode;
    }

    private void Confirm(Window window)
    {
        // Clearing first means a repeated confirmation does not collect the same sheets twice.
        SelectedSheets.Clear();
        CollectCheckedSheets(RootNodes);
        window.DialogResult = true;
        window.Close();
    }

    private void CollectCheckedSheets(IEnumerable<SheetTreeNode> nodes)
    {
        foreach (var node in nodes)
        {
            if (node.IsSheet)
            {
                // Only sheets whose IsChecked equals true are collected, so both null and false
                // are excluded. Each item gets an empty UniqueId and IsSelected set to true.
                if (node.IsChecked == true)
                {
                    SelectedSheets.Add(new SheetExportItem
                    {
                        Name = node.SheetName,
                        SheetNumber = node.SheetNumber,
                        Id = node.ElementId,
                        UniqueId = "",
                        IsSelected = true
                    });
                }
            }

            // Recursion runs for every node, sheets included, so children at any depth are
            // visited.
            CollectCheckedSheets(node.Children);
        }
    }
}
