using Base.Support;
using log4net;
using Microsoft.Extensions.Configuration;
using Serilog.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Base.Log.Serilog
{
    /// <summary>
    /// class that responsible to push propperties into Serilog LogContext
    /// </summary>
    public class DynamicLoggingScope : LoggingScopeBase, IDisposable, ILoggingScope
    {
        //we don't destibguish type of trace so final value is switch condition for all recorded ones
        public override bool IsLoggingEnabled { get; protected set; } = true;

        private Dictionary<string, string> renderMessages = new Dictionary<string, string>();

        internal DynamicLoggingScope() { }

        /// <summary>
        /// Once any check turns logging off it stays off; later checks can only narrow it.
        /// </summary>
        public ILoggingScope EnrichIfConfigKeysEnabled(params string[] configKeys)
        {
            //if not already meet the requirement from logger
            IsLoggingEnabled = IsLoggingEnabled && IsKeysEnabled(configKeys);
            return this;
        }

        public ILoggingScope EnrichOnCondition(Func<bool> predicate)
        {
            IsLoggingEnabled = IsLoggingEnabled && predicate();
            return this;
        }

        public ILoggingScope PushProperties(Dictionary<string, object> properties, bool destructureObject = false, bool serilizeObject = false, string renderMessage = null)
        {
            // While disabled, nothing is pushed, so disposing the scope has nothing to undo.
            if (!IsLoggingEnabled || properties == null)
                return this;

            foreach (KeyValuePair<string, object> item in properties)
            {
                PushProperty(item.Key, item.Value, destructureObject, serilizeObject, renderMessage);
            }

            return this;
        }

        public ILoggingScope PushProperty<T>(string key, T value,
            bool destructureObject = false, bool serilizeObject = false,
            string templateMessage = null)
        {
            // A null key fails even when logging is disabled, so misuse shows up in every
            // configuration.
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            if (!IsLoggingEnabled)
            {
                return this;
            }

            // we have various options we want to store value, so pushing first 
            //and based on input parameters for format type store into values
            if (serilizeObject)
            {
                // Serialized values are stored as one JSON string rather than a structured
                // property.
                var jsonStr = LoggingScopeUtils.ConvertToJson(value);
                disposables.Add(LogContext.PushProperty(key, jsonStr));
            }
            else
            {
                disposables.Add(LogContext.PushProperty(key, value, destructureObjects: destructureObject));
            }

            //if user provides a message template render that information with provided key information
            if (!string.IsNullOrWhiteSpace(templateMessage))
            {
                // "{key}" becomes the property placeholder, e.g. key "Id" turns "for {key}" into
                // "for {Id}"; reusing a key throws.
                renderMessages.Add(key, templateMessage.Replace("{key}", $"{{{key}}}"));
            }
            return this;
        }

        #region EnrichFromAsnycContext
        public ILoggingScope PushFromAsyncModel(LoggingScopeAsyncCloneModel cloneModel)
        {
            if (!IsLoggingEnabled)
            {
                return this;
            }

            // The captured enricher is pushed even when WillEnrich is false; that flag only
            // controls the template message.
            disposables.Add(LogContext.Push(cloneModel.logEventEnricher));

            if (cloneModel.WillEnrich && !string.IsNullOrWhiteSpace(cloneModel.TemplateMessage))
            {
                renderMessages.Add(cloneModel.Key, cloneModel.TemplateMessage.Replace("{key}", $"{{{cloneModel.Key}}}"));
            }

            return this;
        }
        #endregion

        public string GetTemplateMessage(string key)
        {
            // Returns null for an unknown key.
            renderMessages.TryGetValue(key, out string msg);
            return msg;
        }

        public string GetScopeTemplateMessage(string separator = ", ")
        {
            // Messages follow dictionary order, not guaranteed to match push order.
            return string.Join(separator, renderMessages.Values);
        }

        #region PropertyBuilder
        /// <summary>
        /// preffered when simple property builder based on Key and Value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public LoggingScopePropertyBuilder<T> ProperyBuilder<T>(string key, T value)
        {
            LoggingScopePropertyBuilder<T> propBuilder = new LoggingScopePropertyBuilder<T>(this, configuration, key, value);
            return propBuilder;
        }

        public LoggingScopePropertyBuilder<T> ProperyBuilder<T>(string key, Func<T> value)
        {
            LoggingScopePropertyBuilder<T> propBuilder = new LoggingScopePropertyBuilder<T>(this, configuration, key, value);
            return propBuilder;
        }

        /// <summary>
        /// let users write their own property builder, based on Key and Async function
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public LoggingScopePropertyAsyncBuilder<T> ProperyAsyncBuilder<T>(string key, Func<System.Threading.Tasks.Task<T>> value)
        {
            LoggingScopePropertyAsyncBuilder<T> propBuilder = new LoggingScopePropertyAsyncBuilder<T>(this, configuration, key, value);
            return propBuilder;
        }
        #endregion

        /// <summary>
        /// The caller attributes fill these values from the call site at compile time.
        /// </summary>
        public ILoggingScope EnrichWithMemeberInfo([CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            PushProperty("MemberNameAtFile", sourceFilePath);
            PushProperty("MemberNameAtLine", sourceLineNumber);
            PushProperty("MemberName", memberName);

            return this;
        }

        #region metering work
        public ILoggingScope TimeIt()
        {
            TimeTheScope();
            return this;
        }

        public TimeSpan? GetTotalTime()
        {
            return stopwatch?.Elapsed;
        }
        public long? GetTotalMilliseconds()
        {
            return stopwatch?.ElapsedMilliseconds;
        }
        #endregion
    }
}
