// File: ActivityExchange/ProjectFiles/SelectThings.xaml.cs
//
// Multi-select picker over the WORLD database. Returns the selected things in
// Selected (or as XObjs through SelectedAsXObjs).
//
// Lists Thing Folders, Things, and the first-class, root-level thing types of the
// current scope schema (the resolved schema's IsFirstClass root entries).

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Telbevex.Base.External;
using Telbevex.Base.Kedge;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign {
    public partial class SelectThings : Window {

        /// <summary>
        /// Object-type ids for folders and plain things; these two are always queried first, and
        /// schema types then use their own ids.
        /// </summary>
        private const int ThingFolderObjTypeId = 1;
        private const int SchemaThingObjTypeId = 2;

        // One selectable object from the World database, tagged with its type.
        public sealed record ThingRow(int Id, int ObjTypeId, string TypeName, string DisplayName);

        /// <summary>
        /// _allRows holds everything loaded; _filteredRows is the list view's source and is rebuilt
        /// from _allRows on each filter change.
        /// </summary>
        private readonly ObservableCollection<ThingRow> _allRows = new ObservableCollection<ThingRow>();
        private readonly ObservableCollection<ThingRow> _filteredRows = new ObservableCollection<ThingRow>();

        /// <summary>
        /// Empty rather than null until OK is clicked.
        /// </summary>
        public IReadOnlyList<ThingRow> Selected { get; private set; } = Array.Empty<ThingRow>();

        /// <summary>
        /// Builds a new list of new XObj instances, carrying only id and display name, on every
        /// read.
        /// </summary>
        public IReadOnlyList<XObj> SelectedAsXObjs
            => Selected.Select(r => new XObj { id = r.Id, D = r.DisplayName }).ToList();

        /// <summary>
        /// The constructor only wires up the handlers; the rows load when Init is called.
        /// </summary>
        public SelectThings() {
            InitializeComponent();
            lvw.ItemsSource = _filteredRows;
            btnOk.Click += OnOk_Click;
            txtFilter.TextChanged += OnFilter_Changed;
        }

        /// <summary>
        /// Load Thing Folders, Things and the scope schema's first-class root thing types
        /// from the World database into the picker.
        /// </summary>
        public async void Init() {
            // Both collections are cleared so a repeated Init reloads instead of appending.
            _allRows.Clear();
            _filteredRows.Clear();

            // Without a World connection, only the status changes and the list stays empty.
            if (GeneralContext.pipeWorld == null) {
                txtStatus.Text = "World database connection unavailable. Re-open the project.";
                return;
            }

            try {
                KedgeSchema schema = App.CurrentScopeContainer?.CurrentKedgeSchema;
                // The query order is folders, then things, then any schema types.
                var types = new List<(int ObjTypeId, string TypeName)> {
                    (ThingFolderObjTypeId, "Folder"),
                    (SchemaThingObjTypeId, "Thing")
                };
                if (schema != null) {
                    // Only first-class schema entries whose B and C are both 0 are added; A serves
                    // as the object-type id and TypeId as the type name.
                    foreach (var t in schema.Things.Where(t => t.IsFirstClass && t.B == 0 && t.C == 0))
                        types.Add((t.A, t.TypeId));
                }

                foreach (var (objTypeId, typeName) in types) {
                    // One query per type, each awaited in turn.
                    var q = await GeneralContext.Tools.Execute(
                        new QueryObjsTool(),
                        new QueryObjsInput(objTypeId, null, "d", false, null, Telbevex.L4.Toolbox.Core.ToolDbTarget.Kedge));
                    // The first failed query stops loading. Rows from earlier types stay in
                    // _allRows, but the filter is never applied, so the view stays empty.
                    if (!q.Success) {
                        txtStatus.Text = "Load failed for " + typeName + ": " + (q.UserMessage ?? "no detail");
                        return;
                    }
                    // A null display name becomes empty so the filter's IndexOf never sees null.
                    foreach (var o in q.Value)
                        _allRows.Add(new ThingRow(o.id, objTypeId, typeName, o.D ?? string.Empty));
                }

                // Shows all rows, ignoring any text already typed in the filter box until its next
                // edit.
                ApplyFilter(string.Empty);
                txtStatus.Text = $"Loaded {_allRows.Count} thing(s) from the World database.";
            }
            catch (Exception ex) {
                // An exception also leaves the view empty, with the exception type and message in
                // the status line.
                txtStatus.Text = "Load failed: " + ex.GetType().Name + ": " + ex.Message;
            }
        }

        // React to every edit of the filter text box.
        private void OnFilter_Changed(object sender, TextChangedEventArgs e)
        {
            ApplyFilter(txtFilter.Text ?? string.Empty);
        }

        private void ApplyFilter(string filter) {
            _filteredRows.Clear();
            // The filter is trimmed, so text made only of spaces shows every row.
            string f = filter?.Trim() ?? string.Empty;

            // Case-insensitive substring match on display name or type name; for example, "fold"
            // matches every row of type "Folder".
            IEnumerable<ThingRow> items = string.IsNullOrEmpty(f)
                ? (IEnumerable<ThingRow>)_allRows
                : _allRows.Where(r => r.DisplayName.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0
                    || r.TypeName.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0);
            foreach (var r in items)
                _filteredRows.Add(r);

            // Gives "12 item(s)" when there is no filter and "3 of 12" when filtered.
            txtCount.Text = string.IsNullOrEmpty(f)
                ? $"{_allRows.Count} item(s)"
                : $"{_filteredRows.Count} of {_allRows.Count}";
        }

        /// <summary>
        /// Copies the selected rows into a list so that Selected survives later changes to the
        /// view.
        /// </summary>
        private void OnOk_Click(object sender, RoutedEventArgs e) {
            // ToList snapshot (stable on later .Clear)
            Selected = lvw.SelectedItems.Cast<ThingRow>().ToList();
            DialogResult = true;
            Close();
        }

    }
}
