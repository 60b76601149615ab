using log4net;
using log4net.Util;
using System.IO;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System.Text;
using Base.Support;
using Base.Log.Enums;

namespace Base.Log
{
    /// <summary>
    /// sealed: You cannot derive from sealed classes. 
    /// </summary>
    /// <typeparam name="T">Any Class</typeparam>
    public sealed class FileLogger<T> : ILog<T>
        where T : class
    {
        private string _filePath = "";

        /// <summary>
        /// Direct To The Directory That You Want To Log Data Into It
        /// </summary>
        /// <param name="filePath">Directory</param>
        public FileLogger(string filePath = "")
        {
            _filePath = filePath;
        }

        /// <summary>
        /// Log Into File
        /// </summary>
        /// <param name="logLevel">Log Level.</param>
        /// <param name="message">The Message Need To Log it.</param>
        /// <param name="data">LogAdditionalData</param>
        public void Log(LogLevel logLevel, string message, LogAdditionalData data = null)
        {
            // A path that is empty or not found next to the assembly falls back to "logFilePath"
            // from configuration, and the fallback is kept in the field.
            if (string.IsNullOrWhiteSpace(_filePath) || !LogHelper<T>.CheckFileExists(_filePath))
            {
                _filePath = Configuration.GetConfig("logFilePath");
            }

            RollingFileAppender roller = new RollingFileAppender
            {
                Encoding = Encoding.UTF8,
                Name = "FileAppender",
                File = _filePath,
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = Configuration.GetConfig("maxFileSize"),
                MaxSizeRollBackups = System.Convert.ToInt32(Configuration.GetConfig("maxFileBackups")),
                LockingModel = new FileAppender.MinimalLock()
            };

            PatternLayout patternLayout = new PatternLayout();

            patternLayout.ConversionPattern = Configuration.GetConfig("logPattern");
            // The layout must be activated before it is assigned, or the pattern is not applied.
            patternLayout.ActivateOptions();

            roller.Layout = patternLayout;
            roller.ActivateOptions();

            // Activate Settings
            BasicConfigurator.Configure(roller);
            LogHelper<T>.Log(logLevel, message);
            // Closing after each message releases the file, and the closed appender leaves the
            // root.
            roller.Close(); // close file
            ((log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(roller);
        }
    }
}
