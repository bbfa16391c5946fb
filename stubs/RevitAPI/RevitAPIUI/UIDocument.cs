// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): UIDocument and UIView. This is not Revit.
// A UIDocument keeps the list of the document's open views; the active view is the Document's ActiveView.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        private readonly List<UIView> _openViews = new List<UIView>();

        /// <summary>As in Revit (UIDocument(Document)). A view already active in the document counts as open.</summary>
        public UIDocument(Document document)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
            Selection = new Autodesk.Revit.UI.Selection.Selection(this);
            if (document.ActiveView != null) _openViews.Add(new UIView(this, document.ActiveView.Id));
        }

        public Document Document { get; }

        public Autodesk.Revit.UI.Selection.Selection Selection { get; }

        /// <summary>Setting it opens the view (if it is not open) and makes it the document's active view.</summary>
        public View ActiveView
        {
            get => Document.ActiveView;
            // No open-transaction check here; Revit throws InvalidOperationException when the
            // active view is set inside a transaction.
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (!ReferenceEquals(value.Document, Document) || Document.GetElement(value.Id) == null)
                    throw new ArgumentException("The view does not belong to this document.");
                if (value.IsTemplate) throw new ArgumentException("A view template cannot be made active.");
                if (!_openViews.Any(v => v.ViewId == value.Id)) _openViews.Add(new UIView(this, value.Id));
                Document.ActiveView = value;
            }
        }

        public IList<UIView> GetOpenUIViews()
        {
            return _openViews.ToList();
        }

        internal void CloseView(UIView view)
        {
            if (!_openViews.Contains(view)) return;
            if (_openViews.Count == 1) throw new InvalidOperationException("The last open view cannot be closed.");
            _openViews.Remove(view);
            if (Document.ActiveView != null && Document.ActiveView.Id == view.ViewId)
                Document.ActiveView = Document.GetElement(_openViews[_openViews.Count - 1].ViewId) as View;
        }
    }

    /// <summary>A window showing one view of a document.</summary>
    public partial class UIView
    {
        private readonly UIDocument _owner;

        internal UIView(UIDocument owner, ElementId viewId)
        {
            _owner = owner;
            ViewId = viewId;
        }

        public ElementId ViewId { get; }

        /// <summary>Closes the window; Revit refuses to close the last open view (InvalidOperationException).</summary>
        public void Close()
        {
            _owner.CloseView(this);
        }
    }
}
