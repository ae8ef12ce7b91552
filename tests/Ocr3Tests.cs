/*
 * Runs ocr3.exe under mono as a child process and checks its standard output, output files and
 * exit code. Arguments go in the order image, output target, language, log file, and the target
 * "echo" writes the JSON to the console. get-installed-lng lists languages, while the other runs
 * read an image into JSON with ParsedResults, ParsedText and TextOverlay word positions. Errors
 * give negative codes, seen modulo 256.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OCRReader.Tests
{
    public class Ocr3Tests
    {
        private static readonly string _Folder = Path.Combine(Path.GetTempPath(), "ocr3-tests");

        private static int RunOcr3(out string output, params string[] arguments)
        {
            // A null language leaves LANG as inherited from the test process.
            return RunOcr3WithLang(null, out output, arguments);
        }

        private static int RunOcr3WithLang(string lang, out string output, params string[] arguments)
        {
            // Each argument is wrapped in quotes so that a path with spaces stays one argument.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ocr3.exe") + "\" " + string.Join(" ", arguments.Select(x => "\"" + x + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            if (lang != null)
            {
                startInfo.EnvironmentVariables["LANG"] = lang;
            }
            using (Process process = Process.Start(startInfo))
            {
                // Standard output is read to its end before waiting, since waiting first could
                // block once the pipe buffer fills.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void ListsInstalledLanguagesOnConsoleAndInFile()
        {
            Directory.CreateDirectory(_Folder);
            string outFile = Path.Combine(_Folder, "languages.json");

            int exitCode = RunOcr3(out string output, "get-installed-lng", "echo");
            RunOcr3(out _, "get-installed-lng", outFile);

            JArray languages = JArray.Parse(output);
            Assert.Contains("eng", languages.Values<string>());
            Assert.Contains("ger", languages.Values<string>());
            // The tool returns 1000 plus the language count, cut to the low eight bits of the exit
            // status; for example, 3 languages give 1003 % 256 = 235.
            Assert.Equal((1000 + languages.Count) % 256, exitCode);
            // The file and the console must hold the same array.
            Assert.Equal(languages.ToString(), JArray.Parse(File.ReadAllText(outFile)).ToString());
        }

        [Fact]
        public void ReadsImageIntoOcrSpaceJsonWithWordPositions()
        {
            Directory.CreateDirectory(_Folder);
            string image = Path.Combine(_Folder, "page.png");
            string outFile = Path.Combine(_Folder, "page.json");
            string logFile = Path.Combine(_Folder, "page-log.txt");
            TestImages.Draw(image, 200, 80, "Hello World from OCR", "Second line of text");

            // A culture whose decimal separator is a comma still gets JSON numbers with a point.
            int exitCode = RunOcr3WithLang("de_DE.UTF-8", out _, image, outFile, "eng", logFile);

            Assert.Equal(0, exitCode);
            JObject result = (JObject)JObject.Parse(File.ReadAllText(outFile))["ParsedResults"][0];
            // Each recognised line ends with a newline, the last one included.
            Assert.Equal("Hello World from OCR\nSecond line of text\n", (string)result["ParsedText"]);
            JArray lines = (JArray)result["TextOverlay"]["Lines"];
            Assert.Equal(2, lines.Count);
            JToken second = lines[1]["Words"][0];
            Assert.Equal("Second", (string)second["WordText"]);
            Assert.InRange((double)second["Left"], 25, 45);
            // Positions are checked within a range, since exact pixels depend on how the text is
            // drawn and read.
            Assert.InRange((double)second["Top"], 95, 115);
            Assert.Contains("All done!", File.ReadAllText(logFile));
        }

        [Fact]
        public void ReadsGermanImageOnConsole()
        {
            Directory.CreateDirectory(_Folder);
            string image = Path.Combine(_Folder, "german.png");
            TestImages.Draw(image, 100, 60, "Größe für Bäcker");

            RunOcr3(out string output, image, "echo", "ger");

            Assert.Equal("Größe für Bäcker\n", (string)JObject.Parse(output)["ParsedResults"][0]["ParsedText"]);
        }

        [Fact]
        public void EndsWithTheCodesExitCodesOnWrongInput()
        {
            Directory.CreateDirectory(_Folder);
            string image = Path.Combine(_Folder, "codes.png");
            TestImages.Draw(image, 100, 60, "Codes");

            // Negative codes wrap modulo 256: an image alone gives -32 (224), no language -33, a
            // missing image -100, an unknown language -50, and an output folder that does not
            // exist -20.
            Assert.Equal(256 - 32, RunOcr3(out _, image));
            Assert.Equal(256 - 33, RunOcr3(out _, image, "echo"));
            Assert.Equal(256 - 100, RunOcr3(out _, Path.Combine(_Folder, "missing.png"), "echo", "eng"));
            Assert.Equal(256 - 50, RunOcr3(out _, image, "echo", "xyz"));
            Assert.Equal(256 - 20, RunOcr3(out _, image, Path.Combine(_Folder, "missing", "codes.json"), "eng"));
        }

        [Fact]
        public void WritesTheErrorOfCorruptImageIntoJson()
        {
            Directory.CreateDirectory(_Folder);
            string image = Path.Combine(_Folder, "corrupt.png");
            File.WriteAllText(image, "no image in here");

            RunOcr3(out string output, image, "echo", "eng");

            JToken result = JObject.Parse(output)["ParsedResults"][0];
            Assert.Equal("Please check the image. The image is corrupt.", (string)result["ErrorMessage"]);
            // An errored result carries no ParsedText.
            Assert.Null((string)result["ParsedText"]);
        }
    }
}
