// Stand-in for Enterprise Library logging (Microsoft.Practices.EnterpriseLibrary.Logging): entries go to the System.Diagnostics.Trace listeners.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public string Message { get; set; }

        public TraceEventType Severity { get; set; }

        public int Priority { get; set; }

        public Guid ActivityId { get; set; }

        public Guid? RelatedActivityId { get; set; }

        public DateTime TimeStamp { get; set; }

        public ICollection<string> Categories { get; set; } = new List<string>();

        public IDictionary<string, object> ExtendedProperties { get; set; } = new Dictionary<string, object>();

        public override string ToString()
        {
            var properties = ExtendedProperties.Select(p => p.Key + ": " + p.Value);
            return string.Join(Environment.NewLine, new[] { TimeStamp.ToString("o") + " " + Severity + " [" + string.Join(", ", Categories) + "] " + Message }.Concat(properties));
        }
    }

    /// <summary>Writes each entry to every Trace listener, with the entry's categories as the source.</summary>
    public class LogWriter
    {
        private readonly object locker = new object();

        public void Write(LogEntry log)
        {
            if (log == null)
                throw new ArgumentNullException(nameof(log));
            lock (locker)
            {
                var source = string.Join(", ", log.Categories);
                // Every entry reaches every Trace listener, with no category, priority or severity
                // filtering. Enterprise Library instead routes entries through the categories and
                // filters set in its configuration.
                foreach (TraceListener listener in Trace.Listeners)
                {
                    listener.TraceData(new TraceEventCache(), source, log.Severity, log.Priority, log);
                    listener.Flush();
                }
            }
        }
    }

    public static class Logger
    {
        public static LogWriter Writer { get; } = new LogWriter();
    }
}
