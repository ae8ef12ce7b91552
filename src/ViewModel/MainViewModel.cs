/*
 * Drives start/stop cycles of background processing and exposes their progress as bindable
 * properties. A click creates a BackgroundWorker. On its own thread the worker picks a handler
 * from Settings.ClientRunningMode and runs it until that handler returns. A second click asks for
 * cancellation. Each progress report is copied into the properties, whose setters raise
 * PropertyChanged, and completion drops the worker so the next click starts a new run.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using OCRReaderDesktopApp.Business;
using OCRReaderDesktopApp.Helpers;
using OCRReaderDesktopApp.Model;
using OCRReaderDesktopApp.ViewModel.Base;

namespace OCRReaderDesktopApp.ViewModel
{
    internal sealed class MainViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Null while idle; otherwise the current run, which may be cancelling.
        /// </summary>
        private BackgroundWorker _Worker;
        private string _ButtonText = Constants._START_PROCESSING;
        private string _ButtonToolTip = Constants._START_PROCESSING_TOOLTIP;
        private string _StatusMessage;
        private string _ProcessingMode;
        private string _APIURL1InUse;
        private string _APIURL2InUse;
        /// <summary>
        /// Never reset, so the count keeps adding up across runs.
        /// </summary>
        private int _ImagesProcessed;

        #endregion Fields

        #region Constructors

        public MainViewModel()
        {
            StartStopProcessing = new CommandBase(OnStartStopProcessing);
        }

        #endregion Constructors

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts the processing, or stops it while it runs.
        /// </summary>
        public CommandBase StartStopProcessing { get; }

        public string ButtonText
        {
            get { return _ButtonText; }
            private set { SetProperty(ref _ButtonText, value); }
        }

        public string ButtonToolTip
        {
            get { return _ButtonToolTip; }
            private set { SetProperty(ref _ButtonToolTip, value); }
        }

        public string StatusMessage
        {
            get { return _StatusMessage; }
            private set { SetProperty(ref _StatusMessage, value); }
        }

        public string ProcessingMode
        {
            get { return _ProcessingMode; }
            private set { SetProperty(ref _ProcessingMode, value); }
        }

        public string APIURL1InUse
        {
            get { return _APIURL1InUse; }
            private set { SetProperty(ref _APIURL1InUse, value); }
        }

        public string APIURL2InUse
        {
            get { return _APIURL2InUse; }
            private set { SetProperty(ref _APIURL2InUse, value); }
        }

        public int ImagesProcessed
        {
            get { return _ImagesProcessed; }
            private set { SetProperty(ref _ImagesProcessed, value); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged. CallerMemberName
        /// supplies the name of the calling setter, so the StatusMessage setter raises
        /// "StatusMessage".
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Three states: idle starts a run, running requests cancellation, and cancelling ignores
        /// further clicks.
        /// </summary>
        private void OnStartStopProcessing()
        {
            if (_Worker == null)
            {
                _Worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                _Worker.DoWork += Worker_DoWork;
                _Worker.ProgressChanged += Worker_ProgressChanged;
                _Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                // Started only after all three handlers are attached, so no event is missed.
                _Worker.RunWorkerAsync();
                ButtonText = Constants._STOP_PROCESSING;
                ButtonToolTip = Constants._STOP_PROCESSING_TOOLTIP;
            }
            else if (!_Worker.CancellationPending)
            {
                // CancelAsync only sets CancellationPending. The run goes on until the handler
                // notices it and returns, and the stop tooltip stays until completion.
                _Worker.CancelAsync();
                ButtonText = Constants._CANCELLING;
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            IFileProcessingHandler handler = null;
            // When the setting matches neither mode, handler stays null, DoWork returns at once
            // and the button goes straight back to start.
            if (Settings.ClientRunningMode == Constants._PROCESSING_MODE_API)
            {
                handler = new APIProcessingHandler();
            }
            else if (Settings.ClientRunningMode == Constants._PROCESSING_MODE_FILE)
            {
                handler = new LocalFileProcessingHandler();
            }
            handler?.StartProcessingFiles((BackgroundWorker)sender);
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Every ReportProgress must pass a WorkerProgressModel, as
            // FileProcessingHandlerAbstract.UpdateProgress does; the percentage is ignored.
            WorkerProgressModel progress = (WorkerProgressModel)e.UserState;
            StatusMessage = progress.StatusMessage;
            ProcessingMode = progress.ProcessingMode;
            APIURL1InUse = progress.APIURL1InUse;
            APIURL2InUse = progress.APIURL2InUse;
            if (progress.IsImageProcessed)
            {
                // Counts only reports flagged as processed, which ProcessFileForParsing sends once
                // per file.
                ImagesProcessed++;
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised after DoWork returns or throws. Either way the worker is dropped and the
            // button returns to start.
            _Worker = null;
            ButtonText = Constants._START_PROCESSING;
            ButtonToolTip = Constants._START_PROCESSING_TOOLTIP;
        }

        #endregion Methods
    }
}
