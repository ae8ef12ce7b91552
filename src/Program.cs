using System;
using System.Windows.Forms;
using log4net.Config;
using OCRReaderDesktopApp.View;
using OCRReaderDesktopApp.ViewModel;

namespace OCRReaderDesktopApp
{
    static class Program
    {
        /// <summary>
        /// Configures the logging from App.config, then runs the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            XmlConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.Run(new MainWindow(new MainViewModel()));
        }
    }
}
