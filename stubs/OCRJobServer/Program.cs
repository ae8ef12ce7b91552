// Stand-in for the OCR job server that the desktop app polls in job-server mode.
using System;
using System.Threading;

namespace OCRJobServer
{
    static class Program
    {
        /// <summary>
        /// OCRJobServer.exe &lt;url prefix&gt; &lt;folder&gt; [language code] [allowed pages]
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: OCRJobServer.exe <url prefix, e.g. http://localhost:5080/> <folder> [language code, default en] [allowed pages, default 999]");
                return 1;
            }
            using (JobServer server = new JobServer(args[0], args[1], args.Length > 2 ? args[2] : "en", args.Length > 3 ? int.Parse(args[3]) : 999))
            {
                server.Start();
                Console.WriteLine("Listening on " + args[0] + "; put files into " + args[1] + "/queue; results go to " + args[1] + "/results. Ctrl+C ends.");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
