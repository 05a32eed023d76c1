/*
 * Shows one tab per cached layer, optionally limited to a given set of layer ids, and raises
 * LoadTabRequest when a tab is selected so the host can fill that tab's content on demand. Each
 * tab carries a DADTabbedLayers_TagObject as both Tag and DataContext, holding the layer id, its
 * description and a loaded flag the host uses to build a tab only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Newtonsoft.Json;
using Telbevex.Base.External;

namespace Telbevex.Desktop.WorldUiInterop;

public partial class DADTabbedLayers : TabControl
{
    private bool _initialised = false;
    public event EventHandler? LoadTabRequest;

    public List<int>? _restrictToLayers { get; set; }

    public List<XObj>? _layers { get; private set; }

	public DADTabbedLayers()
	{
        this.InitializeComponent();
        this.SelectionChanged += OnSelectionChanged;
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes before the first Init are ignored.
        if (!_initialised)
            return;

        if (this.SelectedItem == null || !(this.SelectedItem is TabItem))
            return;

        TabItem selected = (TabItem)this.SelectedItem;
        if(selected.Tag == null)
            return;

        // The sender is the selected TabItem, not this control; handlers read the layer id from
        // its Tag.
        LoadTabRequest?.Invoke(selected, EventArgs.Empty);
        return;
    }

    public void Init(List<int>? restrictToLayers)
    {
        _restrictToLayers = restrictToLayers;

        _layers = App.CurrentScopeContainer.CachedLayers;
        Items.Clear();

        foreach (XObj xo in _layers)
        {
            // A null restriction list shows every cached layer.
            if (_restrictToLayers == null || _restrictToLayers.Contains(xo.id))
            {
                var ti = new DADTabbedLayers_Tab()
                {
                    Tag = new DADTabbedLayers_TagObject() { Description = xo.D, id = xo.id },
                };
                ti.DataContext = ti.Tag;
                Items.Add(ti);
            }
        }

        _initialised = true;
        return;
    }
}

public class DADTabbedLayers_Tab : TabItem
{
    public DADTabbedLayers_Tab() { }
}

public class DADTabbedLayers_TagObject
{
    public string Description { get; set; }
    public int id { get; set; }
    public bool isLoaded = false;
}
