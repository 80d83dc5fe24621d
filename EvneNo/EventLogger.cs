/*
 * Writes log entries through the Enterprise Library writer, tagging each with the logger's
 * category, a severity, and extended properties drawn from a per-logger dictionary and a per-call
 * context object. Every public overload funnels into the private Log, which fills one reused
 * LogEntry under a per-instance lock and passes it to the lazily obtained writer. GetContext
 * flattens context objects into name/value pairs, turning nested values into indented text. Scope
 * opens a child logger tied to a fresh activity id, logs an entry message, gives its messages a
 * deeper priority and logs an exit message on disposal.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace EvneNo
{
    public sealed class EventLogger : IEventLogger
    {
        public const string GeneralCategory = "General";
        const string InternalCategory = "Internal";
        const string DebugCategory = "Debug";

        /// <summary>
        /// Activity id of the enclosing scope, written as RelatedActivityId on every entry; null
        /// for a top-level logger.
        /// </summary>
        readonly Guid? parentId;
        /// <summary>
        /// Nesting depth, written as the entry Priority: 1 for a top-level logger by default, and
        /// one more for each scope level.
        /// </summary>
        private readonly int indent;

        public static EventLogger CreateInternalLog()
        {
            return new EventLogger(InternalCategory);
        }

        public static EventLogger CreateGeneralLog()
        {
            return new EventLogger(GeneralCategory);
        }

        public static EventLogger CreateDebugLog()
        {
            return new EventLogger(DebugCategory);
        }

        public EventLogger(string category = null, Guid? parentId = null, int indent = 1)
        {
            Category = category;
            this.parentId = parentId;
            this.indent = indent;
        }

        /// <summary>
        /// When false, every logging call returns without writing, getContext factories are not
        /// invoked, and Scope hands back the shared dummy scope.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// One LogEntry is created on first use and reused for every write; Log overwrites its
        /// fields each time while holding locker.
        /// </summary>
        readonly Lazy<LogEntry> logEntry = new Lazy<LogEntry>();

        public LogEntry LogEntry => logEntry.Value;

        public string Category { get; set; }

        /// <summary>
        /// The static Logger.Writer is read on the first write, not at construction.
        /// </summary>
        readonly Lazy<LogWriter> writer = new Lazy<LogWriter>(() => Logger.Writer);

        public LogWriter Writer => writer.Value;

        static bool IsSimpleType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return type.IsSimpleType() || type == typeof(DateTime);
        }

        /// <summary>
        /// Builds a name/value view of obj for extended properties; level is the nesting depth and
        /// sets the indent of nested text.
        /// </summary>
        public static IDictionary<string, object> GetContext(object obj, int level = 0)
        {
            if (obj == null)
            {
                return null;
            }

            // A dictionary of this type is returned as is, not copied.
            var context = obj as IDictionary<string, object>;
            if (context != null)
            {
                return context;
            }
            context = new Dictionary<string, object>();

            var type = obj.GetType();
            var builder = new StringBuilder();
            var childsLevel = level + 1;
            // Padding is four spaces per child level: at level 0, nested lines get 4 spaces; at
            // level 1, they get 8.
            for (var i = 0; i < childsLevel; ++i)
            {
                builder.Append("    ");
            }
            var childsLevelPadding = builder.ToString();

            if (!IsSimpleType(type))
            {
                // Non-simple enumerables become entries keyed "0", "1" and so on, holding the
                // items themselves, with no recursion and no property scan.
                if (obj is IEnumerable enumerable)
                {
                    var index = 0;

                    foreach (var item in enumerable)
                    {
                        context[(index++).ToString()] = item;
                    }

                    return context;
                }
                foreach (var prop in type.GetProperties())
                {
                    // Only properties with no index parameters, and for which the
                    // DebugLogAttribute lookup finds the attribute, are read; all others are
                    // skipped.
                    if (prop.GetIndexParameters().Length == 0 && TypeHelper.GetCustomAttribute<DebugLogAttribute>(prop, true) != null)
                    {
                        var val = prop.GetValue(obj, null);

                        if (val != null && !IsSimpleType(val.GetType()))
                        {
                            // A nested non-simple value is flattened one level deeper into padded
                            // "Key: Value" lines that start with a newline. If that yields null,
                            // the property keeps its original object.
                            var childContext = GetContext(val, childsLevel);
                            if (childContext != null)
                            {
                                var result = new StringBuilder(Environment.NewLine);
                                var skipper = new FirstActionSkipper();
                                foreach (var pair in childContext)
                                {
                                    skipper.Action(() => result.Append(Environment.NewLine));

                                    result.AppendFormat("{2}{0}: {1}", pair.Key, pair.Value, childsLevelPadding);
                                }

                                val = result.ToString();
                            }
                        }

                        context[prop.Name] = val;
                    }
                }
            }

            // When nothing was collected, the top level stores the object's ToString under
            // "Context", so a DateTime yields one "Context" entry. Nested calls return null
            // instead, so the caller keeps the raw value.
            if (context.IsEmpty())
            {
                if (level <= 0)
                {
                    context["Context"] = obj.ToString();
                }
                else
                {
                    return null;
                }
            }

            return context;
        }

        /// <summary>
        /// Logger-level properties added to every entry; created only when Context is first read,
        /// and Log skips them until then.
        /// </summary>
        readonly Lazy<Dictionary<string, object>> extraContext = new Lazy<Dictionary<string, object>>();

        public Dictionary<string, object> Context => extraContext.Value;

        public void AddExceptionContext(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException(nameof(ex));
            }

            // The key is fixed, so a second call throws ArgumentException from Dictionary.Add.
            Context.Add(ExtendedProperties.Exception, ex);
        }

        public void LogError(string message, params object[] args)
        {
            LogErrorWithContext(message, null, args);
        }

        /// <summary>
        /// Error severity; an Exception passed as context is stored whole under the Exception key
        /// instead of being flattened.
        /// </summary>
        public void LogErrorWithContext(string message, object context, params object[] args)
        {
            LogWithContext(message, context, TraceEventType.Error, args);
        }

        public void LogError(string message, Func<object> getContext, params object[] args)
        {
            Log(message, getContext, TraceEventType.Error, args);
        }

        public void Log(string message, params object[] args)
        {
            Log(message, TraceEventType.Verbose, args);
        }

        public void Log(string message, TraceEventType type = TraceEventType.Verbose, params object[] args)
        {
            LogWithContext(message, null, type, args);
        }

        /// <summary>
        /// Enabled is checked here so getContext runs only when something will be written.
        /// </summary>
        public void Log(string message, Func<object> getContext, TraceEventType type = TraceEventType.Verbose, params object[] args)
        {
            if (!Enabled)
            {
                return;
            }

            LogWithContext(message, getContext?.Invoke(), type, args);
        }

        public void Log(
            DateTime timestamp,
            string message,
            Func<object> getContext,
            TraceEventType type = TraceEventType.Verbose,
            params object[] args)
        {
            if (!Enabled)
            {
                return;
            }

            Log(timestamp, message, getContext?.Invoke(), type, null, args);
        }

        public void LogWithContext(
            string message,
            object context,
            TraceEventType type = TraceEventType.Verbose,
            params object[] args)
        {
            Log(null, message, context, type, null, args);
        }

        public IEventLoggerScope Scope(
            string message,
            object context,
            TraceEventType eventType = TraceEventType.Verbose,
            params object[] args)
        {
            // A disabled logger returns one shared dummy scope instead of logging an entry
            // message.
            return Enabled ? new ScopedEventLogger(this, message, context, eventType, args) : dummyLogger.Value;
        }

        public IEventLoggerScope Scope(string message, Func<object> getContext, TraceEventType eventType = TraceEventType.Verbose, params object[] args)
        {
            // getContext is invoked once, up front, and its result becomes the scope's entry
            // context.
            return Enabled ? new ScopedEventLogger(this, message, getContext?.Invoke(), eventType, args) : dummyLogger.Value;
        }

        public IEventLoggerScope Scope(string message, TraceEventType eventType = TraceEventType.Verbose, params object[] args)
        {
            return Scope(message, null, eventType, args);
        }

        private void Log(
            DateTime? timestamp,
            string message,
            object context,
            TraceEventType type,
            Guid? activityId,
            params object[] args)
        {
            if (!Enabled)
            {
                return;
            }

            // The lock spans every field write on the shared entry through Writer.Write, so
            // concurrent Log calls on one logger do not interleave their fields; separate loggers
            // lock separately.
            lock (locker)
            {
                var entry = LogEntry;

                // Formatting happens only when both message and args are non-empty, so braces in
                // an argument-less message stay literal. For example, "{0} failed" with "Upload"
                // gives "Upload failed", while a null or empty message gives an empty string.
                entry.Message = !message.IsNullOrEmpty() ? (!args.IsEmpty() ? string.Format(message, args) : message) : string.Empty;
                entry.Severity = type;
                entry.Priority = indent;

                // Only a scope's opening message passes an activity id; every other entry gets
                // Guid.Empty.
                entry.ActivityId = activityId ?? Guid.Empty;

                entry.RelatedActivityId = parentId;

                if (timestamp != null)
                {
                    // Local times are converted to UTC; UTC and Unspecified times are stored
                    // unchanged.
                    entry.TimeStamp = (timestamp.Value.Kind == DateTimeKind.Local ?
                        timestamp.Value.ToUniversalTime() :
                        timestamp.Value);
                }
                else
                {
                    entry.TimeStamp = DateTime.UtcNow;
                }

                // The entry is reused, so without clearing, each write would keep earlier
                // categories.
                entry.Categories.Clear();
                if (!Category.IsNullOrEmpty())
                {
                    entry.Categories.Add(Category);
                }

                // Logger-level context goes in first so call context can add to it; a call context
                // key that the logger-level context also holds replaces its value.
                var extProps = new Dictionary<string, object>();

                if (extraContext.IsValueCreated)
                {
                    foreach (var ctx in Context)
                    {
                        extProps.Add(ctx.Key, ctx.Value);
                    }
                }

                // For an error, an Exception context is stored whole under the Exception key
                // rather than flattened into its marked properties.
                if (type == TraceEventType.Error && context is Exception exception)
                {
                    extProps[ExtendedProperties.Exception] = exception;
                }
                else
                {
                    var contextProperties = GetContext(context);

                    if (!contextProperties.IsEmpty())
                    {
                        foreach (var ctx in contextProperties)
                        {
                            extProps[ctx.Key] = ctx.Value;
                        }
                    }
                }

                if (extProps.Count > 0)
                {
                    // Iterates a snapshot because assigning to the dictionary while enumerating it
                    // would throw; null values become empty strings.
                    foreach (var kvp in extProps.ToList())
                    {
                        if (kvp.Value == null)
                        {
                            extProps[kvp.Key] = string.Empty;
                        }
                    }
                    // A fresh dictionary replaces the reused entry's properties; when there are
                    // none, the old ones are cleared so they do not carry over.
                    entry.ExtendedProperties = extProps;
                }
                else
                {
                    entry.ExtendedProperties.Clear();
                }

                // Any exception from the writer is discarded, so a failed write never reaches the
                // caller.
                try
                {
                    Writer.Write(entry);
                }
                catch
                {
                }
            }
        }

#pragma warning disable S2223 // Non-constant static fields should not be visible
        /// <summary>
        /// Extended-property key names; each value equals the constant's own name.
        /// </summary>
        public static class ExtendedProperties
#pragma warning restore S2223 // Non-constant static fields should not be visible
        {
            public const string Source = nameof(Source);
            public const string Exception = nameof(Exception);
            public const string Data = nameof(Data);
        }

        /// <summary>
        /// Returned by Scope: logs an entry message on the parent, forwards all calls to a child
        /// logger, and logs an exit message once on disposal.
        /// </summary>
        sealed class ScopedEventLogger : IEventLoggerScope
        {
            readonly EventLogger logger;
            readonly TraceEventType traceEventType;
            bool disposed;

            public ScopedEventLogger(EventLogger parent, string message, object context, TraceEventType eventType, params object[] args)
            {
                if (parent == null)
                {
                    throw new ArgumentNullException(nameof(parent));
                }

                traceEventType = eventType;

                // The new id is both the entry message's ActivityId and the child's parentId, so
                // the entry and everything logged inside the scope share it.
                var parentActivityId = Guid.NewGuid();

                parent.Log(null, message, context, eventType, parentActivityId, args);

                // The child is a new logger that keeps the category but not the parent's Context
                // or Enabled value. Its priority is one deeper: a top-level logger at 1 gives the
                // entry message priority 1 and the scope's messages priority 2.
                logger = new EventLogger(parent.Category, parentActivityId, parent.indent + 1);
                LogExitingScopeMessage = true;
            }

            public void LogError(string message, params object[] args)
            {
                logger.LogError(message, args);
            }

            public void LogErrorWithContext(string message, object context, params object[] args)
            {
                logger.LogErrorWithContext(message, context, args);
            }

            public void LogError(string message, Func<object> getContext, params object[] args)
            {
                logger.LogError(message, getContext, args);
            }

            public void Log(string message, params object[] args)
            {
                logger.Log(message, args);
            }

            public void Log(string message, TraceEventType type, params object[] args)
            {
                logger.Log(message, type, args);
            }

            public void Log(string message, Func<object> getContext, TraceEventType type, params object[] args)
            {
                logger.Log(message, getContext, type, args);
            }

            public void Log(
                DateTime timestamp,
                string message,
                Func<object> getContext,
                TraceEventType type,
                params object[] args)
            {
                logger.Log(timestamp, message, getContext, type, args);
            }

            public void LogWithContext(string message, object context, TraceEventType type, params object[] args)
            {
                logger.LogWithContext(message, context, type, args);
            }

            /// <summary>
            /// Nested scopes are built on the child logger, without the Enabled check made by
            /// EventLogger.Scope, and each level adds one to the priority.
            /// </summary>
            public IEventLoggerScope Scope(string message, object context, TraceEventType eventType = TraceEventType.Verbose, params object[] args)
            {
                return new ScopedEventLogger(logger, message, context, eventType, args);
            }

            public IEventLoggerScope Scope(string message, Func<object> getContext, TraceEventType eventType = TraceEventType.Verbose, params object[] args)
            {
                return new ScopedEventLogger(logger, message, getContext?.Invoke(), eventType, args);
            }

            public IEventLoggerScope Scope(string message, TraceEventType eventType = TraceEventType.Verbose, params object[] args)
            {
                return Scope(message, null, eventType, args);
            }

            public bool Enabled => logger.Enabled;

            public bool LogExitingScopeMessage { get; set; }

            /// <summary>
            /// Repeated calls write the exit message at most once; it uses the scope's event type
            /// and no activity id.
            /// </summary>
            public void Dispose()
            {
                if (disposed)
                {
                    return;
                }

                if (LogExitingScopeMessage)
                {
                    logger.Log(null, "Exiting scope", null, traceEventType, null);
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Created once per logger and shared by every Scope call made while it is disabled.
        /// </summary>
        readonly Lazy<DummyEventLogger> dummyLogger = new Lazy<DummyEventLogger>(LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Per-instance lock guarding the reused LogEntry in Log.
        /// </summary>
        object locker = new object();
    }
}
