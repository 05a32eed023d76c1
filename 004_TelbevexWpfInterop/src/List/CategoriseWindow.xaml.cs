/*
 * Dialog whose OK button awaits SaveChanges on its BaseCategoriseListItems_VM data context, then
 * closes with DialogResult true. Cancel closes with false and does not save.
 */
using System.Windows;

namespace Telbevex.WpfInterop.List;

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
        await ((BaseCategoriseListItems_VM)DataContext).SaveChanges();
        DialogResult = true;
        Close();
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
