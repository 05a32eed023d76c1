/*
 * A window that offers three ways to reach an attachment's local file: open the existing copy,
 * delete and re-download it, or browse the temp folder. The open and overwrite buttons hand off to
 * the OpenFileOptions_VM set as the DataContext. The window closes itself when a CloseWindowEvent
 * is published on the aggregator passed to Init, which the view model does after a successful
 * open. Init therefore needs the same aggregator the view model publishes on, or the window stays
 * open.
 */
using Prism.Events;
using System;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base.Business;
using Telbevex.Desktop.AppWorkflows;
using Material.Icons;

namespace Telbevex.Desktop.ActivityDetails
{
    /// <summary>
    /// Interaction logic for OpenFileOptions.xaml
    /// </summary>
    public partial class OpenFileOptions : CustomChromeLibrary.CustomChromeWindow
    {
        Telbevex.Base.External.XObj _xo = null;

        public OpenFileOptions()
        {
            InitializeComponent();

            this.btnOpenFolder.Click += new System.Windows.RoutedEventHandler(this.btnOpenFolder_Click);
            this.btnOpenExisting.Click += new System.Windows.RoutedEventHandler(this.btnOpenExisting_OnClick);
            this.btnOverwrite.Click += new System.Windows.RoutedEventHandler(this.btnOverwrite_Click);
        }

        public async Task Init(EventAggregator ea)
        {
            // This subscription is the only path by which the window closes itself after a
            // successful open.
            ea.GetEvent<Telbevex.WpfInterop.PrismEventAggregator.CloseWindowEvent>().Subscribe(CloseWindow);
        }

        public void CloseWindow()
        {
            this.Close();
        }

        private void btnOpenExisting_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // The DataContext has to be an OpenFileOptions_VM or this cast throws. The returned
            // task is not awaited; the view model shows its own error notices.
            var vm = (OpenFileOptions_VM)this.DataContext;
            vm.OpenExistingFile();
        }

        private void btnOpenFolder_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Browses the temp documents folder rather than the attachment's own file path.
            string destination = App.MyDocumentsTemp();
            try
            {
                FileOperations.OpenFileOnWindows(destination);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", $"Error browsing to {destination}. {Environment.NewLine}{ex.Message}", WpfInterop.Display2.Category.Error);
                // Handled here after the notice; the error is not passed on from the click handler.
                return;
            }
        }

        private void btnOverwrite_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var vm = (OpenFileOptions_VM)this.DataContext;
            vm.DeleteDownloadAndOpenFile();
        }

    }
}
