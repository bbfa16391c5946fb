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

        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Contains(Element item) => _items.Contains(item);
        public bool Insert(Element item)
        {
            if (item == null || _items.Contains(item)) return false;
            _items.Add(item);
            return true;
        }
        public int Erase(Element item) => _items.Remove(item) ? 1 : 0;
        public void Clear() => _items.Clear();
        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
        public ElementSetIterator ForwardIterator() => new ElementSetIterator(_items.ToList());
    }

    /// <summary>Iterator over an ElementSet.</summary>
    public partial class ElementSetIterator : APIObject, IEnumerator
    {
        private readonly List<Element> _items;
        private int _index = -1;
        internal ElementSetIterator(List<Element> items) { _items = items; }
        public bool MoveNext() => ++_index < _items.Count;
        public void Reset() => _index = -1;
        public object Current => _index >= 0 && _index < _items.Count ? _items[_index] : null;
    }

    /// <summary>A set of documents (Application.Documents).</summary>
    public partial class DocumentSet : APIObject, IEnumerable
    {
        private readonly List<Document> _items = new List<Document>();

        public DocumentSet() { }

        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Contains(Document item) => _items.Contains(item);
        public bool Insert(Document item)
        {
            if (item == null || _items.Contains(item)) return false;
            _items.Add(item);
            return true;
        }
        public int Erase(Document item) => _items.Remove(item) ? 1 : 0;
        public void Clear() => _items.Clear();
        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
        public DocumentSetIterator ForwardIterator() => new DocumentSetIterator(_items.ToList());
    }

    /// <summary>Iterator over a DocumentSet.</summary>
    public partial class DocumentSetIterator : APIObject, IEnumerator
    {
        private readonly List<Document> _items;
        private int _index = -1;
        internal DocumentSetIterator(List<Document> items) { _items = items; }
        public bool MoveNext() => ++_index < _items.Count;
        public void Reset() => _index = -1;
        public object Current => _index >= 0 && _index < _items.Count ? _items[_index] : null;
    }
}
