/*
 * Enumerates three logging choices: Debug, Info and None.
 */
using System.Diagnostics;
using log4net;
using log4net.Appender;

namespace OCRReaderDesktopApp.Helpers
{
    public enum LoggingMethodType
    {
        Debug,
        Info,
        None
    }
}
