// Stand-in for Autodesk Revit's API (RevitAPI.dll): FailuresAccessor, FailureMessageAccessor, FailureSeverity,
// FailureProcessingResult, and the DB.Events failure-processing arguments. This is not Revit; it is a plain in-memory
// stand-in with the real Revit 2024/2025 signatures. No failures are posted here, so
// Application.FailuresProcessing is never raised; the types let the add-in's handler compile.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Severity of a failure (real Revit values).</summary>
    public enum FailureSeverity
    {
        Warning = 1,
    }

    /// <summary>Result of failure processing (real Revit values).</summary>
    public enum FailureProcessingResult
    {
        Continue = 0,
    }

    /// <summary>A failure posted in a transaction.</summary>
    public partial class FailureMessageAccessor : IDisposable
    {
        internal FailureSeverity Severity { get; }

        public FailureSeverity GetSeverity() => Severity;
        public void Dispose() { }
    }

    /// <summary>Access to the failures of a transaction being committed.</summary>
    public partial class FailuresAccessor : IDisposable
    {
        private readonly List<FailureMessageAccessor> _messages;

        internal FailuresAccessor(Document document, List<FailureMessageAccessor> messages)
        {
            _messages = messages;
        }

        public IList<FailureMessageAccessor> GetFailureMessages() => _messages.ToList();

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure.Severity != FailureSeverity.Warning)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The failure is not a warning.");
            _messages.Remove(failure);
        }

        public void Dispose() { }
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
}
