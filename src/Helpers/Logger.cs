using System.Diagnostics;
namespace OCRReaderDesktopApp.Helpers
{
    using log4net;
    using System.Reflection;
    using System;
    internal sealed class Logger
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Methods

        /// <summary>
        /// Gets the logging method.
        /// </summary>
        /// <value>
        /// The logging method.
        /// </value>
        private static LoggingMethodType LoggingMethod
        {
            get
            {
                return GetLoggingMethodFromString(Settings.LoggingMethod);
            }

        }

        /// <summary>
        /// Writes the information log.
        /// </summary>
        /// <param name="logMessage">The log message.</param>
        internal static void WriteInformationLog(string logMessage)
        {
            if (LoggingMethod == LoggingMethodType.Info || LoggingMethod == LoggingMethodType.Debug)
                log.Info(logMessage);
        }

        /// <summary>
        /// Writes the error log.
        /// </summary>
        /// <param name="ex">The ex.</param>
        internal static void WriteErrorLog(Exception ex)
        {
            if (LoggingMethod == LoggingMethodType.Debug)
            {
                log.Info("Error occurred: ");
                log.Error(ex.Message);
                log.Info("Error stack trace: ");
                log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Gets the logging method from string.
        /// </summary>
        /// <param name="methodAsString">The method as string.</param>
        /// <returns></returns>
        private static LoggingMethodType GetLoggingMethodFromString(string methodAsString)
        {
            switch (methodAsString.ToLower())
            {
                case "debug":
                    return LoggingMethodType.Debug;
                case "info":
                    return LoggingMethodType.Info;
                case "none":
                    return LoggingMethodType.None;
                default:
                    return LoggingMethodType.Debug;
            }
        }
        #endregion
    }
}
