/*
 * Sets up log4net from the app's config file and checks that one information entry and one error
 * entry, each made unique by a GUID, reach the app's log file.
 */
using System;
using System.IO;
using log4net.Config;
using OCRReaderDesktopApp.Helpers;
using Xunit;

namespace OCRReader.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WritesInformationAndErrorsToTheAppsLogFile()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            XmlConfigurator.Configure(new FileInfo(Path.Combine(baseDirectory, "OCRReaderDesktopApp.exe.config")));
            string message = "Logged at " + Guid.NewGuid();

            Logger.WriteInformationLog(message);
            Logger.WriteErrorLog(new InvalidOperationException("Failed at " + message));

            string log = File.ReadAllText(Path.Combine(baseDirectory, "logs", "OCRReaderDesktopApp.log"));
            // The level is padded to five characters, so INFO is followed by two spaces and ERROR
            // by one.
            Assert.Contains("INFO  - " + message, log);
            Assert.Contains("ERROR - Failed at " + message, log);
        }
    }
}
