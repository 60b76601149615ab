using log4net.Config;
using System.Runtime.CompilerServices;
using System;
using Base.Support;
using Base.Log.Enums;
using LogLevel = Base.Log.Enums.LogLevel;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Base.Log
{
    /// <summary>
    /// Log Factory To Allow You To Use Any Type Of Logging..
    /// </summary>
    /// <typeparam name="T">Any Class You Work In it Like : this.GetType()</typeparam>
    /// <example>
    /// - Log:
    /// <code>
    /// LogFactory&lt;T&gt;
    ///     .Log(LogLevel.Debug, message, LogType.Database);
    ///     
    /// LogFactory&lt;IWriteResult&lt;Entities&gt;&gt;
    ///     .Log(LogLevel.Info, String.Format("Check R = {0} before try remove Entity id = {1}, with p = {2}", entityToDelete != null, Id, pResult.Entities.First().Id));
    ///     
    /// LogFactory&lt;HomeViewModel&gt;
    ///     .Log(LogLevel.Info, String.Format("Find Entity for Id {0}, RF: {1}, SNF: {2}", Id, rf.Id, snf.Id));
    ///     
    /// LogFactory&lt;HomeViewModel&gt;
    ///     .Log(LogLevel.Info, String.Format("Find Shop for Entitcy C: {0}, RF: {1}, SNF: {2}", result.Entities.First().Id, rf.Id, snf.Id));
    ///     
    /// LogFactory&lt;IWriteResult&gt;
    ///     .Log(LogLevel.Error, String.Format("User: {0}, SNF: {1}, RF: {2}, IsSaveEdittable: {3}, ServiceResult: S {4}, Msg {5}", IdModel.Id, snf, rf, IsEditable, ServiceResult.IsSucceed, ServiceResult.Message));
    ///     
    /// LogFactory&lt;IWriteResult&gt;
    ///     .Log(LogLevel.Warn, String.Format("Controller: {0}, Start {1}, UI {2}, Action {3}, ReceivedData {4}, ServiceResult: S {5}, Msg {6}, SNF {7}, RF {8}", ControllerName, ActionStartTime, UIRequestTime, ActionTime, DateTime.Now, ServiceResult.IsSucceed, ServiceResult.Message, SNF, RF));
    /// </code>
    /// - Check Log File Exists:
    /// <code>
    /// return LogHelper&lt;T&gt;.CheckFileExists("Log\\Log.log");
    /// </code>
    /// </example>
    public sealed class LogFactory<T> 
        where T : class

    {
        /// <summary>
        /// Runs once per closed type T; if the scope cannot be made or config is null, the type
        /// initializer throws and every later call for that T fails.
        /// </summary>
        static LogFactory()
        {
            using (var scope = ServiceActivator.GetScope())
            {
                config = (IConfiguration)scope.ServiceProvider.GetService(typeof(IConfiguration));
                loggerFactory = (ILoggerFactory)scope.ServiceProvider.GetService(typeof(ILoggerFactory));

                // GetValue<bool> yields false for a missing key, so both logging paths are off
                // unless set.
                isLoggingEnabled = config.GetValue<bool>(LoggingConstants.EnableLogging_ConfigKey);
                isOldLoggingEnabled = config.GetValue<bool>(LoggingConstants.EnableOldLogging_ConfigKey);
            }
        }

        private static IConfiguration config;
        private static ILoggerFactory loggerFactory;

        private static bool isLoggingEnabled;
        private static bool isOldLoggingEnabled;

        /// <summary>
        /// Use To Log Messages
        /// </summary>
        /// <param name="level">Log Level</param>
        /// <param name="message">The Message You Need To Log It</param>
        /// <param name="type">Type of Place To Log Data</param>
        /// <param name="logger">Your logger instance</param>
        /// <param name="data">useful object you want to log it</param>
        public static void Log(LogLevel level, string message,
            LogType type = LogType.File, ILog<T> logger = null, LogAdditionalData data = null,
            Exception exception = null,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0
            )
        {
            try
            {
                // The structured path and the log4net path are independent; both, either or
                // neither may run for one call.
                if (isLoggingEnabled)
                {
                    WriteSerilogLog(level, message, exception, data, memberName, sourceFilePath, sourceLineNumber);
                }

                if (isOldLoggingEnabled)
                {
                    // A logger given by the caller takes priority over type.
                    if (logger == null)
                    {
                        // A LogType not listed here leaves logger null, and the call on it below
                        // throws into the catch.
                        switch (type)
                        {
                            case LogType.Event:
                                logger = new EventLogger<T>();
                                break;
                            case LogType.File:
                                logger = new FileLogger<T>();
                                break;
                            case LogType.Email:
                                logger = new EmailLogger<T>("", "", "");
                                break;
                            case LogType.Database:
                                logger = new DBLogger<T>();
                                break;
                        }
                    }

                    // The data argument is only used by DBLogger; the other loggers ignore it.
                    logger.Log(level, message, data);
                }

            }
            catch (Exception ex)
            {
                // log this exception
                LogExceptionManually(ex);
                // Failures are swallowed so that logging never throws into the caller.
                LogExceptionManually(new SystemException(String.Format("log4net Can't Log This ({0}) Message: {1}",
                    level.ToString(), message)));
            }
        }

        /// <summary>
        /// Use To Log Exceptions
        /// </summary>
        /// <param name="ex">Exception You Need To Log It</param>
        /// <param name="memberName">current Method</param>
        /// <param name="sourceFilePath">current File</param>
        /// <param name="sourceLineNumber">current Line Number</param>
        public static void LogException(Exception ex,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0
            )
        {
            string msg = string.Empty;
            // Only one level of InnerException is included; deeper ones appear only through the
            // exception object passed on.
            msg = ex.InnerException != null ? (("Exception: " + ex.Message) + " - InnerException: " + ex.InnerException.Message) : ("Exception: " + ex.Message);
            // Exceptions always go to File for the log4net path, whatever the caller prefers.
            Log(LogLevel.Error, msg, LogType.File, exception: ex, memberName: memberName, sourceFilePath: sourceFilePath, sourceLineNumber: sourceLineNumber);
        }

        /// <summary>
        /// Log Exceptions If We Can't Catch it
        /// </summary>
        /// <param name="ex">Exception occurred</param>
        public static void LogExceptionManually(Exception ex)
        {
            // The body is empty, so calls to this method have no effect.
            try
            {
            }
            catch (Exception)
            {
                // Do Nothing... we Can't Do Nothing Here...
            }
        }
        public static void WriteSerilogLog(LogLevel level, string message,
            Exception exception = null, LogAdditionalData data = null,
            string memberName = "",
            string sourceFilePath = "",
            int sourceLineNumber = 0)
        {
            // Returns silently when no ILoggerFactory was registered.
            if (loggerFactory == null)
                return;

            if (!isLoggingEnabled)
                return;

            // The category is T's full name, matching the log4net logger name in LogHelper.
            var logger = loggerFactory.CreateLogger<T>();

            var memberData = new Dictionary<string, object>
            {
                { "SourceContextMoreInfo", $"SourceFile: {sourceFilePath}, MethodName: {memberName}, at line {sourceLineNumber}" },
                { "MemberName",  memberName},
                { "MemberNameAtFile", sourceFilePath },
                { "MemberNameAtLine", sourceLineNumber },
            };

            // A null LogProperties gives a scope over null state; the member scope still adds
            // caller file, method and line to every entry.
            using (logger.BeginScope(data?.LogProperties))
            using (logger.BeginScope(memberData))
            {
                try
                {
                    switch (level)
                    {
                        // Undefined writes nothing.
                        case LogLevel.Undefined:
                            break;
                        case LogLevel.Debug:
                            logger.LogDebug(exception, message);
                            break;
                        case LogLevel.Info:
                            logger.LogInformation(exception, message);
                            break;
                        case LogLevel.Warn:
                            logger.LogWarning(exception, message);
                            break;
                        case LogLevel.Error:
                            logger.LogError(exception, message);
                            break;
                        case LogLevel.Fatal:
                            logger.LogCritical(exception, message);
                            break;
                    }
                }
                catch (Exception) { }

            }
        }
    }
}
