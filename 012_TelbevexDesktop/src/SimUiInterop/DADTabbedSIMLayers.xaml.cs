/*
 * Shows one tab per cached layer of the current scope, optionally limited to a list of layer ids,
 * and asks its host to load a tab when it is selected. Init rebuilds the tabs and only then sets
 * the flag that lets selection changes raise LoadTabRequest. Each tab's tag holds the layer's
 * description and id and also serves as its DataContext; isLoaded is not set in this code.
 */
using Telbevex.Base.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Telbevex.Desktop.SimUiInterop
{
  public partial class DADTabbedSIMLayers : TabControl
  {
    #region ctors

    public List<int> _restrictToLayers { get; set; }
    public List<Telbevex.Base.External.XObj> _layers { get; private set; }

    public event EventHandler LoadTabRequest;
    private bool _initialised = false;

    public DADTabbedSIMLayers()
    {
      InitializeComponent();

      this.SelectionChanged += OnSelectionChanged;
    }

    #endregion

    #region events

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Ignores selection changes before Init finishes, including those raised while Items is
      // being filled.
      if (!_initialised) return;

      if (this.SelectedItem == null) return;
      if (this.SelectedItem is TabItem == false) return;

      TabItem ti = (TabItem)this.SelectedItem;
      if (ti.Tag == null) return;

      // The sender is the selected TabItem, not this control, so handlers read the layer id from
      // its Tag.
      LoadTabRequest.Invoke(ti, EventArgs.Empty);
    }

    #endregion

    #region init methods

    public void Init(List<int> restrictToLayers)
    {
      _restrictToLayers = restrictToLayers;
      _layers = App.CurrentScopeContainer.CachedLayers;

      Items.Clear();

      foreach (var l in _layers)
      {
        // A null list shows every layer and an empty list shows none; e.g. layers 1, 2, 3 with
        // restriction [2] give one tab, for layer 2.
        if (_restrictToLayers == null || _restrictToLayers.Contains(l.id))
        {
          DADTabbedSIMLayers_Tab nt = new DADTabbedSIMLayers_Tab();
          nt.Tag = new DADTabbedSIMLayers_TagObject() { Description = l.D, id = l.id };
          // Lets the tab's bindings read Description and id.
          nt.DataContext = nt.Tag;
          this.Items.Add(nt);
        }
      }

      _initialised = true;
    }

    #endregion
  }
  public class DADTabbedSIMLayers_Tab : TabItem
  {

  }

  public class DADTabbedSIMLayers_TagObject
  {
    public string Description { get; set; }

    public int id { get; set; }

    public bool isLoaded;
  }
}
