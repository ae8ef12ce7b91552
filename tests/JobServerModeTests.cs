/*
 * Each test queues one file in the server's queue folder, runs an APIProcessingHandler until the
 * server holds results/1.json, and checks that JSON: the OCR text, the page limit for PDFs, error
 * messages, and word positions for tall images cut into strips. A JobServer listening on the prio2
 * URL is started before each test and disposed after it. Two further tests call APIAccessor
 * directly, for a failing result upload and for switching from the prio1 URL to prio2.
 * APIAccessor's URLs are static, so a value one test sets is still there in the next test in the
 * same process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Common;
using Newtonsoft.Json.Linq;
using OCRJobServer;
using OCRReaderDesktopApp.Accessor;
using OCRReaderDesktopApp.Business;
using Xunit;

namespace OCRReader.Tests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so the constructor and Dispose start and stop a
    /// server around each test.
    /// </summary>
    public class JobServerModeTests : IDisposable
    {
        // The tests' App.config points prio1 at a port where nothing listens and prio2 at this server.
        private const string _Prio2URL = "http://localhost:5392";
        private readonly string _ServerFolder = "/tmp/ocr-reader-tests/server";
        private readonly JobServer _Server;

        public JobServerModeTests()
        {
            // Empties the images folder, so the empty-folder check after a failed download sees
            // only files from this test.
            TestImages.CleanImagesFolder();
            // The listen prefix is the prio2 URL plus a slash; the failover test expects
            // APIAccessor to end up on the URL without the slash.
            _Server = new JobServer(_Prio2URL + "/", _ServerFolder, "en", 1);
            _Server.Start();
        }

        public void Dispose()
        {
            _Server.Dispose();
        }

        /// <summary>
        /// Only one file is queued per test, so its result is awaited under file id 1, which the
        /// first test also asserts.
        /// </summary>
        private JObject ProcessQueuedFile()
        {
            string resultFile = Path.Combine(_ServerFolder, "results", "1.json");
            // Parsing starts only once the result file exists, so the test never reads a result
            // that is not there yet.
            WorkerRunner.RunUntil(new APIProcessingHandler(), () => File.Exists(resultFile));
            return JObject.Parse(File.ReadAllText(resultFile));
        }

        [Fact]
        public void PostsResultWithTheTextOfTheDownloadedImage()
        {
            TestImages.Draw(Path.Combine(_ServerFolder, "queue", "letter.png"), 200, 80, "Dear reader, this is a letter", "written in plain English");

            JObject result = ProcessQueuedFile();

            Assert.False((bool)result["IsErrored"]);
            // Each recognised line ends with a newline, so two drawn lines give two terminated
            // lines.
            Assert.Equal("Dear reader, this is a letter\nwritten in plain English\n", (string)result["FileParseResults"][0]["ParsedText"]);
            Assert.Equal(1, (int)result["FileParseResults"][0]["FileId"]);
            // ServicePointManager is process-wide, so this checks that SSL 3 is not switched on
            // while the file is downloaded and the result posted.
            Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
        }

        [Fact]
        public void ReadsPdfOnlyUpToAllowedPages()
        {
            TestImages.DrawPdf(Path.Combine(_ServerFolder, "queue", "report.pdf"), "First page of the report", "Second page says goodbye");

            JObject result = ProcessQueuedFile();

            // Single() also requires that the two-page PDF gives only one parse result.
            Assert.Equal("First page of the report\n", (string)result["FileParseResults"].Single()["ParsedText"]);
        }

        [Fact]
        public void PostsErroredResultForFileThatIsNoImage()
        {
            // Text with an image extension reaches the handler as a file that cannot be decoded.
            File.WriteAllText(Path.Combine(_ServerFolder, "queue", "broken.png"), "no image in here");

            JObject result = ProcessQueuedFile();

            Assert.True((bool)result["IsErrored"]);
            Assert.StartsWith("Unable to process the file.", (string)result["ErrorMessage"]);
        }

        [Fact]
        public void PostsErroredResultWhenTheServerCannotSendTheFile()
        {
            // The queued link's target is gone, so the server answers the download with an error status.
            Process.Start("ln", "-s /tmp/ocr-reader-tests/gone.png " + Path.Combine(_ServerFolder, "queue", "gone.png")).WaitForExit();

            JObject result = ProcessQueuedFile();

            Assert.True((bool)result["IsErrored"]);
            Assert.StartsWith("Unable to process the file. Please check if the file has sufficient permissions", (string)result["ErrorMessage"]);
            // A failed download must leave no copy of the file behind in the images folder.
            Assert.Empty(Directory.GetFiles("/tmp/ocr-reader-tests/images"));
        }

        [Fact]
        public async Task UpdateFileResultFailsWhenTheServerIsUnreachable()
        {
            // Because this property is static, the value stays set for later tests in the same
            // run.
            APIAccessor.API2BaseURLToUse = "http://localhost:5391";

            await Assert.ThrowsAnyAsync<Exception>(() => APIAccessor.UpdateFileResult(new UpdateFileResultsModel { FileId = 1 }, false));
        }

        [Fact]
        public void ReadsImageTallerThanMaxImageSizeInStripsWithTopsOffset()
        {
            // maxImageSize 2000 and maxOverlapSize 100: the strips start at 0 and 1900.
            TestImages.Draw(Path.Combine(_ServerFolder, "queue", "tall.png"), 2600, 2200, "Top of the tall page", "Bottom of the tall page");

            JObject result = ProcessQueuedFile();

            JToken parsed = result["FileParseResults"].Single();
            Assert.Contains("Top of the tall page", (string)parsed["ParsedText"]);
            Assert.Contains("Bottom of the tall page", (string)parsed["ParsedText"]);
            // ParsedJSON holds JSON as a string, so it is parsed a second time to reach the words
            // of the overlay.
            JToken bottomWord = JObject.Parse((string)parsed["ParsedJSON"])["TextOverlay"]["Lines"].SelectMany(x => x["Words"]).Single(x => (string)x["WordText"] == "Bottom");
            // The range checks that the bottom word's Top is given in whole-page coordinates, with
            // its strip's start added, not relative to its strip.
            Assert.InRange((double)bottomWord["Top"], 2210, 2250);
        }

        [Fact]
        public async Task GetFileSlotFailsOverFromUnreachablePrio1ToPrio2()
        {
            TestImages.Draw(Path.Combine(_ServerFolder, "queue", "letter.png"), 100, 60, "Letter");

            // With the prio1 URL unreachable, the slot must come from the server, which names the
            // queued file under /files/.
            var files = await APIAccessor.GetFileSlot(false);

            Assert.Equal("/files/letter.png", files.Single().FilePath);
            Assert.Equal(_Prio2URL, APIAccessor.API1BaseURLToUse);
            // After the failover both URLs point at prio2, so later calls skip the unreachable
            // prio1 URL.
            Assert.Equal(_Prio2URL, APIAccessor.API2BaseURLToUse);
        }
    }
}
