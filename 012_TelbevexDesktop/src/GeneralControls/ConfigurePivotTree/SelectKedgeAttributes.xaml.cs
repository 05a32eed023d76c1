using Telbevex.Base.Kedge;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.WpfInterop.Icons;
using CustomChromeLibrary;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.PivotData;


namespace Telbevex.Desktop.GeneralControls.ConfigurePivotTree;

/// <summary>
/// Kedge search-and-pick dialog. Draws the attribute catalog from the WORLD database
/// and resolves identity/icons from the CURRENT scope via <see cref="App.CurrentScopeContainer"/>.
/// </summary>
public partial class SelectKedgeAttributes : CustomChromeWindow
{
   private const int AttributeDefinitionObjTypeId = 3; // World-DB catalog

    /// <summary>Category-ComboBox entry that disables the category filter.</summary>
    private const string AllCategories = "All";

    /// <summary>Final selection — one record per chosen definition. Empty when cancelled.</summary>
    public IReadOnlyList<AttDefRow> Selected { get; private set; } = System.Array.Empty<AttDefRow>();

   /// <summary>One row of the World-DB attribute definition catalog — B.C identity + type, for the Kedge identity (<see cref="LayerIdForCatalogRow"/>).</summary>
    public sealed record AttDefRow(
        int LayerId,
        int OwningB,
        int OwningC,
        int AttId,
        string TypeLabel,             // "B.C" type identity
        string Label);

    /// <summary>World-DB identity → Kedge attribute layer id.</summary>
    public static int LayerIdForCatalogRow(int rowB, int rowC) => KedgeLayerId.ForCatalogRow(rowB, rowC);

    private readonly ObservableCollection<WorldAttRow_VM> _allRows = new();
    private readonly ObservableCollection<WorldAttRow_VM> _filteredRows = new();
    private string _selectedCategory = AllCategories;

    public SelectKedgeAttributes()
    {
        InitializeComponent();
       lvw.ItemsSource = _filteredRows;

        btnOk.Click     += OnOk_Click;
       btnCancel.Click += (_, _) => { DialogResult = false; Close(); };
       txtFilter.TextChanged += OnFilter_Changed;
    }

    public async void Init()
    {
      // Both lists are cleared first so a repeated Init call never duplicates rows.
      _allRows.Clear();
      _filteredRows.Clear();

       // Checked before the await so a missing connection yields a specific message and the lists
       // stay empty.
       if (GeneralContext.pipeWorld == null)
       {
         txtStatus.Text = "World database connection unavailable. Re-open the project.";
         return;
      }

       try
      {
         var (rows, error) = await LoadCatalogAsync();

         // Tool failures come back as an error string rather than an exception; both paths end up
         // in txtStatus.
         if (error != null)
         {
            txtStatus.Text = "Load failed: " + error;
            return;
         }

         // Resolve identity + icon through the current scope container
         var scopeSchema      = App.CurrentScopeContainer?.CurrentKedgeSchema ?? KedgeSchema.Empty;
         // Without a scope container the schema is empty, so every row takes the fallback identity
         // and Text icon from Enrich.
         var scopeCachedImgs  = App.CurrentScopeContainer?.CachedImages ?? new Telbevex.WpfInterop.CachedImages();

         // Sort the ObservableCollection itself so user clicks on the category / filter boxes re-use the sorted order.
         foreach (var item in rows
            .Select(r => Enrich(r, scopeSchema, scopeCachedImgs))
            .OrderBy(r => r.CategoryDescription)
            .ThenBy (r => r.ShortDescription))
            _allRows.Add(item);

         // Categories must be built before filtering, because PopulateCategories resets the
         // category to "All".
         PopulateCategories();
         ApplyFilter();

         txtStatus.Text = _allRows.Count == 0
            ? "No World attributes found yet — rebuild the pivot cache to seed the catalog, then re-open."
            : $"Loaded {_allRows.Count} attribute(s) from the World database.";
      }
      catch (System.Exception ex)
      {
         txtStatus.Text = "Load failed: " + ex.GetType().Name + ": " + ex.Message;
      }
   }

    /// <summary>Resolve a raw DB row into an <see cref="WorldAttRow_VM"/> using the current Kedge schema for identity/icons (keyed on the identity, not the layer id).</summary>
    private static WorldAttRow_VM Enrich(AttDefRow r, KedgeSchema schema, Telbevex.WpfInterop.CachedImages cachedImgs)
    {
         // Definitions are keyed by OWNING object type — a domain-object owner is matched at sub-type 0;
         // any other owner is looked up under type 2 with the owner's own identity (owning_b, owning_c).
         var thing = KedgeAnchors.IsDomainObjType(r.OwningB)
            ? schema.FindThing(r.OwningB, r.OwningC, 0)
            : schema.FindThing(2, r.OwningB, r.OwningC);
         // Matches on the definition's own Id, not AttId; when no owner or attribute resolves, the
         // row still shows using its raw label and "B.C" type label.
         var attr = thing?.Atts.FirstOrDefault(a => a.Id == r.AttId);
         var attId = attr?.AttId ?? r.Label;
         var typeId = thing?.TypeId ?? r.TypeLabel;
         // Unresolved attributes fall back to Text so an icon style can always be looked up.
         var dataType = attr?.DataType ?? Telbevex.Base.Objects.DataAtt.DataTypes.String;
         var iconStyle = cachedImgs.GetIconStyleFromObj(Telbevex.Base.Objects.ObjTypes.DataAtt, 0, (int)dataType);

         return new WorldAttRow_VM(r, iconStyle.Kind, IconBrushKeys.ResolveBrush(iconStyle), attId, typeId, dataType);
    }

    /// <summary>Flat attribute definition catalog off the World DB.</summary>
    public static async Task<(List<AttDefRow> Rows, string Error)> LoadCatalogAsync()
    {
         var rows = new List<AttDefRow>();

      if (GeneralContext.pipeWorld == null)
         return (rows, "World database connection unavailable");

      var result = await GeneralContext.Tools.Execute(
         new QueryObjsTool(),
         new QueryObjsInput(AttributeDefinitionObjTypeId, null, "b", false, null, Telbevex.L4.Toolbox.Core.ToolDbTarget.Kedge));

         if (!result.Success)
            return (rows, result.UserMessage ?? "no detail");

         foreach (var obj in result.Value!)
         {
            // Catalog objects carry the owner identity in B and C, the attribute id in E and the
            // label in D; an unlabeled id 7 shows as "#7".
            int rowB = obj.B, rowC = obj.C, attId = obj.E;
            rows.Add(new AttDefRow(
               LayerId:   LayerIdForCatalogRow(rowB, rowC),
               OwningB:   rowB,
               OwningC:   rowC,
               AttId:     attId,
               TypeLabel: $"{rowB}.{rowC}",
               Label:     obj.D ?? $"#{attId}"));
         }

      return (rows, null);
    }

   /// <summary>Populate the category picker with the distinct TypeName values recorded in the loaded catalog (plus "All" first). Driven by data so it stays in sync even as new type groups appear.</summary>
    private void PopulateCategories()
    {
      var values = new List<string> { AllCategories };
      // Categories come from TypeName, the same field ApplyFilter compares against, so every
      // listed category matches at least one row.
      values.AddRange(_allRows.Select(r => r.TypeName).Distinct().OrderBy(s => s));
      cboCategory.ItemsSource = values;
      // Setting the index raises SelectionChanged, which already runs ApplyFilter; the explicit
      // reset below keeps the field right even if the event does not fire.
      cboCategory.SelectedIndex = 0;
      _selectedCategory = AllCategories;
    }

    private void OnCategory_Changed(object sender, SelectionChangedEventArgs e)
    {
      // A null selection (e.g. while ItemsSource is being replaced) is treated as "All" rather
      // than matching no category.
      _selectedCategory = cboCategory.SelectedItem as string ?? AllCategories;
      ApplyFilter();
    }

    private void OnFilter_Changed(object sender, TextChangedEventArgs e) => ApplyFilter();

    /// <summary>Text filter (lower-cased contains on FilterText) AND-combined with the Category picker (exact match on TypeName).</summary>
    private void ApplyFilter()
    {
      // The filtered list is rebuilt from scratch each time, so it always keeps the sorted order
      // of _allRows.
      _filteredRows.Clear();

       // Filter text is trimmed and lower-cased; whitespace-only input counts as empty and shows
       // every row allowed by the category.
       var f      = (txtFilter.Text ?? string.Empty).Trim().ToLowerInvariant();
      var allCats = _selectedCategory == AllCategories;

      foreach (var r in _allRows.Where(r =>
         (allCats || r.TypeName == _selectedCategory) &&
         (f.Length == 0 || r.FilterText.Contains(f))))
            _filteredRows.Add(r);

      txtCount.Text = $"{_filteredRows.Count} of {_allRows.Count}";
    }

    private void OnOk_Click(object sender, RoutedEventArgs e)
    {
      // Returns the raw catalog rows, not view models, in the ListView's selection order; nothing
      // selected yields an empty list with DialogResult still true.
      Selected = lvw.SelectedItems.Cast<WorldAttRow_VM>().Select(v => v.Row).ToList();
       DialogResult = true;
       Close();
   }
}
