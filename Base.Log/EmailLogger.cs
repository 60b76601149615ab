using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Util;
using Base.Support;
using Base.Log.Enums;

namespace Base.Log
{
    /// <summary>
    /// sealed: You cannot derive from sealed classes. 
    /// </summary>
    /// <typeparam name="T">Any Class</typeparam>
    public sealed class EmailLogger<T> : ILog<T>
        where T : class
    {
        private string _fromEmail = "";
        private string _toEmail = "";
        private string _subject = "";

        /// <summary>
        /// To Log Into Email
        /// </summary>
        /// <param name="fromEmail">Email by which you want to sent data from it</param>
        /// <param name="toEmail">Email(s) which you want to sent data to it</param>
        /// <param name="subject">Subject of Email</param>
        public EmailLogger(string fromEmail = "", string toEmail = "", string subject = "")
        {
            _fromEmail = fromEmail;
            _toEmail = toEmail;
            _subject = subject;
        }

        /// <summary>
        /// Log Into Email
        /// </summary>
        /// <param name="logLevel">Log Level.</param>
        /// <param name="message">The Message Need To Log it.</param>
        /// <param name="data">LogAdditionalData</param>
        public void Log(LogLevel logLevel, string message, LogAdditionalData data = null)
        {
            // An empty or invalid address passed in is replaced from configuration and kept in the
            // field, so later calls reuse the configured value.
            if (string.IsNullOrWhiteSpace(_fromEmail) || !LogHelper<T>.ValidateEmail(_fromEmail))
            {
                _fromEmail = Configuration.GetConfig("fromEmail");
            }

            if (string.IsNullOrWhiteSpace(_toEmail) || !LogHelper<T>.ValidateEmail(_toEmail))
            {
                _toEmail = Configuration.GetConfig("toEmail");
            }

            // **********
            // Send an email to any needed person
            // **********
            SmtpAppender smtpAppender = new SmtpAppender
            {
                Name = "SmtpAppender",
                From = _fromEmail,
                To = _toEmail,
                Subject = _subject,
                Layout = new PatternLayout(Configuration.GetConfig("logPattern")),

                SmtpHost = Configuration.GetConfig("smtpHost"),
                Port = int.Parse(Configuration.GetConfig("smtpport")),
                Authentication = SmtpAppender.SmtpAuthentication.Basic,
                Username = Configuration.GetConfig("userName"),
                Password = Configuration.GetConfig("password"),
                EnableSsl = true,
                Lossy = false,
                BufferSize = 1,
            };

            // Activate Settings
            smtpAppender.ActivateOptions();
            // Each call builds a new SMTP appender and adds it to the log4net root; it is closed
            // and removed after the message, so it mails only this one.
            BasicConfigurator.Configure(smtpAppender);
            // Port is parsed with int.Parse, so a missing or non-numeric "smtpport" throws before
            // anything is sent; LogFactory catches it.
            LogLog.InternalDebugging = true;
            LogHelper<T>.Log(logLevel, message);
            smtpAppender.Close();
            ((log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(smtpAppender);
        }
    }
}
