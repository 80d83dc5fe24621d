using System;
using System.Diagnostics;

namespace EvneNo
{
    /// <summary>
    /// A logger that writes nothing, handed out when logging is disabled.
    /// </summary>
    public class DummyEventLogger : IEventLoggerScope
    {
        public void LogError(string message, params object[] args) { }

        public void LogErrorWithContext(string message, object context, params object[] args) { }

        public void LogError(string message, Func<object> getContext, params object[] args) { }

        public void Log(string message, params object[] args) { }

        public void Log(string message, TraceEventType type = TraceEventType.Verbose, params object[] args) { }

        public void Log(string message, Func<object> getContext, TraceEventType type = TraceEventType.Verbose, params object[] args) { }

        public void Log(DateTime timestamp, string message, Func<object> getContext, TraceEventType type = TraceEventType.Verbose, params object[] args) { }

        public void LogWithContext(string message, object context, TraceEventType type = TraceEventType.Verbose, params object[] args) { }

        public IEventLoggerScope Scope(string message, object context, TraceEventType eventType = TraceEventType.Verbose, params object[] args)
        {
            return this;
        }

        public IEventLoggerScope Scope(string message, Func<object> getContext, TraceEventType eventType = TraceEventType.Verbose, params object[] args)
        {
            return this;
        }

        public IEventLoggerScope Scope(string message, TraceEventType eventType = TraceEventType.Verbose, params object[] args)
        {
            return this;
        }

        public bool Enabled => false;

        public bool LogExitingScopeMessage { get; set; }

        public void Dispose() { }
    }
}
