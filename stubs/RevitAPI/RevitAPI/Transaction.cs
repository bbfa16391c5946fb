// Stand-in for Autodesk Revit's API (RevitAPI.dll): Transaction, TransactionGroup, TransactionStatus.
// This is not Revit; it is a plain in-memory stand-in with the real Revit 2024/2025 signatures.
// Start takes a snapshot of the document (its element table, every element's fields and parameter values, the
// parameter bindings); RollBack (or disposing a started transaction) restores it. Changes outside a transaction are
// not refused.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Autodesk.Revit.DB
{
    /// <summary>Status of a transaction (real Revit values).</summary>
    public enum TransactionStatus
    {
        Uninitialized = 0,
        Started = 1,
        RolledBack = 2,
        Committed = 3,
    }

    /// <summary>A transaction: changes of the document that can be rolled back.</summary>
    public partial class Transaction : IDisposable
    {
        private readonly Document _document;
        private DocumentSnapshot _snapshot;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        public Transaction(Document document) : this(document, "") { }

        /// <summary>
        /// The name argument is ignored in this stub, unlike Revit, where it becomes the
        /// transaction's name.
        /// </summary>
        public Transaction(Document document, string name)
        {
            _document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(document));
        }

        public TransactionStatus Start()
        {
            // This stub checks only this object's own state and does not refuse a second open
            // transaction in the same document, unlike Revit, which throws when another
            // transaction is already active there.
            if (_status == TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            _snapshot = DocumentSnapshot.Capture(_document);
            _status = TransactionStatus.Started;
            return _status;
        }

        /// <summary>
        /// This stub always ends as Committed and marks the document modified, unlike Revit, where
        /// failure processing can roll the transaction back during Commit and return that status
        /// instead.
        /// </summary>
        public TransactionStatus Commit()
        {
            if (_status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            _snapshot = null;
            _status = TransactionStatus.Committed;
            _document.IsModified = true;
            return _status;
        }

        public TransactionStatus RollBack()
        {
            if (_status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            _snapshot.Restore();
            _snapshot = null;
            _status = TransactionStatus.RolledBack;
            return _status;
        }

        public TransactionStatus GetStatus() => _status;

        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }
    }

    /// <summary>A group of transactions, rolled back or committed together.</summary>
    public partial class TransactionGroup : IDisposable
    {
        private readonly Document _document;
        private DocumentSnapshot _snapshot;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        public TransactionGroup(Document document) : this(document, "") { }

        /// <summary>
        /// The name argument is ignored in this stub, unlike Revit, where it becomes the group's
        /// name.
        /// </summary>
        public TransactionGroup(Document document, string name)
        {
            _document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(document));
        }

        public TransactionStatus Start()
        {
            if (_status == TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction group has already been started.");
            _snapshot = DocumentSnapshot.Capture(_document);
            _status = TransactionStatus.Started;
            return _status;
        }

        /// <summary>
        /// This stub only drops the snapshot and, unlike Transaction.Commit here, leaves the
        /// document's IsModified flag as it is.
        /// </summary>
        public TransactionStatus Commit()
        {
            if (_status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction group has not been started.");
            _snapshot = null;
            _status = TransactionStatus.Committed;
            return _status;
        }

        public TransactionStatus RollBack()
        {
            if (_status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction group has not been started.");
            _snapshot.Restore();
            _snapshot = null;
            _status = TransactionStatus.RolledBack;
            return _status;
        }

        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }
    }

    /// <summary>
    /// Stand-in: a snapshot of a document's state. It records the instance fields of the document, of every element,
    /// of every element's parameters, of the parameter binding map and of the objects these fields hold that are
    /// defined in this assembly and are not elements/documents (e.g. a schedule's definition), one level deep;
    /// collections (List, HashSet, Dictionary, arrays) are copied, so that adding to them is undone too.
    /// </summary>
    internal sealed class DocumentSnapshot
    {
        private readonly List<KeyValuePair<object, List<KeyValuePair<FieldInfo, object>>>> _states =
            new List<KeyValuePair<object, List<KeyValuePair<FieldInfo, object>>>>();
        private readonly HashSet<object> _seen = new HashSet<object>(ReferenceComparer.Instance);

        private DocumentSnapshot() { }

        public static DocumentSnapshot Capture(Document document)
        {
            var s = new DocumentSnapshot();
            s.CaptureObject(document, 1);
            foreach (var e in document.ElementsInOrder)
            {
                s.CaptureObject(e, 1);
                foreach (var p in e.ParameterList) s.CaptureObject(p, 0);
            }
            s.CaptureObject(document.ParameterBindings, 1);
            return s;
        }

        public void Restore()
        {
            foreach (var state in _states)
                foreach (var f in state.Value)
                    f.Key.SetValue(state.Key, CopyValue(f.Value));
        }

        private void CaptureObject(object obj, int depth)
        {
            if (obj == null || !_seen.Add(obj)) return;
            var fields = new List<KeyValuePair<FieldInfo, object>>();
            for (var t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "_nextId" || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    var value = f.GetValue(obj);
                    fields.Add(new KeyValuePair<FieldInfo, object>(f, CopyValue(value)));
                    if (depth > 0 && value != null && IsOwnedStandInObject(value)) CaptureObject(value, depth - 1);
                }
            }
            _states.Add(new KeyValuePair<object, List<KeyValuePair<FieldInfo, object>>>(obj, fields));
        }

        private static bool IsOwnedStandInObject(object value)
        {
            var t = value.GetType();
            return t.Assembly == typeof(DocumentSnapshot).Assembly && !t.IsValueType
                   && !(value is Element) && !(value is Document) && !(value is Parameter)
                   && !(value is Autodesk.Revit.ApplicationServices.Application) && !(value is Category)
                   && !(value is Settings) && !(value is Categories) && !(value is ElementId) && !(value is XYZ)
                   && !(value is Autodesk.Revit.Creation.Document);
        }

        internal static object CopyValue(object value)
        {
            if (value == null) return null;
            if (value is Array arr) return arr.Clone();
            var t = value.GetType();
            if (t.IsGenericType && t.Namespace == "System.Collections.Generic" && value is IEnumerable)
            {
                var def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>) || def == typeof(HashSet<>) || def == typeof(Dictionary<,>)
                    || def == typeof(SortedDictionary<,>) || def == typeof(Queue<>) || def == typeof(LinkedList<>))
                {
                    if (def == typeof(HashSet<>))
                    {
                        var a = t.GetGenericArguments()[0];
                        var cmp = t.GetProperty("Comparer").GetValue(value);
                        return t.GetConstructor(new[] { typeof(IEnumerable<>).MakeGenericType(a), typeof(IEqualityComparer<>).MakeGenericType(a) })
                            .Invoke(new[] { value, cmp });
                    }
                    if (def == typeof(Dictionary<,>))
                    {
                        var args = t.GetGenericArguments();
                        var cmp = t.GetProperty("Comparer").GetValue(value);
                        var idict = typeof(IDictionary<,>).MakeGenericType(args);
                        var icmp = typeof(IEqualityComparer<>).MakeGenericType(args[0]);
                        return t.GetConstructor(new[] { idict, icmp }).Invoke(new[] { value, cmp });
                    }
                    return Activator.CreateInstance(t, value);
                }
            }
            return value;
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
