using Serilog;
using Serilog.Context;
using Serilog.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Base.Log.Serilog
{
    /// <summary>
    /// Records how a pushed value was shaped, so a cloned model can be replayed the same way.
    /// </summary>
    public enum ProperyValueFormatingType
    {
        /// <summary>
        /// push property value object as it is without formatting
        /// </summary>
        Original,
        /// <summary>
        /// destructure property value object and serilize the value object into multiple nested properties
        /// </summary>
        Destructured,
        /// <summary>
        /// serilize value object and push it as one scalar property
        /// </summary>
        Serilized,
        /// <summary>
        /// forcing property to be scalar (destructure formatting will be ignored) and value to be formated by value
        /// then push it as one scalar property
        /// </summary>
        FormatingFunction
    }

    public interface ILoggingScope : IDisposable
    {
        bool IsLoggingEnabled { get;  }
        ILoggingScope EnrichIfConfigKeysEnabled(params string[] configKeys);
        ILoggingScope EnrichOnCondition(Func<bool> predicate);
        ILoggingScope EnrichWithMemeberInfo([CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
        string GetScopeTemplateMessage(string separator = ", ");
        string GetTemplateMessage(string key);
        /// <summary>
        /// The value is produced only when CloneResultAsync runs, and only if logging is still
        /// enabled.
        /// </summary>
        LoggingScopePropertyAsyncBuilder<T> ProperyAsyncBuilder<T>(string key, Func<Task<T>> value);
        LoggingScopePropertyBuilder<T> ProperyBuilder<T>(string key, Func<T> value);
        LoggingScopePropertyBuilder<T> ProperyBuilder<T>(string key, T value);
        /// <summary>
        /// Pushes properties captured earlier by CloneResultAsync back into the current context.
        /// </summary>
        ILoggingScope PushFromAsyncModel(LoggingScopeAsyncCloneModel cloneModel);
        ILoggingScope PushProperties(Dictionary<string, object> properties, bool destructureObject = false, bool serilizeObject = false, string? templateMessage = null);
        ILoggingScope PushProperty<T>(string key, T value, bool destructureObject = false, bool serilizeObject = false, string? templateMessage = null);
        ILoggingScope TimeIt();
        TimeSpan? GetTotalTime();
        long? GetTotalMilliseconds();
    }
}
