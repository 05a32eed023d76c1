/*
 * Runs a name search, splits the results into one tab per layer and tracks which results the user
 * selects. Init must be called first to set the selection mode and collect the layer ids. A search
 * queries up to 100 matches, rebuilds the tabs from those ids, then selects every tab in turn. The
 * load handler fills a tab with the results whose E equals the tab's id, or collapses it when none
 * match. Selecting list rows rebuilds SelectedResults. A host reads SelectedResults on Ok, and a
 * right-click uses it to show a context menu for a single selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.Base.External;
using Telbevex.TrafficRouter.DesktopDAD;

namespace Telbevex.Desktop.SimUiInterop
{
    /// <summary>
    /// Interaction logic for SearchForSimObject.xaml
    /// </summary>
    public partial class SearchForSimObject : System.Windows.Controls.UserControl
    {
        #region Variables & Setup

        /// <summary>
        /// Event for Cancel button
        /// </summary>
        public event EventHandler CancelClicked;

        /// <summary>
        /// Event for Ok button
        /// </summary>
        public event EventHandler OkClicked;
        #endregion

        #region Constructor

        /// <summary>
        /// Passing true for handledEventsToo means the right-click still arrives here even when the
        /// inner ListView has already marked MouseDown handled.
        /// </summary>
        public SearchForSimObject()
        {
            InitializeComponent();

            this.AddHandler(MouseDownEvent, new MouseButtonEventHandler(OnLvw_MouseDown), true);
            // Cancel and Ok only forward the click to subscribers; with no subscriber the click is
            // ignored.
            this.btnCancel.Click += new RoutedEventHandler((o, e) => { if (CancelClicked != null) { this.CancelClicked(o, e); }; });
            this.btnOk.Click += new RoutedEventHandler((o, e) => { if (OkClicked != null) { this.OkClicked(o, e); }; });
            this.btnSearch.Click += OnBtnSearch_Click;
            this.tabbedSimLayers.LoadTabRequest += OnTabbedSimLayers_LoadTabRequest;
            this.txtSearch.PreviewKeyUp += OnTxtSearch_PreviewKeyUp;
        }

        #endregion //Constructor

        #region Public Methods

        /// <summary>
        /// Passed on to every result list as its selection mode. _visibleLayers stays null when
        /// CachedLayers is null, and the search then hands null to the tab control.
        /// </summary>
        private bool _allowMultiple;
        private List<int> _visibleLayers;
        public List<XObj> SelectedResults { get; private set; }

        public void Init(bool allowMultiple, bool canCancel)
        {
            _allowMultiple = allowMultiple;

            if (!canCancel)
                btnCancel.Visibility = Visibility.Collapsed;

            // Search stays disabled until the key handler sees at least three characters.
            btnSearch.IsEnabled = false;

            // Maintain a list of visible layers
            List<XObj> layers = App.CurrentScopeContainer.CachedLayers;
            if (layers != null)
            {
                _visibleLayers = new List<int>();
                foreach (var layer in layers)
                {
                    // Only positive layer ids are kept; ids of 0 or below get no tab.
                    if (layer.id > 0)
                        _visibleLayers.Add(layer.id);
                }
            }
        }
        #endregion //Public Methods

        #region Handlers

        /// <summary>
        /// Recreated for each search. MouseDown uses it only once a selection exists, and a
        /// selection can only come after a search.
        /// </summary>
        private ContextFunctions.Menu _menu;
        private List<XObj> _results;
        /// <summary>
        /// Each search replaces both the context menu and the result set, so tabs loaded later
        /// filter against the jalnovik results.
        /// </summary>
        private async void OnBtnSearch_Click(object sender, RoutedEventArgs e)
        {
            _menu = new ContextFunctions.Menu();
            // Cleared so that Ok cannot return the selection from a previous search.
            SelectedResults = null;
            _results = await Telbevex.TrafficRouter.DesktopDAD.SingleObjectCalls.SimpleNameQuickSearch(GeneralContext.pipeDAD, txtSearch.Text, 100);

            if (_results == null || _results.Count == 0)
            {
                this.lblNoResults.Visibility = Visibility.Visible;
                this.tabbedSimLayers.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.lblNoResults.Visibility = Visibility.Collapsed;
                this.tabbedSimLayers.Visibility = Visibility.Visible;
                // Rebuilds the tabs from the layer ids. Each tab is filled later by its load
                // request, which reads _results.
                this.tabbedSimLayers.Init(_visibleLayers);

                // Loop through all tabs to show the first one that contains the user's search results.
                for (int i = 0; i < tabbedSimLayers.Items.Count; i++)
                {
                    // Selecting each tab in turn lets every tab go through its load request, which
                    // collapses tabs with no matching results.
                    tabbedSimLayers.SelectedIndex = i;
                }

                // Remove the last selection of the visibility to bring the view back to the first layer that has the users search results.
                for (int i = 0; i < tabbedSimLayers.Items.Count; i++)
                {
                    // Relies on the collapsing done by the loop above: the first tab still visible
                    // is the first layer that has results.
                    if (((TabItem)tabbedSimLayers.Items[i]).Visibility == Visibility.Visible)
                    {
                        tabbedSimLayers.SelectedIndex = i;
                        break;
                    }
                }
            }   
        }

        /// <summary>
        /// The sender is the TabItem, and its Tag holds the layer id. For example, results with E
        /// values 4, 4 and 7 give the tab with id 4 two rows and the tab with id 7 one row, and
        /// collapse every other tab.
        /// </summary>
        private void OnTabbedSimLayers_LoadTabRequest(object sender, EventArgs e)
        {
            TabItem tabItem = (TabItem)sender;
            DADTabbedSIMLayers_TagObject tag = (DADTabbedSIMLayers_TagObject)tabItem.Tag;
            int searchID = tag.id;

            // If the tab is already loaded then it does not need to reload.
            if (tag.isLoaded)
            {
                return;
            }

            // Marked loaded before filling, so reselecting the tab later (as the second loop in
            // the search does) does not rebuild it.
            tag.isLoaded = true;
            CachedImages cachedImages = new CachedImages();

            // Add all appropriate results to the search results view item.
            List<SearchResultsItem_VM> searchResults = new List<SearchResultsItem_VM>();
            foreach (var result in _results)
            {
                if (result.E == searchID)
                {
                    searchResults.Add(new SearchResultsItem_VM(result, cachedImages));
                }
            }

            // If the results contain nothing, return and move on.
            if (searchResults.Count == 0)
            {
                tabItem.Visibility = Visibility.Collapsed;
                return;
            }

            // Set up results window and push the results to the tabbedSimLayers content.
            SearchResultsListView srLvw = new SearchResultsListView();
            srLvw.Init(searchResults, _allowMultiple);
            // Every tab's list feeds the same handler, so the last list whose selection changed
            // decides SelectedResults.
            srLvw.lvw.SelectionChanged += OnLvw_SelectionChanged;
            tabItem.Content = srLvw;
        }

        /// <summary>
        /// Acts only on a right button press with exactly one result selected. The menu is prepared
        /// with a copy of the list and opens only if preparation returns true.
        /// </summary>
        private async void OnLvw_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton != MouseButtonState.Pressed)
                return;

            if (SelectedResults == null || SelectedResults.Count != 1)
                return;

            if (await _menu.PrepForPopupAsync(SelectedResults.ToList()))
                _menu.IsOpen = true;
        }

        private void OnLvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Rebuilt from the sending list alone, so a selection in another tab replaces the
                // previous one rather than merging with it.
                SelectedResults = new List<XObj>();

                if (((ListView)sender).SelectedItems == null)
                {
                    return;
                }

                foreach (SearchResultsItem_VM item in ((ListView)sender).SelectedItems)
                {
                    SelectedResults.Add(item._xo);
                }
            }
            catch (Exception)
            {
                // Any failure leaves SelectedResults null, and that null is what a host reads on
                // Ok.
                SelectedResults = null;
            }
        }

        private void OnTxtSearch_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Re-evaluated on every key release, so deleting characters below three disables the
            // button again.
            btnSearch.IsEnabled = false;

            if (txtSearch.Text != null && txtSearch.Text.Length >= 3)
            {
                btnSearch.IsEnabled = true;
            }

            if (btnSearch.IsEnabled && e.Key == Key.Enter)
            {
                // Enter runs the search directly; the handler ignores its null sender and
                // arguments.
                OnBtnSearch_Click(null, null);
            }
        }
        #endregion //Handlers
    }
}
