/*
 * Search panel for dad objects with a kedge fallback. After Init, typing at least three characters
 * enables Search; a search either runs the dad quick search and spreads the hits over
 * DADTabbedLayers tabs, or, when the project has no dad enabled, runs a name search over kedge
 * things shown in one flat list. Both paths store hits in _results, and each tab builds its own
 * list view from _results the first time it is selected. Selection in any result list is copied
 * into SelectedResults, which the host reads on OK and which drives the right-click context menu.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Kedge;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Dad.Tools.Search;
using Telbevex.WpfInterop;
using Newtonsoft.Json;
using System.Net.Http;

namespace Telbevex.Desktop.WorldUiInterop;

/// <summary>
/// This control is being used to search for Items in the dad, or in kedge when the dad is not enabled.
/// </summary>
public partial class SearchForWorldObject : UserControl
{
    private bool _allowMultiple;
    /// <summary>
    /// Positive layer ids from the cache, passed as the tab restriction on each dad search.
    /// </summary>
    private List<int> _visibleLayers;
    private ContextFunctions.Menu _menu;
    /// <summary>
    /// Hits of the latest search; tab loading filters this list by layer.
    /// </summary>
    private List<XObj>? _results;

    public List<XObj>? SelectedResults { get; private set; }

    public event EventHandler CancelClicked;
    public event EventHandler OkClicked;

    public SearchForWorldObject()
    {
        this.InitializeComponent();
        // Registered with handledEventsToo true so the right-click handler runs even when a child
        // list view has already handled the mouse down.
        this.AddHandler(MouseDownEvent, new MouseButtonEventHandler(OnLvw_MouseDown), true);
        this.btnCancel.Click += (o, e) => this.CancelClicked?.Invoke(o, e);
        this.btnOk.Click += (o, e) => this.OkClicked?.Invoke(o, e);
        this.btnSearch.Click += OnBtnSearch_Click;
        this.tabbedSimLayers.LoadTabRequest += OnTabbedSimLayers_LoadTabRequest;
        this.txtSearch.PreviewKeyUp += OnTxtSearch_PreviewKeyUp;
    }

    public void Init(bool allowMultiple, bool canCancel)
    {
        _allowMultiple = allowMultiple;
        if (!canCancel)
            this.btnCancel.Visibility = Visibility.Collapsed;

        // Stays disabled until the text has at least three characters; see the key-up handler.
        btnSearch.IsEnabled = false;

        // The tab strip is keyed to the dad layer cache.
        List<XObj> layers = App.CurrentScopeContainer.CachedLayers;
        if (layers != null)
        {
            _visibleLayers = new List<int>();
            foreach (XObj xo in layers)
            {
                if (xo.id > 0)
                    _visibleLayers.Add(xo.id);
            }
        }
    }

    private async void OnBtnSearch_Click(object sender, RoutedEventArgs e)
    {
        // A fresh menu and an empty selection per search, so an old selection cannot open a menu
        // for the new results.
        _menu = new ContextFunctions.Menu();
        SelectedResults = null;

        // The quick search needs the dad backend; without it, search the kedge things instead.
        if (GeneralContext.proj?.IsDadEnabled() != true)
        {
            await SearchKedgeThingsAsync();
            return;
        }

        lvwFlat.Visibility = Visibility.Collapsed;
        var quick = await GeneralContext.Tools.Execute(
            new QuickSearchTool(),
            new QuickSearchInput(txtSearch.Text, 100));
        if (!quick.Success)
        {
            // The message falls back from UserMessage to Callinfo to a fixed text.
            MessageBox.Show(quick.UserMessage ?? quick.Callinfo?.ToString() ?? "dad quick-search failed.");
            return;
        }

        _results = quick.Value ?? new List<XObj>();

        if (_results == null || _results.Count == 0)
        {
            lblNoResults.Visibility = Visibility.Visible;
            tabbedSimLayers.Visibility = Visibility.Collapsed;
        }
        else
        {
            this.lblNoResults.Visibility = Visibility.Collapsed;
            this.tabbedSimLayers.Visibility = Visibility.Visible;
            // Init rebuilds the tabs with fresh tag objects, so every tab of a new search starts
            // unloaded.
            this.tabbedSimLayers.Init(_visibleLayers);

            // Select every tab once so each one loads its results
            for (int x = 0; x < tabbedSimLayers.Items.Count; x++)
            {
                // Each SelectedIndex change raises LoadTabRequest, which loads the tab and
                // collapses it when its layer has no hits; the next loop depends on that.
                tabbedSimLayers.SelectedIndex = x;
            }

            // Switch to the 1st tab that has items
            for (int x = 0; x < tabbedSimLayers.Items.Count; x++)
            {
                // Example: if layers A, B and C have 0, 3 and 5 hits, tab A is collapsed and tab
                // B, index 1, ends up selected.
                TabItem ti = (TabItem)tabbedSimLayers.Items[x];
                if (ti.Visibility == Visibility.Visible)
                {
                    tabbedSimLayers.SelectedIndex = x;
                    break;
                }
            }
        }

        return;
    }

    /// <summary>
    /// Kedge-mode name search: queries each first-class thing type and keeps
    /// the objects whose name contains the search text.
    /// </summary>
    private async Task SearchKedgeThingsAsync()
    {
        KedgeSchema schema = App.CurrentScopeContainer?.CurrentKedgeSchema ?? KedgeSchema.Empty;
        // Thing type 2 is always queried.
        var types = new List<int> { 2 };
        // Besides type 2, the distinct positive A codes of the schema's first-class things are
        // queried.
        types.AddRange(schema.Things
            .Where(t => t.IsFirstClass)
            .Select(t => t.A)
            .Distinct()
            .Where(a => a > 0));

        var all = new List<Obj>();
        foreach (var type in types)
        {
            var res = await GeneralContext.Tools.Execute(
                new QueryObjsTool(),
                new QueryObjsInput(type));
            // If any query fails, the search stops with a message and _results keeps its previous
            // value.
            if (!res.Success)
            {
                MessageBox.Show(res.UserMessage ?? "Kedge thing query failed.");
                return;
            }

            all.AddRange(res.Value ?? new List<Obj>());
        }

        // Example: text "pump" keeps "Water Pump" and "PUMP-2", ordered case-insensitively, at
        // most 100; only id, B, C, D and E are copied into each XObj.
        _results = all
            .Where(o => o.D?.Contains(txtSearch.Text, StringComparison.OrdinalIgnoreCase) == true)
            .OrderBy(o => o.D, StringComparer.OrdinalIgnoreCase)
            .Take(100)
            .Select(o => new XObj { id = o.id, B = o.B, C = o.C, D = o.D, E = o.E })
            .ToList();

        // One flat list, no layer tabs.
        this.tabbedSimLayers.Visibility = Visibility.Collapsed;

        if (_results.Count == 0)
        {
            this.lblNoResults.Visibility = Visibility.Visible;
            this.lvwFlat.Visibility = Visibility.Collapsed;
            return;
        }

        this.lblNoResults.Visibility = Visibility.Collapsed;
        CachedImages ci = new CachedImages();
        List<SearchResultsItem_VM> items = _results.Select(xo => new SearchResultsItem_VM(xo, ci)).ToList();
        this.lvwFlat.Init(items, _allowMultiple);
        // lvwFlat is reused across searches, so the handler is removed before it is added to keep
        // it attached once.
        this.lvwFlat.lvw.SelectionChanged -= OnLvw_SelectionChanged;
        this.lvwFlat.lvw.SelectionChanged += OnLvw_SelectionChanged;
        this.lvwFlat.Visibility = Visibility.Visible;
    }

    private void OnTabbedSimLayers_LoadTabRequest(object sender, EventArgs e)
    {
        TabItem ti = (TabItem)sender;

        DADTabbedLayers_TagObject to = (DADTabbedLayers_TagObject)ti.Tag;
        int layerId = to.id;

        // Have we already loaded this tab?
        if (to.isLoaded == true)
            return;

        // Set before building, so later selections of the same tab, including an empty one, return
        // early.
        to.isLoaded = true;

        // One image cache is shared by all items of this tab.
        CachedImages ci = new CachedImages();

        List<SearchResultsItem_VM> items = new List<SearchResultsItem_VM>();
        foreach (XObj xo in _results)
        {
            // A hit belongs to the tab whose layer id equals its E value.
            if (xo.E != layerId)
                continue;

            items.Add(new SearchResultsItem_VM(xo, ci));
        }

        if (items.Count == 0)
        {
            // A layer with no hits hides its tab, and the search handler then skips it when
            // picking the tab to show.
            ti.Visibility = Visibility.Collapsed;
            return;
        }

        SearchResultsListView srlv = new SearchResultsListView();
        srlv.Init(items, _allowMultiple);
        srlv.lvw.SelectionChanged += OnLvw_SelectionChanged;
        ti.Content = srlv;
        return;
    }

    private async void OnLvw_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.RightButton != MouseButtonState.Pressed)
            return;

        // The menu only serves exactly one selected object; before any search SelectedResults is
        // null, so _menu is not used before it is created.
        if (this.SelectedResults == null || this.SelectedResults.Count != 1)
            return;

        // The menu opens only when PrepForPopupAsync returns true.
        if (await _menu.PrepForPopupAsync(this.SelectedResults.ToList()))
            _menu.IsOpen = true;

        return;
    }

    private void OnLvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // The list is rebuilt from the sender's current selection on every change.
            this.SelectedResults = new List<XObj>();

            if (((ListView)sender).SelectedItems == null)
                return;

            foreach (SearchResultsItem_VM sr in ((ListView)sender).SelectedItems)
            {
                this.SelectedResults.Add(sr._xo);
            }
        }
        catch (Exception)
        {
            // Any failure leaves no selection, so OK would hand back null.
            this.SelectedResults = null;
        }

        return;
    }

    private void OnTxtSearch_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        btnSearch.IsEnabled = false;
        // Example: "ab" keeps Search disabled, "abc" enables it.
        if(txtSearch.Text != null && txtSearch.Text.Length >= 3)
        {
            btnSearch.IsEnabled = true;
        }

        if (btnSearch.IsEnabled && e.Key == Key.Enter)
        {
            // Enter runs the same search as the button; the handler does not use its arguments, so
            // nulls are passed.
            this.OnBtnSearch_Click(null, null);
        }
    }
}
