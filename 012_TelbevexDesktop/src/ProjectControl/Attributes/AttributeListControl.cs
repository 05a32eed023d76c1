/*
 * Hosts the attribute list view. InitAsync picks a project or team object from the current role,
 * builds an AttributeList_VM for it and makes that the DataContext, which the event handlers then
 * read. Selection changes are copied into the view model's _selected and _selecteds fields. Right
 * clicks clear the selection when they land outside a row. Arrow, F2 and Space keys drive the tree
 * nodes, and in picker mode the right-hand buttons are hidden and Space toggles ticks.
 * ExportToExcel writes a header row plus one row per in-scope attribute, loading each attribute's
 * system records first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ProjectControl.AttributeConsolidation;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.List;
using CustomChromeLibrary;

namespace Telbevex.Desktop.ProjectControl.Attributes
{
    public partial class AttributeListControl : UserControl
    {
        /// <summary>
        /// Null until InitAsync runs. The key handler checks for that, while Refresh and
        /// ExportToExcel use it directly.
        /// </summary>
        public AttributeList_VM      _vm;
        public bool                  IsPicker { get; private set; }
        public IReadOnlyList<Tuple5_ObjObjIntIntInt> PickerCandidates { get; private set; }

        public AttributeListControl()
        {
            InitializeComponent();

            btnMenu.Click              += OnBtnMenu_Click;
            lvw.SelectionChanged       += OnLvw_SelectionChanged;
            // Registered with handledEventsToo set to true, so this handler still runs when the
            // list or an item has already marked the right-button event handled.
            lvw.AddHandler(MouseRightButtonUpEvent, new MouseButtonEventHandler(OnLvw_MouseRightButtonUp), true);
            lvw.PreviewKeyDown         += OnLvw_PreviewKeyDown;
        }

        public async Task InitAsync(bool isAttributeList, bool isPicker = false, IReadOnlyList<Tuple5_ObjObjIntIntInt> candidates = null)
        {
            IsPicker         = isPicker;
            // Candidates are kept only in picker mode; outside it they are dropped even if passed.
            PickerCandidates = isPicker ? candidates : null;

            if (isPicker)
            {
                spRightButtons.Visibility = Visibility.Collapsed;
            }

            Obj obj = null;
            // Project access takes priority over team access. With neither, obj stays null and is
            // passed to the view model as null.
            if (TelbevexConstants.HasProjectAccess(App.CurrentRole))
                obj = GeneralContext.projAE;
            else if (TelbevexConstants.HasTeamAccess(App.CurrentRole))
                obj = GeneralContext.teamAE;
           
            _vm = new AttributeList_VM(this, obj, isAttributeList);
            // DataContext is assigned only after Init completes.
            await _vm.Init();
            DataContext = _vm;
        }

        public void SelectRows(IReadOnlyList<GenericListItem_VM> rows)
        {
            // Rows missing from Items are skipped, and an empty list just clears the selection.
            // Only the first row is scrolled into view, and only if it is present.
            lvw.SelectedItems.Clear();
            foreach (GenericListItem_VM r in rows)
                if (lvw.Items.Contains(r))
                    lvw.SelectedItems.Add(r);

            if (rows.Count > 0 && lvw.Items.Contains(rows[0]))
                lvw.ScrollIntoView(rows[0]);
        }

        // Tree keyboard - ignored while a TextBox has the keys.
        private void OnLvw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource is TextBox || _vm == null)
                return;

            // Computed for every key, but only the Space case uses it.
            List<AttributeTreeNode> hit = _vm.SelectedNodes();

            switch (e.Key)
            {
                case Key.Right:
                case Key.Left:
                {
                    AttributeTreeNode n = _vm.SelectedNode;
                    if (n == null)
                        return;

                    bool expand = e.Key == Key.Right;
                    // Leaf nodes cannot expand. Right does nothing and leaves the key unhandled,
                    // while Left jumps to the parent row if there is one.
                    if (!n.IsContainer)
                    {
                        if (!expand)
                        {
                            GenericListItem_VM parentRow = n.Parent?.Row;
                            if (parentRow != null)
                            {
                                SelectRows(new[] { parentRow });
                                e.Handled = true;
                            }
                        }
                        return;
                    }

                    // For containers, a differing state is changed (Right expands, Left
                    // collapses). Left on an already collapsed container moves to the parent row.
                    // Right on an expanded container changes nothing but still marks the key
                    // handled.
                    if (n.IsExpanded != expand)
                        n.IsExpanded = expand;
                    else if (!expand)
                    {
                        GenericListItem_VM parentRow = n.Parent?.Row;
                        if (parentRow != null) SelectRows(new[] { parentRow });
                    }
                    e.Handled = true;
                    return;
                }

                case Key.F2:
                    // Renames only folders, and only while the tree is editable.
                    if (_vm.CanEditTree && _vm.SelectedNode != null
                        && _vm.SelectedNode.Kind == AttributeTreeNode.Kinds.Folder)
                    {
                        AttributeListContextFunctions.RenameFolder.Run(this, _vm.SelectedNode);
                        e.Handled = true;
                    }
                    return;

                case Key.Space:
                    // Toggling works only in picker mode, and Space is left to a focused CheckBox.
                    if (!IsPicker || e.OriginalSource is CheckBox || hit.Count == 0)
                        return;

                    // If any selected node is unticked, every node gets ticked; only when all are
                    // ticked does Space untick them. Example: two attributes, one ticked and one
                    // not, give tick = true and both end ticked. Attribute rows read the row's
                    // IsChecked, and containers read their own nullable IsChecked, where null
                    // counts as unticked.
                    bool tick = hit.Any(n => n.Kind == AttributeTreeNode.Kinds.Attribute
                                                  ? !((n.Row as AttributeListItem_VM)?.IsChecked ?? false)
                                                  : !n.IsChecked.GetValueOrDefault());

                    foreach (AttributeTreeNode n in hit)
                    {
                        // Containers change only when they show a tick box; other node kinds are
                        // left alone.
                        if (n.Kind == AttributeTreeNode.Kinds.Attribute && n.Row is AttributeListItem_VM a)
                            a.IsChecked = tick;
                        else if (n.IsContainer && n.ShowTick)
                            n.IsChecked = tick;
                    }
                    e.Handled = true;
                    return;
            }
        }

        public async Task ConsolidateAttributes()
        {
            // The window's DataContext is set before the view model loads, and the dialog opens
            // only after Init completes.
            AttributeConsolidationWindow w = new AttributeConsolidationWindow();

            AttributeConsolidation_VM VM = new AttributeConsolidation_VM();
            w.DataContext = VM;

            await VM.Init();

            ModalDialog.Show(w, null);
        }

        public async void ExportToExcel()
        {
            using var wb = new XlsxWorkbook();

            var ws = wb.AddSheet("Export");

            // ---------- header ----------
            for (int c = 0; c < AttributePasteParser.Columns.Count; c++)
                ws.Set(0, c, AttributePasteParser.Columns[c]);

            // ---------- export rows ----------
            List<AttributeListItem_VM> atts = _vm.AttributesInScope();

            // Row 0 holds the header, so data starts at row 1.
            int row = 1;
            _vm.Update_Busy_Status(true, "Exporting", 0, atts.Count);

            foreach (var avm in atts)
            {
                try
                {
                    // Each attribute is awaited before the next starts. The first failure clears
                    // the busy state, shows the message and ends the export without saving.
                    await Task.Run(async () =>
                    {
                        await ExportToExcel_AttributeAsync(ws, row, avm.da);
                    });
                }
                catch (Exception ex)
                {
                    _vm.Update_Busy_Status(false, "");
                    System.Windows.MessageBox.Show(ex.Message);
                    return;
                }

                // Set before the increment, so after n attributes progress reads n - 1.
                _vm.ProgressIncrementalValue = row - 1;
                row++;
            }
            _vm.Update_Busy_Status(false, "");

            wb.Save("", true);
        }

        private async Task ExportToExcel_AttributeAsync(XlsxSheet ws, int row, DataAtt da)
        {
            // The system records are stored on da first. Entries 0, 2 and 3 are read below, so the
            // list needs at least four entries.
            da.SystemAtts = await Tools.AE.GetSystemDataRecsAsync(da);

            int col = 0;

            // Seven columns in order: D, system record 0, required flag, kind name, system records
            // 2 and 3, and the linked attribute id.
            ws.Set(row, col++, da.D);
            ws.Set(row, col++, da.SystemAtts[0].DataRec?.v);
            ws.Set(row, col++, RequiredFieldRules.IsRequired(da) ? "yes" : "");
            ws.Set(row, col++, AttributeKindRules.Name(da.C));
            ws.Set(row, col++, da.SystemAtts[2].DataRec?.v);
            ws.Set(row, col++, da.SystemAtts[3].DataRec?.v);
            ws.Set(row, col++, await LinkedDadAttributeIdAsync(da.id));
        }

        // The id of the single linked world attribute, or null when there is not exactly one link.
        private static async Task<object> LinkedDadAttributeIdAsync(int attId)
        {
            List<Rel> rels = await Tools.AE.GetRelMatchesAsync(new Rel_Attribute_WorldAttribute() { idP = attId });
            // A non-positive idE also ends up as null, so its cell stays empty.
            int dad = rels != null && rels.Count == 1 ? ((Rel_Attribute_WorldAttribute)rels[0]).idE : 0;
            return dad > 0 ? dad : null;
        }

        public void Refresh(bool reloadCategoriesFromServer)
            => _vm.Refresh(reloadCategoriesFromServer);

        private void OnBtnMenu_Click(object sender, RoutedEventArgs e)
        {
            // Relies on InitAsync having set the DataContext to the view model.
            var sender_VM = (GenericList_VM)DataContext;
            sender_VM.MenuButtonClicked();
        }

        private void OnLvw_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(DataContext is GenericList_VM vm))
                return;

            // Once a view model is present, the event is always marked handled.
            e.Handled = true;

            // A click on empty space, where no ListViewItem is above the clicked element, clears
            // the selection before the view model is told. A click on a row keeps the selection.
            if (e.OriginalSource is DependencyObject depObj
                && FindAncestor<ListViewItem>(depObj) == null)
            {
                lvw.SelectedItems.Clear();
            }

            vm.RightMouseButtonDown();

            static T FindAncestor<T>(DependencyObject d) where T : DependencyObject
            {
                while (d != null)
                {
                    if (d is T t) return t;
                    // Visual and Visual3D elements walk the visual tree. Other elements, such as
                    // text content elements, fall back to the logical tree, because
                    // VisualTreeHelper.GetParent accepts only visuals.
                    d = d is Visual || d is System.Windows.Media.Media3D.Visual3D
                        ? VisualTreeHelper.GetParent(d)
                        : LogicalTreeHelper.GetParent(d);
                }
                return null;
            }
        }

        private void OnLvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenericList_VM vm = (GenericList_VM) DataContext;
            if (vm == null)
                return;

            // No selection clears both fields so they hold no stale rows.
            if (lvw.SelectedItem == null)
            {
                vm._selected = null;
                vm._selecteds = null;
                return;
            }

            vm._selected = (GenericListItem_VM)lvw.SelectedItem;

            // A new list copied from SelectedItems, so later selection changes do not alter it.
            vm._selecteds = new List<GenericListItem_VM>();
            foreach (GenericListItem_VM s in lvw.SelectedItems)
            {
                vm._selecteds.Add(s);
            }
        }
    }
}
