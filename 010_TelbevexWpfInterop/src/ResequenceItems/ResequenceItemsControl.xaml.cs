/*
 * Dialog-style control for reordering items. Its DataContext must be a BaseResequence_VM. Init
 * asks that view model for the child objects and wraps each in a ResequenceItemControl inside
 * arrangePanel; calling Init again adds duplicates. The ascending and descending buttons sort by
 * each item's desc value through the panel's order property. OK hands the panel to the view
 * model's UpdateDatabase, then sets the dialog result and raises ReadyToClose. Cancel sets a false
 * result and raises ReadyToClose straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.WpfInterop.ResequenceItems
{
    public partial class ResequenceItemsControl : UserControl
    {
        /// <summary>
        /// Recast on every access; a DataContext of another type makes the cast throw.
        /// </summary>
        private BaseResequence_VM resequenceInterface => (BaseResequence_VM)DataContext;

        public ResequenceItemsControl()
        {
            InitializeComponent();
            btnCancel.Click += OnBtnCancel_Click;
            btnOk.Click += OnBtnOk_Click;
            btnAsc.Click += OnBtnAsc_Click;
            btnDesc.Click += OnBtnDesc_Click;
        }

        public event EventHandler ReadyToClose;

        public void Init()
        {
            var childObjList = resequenceInterface.ChildObjs_get();
            foreach (var childObj in childObjList)
            {
                var item = resequenceInterface?.GetItemFromObj(childObj);
                var resequenceItemControl = new ResequenceItemControl() { DataContext = item };
                arrangePanel.Children.Add(resequenceItemControl);
            }
        }

        private void Sort(bool desc)
        {
            var list = new List<ResequenceItemControl>();
            // Copies the children into a list first; sorting assigns ArrangePanel's order property
            // and leaves the Children collection as it is.
            foreach (ResequenceItemControl item in arrangePanel.Children)
            {
                list.Add(item);
            }
            int i = 0;
            if (desc)
            {
                // OrderBy and OrderByDescending are stable, so items with equal desc keep their
                // current relative order.
                foreach (ResequenceItemControl item in list.OrderByDescending(x => ((ResequenceItem)x.DataContext).desc).ToList())
                {                    
                    ArrangePanel.SetOrder(item, i);
                    i++;
                }
            }
            else
            {
                foreach (ResequenceItemControl item in list.OrderBy(x => ((ResequenceItem)x.DataContext).desc).ToList())
                {
                    ArrangePanel.SetOrder(item, i);
                    i++;
                }
            }
        }

        private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            resequenceInterface.DialogResult_set(false);
            ReadyToClose?.Invoke(this, null);
        }

        private async void OnBtnOk_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;

            try
            {
                // Disabled during the save so a second click cannot start another update.
                IsEnabled = false;
                await resequenceInterface?.UpdateDatabase(arrangePanel);
                success = true;
            }
            finally
            {
                // If UpdateDatabase throws, the control is re-enabled for a retry and the
                // exception still escapes the handler.
                if (success)
                {
                    resequenceInterface.DialogResult_set(true);
                    ReadyToClose?.Invoke(this, null);
                }
                else
                {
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
}
