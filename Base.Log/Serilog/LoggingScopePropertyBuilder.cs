using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Base.Log.Serilog
{
    /// <summary>
    /// A struct builder, so each fluent call returns a copy. Keep the returned value. The predicate
    /// list is a reference and is shared by all copies.
    /// </summary>
    public struct LoggingScopePropertyBuilder<T>
    {
        private ILoggingScope loggingScope;
        private readonly IConfiguration configuration;

        public string ProperyKey { readonly get; private set; }
        public bool IsPropertyLoggingEnabled { readonly get; private set; }
        public bool IsDestructureObject { readonly get; private set; }
        public bool IsSerializeObject { readonly get; private set; }

        public Func<T, string> FormatterFunc { readonly get; private set; }

        private readonly Func<T> GetValue;
        private List<Predicate<KeyValuePair<string, T>>> predicates;

        /// <summary>
        /// synchronous property builder.
        /// </summary>
        /// <param name="loggingScope"></param>
        /// <param name="configuration"></param>
        /// <param name="key"></param>
        /// <param name="GetValue"></param>
        public LoggingScopePropertyBuilder(ILoggingScope loggingScope, IConfiguration? configuration, string key, Func<T> GetValue)
        {
            this.loggingScope = loggingScope;
            this.configuration = configuration;
            this.ProperyKey = key;
            this.GetValue = GetValue;
            // Starts from the scope's switch, so a disabled scope disables every property built
            // from it.
            this.IsPropertyLoggingEnabled = loggingScope.IsLoggingEnabled;
            this.IsDestructureObject = false;
            this.IsSerializeObject = false;
            this.FormatterFunc = null;
            this.predicates = new List<Predicate<KeyValuePair<string, T>>>();
        }

        /// <summary>
        /// synchronous property builder.
        /// </summary>
        /// <param name="loggingScope"></param>
        /// <param name="configuration"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LoggingScopePropertyBuilder(ILoggingScope loggingScope, IConfiguration? configuration, string key, T value)
        {
            this.loggingScope = loggingScope;
            this.configuration = configuration;
            this.ProperyKey = key;
            this.GetValue = () => value;
            this.IsPropertyLoggingEnabled = loggingScope.IsLoggingEnabled;
            this.IsDestructureObject = false;
            this.IsSerializeObject = false;
            this.FormatterFunc = null;
            this.predicates = new List<Predicate<KeyValuePair<string, T>>>();
        }

        /// <summary>
        /// add condition to logging property enrichment if the condtion is true the propert will be enriched.
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public LoggingScopePropertyBuilder<T> EnrichOnCondition(Predicate<KeyValuePair<string, T>> predicate)
        {
            this.predicates.Add(predicate);
            return this;
        }

        /// <summary>
        /// add funciont to format the value of the property. if the function is not provided the subject will be logged
        /// as original type. in case true function is provided, the logger always will force the output to be scalar then
        /// destructure and serialize flagss will not be effictive.
        /// </summary>
        /// <param name="formatterFunc"></param>
        /// <returns></returns>
        public LoggingScopePropertyBuilder<T> FormatValue(Func<T, string> formatterFunc)
        {
            this.FormatterFunc = formatterFunc;

            // A null argument clears the formatter and leaves the destructure and serialize flags
            // as they were.
            if(formatterFunc != null)
                this.IsDestructureObject = this.IsSerializeObject = false;

            return this;
        }
        

        /// <summary>
        /// check if property logging is enabled via configuration key (allow false value as well).
        /// </summary>
        /// <param name="propertyEnableConfigKey"></param>
        /// <returns></returns>
        public LoggingScopePropertyBuilder<T> EnrichIfProperyConfigKeyIsEnabled(string propertyEnableConfigKey)
        {
            // Keys can only narrow the enabled state and never re-enable it. A missing
            // configuration counts as false.
            if (!this.IsPropertyLoggingEnabled) return this;

            this.IsPropertyLoggingEnabled = this.configuration?.GetValue<bool>(propertyEnableConfigKey) ?? false;
            return this;
        }
        /// <summary>
        /// check if property logging is enabled via configuration keys (allow false value as well).
        /// </summary>
        /// <param name="configKeys"></param>
        /// <returns></returns>
        public LoggingScopePropertyBuilder<T> EnrichIfConfigKeysEnabled(params string[] configKeys)
        {
            if (!this.IsPropertyLoggingEnabled) return this;

            // With an empty key list the builder stays enabled. The first false key disables it.
            var isEnabled = this.IsPropertyLoggingEnabled;
            foreach (var configKey in configKeys)
            {
                isEnabled = this.configuration?.GetValue<bool>(configKey) ?? false;
                if (!isEnabled)
                    break;
            }

            this.IsPropertyLoggingEnabled = isEnabled;
            return this;
        }

        /// <summary>
        /// Add condition that will log the property only if its value is not null or default
        /// after calling method <see cref="PushProperty"/>
        /// </summary>
        /// <returns></returns>
        public LoggingScopePropertyBuilder<T> IgnoreIfValueIsNullOrDefault()
        {
            predicates.Add(pair => !EqualityComparer<T>.Default.Equals(pair.Value, default(T)));
            return this;
        }

        /// <summary>
        /// Add condition that will log the property only if its value is not null
        /// after calling method <see cref="PushProperty"/>
        /// </summary>
        /// <returns></returns>
        public LoggingScopePropertyBuilder<T> IgnoreIfValueIsNull()
        {
            // Only non-nullable value types are never null, so no condition is added for them.
            if (default(T) is null)
            {
                predicates.Add(pair => !EqualityComparer<T>.Default.Equals(pair.Value, default(T)));
            }

            return this;
        }

        /// <summary>
        /// destructure the object onto the serilog console.
        /// </summary>
        /// <returns></returns>
        public LoggingScopePropertyBuilder<T> DestructureObject()
        {
            this.IsSerializeObject = false;
            this.IsDestructureObject = true;
            return this;
        }
        /// <summary>
        /// serilize the object to JSON string and log the JSON as string onto the serilog console.
        /// </summary>
        /// <returns></returns>
        public LoggingScopePropertyBuilder<T> SerializeObject()
        {
            this.IsSerializeObject = true;
            this.IsDestructureObject = false;
            return this;
        }


        /// <summary>
        /// apply the provided conditions then push the value if all of them are valid.
        /// </summary>
        /// <param name="templateMessage"></param>
        public ILoggingScope PushProperty(string? templateMessage = null)
        {
            // Returns before calling the getter, so a disabled property costs nothing to evaluate.
            if (!this.IsPropertyLoggingEnabled) return this.loggingScope;

            var pair = new KeyValuePair<string, T>(this.ProperyKey, this.GetValue());

            // With no predicates, All is true and the property is pushed.
            var willEnrich = predicates.All(p => p(pair));
            this.IsPropertyLoggingEnabled &= willEnrich;

            if (!this.IsPropertyLoggingEnabled)
                return this.loggingScope;

            // The formatter takes priority here, so the serialize flag has no effect while a
            // formatter is set.
            if (this.FormatterFunc != null)
                this.loggingScope.PushProperty(pair.Key, this.FormatterFunc(pair.Value), destructureObject: false, serilizeObject: false, templateMessage);

            else
                this.loggingScope.PushProperty(pair.Key, pair.Value, destructureObject: this.IsDestructureObject, serilizeObject: this.IsSerializeObject, templateMessage);

            return this.loggingScope;
        }
    }
}
