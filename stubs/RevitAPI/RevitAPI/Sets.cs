// Stand-in for Autodesk Revit's API (RevitAPI.dll): ElementSet, DocumentSet. This is not Revit; it is a plain in-memory
// stand-in with the real Revit 2024/2025 signatures.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A set of elements.</summary>
    public partial class ElementSet : APIObject, IEnumerable
    {
        private readonly List<Element> _items = new List<Element>();

        public ElementSet() { }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    /// <summary>A set of documents (Application.Documents).</summary>
    public partial class DocumentSet : APIObject, IEnumerable
    {
        private readonly List<Document> _items = new List<Document>();

        public DocumentSet() { }

        public bool Insert(Document item)
        {
            if (item == null || _items.Contains(item)) return false;
            _items.Add(item);
            return true;
        }
        public int Erase(Document item) => _items.Remove(item) ? 1 : 0;
        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }
}
