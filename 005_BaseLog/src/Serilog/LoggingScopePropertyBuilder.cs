using Microsoft.Extensions.Configuration;
using System;
using System.Threading.Tasks;

namespace Base.Log.Serilog
{
    /// <summary>
    /// located here because it represents support for context scope inside businees operations
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LoggingScopePropertyBuilder<T>
    {
        protected readonly string _keyName;
        protected readonly T _properyValue;
        protected readonly Func<T> _properyValueFunc;
        protected ProperyValueFormatingType propertyFormatType = ProperyValueFormatingType.SERILOG;
        protected string _templateMessage;

        private readonly IConfiguration _configuration;
        private readonly ILoggingScope _loggingScope;

        public LoggingScopePropertyBuilder(ILoggingScope loggingScope, IConfiguration configuration, string keyName,
            T properyValue)
        {
            _loggingScope = loggingScope;
            _configuration = configuration;
            //process propertyValue 
            _keyName = keyName;
            _properyValue = properyValue;
            AddConfigKeyCheck();
        }

        public LoggingScopePropertyBuilder(ILoggingScope loggingScope, IConfiguration configuration, string keyName,
            Func<T> properyValue)
        {
            _loggingScope = loggingScope;
            _configuration = configuration;
            //process propertyValue 
            _keyName = keyName;
            _properyValueFunc = properyValue;
            AddConfigKeyCheck();
        }


        //alter bool write only delegate? 
        public IDisposable WhenTrue(Func<bool> func)
        {
            // Returns null when the condition fails, so callers must handle a null disposable.
            if (func())
            {
                return PushToScope();
            }
            else
            {
                return null;
            }
        }

        public LoggingScopePropertyBuilder<T> WhenKeysAre(params string[] configKeys)
        {
            foreach (string key in configKeys)
            {
                // A missing key counts as disabled; one disabled key ends the chain with null.
                bool isConfigKeyEnabled = _configuration?.GetValue<bool?>(key, false) == true;
                if (!isConfigKeyEnabled)
                {
                    // Returning null here breaks further fluent calls on the builder.
                    return null;
                }
            }

            return this;
        }

        //so far change nothing there
        public LoggingScopePropertyBuilder<T> WithFormatType(ProperyValueFormatingType formatType)
        {
            propertyFormatType = formatType;
            return this;
        }

        //supports serilog notation
        public LoggingScopePropertyBuilder<T> WithTemplateMessage(string message)
        {
            _templateMessage = message;
            //render message - we can't do it here but on scope persist level only
            return this;
        }

        public IDisposable PushToScope()
        {
            // A value function runs only at push time, so it sees state as of the push.
            var value = _properyValueFunc != null ? _properyValueFunc() : _properyValue;
            if (propertyFormatType == ProperyValueFormatingType.SERILOG_DESTRUCTORED)
            {
                _loggingScope.PushProperty(_keyName, value, true, false, _templateMessage);
            }
            else if (propertyFormatType == ProperyValueFormatingType.SERILOG)
            {
                _loggingScope.PushProperty(_keyName, value, false, false, _templateMessage);
            }
            else if (propertyFormatType == ProperyValueFormatingType.SERILOG_SERIALIZED)
            {
                _loggingScope.PushProperty(_keyName, value, false, true, _templateMessage);
            }

            // Returns the whole scope; disposing it removes every property in it, not just this
            // one.
            return _loggingScope;
        }

        protected void AddConfigKeyCheck()
        {
            //add config key on builder start
            WhenKeysAre(LoggingConstants.EnableLogging_ConfigKey);
        }
    }

    public class LoggingScopePropertyAsyncBuilder<T>
    {
        private readonly string _keyName;
        private readonly T _properyValue;
        private readonly Func<Task<T>> _properyValueFunc;
        private ProperyValueFormatingType propertyFormatType = ProperyValueFormatingType.SERILOG;
        private string _templateMessage;

        private readonly IConfiguration _configuration;
        private readonly ILoggingScope _loggingScope;

        public LoggingScopePropertyAsyncBuilder(ILoggingScope loggingScope, IConfiguration configuration, string keyName, Func<Task<T>> properyValue)
        {
            _loggingScope = loggingScope;
            _configuration = configuration;
            //process propertyValue 
            _keyName = keyName;
            _properyValueFunc = properyValue;
            AddConfigKeyCheck();
        }

        public LoggingScopePropertyAsyncBuilder(ILoggingScope loggingScope, IConfiguration configuration, string keyName, T properyValue)
        {
            _loggingScope = loggingScope;
            _configuration = configuration;
            //process propertyValue 
            _keyName = keyName;
            _properyValue = properyValue;
            AddConfigKeyCheck();
        }

        //alter bool write only delegate? 
        public IDisposable WhenTrue(Func<bool> func)
        {
            if (func())
            {
                return PushToScope();
            }
            else
            {
                return null;
            }
        }

        //alter bool write only - bool delegate? 
        public async Task<IDisposable> WhenTrueAsync(Func<Task<bool>> func)
        {
            // The condition is awaited before pushing; a false result returns null.
            if (await func())
            {
                return PushToScope();
            }

            return null;
        }

        public LoggingScopePropertyAsyncBuilder<T> WhenKeysAre(params string[] configKeys)
        {
            foreach (string key in configKeys)
            {
                bool isConfigKeyEnabled = _configuration?.GetValue(key, false) == true;
                if (!isConfigKeyEnabled)
                {
                    return null;
                }
            }
            return this;
        }

        //so far change nothing there
        public LoggingScopePropertyAsyncBuilder<T> WithFormatType(ProperyValueFormatingType formatType)
        {
            propertyFormatType = formatType;
            return this;
        }

        //supports serilog notation
        public LoggingScopePropertyAsyncBuilder<T> WithTemplateMessage(string message)
        {
            _templateMessage = message;
            //render message - we can't do it here but on scope persist level only
            return this;
        }
        /// <summary>
        /// Awaits the value function first, then pushes the result.
        /// </summary>
        public async Task<IDisposable> PushToScopeAsync()
        {
            //dispose always called within our API, when avoiding closure functional nature is lost
            T value = _properyValueFunc != null ? await _properyValueFunc() : _properyValue;
            return PushToScope(value);
        }

        public IDisposable PushToScope()
        {
            // The synchronous path always pushes the stored value and never calls the value
            // function.
            return PushToScope(_properyValue);
        }

        private IDisposable PushToScope(T value)
        {            
            if (propertyFormatType == ProperyValueFormatingType.SERILOG_DESTRUCTORED)
            {
                // The template message is not passed on, so messages set here are never rendered.
                _loggingScope.PushProperty(_keyName, value, true, false, templateMessage: null);
            }
            else if (propertyFormatType == ProperyValueFormatingType.SERILOG)
            {
                _loggingScope.PushProperty(_keyName, value, false, false, templateMessage: null);
            }
            else if (propertyFormatType == ProperyValueFormatingType.SERILOG_SERIALIZED)
            {
                _loggingScope.PushProperty(_keyName, value, false, true, templateMessage: null);
            }

            return _loggingScope;
        }

        private void AddConfigKeyCheck()
        {
            WhenKeysAre(LoggingConstants.EnableLogging_ConfigKey);
        }
    }
}
