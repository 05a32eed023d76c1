/*
 * Shows a reorderable list whose DataContext must be a BaseResequence_VM. Init adds one
 * ResequenceItemControl per child object to arrangePanel. The Asc and Desc buttons reorder the
 * items by description. OK awaits the view model's database update, then sets the dialog result to
 * true and raises ReadyToClose. Cancel sets the result to false and raises ReadyToClose without
 * saving.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telbevex.WpfInterop.ResequenceItems;

/// <summary>
/// Interaction logic for ResequenceItemsControl.xaml
/// </summary>
public partial class ResequenceItemsControl : UserControl
{
    /// <summary>
    /// The cast throws if DataContext is of another type.
    /// </summary>
    private BaseResequence_VM resequenceInterface => (BaseResequence_VM)DataContext;

    public event EventHandler? ReadyToClose;

    /// <summary>
    /// Call Init only after DataContext and its ChildObjs are assigned. Calling it twice adds a
    /// second set of item controls.
    /// </summary>
    public void Init()
    {
        foreach (object item in resequenceInterface!.ChildObjs_get()!)
        {
            arrangePanel.Children.Add( new ResequenceItemControl() { DataContext = resequenceInterface?.GetItemFromObj(item) });
        }
    }

    public ResequenceItemsControl()
    {
        InitializeComponent();

        btnCancel.Click += OnBtnCancel_Click;
        btnOk.Click += OnBtnOk_Click;
        btnAsc.Click += OnBtnAsc_Click;
        btnDesc.Click += OnBtnDesc_Click;
    }

    private void Sort(bool desc)
    {
        System.Collections.Generic.List<ResequenceItemControl> res = new();

        // its needed to convert UserControls to an IEnumerable to be able to sort
        foreach (ResequenceItemControl child in arrangePanel.Children)
        {
            res.Add(child);
        }

        int num = 0;

        if (desc)
        {
            // Sorting uses the default string comparer on desc, and a null desc counts as
            // smallest. Children are not moved in the collection; each gets an ArrangePanel order
            // of 0, 1, 2 and so on in sorted order.
            foreach (ResequenceItemControl resequenceItemControl1 in res.OrderByDescending(x => ((ResequenceItem)x.DataContext).desc).ToList())
            {
                ArrangePanel.SetOrder(resequenceItemControl1, num);
                num++;
            }
        }
        else
        {
            foreach (ResequenceItemControl resequenceItemControl2 in res.OrderBy(x => ((ResequenceItem)x.DataContext).desc).ToList())
            {
                ArrangePanel.SetOrder(resequenceItemControl2, num);
                num++;
            }
        }
    }

    private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
    {
        resequenceInterface.DialogResult_set(false);
        // Listeners receive null event args.
        ReadyToClose?.Invoke(this, null!);
    }

    private async void OnBtnOk_Click(object sender, RoutedEventArgs e)
    {
        bool success = false;
        try
        {
            // Disabling the control during the await stops a second OK or Cancel click while the
            // update runs.
            IsEnabled = false;
            await resequenceInterface!.UpdateDatabase(arrangePanel);
            success = true;
        }
        finally
        {
            if (success)
            {
                resequenceInterface.DialogResult_set(true);
                ReadyToClose?.Invoke(this, null!);
            }
            else
            {
                // When UpdateDatabase throws, the control is enabled again and stays open, and the
                // exception continues out of the handler.
                IsEnabled = true;
            }              
        }
    }

    private void OnBtnDesc_Click(object sender, RoutedEventArgs e)
    {
        Sort(true); 
    }

    private void OnBtnAsc_Click(object sender, RoutedEventArgs e)
    {
        Sort(false);
    }

}
