/*
 * List control that shows search result rows. Init binds the given rows as the list's items and
 * picks single or extended selection. Refresh does no reloading itself: it only raises
 * RefreshRequested so that whoever owns the data can rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

using Telbevex.Base.External;

namespace Telbevex.Desktop.WorldUiInterop
{
    /// <summary>
    /// Interaction logic for SearchResultsListView.xaml
    /// </summary>
    public partial class SearchResultsListView : UserControl
    {
        public event EventHandler RefreshRequested;

        public List<XObj> _selecteds;
        public SearchResultsListView()
        {
            InitializeComponent();
        }

        public void Init(List<SearchResultsItem_VM> results, bool _allowMultiSelect)
        {
            lvw.ItemsSource = results;
            // Any false value gives single selection, so the list never allows more than one row
            // unless multi-select is asked for.
            if (_allowMultiSelect == true)
            {
                lvw.SelectionMode = SelectionMode.Extended;
            }
            else
            {
                lvw.SelectionMode = SelectionMode.Single;
            }
            
        }

        public void Refresh()
        {
            // With no subscriber nothing happens. The event args passed are null, not
            // EventArgs.Empty.
            RefreshRequested?.Invoke(this, null);
        }
    }

}
