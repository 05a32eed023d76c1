/*
 * Dialog window with a BaseCategoriseListItems_VM as its DataContext: OK awaits the save and then
 * closes with DialogResult true, while Cancel closes with false without saving.
 */
using System.Windows;

namespace Telbevex.WpfInterop.List
{
    /// <summary>
    /// Interaction logic for CategoriseWindow.xaml
    /// </summary>
    public partial class CategoriseWindow : CustomChromeLibrary.CustomChromeWindow
    {
        public CategoriseWindow()
        {
            InitializeComponent();
            btnCancel.Click += BtnCancel_Click;
            btnOk.Click += BtnOk_Click;
        }

        private async void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // DataContext must be a BaseCategoriseListItems_VM, and the window stays open until
            // saving finishes.
            await ((BaseCategoriseListItems_VM)DataContext).SaveChanges();
            DialogResult = true;
            this.Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
