/*
 * Runs a file handler from a test on a BackgroundWorker, waits up to 60 seconds for the test's
 * condition, then requests cancellation and waits up to 30 seconds for the work to end, failing
 * the test on either timeout.
 */
using System;
using System.ComponentModel;
using System.Threading;
using OCRReaderDesktopApp.Business;
using Xunit;

namespace OCRReader.Tests
{
    internal static class WorkerRunner
    {
        /// <summary>
        /// Runs the handler on a background worker until the condition holds, then cancels it.
        /// </summary>
        internal static void RunUntil(IFileProcessingHandler handler, Func<bool> isDone)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            ManualResetEventSlim completed = new ManualResetEventSlim();
            worker.DoWork += (sender, e) => handler.StartProcessingFiles(worker);
            worker.RunWorkerCompleted += (sender, e) => completed.Set();
            worker.RunWorkerAsync();
            Assert.True(SpinWait.SpinUntil(isDone, TimeSpan.FromSeconds(60)));
            // The worker only finishes once the handler checks CancellationPending and returns.
            worker.CancelAsync();
            Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
        }
    }
}
