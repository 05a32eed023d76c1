/*
 * A date dialog with three outcomes, read through SelectedDate and DialogResult. OK returns the
 * picker's date, which may itself be null. None returns null with a true result, and Cancel
 * returns null with a false result. A caller must therefore check DialogResult to tell clearing
 * the date apart from cancelling.
 */
using System;
using System.Windows;

namespace Telbevex.Desktop.Spreadsheet.Editors.Popups
{
    public partial class SelectDateWindow : CustomChromeLibrary.CustomChromeWindow
    {
        public DateTime? SelectedDate { get; private set; }

        public SelectDateWindow()
        {
            InitializeComponent();

            btnCancel.Click += BtnCancel_Click;
            btnOk.Click += BtnOk_Click;
            btnNone.Click += BtnNone_Click;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            SelectedDate = datePicker.SelectedDate;
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedDate = null;
            DialogResult = false;
        }

        private void BtnNone_Click(object sender, RoutedEventArgs e)
        {
            SelectedDate = null;
            DialogResult = true;
        }
    }
}
