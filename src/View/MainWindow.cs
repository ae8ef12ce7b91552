/*
 * Builds the single WinForms window in code: a start/stop button on top and a two-column table of
 * captioned labels, all bound to MainViewModel properties. A click runs the view model's command.
 * The tooltip is not bound, so each PropertyChanged resets it and then re-reads every binding on
 * the view model.
 */
using System.Drawing;
using System.Windows.Forms;
using OCRReaderDesktopApp.ViewModel;

namespace OCRReaderDesktopApp.View
{
    internal sealed class MainWindow : Form
    {
        #region Constructors

        /// <summary>
        /// Creates the window, its texts bound to the view model.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public MainWindow(MainViewModel viewModel)
        {
            Text = "OCR Reader";
            ClientSize = new Size(640, 260);
            Button startStopButton = new Button { Dock = DockStyle.Top, Height = 40 };
            startStopButton.DataBindings.Add("Text", viewModel, nameof(MainViewModel.ButtonText));
            startStopButton.Click += (sender, e) => viewModel.StartStopProcessing.Execute(null);
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(startStopButton, viewModel.ButtonToolTip);
            // Progress reaches the view model through BackgroundWorker events raised on the UI
            // thread that started the worker, so this handler can update controls directly. It
            // refreshes all bindings, not just the one for the changed property.
            viewModel.PropertyChanged += (sender, e) =>
            {
                toolTip.SetToolTip(startStopButton, viewModel.ButtonToolTip);
                foreach (Binding binding in BindingContext[viewModel].Bindings)
                {
                    binding.ReadValue();
                }
            };

            TableLayoutPanel details = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(10) };
            AddDetail(details, viewModel, "Status:", nameof(MainViewModel.StatusMessage));
            AddDetail(details, viewModel, "Processing mode:", nameof(MainViewModel.ProcessingMode));
            AddDetail(details, viewModel, "API URL 1 in use:", nameof(MainViewModel.APIURL1InUse));
            AddDetail(details, viewModel, "API URL 2 in use:", nameof(MainViewModel.APIURL2InUse));
            AddDetail(details, viewModel, "Images processed:", nameof(MainViewModel.ImagesProcessed));
            // The Fill panel is added before the Top button because WinForms docks the last-added
            // control first. In the other order the panel would fill the whole client area under
            // the button.
            Controls.Add(details);
            Controls.Add(startStopButton);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// With ColumnCount 2, each caption and its bound value fill one row of the table.
        /// </summary>
        private static void AddDetail(TableLayoutPanel details, MainViewModel viewModel, string caption, string propertyName)
        {
            Label value = new Label { AutoSize = true };
            value.DataBindings.Add("Text", viewModel, propertyName);
            details.Controls.Add(new Label { Text = caption, AutoSize = true });
            details.Controls.Add(value);
        }

        #endregion Methods
    }
}
