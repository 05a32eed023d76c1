/*
 * List control for search result rows. Init binds the rows and chooses between Extended and Single
 * selection. Refresh only raises RefreshRequested for subscribers. Owners attach to
 * lvw.SelectionChanged themselves to follow what the user selects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telbevex.Base.External;

namespace Telbevex.Desktop.SimUiInterop
{
    /// <summary>
    /// Interaction logic for SearchResultsListView.xaml
    /// </summary>
    public partial class SearchResultsListView : System.Windows.Controls.UserControl
    {
        public event EventHandler RefreshRequested;
        public List<XObj> _selecteds;

        public SearchResultsListView()
        {
            InitializeComponent();
           
        }

        public void Init(List<SearchResultsItem_VM> results, bool _allowMultiSelect)
        {
            this.lvw.ItemsSource = results;

            if (_allowMultiSelect)
                this.lvw.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
            else
                this.lvw.SelectionMode = System.Windows.Controls.SelectionMode.Single;
        }

        public void Refresh()
        {
            // Raised with null event arguments, and skipped when nobody subscribes.
            this.RefreshRequested?.Invoke(this, null);
        }
    }
}
