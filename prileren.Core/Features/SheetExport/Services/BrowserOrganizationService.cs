/*
 * Builds an in-memory folder tree of all non-placeholder sheets that mirrors the project browser.
 * Each sheet's path starts with its sheet collection name, when there is one, followed by the
 * folder names from the current browser organization. Sheets with neither go under "Не в папке".
 * Path segments are reused by exact name, so sheets with the same path share nodes. Because every
 * path has at least one segment, the root node never holds sheets directly.
 */
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using prileren.Core.Helpers;

namespace prileren.Core.Features.SheetExport.Services
{
    public class BrowserOrganizationService
    {
        /// <summary>
        /// A tree node whose SubFolders are keyed by case-sensitive segment name.
        /// </summary>
        public class FolderNode
        {
            public string Name { get; set; }
            public Dictionary<string, FolderNode> SubFolders { get; set; } = new Dictionary<string, FolderNode>();
            public List<ViewSheet> Sheets { get; set; } = new List<ViewSheet>();
        }

        public FolderNode GetSheetsTree(Document doc)
        {
            var root = new FolderNode { Name = "Root" };

            // Получаем все листы проекта, исключая "пустые" листы (плейсхолдеры)
            var allSheets = new FilteredElementCollector(doc)
                                .OfClass(typeof(ViewSheet))
                                .WhereElementIsNotElementType()
                                .Cast<ViewSheet>()
                                .Where(s => !s.IsPlaceholder)
                                .ToList();

            // Получаем текущую организацию для собранных листов
            BrowserOrganization organization = BrowserOrganization.GetCurrentBrowserOrganizationForSheets(doc);

            foreach (var sheet in allSheets)
            {
                var names = new List<string>();

                // 1. SheetCollection (Группа/Набор листов - напр. ГЛ, АР, КЖ)
                string sheetCollName = GetSheetCollectionName(sheet, doc);
                if (!string.IsNullOrWhiteSpace(sheetCollName))
                {
                    names.Add(sheetCollName);
                }

                // 2. Papers Folders (Обычные папки)
                if (organization != null)
                {
                    var folderItems = organization.GetFolderItems(sheet.Id);
                    if (folderItems != null && folderItems.Count > 0)
                    {
                        // Folder names are appended after the collection name, so the collection
                        // becomes the top level of the path.
                        names.AddRange(folderItems.Select(f => f.Name));
                    }
                }

                if (names.Count == 0)
                {
                    // Если лист вообще нигде не состоит, кладем в "Не в папке"
                    names.Add("Не в папке");
                }

                // 3. Построение дерева
                var current = root;
                // Walks down the path segment by segment, creating any node that is missing, and
                // places the sheet in the last node.
                foreach (var n in names)
                {
                    if (!current.SubFolders.ContainsKey(n))
                    {
                        current.SubFolders[n] = new FolderNode { Name = n };
                    }
                    current = current.SubFolders[n];
                }
                current.Sheets.Add(sheet);
            }

            return root;
        }

        private string GetSheetCollectionName(ViewSheet sheet, Document doc)
        {
            try
            {
                // The property is read through reflection, so when it is absent the method returns
                // null and the sheet is simply not put under a collection.
                var prop = sheet.GetType().GetProperty("SheetCollectionId");
                if (prop != null)
                {
                    var elemId = prop.GetValue(sheet) as ElementId;
                    // -1 is the invalid id, meaning the sheet belongs to no collection.
                    if (elemId != null && ElementIdCompat.ToInt64(elemId) != -1)
                    {
                        var elem = doc.GetElement(elemId);
                        if (elem != null)
                        {
                            return elem.Name;
                        }
                    }
                }
            }
            catch { }
            return null;
        }
    }
}
