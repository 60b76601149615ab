using Microsoft.Extensions.Configuration;
using Serilog.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Base.Log.Serilog
{
    /// <summary>
    /// A struct builder, so each fluent call returns a copy. Keep the returned value, because a
    /// discarded call leaves the caller's copy unchanged. The predicate list is a reference,
    /// though, so every copy shares and sees the added conditions.
    /// </summary>
    public struct LoggingScopePropertyAsyncBuilder<T>
    {
        private ILoggingScope loggingScope;
        private readonly IConfiguration configuration;

        public string ProperyKey { readonly get; private set; }
        public bool IsPropertyLoggingEnabled { readonly get; private set; }
        public bool IsDestructureObject { readonly get; private set; }
        public bool IsSerializeObject { readonly get; private set; }

        public Func<T, string> FormatterFunc { readonly get; private set; }

        private readonly Func<Task<T>> GetValue;
        private List<Predicate<KeyValuePair<string, T>>> predicates;

        /// <summary>
        /// asynchronous property builder
        /// </summary>
        /// <param name="loggingScope"></param>
        /// <param name="configuration"></param>
        /// <param name="key"></param>
        /// <param name="GetValue"></param>
        public LoggingScopePropertyAsyncBuilder(ILoggingScope loggingScope, IConfiguration? configuration, string key, Func<Task<T>> GetValue)
        {
            this.loggingScope = loggingScope;
            this.configuration = configuration;
            this.ProperyKey = key;
            this.GetValue = GetValue;
            // Starts from the scope's switch, so a disabled scope disables every property built
            // from it before any config key is read.
            this.IsPropertyLoggingEnabled = loggingScope.IsLoggingEnabled;
            this.IsDestructureObject = false;
            this.IsSerializeObject = false;
            this.FormatterFunc = null;
            this.predicates = new List<Predicate<KeyValuePair<string, T>>>();
        }

        /// <summary>
        /// asynchronous property builder
        /// </summary>
        /// <param name="loggingScope"></param>
        /// <param name="configuration"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public LoggingScopePropertyAsyncBuilder(ILoggingScope loggingScope, IConfiguration? configuration, string key, T value)
        {
            this.loggingScope = loggingScope;
            this.configuration = configuration;
            this.ProperyKey = key;
            // Wraps the fixed value in a completed task so CloneResultAsync takes one await path
            // for both constructors.
            this.GetValue = () => Task.FromResult(value);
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
        public LoggingScopePropertyAsyncBuilder<T> EnrichOnCondition(Predicate<KeyValuePair<string, T>> predicate)
        {
            this.predicates.Add(predicate);
            return this;
        }

        /// <summary>
        /// add function to format the value of the property. if the function is not provided the subject will be logged
        /// as original type. in case true function is provided, the logger always will force the output to be scalar then
        /// destructure and serialize flagss will not be effictive.
        /// </summary>
        /// <param name="formatterFunc"></param>
        /// <returns></returns>
        public LoggingScopePropertyAsyncBuilder<T> FormatValue(Func<T, string> formatterFunc)
        {
            this.FormatterFunc = formatterFunc;
            // A formatter wins over destructure and serialize, because the value becomes a plain
            // string. A null argument clears the formatter and leaves the flags as they were.
            if (formatterFunc != null)
                this.IsDestructureObject = this.IsSerializeObject = false;

            return this;
        }

        /// <summary>
        /// check if property logging is enabled via configuration key (allow false value as well).
        /// </summary>
        /// <param name="propertyEnableConfigKey"></param>
        /// <returns></returns>
        public LoggingScopePropertyAsyncBuilder<T> EnrichIfProperyConfigKeyIsEnabled(string propertyEnableConfigKey)
        {
            // Once disabled, the builder stays disabled, so config keys can only narrow and never
            // re-enable. A missing configuration counts as false.
            if (!this.IsPropertyLoggingEnabled) return this;

            this.IsPropertyLoggingEnabled = this.configuration?.GetValue<bool>(propertyEnableConfigKey) ?? false;
            return this;
        }

        /// <summary>
        /// check if property logging is enabled via configuration keys (allow false value as well).
        /// </summary>
        /// <param name="configKeys"></param>
        /// <returns></returns>
        public LoggingScopePropertyAsyncBuilder<T> EnrichIfConfigKeysEnabled(params string[] configKeys)
        {
            if (!this.IsPropertyLoggingEnabled) return this;

            // With an empty key list the loop never runs, and the builder stays enabled. Otherwise
            // every key must read true, and the first false stops the loop.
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
        /// after calling method <see cref="CloneResultAsync"/> or <see cref="PushProperty"/>
        /// </summary>
        /// <returns></returns>
        public LoggingScopePropertyAsyncBuilder<T> IgnoreIfValueIsNullOrDefault()
        {
            predicates.Add(pair => !EqualityComparer<T>.Default.Equals(pair.Value, default(T)));
            return this;
        }

        /// <summary>
        /// Add condition that will log the property only if its value is not null
        /// after calling method <see cref="CloneResultAsync"/> or <see cref="PushProperty"/>
        /// </summary>
        /// <returns></returns>
        public LoggingScopePropertyAsyncBuilder<T> IgnoreIfValueIsNull()
        {
            // Only non-nullable value types are never null, so nothing is added for them. A zero
            // int is still logged here, unlike with IgnoreIfValueIsNullOrDefault.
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
        public LoggingScopePropertyAsyncBuilder<T> DestructureObject()
        {
            // Destructure and serialize exclude each other, so the last call made wins.
            this.IsSerializeObject = false;
            this.IsDestructureObject = true;
            return this;
        }
        /// <summary>
        /// serilize the object to JSON string and log the JSON as string onto the serilog console.
        /// </summary>
        /// <returns></returns>
        public LoggingScopePropertyAsyncBuilder<T> SerializeObject()
        {
            this.IsSerializeObject = true;
            this.IsDestructureObject = false;
            return this;
        }

        /// <summary>
        /// triggerr the get value async method. and clone the LogContext and return LoggingScopeAsyncCloneModel for later bushes.
        /// </summary>
        /// <param name="templateMessage"></param>
        /// <returns></returns>
        public async Task<LoggingScopeAsyncCloneModel> CloneResultAsync(string? templateMessage = null)
        {
            // Even when nothing is pushed, the current LogContext is still cloned, so callers
            // always get a model to push later.
            if (!this.IsPropertyLoggingEnabled)
                return LoggingScopeAsyncCloneModel.FromContext(LogContext.Clone(), this.ProperyKey, templateMessage);

            var key = this.ProperyKey;
            // The value is fetched only after the enable checks pass, so a disabled property never
            // runs the getter.
            var value = await this.GetValue();

            // Every predicate must hold. With no predicates, All returns true and the property is
            // enriched.
            var willEnrich = predicates.All(p => p(new KeyValuePair<string, T>(key, value)));
            this.IsPropertyLoggingEnabled &= willEnrich;

            var pair = new KeyValuePair<string, T>(key, value);

            if (!this.IsPropertyLoggingEnabled)
                return LoggingScopeAsyncCloneModel.FromContext(LogContext.Clone(), pair.Key, templateMessage);

            // Serialize is checked before the formatter. FormatValue clears the serialize flag,
            // but SerializeObject called afterwards sets it again and then outranks the formatter
            // here.
            if (this.IsSerializeObject)
            {
                var json = LoggingScopeUtils.ConvertToJson(pair.Value);
                // The property is pushed onto the ambient LogContext and the returned disposable
                // is not kept. The clone taken next captures it, along with everything pushed
                // before.
                LogContext.PushProperty(pair.Key, json, destructureObjects: false);
                return LoggingScopeAsyncCloneModel.FromContext(LogContext.Clone(), pair.Key, json, ProperyValueFormatingType.Serilized, templateMessage);
            }

            else if (this.FormatterFunc != null)
            {
                var valueFormatted = this.FormatterFunc(pair.Value);
                LogContext.PushProperty(pair.Key, valueFormatted, destructureObjects: false);
                return LoggingScopeAsyncCloneModel.FromContext(LogContext.Clone(), pair.Key, valueFormatted, ProperyValueFormatingType.FormatingFunction, templateMessage);
            }

            else
            {
                LogContext.PushProperty(pair.Key, pair.Value, destructureObjects: this.IsDestructureObject);
                var formatType = this.IsDestructureObject ? ProperyValueFormatingType.Destructured : ProperyValueFormatingType.Original;
                return LoggingScopeAsyncCloneModel.FromContext(LogContext.Clone(), pair.Key, pair.Value, formatType, templateMessage);
            }
        }

        /// <summary>
        /// Unlike EnrichIfConfigKeysEnabled, an empty list returns false here, and the builder's
        /// state is ignored.
        /// </summary>
        public bool IsKeysEnabled(string[] configKeys)
        {
            var result = false;
            foreach (var key in configKeys)
            {
                result = this.configuration?.GetValue<bool>(key) ?? false;
                if (!result)
                {
                    break;
                }
            }

            return result;
        }

    }
}
