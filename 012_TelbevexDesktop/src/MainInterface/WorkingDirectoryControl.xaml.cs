/*
 * Settings panel for the custom working directory. Init sets a WorkingDirectory_VM as DataContext,
 * loaded from the stored setting; Save writes the edited value back and persists settings. Save
 * assumes Init ran first. A button opens the default "AE" folder under the user's Documents.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Telbevex.Desktop.AppWorkflows;

namespace Telbevex.Desktop.MainInterface
{
    public partial class WorkingDirectoryControl : UserControl
    {
        public WorkingDirectoryControl()
        {
            InitializeComponent();
        }
        public void Init()
        {
            this.DataContext = new WorkingDirectory_VM();
        }
        public async Task Save()
        {
            // Relies on Init having set this DataContext; without it the cast or call fails.
            await ((WorkingDirectory_VM)this.DataContext).Save();
        }
        private void btnOpenDefaultDir_Click(object sender, RoutedEventArgs e)
        {
            FileOperations.OpenFileOnWindows($"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)}\\AE");
        }
    }
    public class WorkingDirectory_VM : Telbevex.WpfInterop.Base_VM
    {
        private string _CustomWorkingDir;
        public string CustomWorkingDir
        {
            get
            {
                return _CustomWorkingDir;
            }
            set
            {
                _CustomWorkingDir = value;
                RaisePropertyChanged("CustomWorkingDir");
            }

        }

        public WorkingDirectory_VM()
        {
            // The initial value is whatever is stored, possibly null or empty.
            CustomWorkingDir = Properties.Settings.Default.CustomWorkingDir;
        }
        public async Task Save()
        {
            Properties.Settings.Default.CustomWorkingDir = CustomWorkingDir;
            // Persists all user settings, not just this value.
            Properties.Settings.Default.Save();
        }
    }
}
