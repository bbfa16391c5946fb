// Stand-in for Autodesk Revit's API (RevitAPIUI.dll): external events. This is not Revit.
// In Revit, Raise() queues the request and Revit calls the handler later, when it is idle, with its UIApplication.
// The stand-in has no idle loop: Raise() runs the handler's Execute right away with the UIApplication kept in the
// stand-in helper ExternalEvent.Application (each new UIApplication sets it; a test may set it too).
using System;

namespace Autodesk.Revit.UI
{
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest
    {
        Accepted = 0,
        Denied = 2,
    }

    public partial class ExternalEvent : IDisposable
    {
        private IExternalEventHandler _handler;

        private ExternalEvent(IExternalEventHandler handler)
        {
            _handler = handler;
        }

        /// <summary>Stand-in helper: the UIApplication that Raise() hands to the handler (Revit's own session).</summary>
        public static UIApplication Application { get; set; }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            return new ExternalEvent(handler);
        }

        /// <summary>Runs the handler now (stand-in; see the file's header). Denied once disposed.</summary>
        public ExternalEventRequest Raise()
        {
            if (_handler == null) return ExternalEventRequest.Denied;
            _handler.Execute(Application);
            return ExternalEventRequest.Accepted;
        }

        public void Dispose()
        {
            _handler = null;
        }
    }
}
