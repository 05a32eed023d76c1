/*
 * Hosts the JalnoVik import window, with an Import_VM as its data context. Init starts the
 * fileImport member's initialisation and marks the window as initialised. Cancel closes the window
 * with a false result. Finish shows a success notification, closes with a true result, and clears
 * the busy status on every path.
 */
using Telbevex;
using System;
using CustomChromeLibrary;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.WpfInterop;
using static Telbevex.WpfInterop.Display2;
using System.Dynamic;

namespace Telbevex.Desktop.ClientSpecificSpecials.JalnoVik
{
    public partial class ImportWindow : CustomChromeWindow
    {
        private bool _initialised = false;

        /// <summary>
        /// Created with the window and bound as DataContext in the constructor, so Finish can drive
        /// its busy status.
        /// </summary>
        private Import_VM _vm = new Import_VM();
        public ImportWindow()
        {
            InitializeComponent();
            this.DataContext = _vm;
        }

        public async Task Init()
        {
            fileImport.Init();

            _initialised = true;
        }

        private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private async void OnBtnFinish_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.Update_Busy_Status(true, "Creating new Activity Type...");
                Display.Notify("Added", "Activity ruleset added successfully.", Category.Information);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Category.Error);
            }
            finally
            {
                _vm.Update_Busy_Status(false, "");
            }
        }
    }
}
