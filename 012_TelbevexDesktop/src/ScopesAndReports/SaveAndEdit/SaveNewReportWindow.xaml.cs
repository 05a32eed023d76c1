using Telbevex.Base.Objects.PivotTree;
using System;
using System.Windows;

namespace Telbevex.Desktop.ScopesAndReports.SaveAndEdit;

public partial class SaveNewReportWindow : CustomChromeLibrary.CustomChromeWindow
{
    public SaveNewReportWindow()
    {
        InitializeComponent();
    }

    public void Init(Window owner)
    {
        this.Owner = owner;

        txtName.SelectAll();
        txtName.Focus();
    }


    private void btnCancel_Click(object sender, RoutedEventArgs e) => Close();

    private async void btnSave_Click(object sender, RoutedEventArgs e)
    {
        SaveAndEdit_VM vm_context = (SaveAndEdit_VM)this.DataContext;

        // The save is a network call: a second click while it is out would start a second save.
        // Disabled for the duration, re-enabled either way.
        btnSave.IsEnabled = false;

        bool saved;
        try
        {
            saved = await vm_context.DoTheSave();
        }
        finally
        {
            btnSave.IsEnabled = true;
        }

        // On failure the dialog stays open with the name selected, so the user can correct it
        // straight away.
        if (!saved)
        {
            txtName.SelectAll();
            txtName.Focus();
            return;
        }

        // Setting DialogResult tells a ShowDialog caller the save succeeded.
        DialogResult = true;
        Close();
    }

}
