/*
 * Drives MainViewModel's start/stop command: the first Execute starts the worker on the images
 * folder, and the second asks it to stop, after which the button moves from the cancelling text
 * back to start.
 */
using System;
using System.IO;
using System.Threading;
using OCRReaderDesktopApp.Helpers;
using OCRReaderDesktopApp.ViewModel;
using Xunit;

namespace OCRReader.Tests
{
    public class MainViewModelTests
    {
        [Fact]
        public void StartReadsTheImagesFolderAndStopBringsStartBack()
        {
            string folder = TestImages.CleanImagesFolder();
            MainViewModel viewModel = new MainViewModel();

            viewModel.StartStopProcessing.Execute(null);
            // While the worker runs, the button offers stopping.
            Assert.Equal(Constants._STOP_PROCESSING, viewModel.ButtonText);
            // Drawn beside the folder and moved in whole, so the running worker never sees half a file.
            TestImages.Draw(folder + ".png", 100, 60, "Short note");
            File.Move(folder + ".png", Path.Combine(folder, "note.png"));
            // Waits up to 60 seconds for the one note to be counted.
            Assert.True(SpinWait.SpinUntil(() => viewModel.ImagesProcessed == 1, TimeSpan.FromSeconds(60)));
            viewModel.StartStopProcessing.Execute(null);
            // The button shows cancelling until the worker has actually stopped.
            Assert.Equal(Constants._CANCELLING, viewModel.ButtonText);

            Assert.True(SpinWait.SpinUntil(() => viewModel.ButtonText == Constants._START_PROCESSING, TimeSpan.FromSeconds(30)));
            Assert.Equal(Constants._START_PROCESSING_TOOLTIP, viewModel.ButtonToolTip);
            // The note's text must be in the result file written while the worker ran.
            Assert.Contains("Short note", File.ReadAllText(Path.Combine(folder, "note_Result.txt")));
        }
    }
}
