using System;
using System.Collections.Generic;

namespace EvneNo
{
    /// <summary>
    /// Logs exceptions as error entries; without a logger they go to the general log.
    /// </summary>
    public static class ExceptionHelper
    {
        public static void LogException(this Exception ex)
        {
            LogException(ex, (IEventLogger)null);
        }

        public static void LogException(this Exception ex, IEventLogger logger)
        {
            if (ex == null) throw new ArgumentNullException(nameof(ex));
            (logger ?? EventLogger.CreateGeneralLog()).LogErrorWithContext(ex.Message, ex);
        }

        public static void LogException(this Exception ex, string format, IEventLogger logger, params object[] args)
        {
            if (ex == null) throw new ArgumentNullException(nameof(ex));
            (logger ?? EventLogger.CreateGeneralLog()).LogErrorWithContext(format ?? ex.Message, ex, args);
        }

        /// <summary>
        /// The context entries are logged as extended properties beside the exception.
        /// </summary>
        public static void LogException(this Exception ex, IDictionary<string, object> context, IEventLogger logger = null)
        {
            if (ex == null) throw new ArgumentNullException(nameof(ex));
            var properties = context == null ? new Dictionary<string, object>() : new Dictionary<string, object>(context);
            properties[EventLogger.ExtendedProperties.Exception] = ex;
            (logger ?? EventLogger.CreateGeneralLog()).LogErrorWithContext(ex.Message, properties);
        }
    }
}
