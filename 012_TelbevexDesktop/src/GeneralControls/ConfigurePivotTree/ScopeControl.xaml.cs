/*
 * Shows one scope of a pivot tree level as a list of parameter rows for XAML binding. Init stores
 * the tree, level and scope and creates a fresh ParamItems collection. Init_Load then picks a
 * lookup from the level's category and whether Kedge operations are supported, and turns each
 * bound parameter id into a display row with an optional prefix. A failed layer or view lookup
 * sets _errorOnInit and leaves the rows empty. The remove button only raises RemoveThisColumn, and
 * the column's owner does the removal.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.External;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree
{
  public partial class ScopeControl : UserControl
  {
    private Visibility _editCommands;
    // _pt = the containing tree, _level = the level whose scope this column shows.
    private PivotTree? _pt;
    private PivotTreeLevel? _level;
    public PivotTreeLevelScope? _scope;
    private XObj? _layer;
    private XObj? _view;
    /// <summary>
    /// Set when the layer or view lookup in Init_Load fails, and readable after Init to tell that
    /// the column could not load.
    /// </summary>
    public bool _errorOnInit;

    public ObservableCollection<ScopeParam_VM> ParamItems { get; set; }

    public ScopeControl()
    {
      InitializeComponent();
      btnRemoveScope.Click += OnBtnRemoveScope_Click;
    }

    public async Task Init(Visibility editCommands, PivotTree pt, PivotTreeLevel level, PivotTreeLevelScope scope)
    {
      _editCommands = editCommands;
      _pt = pt;
      _level = level;
      _scope = scope;
      // Recreated on every Init, so a repeated Init starts from an empty list instead of appending
      // to earlier rows.
      ParamItems = new();
      await Init_Load();
    }

    private async System.Threading.Tasks.Task Init_Load()
    {
      // The guarded Kedge cases must stay above the plain World cases. C# tests case labels in
      // order, so in Kedge mode the guarded label wins and the plain one handles only the other
      // mode.
      switch (_level.B)
      {
        case PivotTreeLevel.Category.AE_AttributeValue:
          var objs = _scope.Params != null && _scope.Params.Count > 0
            ? await Tools.AE.GetObjsAsync(_scope.Params)
            : new List<Obj>();
          // An empty or missing parameter list still yields one "(none)" row, so the column is
          // never blank.
          if (objs.Count == 0) ParamItems.Add(new ScopeParam_VM("", "(none)"));
          else foreach (var obj in objs) ParamItems.Add(new ScopeParam_VM("", obj.D));
          break;

        case PivotTreeLevel.Category.World_AttributeValue when GeneralContext.SupportsKedgeOperations:
          await InitKedgeScopeDisplay();
          break;

        case PivotTreeLevel.Category.World_ViewHierarchy when GeneralContext.SupportsKedgeOperations:
          await InitKedgeFolderScopeDisplay();
          break;

        case PivotTreeLevel.Category.World_AttributeValue:
        case PivotTreeLevel.Category.World_ViewHierarchy:
          // Layer and view are fetched only while _layer is unset and only when the scope names a
          // positive layer id. Without a layer the rows get no prefix.
          if (_scope != null && _layer == null && _scope.ScopeLayerId > 0)
          {
            var layerQr = await GeneralContext.Tools.Execute(
              new GetXObjTool(), new GetXObjInput(_scope.ScopeLayerId));
            _layer = layerQr.Success ? layerQr.Value : null;
            if (_layer == null)
            {
              // Returning here leaves ParamItems empty, and the flag is the only sign of the
              // failure.
              _errorOnInit = true;
              return;
            }
            if (_level.B == PivotTreeLevel.Category.World_ViewHierarchy && _scope.Params != null && _scope.Params.Count > 0)
            {
              // A hierarchy scope shows only its first parameter, read as the view.
              var viewQr = await GeneralContext.Tools.Execute(
                new GetXObjTool(), new GetXObjInput(_scope.Params[0]));
              _view = viewQr.Success ? viewQr.Value : null;
              if (_view == null)
              {
                _errorOnInit = true;
                return;
              }
            }
          }

          if (_level.B == PivotTreeLevel.Category.World_AttributeValue)
          {
            List<XObj> xos;
            if (_scope.Params != null && _scope.Params.Count > 0)
            {
              var xosQr = await GeneralContext.Tools.Execute(
                new GetXObjsTool(), new GetXObjsInput(_scope.Params));
              xos = xosQr.Success ? xosQr.Value ?? new List<XObj>() : new List<XObj>();
            }
            else
              xos = new List<XObj>();

            if (xos.Count == 0)
              ParamItems.Add(new ScopeParam_VM("", "(none)"));
            else
              foreach (var xo in xos)
                ParamItems.Add(new ScopeParam_VM(_layer != null ? _layer.D + ": " : "", xo.D));
          }

          if (_level.B == PivotTreeLevel.Category.World_ViewHierarchy)
            ParamItems.Add(new ScopeParam_VM(_layer != null ? _layer.D + ": " : "", _view?.D));
          break;
      }
    }

    // Kedge column display: bound ids are attribute ids of this column's layer.
    private async Task InitKedgeScopeDisplay()
    {
      if (_scope!.Params == null || _scope.Params.Count == 0)
      {
        ParamItems.Add(new ScopeParam_VM("", "(none)"));
        return;
      }
      // Item1 of the catalog holds the rows. The type label comes from the first row of this
      // layer, or else "Layer N", e.g. "Layer 7" for ScopeLayerId 7.
      var layers = (await SelectKedgeAttributes.LoadCatalogAsync()).Item1;
      string typeName = layers.FirstOrDefault(r => r.LayerId == _scope.ScopeLayerId)?.TypeLabel
        ?? $"Layer {_scope.ScopeLayerId}";
      foreach (var idA in _scope.Params)
      {
        var att = layers.FirstOrDefault(r => r.LayerId == _scope.ScopeLayerId && r.AttId == idA);
        // An id with no catalog row for this layer shows as "#id", e.g. "#12".
        ParamItems.Add(new ScopeParam_VM($"Type {typeName}: ", att?.Label ?? $"#{idA}"));
      }
    }

    // Kedge folder column display: bound ids are folder ids, shown by their names.
    private async Task InitKedgeFolderScopeDisplay()
    {
      if (_scope!.Params == null || _scope.Params.Count == 0)
      {
        ParamItems.Add(new ScopeParam_VM("", "(none)"));
        return;
      }
      var names = new Dictionary<int, string>();
      // One query loads the full name set instead of one lookup per id. If the query fails the map
      // stays empty, so every row falls back to "Folder #id", and a null name gets the same
      // fallback.
      var nameQr = await GeneralContext.Tools.Execute(new QueryObjsTool(),
        new QueryObjsInput(1, OrderBy: "d"));
      if (nameQr.Success)
        foreach (Obj o in nameQr.Value!) names[o.id] = o.D ?? $"Folder #{o.id}"; // one query, full set
      foreach (var id in _scope.Params)
        ParamItems.Add(new ScopeParam_VM("Folder", names.TryGetValue(id, out var nm) ? nm : $"Folder #{id}"));
    }

    public event System.EventHandler? RemoveThisColumn;

    /// <summary>
    /// Raised with null event args; the handler decides how to remove the column.
    /// </summary>
    private void OnBtnRemoveScope_Click(object sender, RoutedEventArgs e) => RemoveThisColumn?.Invoke(this, null!);
  }
}
