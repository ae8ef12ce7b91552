/*
 * Runs LocalFileProcessingHandler over the images folder until result or error files appear, then
 * checks their text and how the source files were renamed. File names carry options such as
 * #ocrlang=de and #isoverlayrequired=true. A readable source ends up as name_Processed.ext beside
 * name_Result.txt, and an unreadable one as name_Error.ext beside name_Error.txt. Further tests
 * call OCRParser.ParseImage directly and check CommonMethods' rules for file names and content
 * types, and one test makes the images folder impossible to create to check that the handler keeps
 * running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using OCRReaderDesktopApp.Business;
using OCRReaderDesktopApp.Helpers;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Xunit;

namespace OCRReader.Tests
{
    public class LocalFileProcessingTests
    {
        [Fact]
        public void ReadsImagesIntoResultFilesAndRenamesThemSoTheyAreNotReadAgain()
        {
            string folder = TestImages.CleanImagesFolder();
            // The result file takes the whole name without its extension, options included, plus
            // _Result.txt.
            TestImages.Draw(Path.Combine(folder, "letter#ocrlang=en#isoverlayrequired=true.png"), 200, 80, "Dear reader, this is a letter", "written in plain English");
            TestImages.Draw(Path.Combine(folder, "brief#ocrlang=de.png"), 100, 60, "Größe für Bäcker");
            string englishResult = Path.Combine(folder, "letter#ocrlang=en#isoverlayrequired=true_Result.txt");
            string germanResult = Path.Combine(folder, "brief#ocrlang=de_Result.txt");

            WorkerRunner.RunUntil(new LocalFileProcessingHandler(), () => File.Exists(englishResult) && File.Exists(germanResult));
            // The result files are the stop condition, so this pause gives the handler time to
            // rename the sources before the folder is listed.
            System.Threading.Thread.Sleep(500);

            Assert.Contains("Dear reader, this is a letter\nwritten in plain English", File.ReadAllText(englishResult));
            Assert.Contains("Größe für Bäcker", File.ReadAllText(germanResult));
            // Ordinal order puts "brief" before "letter", and "_Processed" before "_Result"
            // because 'P' sorts before 'R'.
            Assert.Equal(new[] { "brief#ocrlang=de_Processed.png", "brief#ocrlang=de_Result.txt", "letter#ocrlang=en#isoverlayrequired=true_Processed.png", "letter#ocrlang=en#isoverlayrequired=true_Result.txt" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x, System.StringComparer.Ordinal));
        }

        [Fact]
        public void WritesErrorFileForFileWithoutImage()
        {
            string folder = TestImages.CleanImagesFolder();
            // Text saved under an image extension cannot be decoded, so it goes down the error
            // path.
            File.WriteAllText(Path.Combine(folder, "broken.png"), "no image in here");
            string errorFile = Path.Combine(folder, "broken_Error.txt");

            WorkerRunner.RunUntil(new LocalFileProcessingHandler(), () => File.Exists(errorFile));

            Assert.StartsWith("Error occurred in processing the file.", File.ReadAllText(errorFile));
            // The unreadable source keeps its extension and gets the _Error suffix.
            Assert.True(File.Exists(Path.Combine(folder, "broken_Error.png")));
        }

        [Fact]
        public void ReadsEveryPageOfPdf()
        {
            string folder = TestImages.CleanImagesFolder();
            // Here every page is read, and each page gets its own "Parse Result For Page/Image n"
            // heading in one result file.
            TestImages.DrawPdf(Path.Combine(folder, "report.pdf"), "First page of the report", "Second page says goodbye");
            string resultFile = Path.Combine(folder, "report_Result.txt");

            WorkerRunner.RunUntil(new LocalFileProcessingHandler(), () => File.Exists(resultFile));

            string result = File.ReadAllText(resultFile);
            Assert.Contains("Parse Result For Page/Image 1", result);
            Assert.Contains("First page of the report", result);
            Assert.Contains("Parse Result For Page/Image 2", result);
            Assert.Contains("Second page says goodbye", result);
            // Only the renamed PDF and its result remain, so no page images are left in the
            // folder.
            Assert.Equal(new[] { "report_Processed.pdf", "report_Result.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x, System.StringComparer.Ordinal));
        }

        [Fact]
        public void KeepsCheckingWhileTheImagesFolderCannotBeMade()
        {
            string folder = TestImages.CleanImagesFolder();
            Directory.Delete(folder);
            // A plain file at the folder's path means the folder can be neither used nor created.
            File.WriteAllText(folder, "a file where the images folder should be");
            // No pause between the checks, so that each error comes round at once.
            FieldInfo coolingPeriod = typeof(Settings).GetField("_CoolingPeriod", BindingFlags.NonPublic | BindingFlags.Static);
            // The private static field is set through reflection, as a string.
            coolingPeriod.SetValue(null, "0");
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                // No assertion follows: the test fails only if an exception escapes RunUntil
                // during the ten seconds.
                WorkerRunner.RunUntil(new LocalFileProcessingHandler(), () => watch.Elapsed > TimeSpan.FromSeconds(10));
            }
            finally
            {
                // The field is set back to null and the blocking file is removed even when the run
                // throws.
                coolingPeriod.SetValue(null, null);
                File.Delete(folder);
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task ScaledImagePartGivesItsWordsTheSameOffsetAsItsLine()
        {
            string image = Path.Combine(TestImages.CleanImagesFolder(), "word.png");
            TestImages.Draw(image, 100, 60, "Offset");
            StorageFile file = await StorageFile.GetFileFromPathAsync(image);
            using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read))
            using (SoftwareBitmap bitmap = await (await BitmapDecoder.CreateAsync(stream)).GetSoftwareBitmapAsync())
            {
                // The image is only 60 high, yet the asserts require a MinTop between 1000 and
                // 1050, so the 1000 passed here shows up as the line's top offset.
                Line line = OCRParser.ParseImage(bitmap, "en", true, true, 1000, true, 2.0).TextOverlay.Lines.Single();

                Assert.InRange(line.MinTop, 1000, 1050);
                // The word must get exactly the same offset as its line, not a second or a scaled
                // one.
                Assert.Equal(line.MinTop, line.Words.Single().Top);
            }
        }

        [Fact]
        public void FileNameAndContentTypeRulesGiveLanguageOverlayAndExtension()
        {
            Assert.Equal("de", CommonMethods.ExtractLanguageCodeFromFileName("scan#ocrlang=de#isoverlayrequired=true"));
            // A missing or empty ocrlang value gives the default en-US.
            Assert.Equal("en-US", CommonMethods.ExtractLanguageCodeFromFileName("scan"));
            Assert.Equal("en-US", CommonMethods.ExtractLanguageCodeFromFileName("scan#ocrlang="));
            // The option name matches regardless of case, but only the value true counts, so "yes"
            // gives false.
            Assert.True(CommonMethods.IsOverlayRequiredForFile("scan#ocrlang=de#IsOverlayRequired=true"));
            Assert.False(CommonMethods.IsOverlayRequiredForFile("scan#isoverlayrequired=yes"));
            Assert.False(CommonMethods.IsOverlayRequiredForFile("scan"));
            Assert.Equal(".pdf", CommonMethods.GetExtensionFromContentType("application/x-pdf"));
            // An unknown content type gives an empty extension rather than null.
            Assert.Equal(string.Empty, CommonMethods.GetExtensionFromContentType("text/plain"));
            Assert.True(CommonMethods.IsValidExtension(".jpeg"));
            Assert.False(CommonMethods.IsValidExtension(".txt"));
        }
    }
}
