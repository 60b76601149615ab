/*
 * Value snapshot of one scope property together with its enricher, so enrichment can be replayed
 * on a background thread. The first factory records a property to enrich with its value and format
 * type. The second records only a key and message, with WillEnrich false, a null value and the
 * default format type.
 */
using Serilog.Context;
using Serilog.Core;

namespace Base.Log.Serilog
{
    #region AsyncSupport via Background thread
    // we capture context enrichment
    /// <summary>
    /// allows enrichment to happen on background async thread. 
    /// </summary>
    public struct LoggingScopeAsyncCloneModel
    {
        public ILogEventEnricher logEventEnricher { get; private set; }
        public string Key { get; private set; }
        public string TemplateMessage { get; private set; }
        public object Value { get; private set; }
        /// <summary>
        /// The only property with a public setter; as this is a struct, setting it changes only the
        /// copy it is set on.
        /// </summary>
        public bool WillEnrich { get; set; }

        public ProperyValueFormatingType ProperyFormatType { get; private set; }

        internal static LoggingScopeAsyncCloneModel FromContext(ILogEventEnricher enricher, string key, object value, ProperyValueFormatingType formatType, string renderMessage)
        {
            return new LoggingScopeAsyncCloneModel()
            {
                logEventEnricher = enricher,
                Key = key,
                TemplateMessage = renderMessage,
                Value = value,
                ProperyFormatType = formatType,
                WillEnrich = true
            };
        }

        /// <summary>
        /// Used for a property that will not be enriched; ProperyFormatType keeps its default here.
        /// </summary>
        internal static LoggingScopeAsyncCloneModel FromContext(ILogEventEnricher enricher, string key, string renderMessage)
        {
            return new LoggingScopeAsyncCloneModel()
            {
                logEventEnricher = enricher,
                Key = key,
                TemplateMessage = renderMessage,
                Value = null,
                WillEnrich = false
            };
        }
    }
    #endregion
}
