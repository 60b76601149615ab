using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Base.Log.Serilog
{
    public static class LoggingExtensions
    {
        //depricated but can still use it for register on Struct file scoped
        public static IDisposable Here<T>(this ILogger<T> logger, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            return logger.BeginScope(new Dictionary<string, object>()
            {
                ["SourceContextMoreInfo"] = $"SourceFile: {sourceFilePath}, MethodName: {memberName}, at line {sourceLineNumber}",
                ["MemberName"] = memberName,
                ["MemberNameAtLine"] = sourceLineNumber,
                ["MemberNameAtFile"] = sourceFilePath,
            });
        }

        public static void Here<T>(this ILogger<T> logger, Action<ILogger<T>> loggingAction, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // The scope covers only the action, so its properties apply just to entries written
            // inside it.
            using (logger.BeginScope(new Dictionary<string, object>()
            {
                /*
                   This is probably not the best way to store additional data on 
                   Serilog logs - stack trace is better as it provide information 
                   about nested calls
                */
                ["SourceContextMoreInfo"] = $"SourceFile: {sourceFilePath}, MethodName: {memberName}, at line {sourceLineNumber}",
                ["MemberName"] = memberName,
                ["MemberNameAtLine"] = sourceLineNumber,
                ["MemberNameAtFile"] = sourceFilePath,
            }))
            {
                loggingAction(logger);
            } //ensure dispose will be called at the end even if loggingAction throws an exception
        }
    }
}
