// Stand-in for the Windows Runtime API on machines without it: runs the Debian
// programs (tesseract, pdfinfo, pdftoppm) that do the work of the OCR and PDF APIs.
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Windows
{
    internal static class ExternalTool
    {
        /// <summary>
        /// Runs the program with the arguments and returns what it writes to its output.
        /// </summary>
        internal static string Run(string fileName, params string[] arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, string.Join(" ", arguments.Select(x => "\"" + x + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            using (Process process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(fileName + " failed: " + error.Result);
                }
                return output;
            }
        }
    }
}
