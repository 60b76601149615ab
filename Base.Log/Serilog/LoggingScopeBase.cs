/*
 * Event argument types and an abstract base for logging scopes. The base reads configuration and
 * the creating thread's id at construction. It raises pushed, ignored and disposed events with
 * handler exceptions swallowed, and checks config keys for enablement. Dispose releases registered
 * disposables in reverse order and stops the optional stopwatch.
 */
using Base.Support;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Base.Log.Serilog
{

    //BLOCK : Pushed Properties interface and Async Model
    #region PropertiesToBePushed Builder
    public class ProperyPushedEventArgs : EventArgs
    {
        /// <summary>
        /// threadId is the id of the thread that created the scope, as passed by
        /// RaiseProperyPushed, not necessarily the thread raising the event.
        /// </summary>
        public ProperyPushedEventArgs(int threadId, string keyName, object properyValue, ProperyValueFormatingType propertyFormatType, string templateMessage, bool isAsync)
        {
            ThreadId = threadId;
            KeyName = keyName;
            ProperyValue = properyValue;
            TemplateMessage = templateMessage;
            IsAsync = isAsync;
            PropertyFormatType = propertyFormatType;
        }
        public int ThreadId { get; }
        public string KeyName { get; }
        public object ProperyValue { get; }
        public ProperyValueFormatingType PropertyFormatType { get; }
        public string TemplateMessage { get; }
        public bool IsAsync { get; }
    }

    public class ProperyIgnoredEventArgs : EventArgs
    {
        public ProperyIgnoredEventArgs(string keyName, string templateMessage, bool isAsync)
        {
            KeyName = keyName;
            TemplateMessage = templateMessage;
            IsAsync = isAsync;
        }
        public string KeyName { get; }
        public string TemplateMessage { get; }
        public bool IsAsync { get; }
    }

    #endregion

    public class LoggingScopeDisposedEventArgs : EventArgs
    {
        public LoggingScopeDisposedEventArgs()
        {

        }
    }
    //base  is ILoggingScope should, IDisposable
    public abstract class LoggingScopeBase
    {
        /// <summary>
        /// Derived scopes add items here; Dispose releases them and then sets the list to null.
        /// </summary>
        protected List<IDisposable> disposables = new List<IDisposable>();

        public LoggingScopeBase()
        {
            configuration = ConfigurationCreator.GetConfiguration();
            // Recorded once, at construction.
            ThreadId = Thread.CurrentThread.ManagedThreadId;
        }
        protected IConfiguration configuration { get; }

        #region Events
        //when propery is added to scope
        public event EventHandler<ProperyPushedEventArgs> ProperyPushed;

        //when propery is ignored us scope
        public event EventHandler<ProperyIgnoredEventArgs> ProperyIgnored;

        public event EventHandler<LoggingScopeDisposedEventArgs> ScopeDisposed;

        protected virtual void RaiseProperyIgnored(string key, string templateMessage, bool isAsync = false)
        {
            try
            {
                // A throwing handler stops the subscribers after it from running and its exception
                // is dropped, so raising never throws into the scope.
                ProperyIgnored?.Invoke(this, new ProperyIgnoredEventArgs(key, templateMessage, isAsync));
            }
            catch (Exception)
            {

            }
        }

        protected virtual void RaiseProperyPushed(string key, object value, ProperyValueFormatingType propertyFormatType, string templateMessage, bool isAsync = false)
        {
            try
            {
                ProperyPushed?.Invoke(this, new ProperyPushedEventArgs(ThreadId, key, value, propertyFormatType, templateMessage, isAsync));
            }
            catch (Exception)
            {
            };
        }
        protected virtual void RaiseLoggingScopeDisposed()
        {
            try
            {
                ScopeDisposed?.Invoke(this, new LoggingScopeDisposedEventArgs());
            }
            catch (Exception)
            {
            };
        }
        #endregion

        #region Dispose
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue flag makes repeat calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    //ther removals happen in reverse order as adding 
                    foreach (var item in disposables.Reverse<IDisposable>())
                    {
                        // Items added A then B are disposed B then A, so the last pushed is
                        // released first.
                        item.Dispose();
                    }
                }

                // The stopwatch is stopped and released whether or not disposing is true.
                if (stopwatch != null) stopwatch.Stop();
                stopwatch = null;
                disposables = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Every key must read true, and the loop stops at the first that does not; with A true and
        /// B false the result is false at B. A null or empty key list falls back to
        /// IsLoggingEnabled.
        /// </summary>
        public bool IsKeysEnabled(params string[] configKeys)
        {
            if (configKeys == null || configKeys.Length == 0) return IsLoggingEnabled;

            var result = false;
            foreach (var item in configKeys)
            {
                // A missing key or a null configuration compares as not true.
                result = configuration?.GetValue<bool?>(item, false) == true;
                if (result == false)
                {
                    break;
                }
            }

            return result;
        }

        public readonly int ThreadId;
        public abstract bool IsLoggingEnabled { get; protected set; }

        #region Scope work
        //metering
        protected Stopwatch stopwatch;

        /// <summary>
        /// Creates the stopwatch on first use; a later call resumes it from its elapsed time, and
        /// after Dispose a new one is made.
        /// </summary>
        protected virtual void TimeTheScope()
        {
            (stopwatch ??= new Stopwatch()).Start();
        }
        #endregion
    }
}
