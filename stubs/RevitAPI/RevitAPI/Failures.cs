// Stand-in for Autodesk Revit's API (RevitAPI.dll): FailuresAccessor, FailureMessageAccessor, FailureSeverity,
// FailureProcessingResult, and the DB.Events failure-processing arguments. This is not Revit; it is a plain in-memory
// stand-in with the real Revit 2024/2025 signatures.
// Stand-in addition: Document.PostWarning(text, severity) records a failure; the next Transaction.Commit raises
// Application.FailuresProcessing with those failures (handlers may delete warnings and set the result).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Severity of a failure (real Revit values).</summary>
    public enum FailureSeverity
    {
        None = 0,
        Warning = 1,
        Error = 2,
        DocumentCorruption = 3,
    }

    /// <summary>Result of failure processing (real Revit values).</summary>
    public enum FailureProcessingResult
    {
        Continue = 0,
        ProceedWithRollBack = 1,
        ProceedWithCommit = 2,
        WaitForUserInput = 3,
    }

    /// <summary>A failure posted in a transaction.</summary>
    public partial class FailureMessageAccessor : IDisposable
    {
        internal FailureMessageAccessor(string description, FailureSeverity severity, ICollection<ElementId> failingIds)
        {
            DescriptionText = description ?? "";
            Severity = severity;
            FailingIds = failingIds?.ToList() ?? new List<ElementId>();
        }

        internal string DescriptionText { get; }
        internal FailureSeverity Severity { get; }
        internal List<ElementId> FailingIds { get; }

        public FailureSeverity GetSeverity() => Severity;
        public string GetDescriptionText() => DescriptionText;
        public ICollection<ElementId> GetFailingElementIds() => FailingIds.ToList();
        public bool HasResolutions() => false;
        public void Dispose() { }
    }

    /// <summary>Access to the failures of a transaction being committed.</summary>
    public partial class FailuresAccessor : IDisposable
    {
        private readonly Document _document;
        private readonly List<FailureMessageAccessor> _messages;

        internal FailuresAccessor(Document document, List<FailureMessageAccessor> messages)
        {
            _document = document;
            _messages = messages;
        }

        public Document GetDocument() => _document;
        public IList<FailureMessageAccessor> GetFailureMessages() => _messages.ToList();
        public IList<FailureMessageAccessor> GetFailureMessages(FailureSeverity severity) => _messages.Where(m => m.Severity == severity).ToList();
        public FailureSeverity GetSeverity() => _messages.Count == 0 ? FailureSeverity.None : _messages.Max(m => m.Severity);

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.Severity != FailureSeverity.Warning)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The failure is not a warning.");
            _messages.Remove(failure);
        }

        public void DeleteAllWarnings() => _messages.RemoveAll(m => m.Severity == FailureSeverity.Warning);

        public void ResolveFailure(FailureMessageAccessor failure) => _messages.Remove(failure);

        public string GetTransactionName() => "";

        public void Dispose() { }

        /// <summary>Stand-in: the failures left after processing.</summary>
        internal List<FailureMessageAccessor> Remaining => _messages;
    }

    public partial class Document
    {
        /// <summary>Stand-in: failures posted and not yet processed by a commit.</summary>
        internal List<FailureMessageAccessor> PendingFailures { get; } = new List<FailureMessageAccessor>();

        /// <summary>Stand-in helper: posts a failure (warning by default) to be processed at the next commit.</summary>
        public void PostWarning(string description, FailureSeverity severity = FailureSeverity.Warning, ICollection<ElementId> failingElementIds = null) =>
            PendingFailures.Add(new FailureMessageAccessor(description, severity, failingElementIds));
    }
}

namespace Autodesk.Revit.DB.Events
{
    /// <summary>Arguments of Application.FailuresProcessing.</summary>
    public partial class FailuresProcessingEventArgs : EventArgs
    {
        private readonly FailuresAccessor _accessor;

        internal FailuresProcessingEventArgs(FailuresAccessor accessor) { _accessor = accessor; }

        /// <summary>Stand-in: the result set by a handler.</summary>
        internal FailureProcessingResult ProcessingResult { get; private set; } = FailureProcessingResult.Continue;

        public FailuresAccessor GetFailuresAccessor() => _accessor;
        public void SetProcessingResult(FailureProcessingResult result) => ProcessingResult = result;
        public FailureProcessingResult GetProcessingResult() => ProcessingResult;
    }

    /// <summary>Status of an event (real Revit values).</summary>
    public enum RevitAPIEventStatus
    {
        Cancelled = -1,
        Succeeded = 0,
        Failed = 1,
    }
}
