/*
 * Dialog wrapper around the SearchForWorldObject control: Init sets the title and forwards the
 * options, Cancel closes with DialogResult false, and OK copies the control's SelectedResults into
 * Results before closing with true.
 */
using Telbevex.Base.External;
using CustomChromeLibrary;
using System.Collections.Generic;
using System.Windows;

namespace Telbevex.Desktop.WorldUiInterop;

public partial class SearchForWorldObjectWindow : CustomChromeWindow
{
    public List<XObj>? Results { get; private set; }

    public SearchForWorldObjectWindow()
    {
        this.InitializeComponent();
        this.search.btnCancel.Click += OnBtnCancel_Click;
        this.search.btnOk.Click += OnBtnOk_Click;
    }

    public void Init(bool allowMultiple, bool canCancel)
    {
        this.Title = "Search for dad Object(s)...";
        this.search.Init(allowMultiple, canCancel);
    }

    private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
    }

    private void OnBtnOk_Click(object sender, RoutedEventArgs e)
    {
        // Can be null when nothing was selected or the selection could not be read.
        this.Results = this.search.SelectedResults;
        this.DialogResult = true;
    }
}
