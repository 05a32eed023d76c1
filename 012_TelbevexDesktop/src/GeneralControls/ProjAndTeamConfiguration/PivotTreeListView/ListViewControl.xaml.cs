/*
 * Shows a project's or team's pivot trees in a list and tracks which rows are selected, so that a
 * context menu can act on them. ListView_VM picks the project or team from the current role, loads
 * the related pivot trees, and flags the ones that have configuration problems. The control binds
 * to that list through Init, which must run after the view model's own Init has finished. Each
 * selection change rebuilds the selected list, and it sets a single selected tree only when
 * exactly one row is chosen. A right mouse press or the menu button asks the menu to prepare, and
 * the menu opens when that succeeds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Menu = Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView.ContextFunctions.Menu;
using Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView.ContextFunctions;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.ConfigProblems;
using Telbevex.Base.Business;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView
{
    public partial class ListViewControl : UserControl
    {
        /// <summary>
        /// Refresh raises this event with null event args; each listener decides how to reload.
        /// </summary>
        public event EventHandler? RefreshRequested;
        Menu? _menu;

        public PivotTree? _selected
        {
            get { return _vm?._selected; }
        }

        public ListView_VM? _vm;

        public ListViewControl()
        {
            InitializeComponent();
            btnMenu.Click += OnBtnMenu_Click;
            // Passing true receives mouse presses even after a child such as the list has marked
            // them handled, so a right click on a row still reaches the menu logic.
            AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnLvw_MouseDown), true);
            lvw.SelectionChanged += OnLvw_SelectionChanged;
        }

        public void Init(PivotTreesConfig cptw, ListView_VM vm)
        {
            _vm = vm; // no awaits so this can be sync
            // The menu is created once, so later Init calls keep the first menu and the owner it
            // was built with.
            _menu ??= new Menu(cptw);

            lvw.ItemsSource = _vm._pivotTrees;
            // The handler is called directly with nulls to reset the selection fields for the new
            // list; it never reads its arguments.
            OnLvw_SelectionChanged(null, null);
        }

        public void Refresh()
        {
            RefreshRequested?.Invoke(this, null);
        }

        private async void OnBtnMenu_Click(object sender, RoutedEventArgs e)
        {
            // waits required
            if (await _menu.PrepForPopupAsync(_vm?._selecteds))
            {
                _menu.IsOpen = true;
            }
        }

        private async void OnLvw_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a pressed right button goes on to the menu, and left or middle presses return
            // here.
            if (e.RightButton != MouseButtonState.Pressed)
            {
                return;
            }
            // waits required
            if (await _menu.PrepForPopupAsync(_vm?._selecteds))
            {
                _menu.IsOpen = true;
            }
        }

        private void OnLvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new list is assigned on every change rather than clearing the old one, so a
            // reference taken earlier still holds the previous selection.
            _vm._selecteds = [];
            if ((lvw.SelectedItems != null) && (lvw.SelectedItems.Count > 0))
            {
                foreach (ListItem_VM entry in lvw.SelectedItems)
                {
                    _vm._selecteds.Add(entry._pivot);
                }
            }
            // No rows, or two or more rows, leave _selected null; for example, selecting rows 1
            // and 3 gives _selecteds a count of 2 and _selected stays null.
            if (_vm._selecteds.Count == 1)
            {
                _vm._selected = (PivotTree)_vm._selecteds[0];
            }
            else
            {
                _vm._selected = null;
            }
        }
    }

    public class ListView_VM
    {
        //--- MISC VARS ---

        public List<ListItem_VM> _pivotTrees { get; set; }

        public Telbevex.Base.Objects.Obj _proj_or_team;
        public List<Telbevex.Base.Objects.Obj> _pivotTree_objs;
        public PivotTree? _selected;
        public List<Telbevex.Base.Objects.Obj>? _selecteds;
        private Telbevex.Base.Rel.RelTypes _relType;

        public ListView_VM()
        {
            // Project access is tested first, so a role that passes both checks is treated as a
            // project; a role that passes neither leaves both fields at their defaults.
            switch (App.CurrentRole)
            {
                case var r when Telbevex.Base.TelbevexConstants.HasProjectAccess(r):
                    _proj_or_team = GeneralContext.projAE;
                    _relType = Telbevex.Base.Rel.RelTypes.Project_PivotTree;
                    break;
                case var r when Telbevex.Base.TelbevexConstants.HasTeamAccess(r):
                    _proj_or_team = GeneralContext.teamAE;
                    _relType = Telbevex.Base.Rel.RelTypes.Team_PivotTree;
                    break;
            }
        }

        //--- INIT STUFF ---

        public async Task Init()
        {
            // get pivots
            var treeRelParents = await Tools.AE.GetRelChildMatchesAsTier1Async(
                _proj_or_team.id,
                [(int)_relType],
                null,
                null);

            // store pivots in VM
            _pivotTrees = [];
            // Both lists are filled in the same loop, so index i refers to the same pivot tree in
            // each.
            _pivotTree_objs = [];
            if (treeRelParents != null)
            {
                foreach (var treeRelParent in treeRelParents)
                {
                    _pivotTrees.Add(new ListItem_VM((PivotTree)treeRelParent.o1));
                    _pivotTree_objs.Add(treeRelParent.o1);
                }

                // config problem badges
                if (ConfigProblemBadges.Enabled)
                {
                    // Only trees whose E value reports a problem are looked up, and all of them
                    // are fetched in one batched read.
                    var flagged = _pivotTrees.Where(i => ConfigAlert.HasProblem(i._pivot.E)).ToList();
                    if (flagged.Count > 0)
                    {
                        var findings = await ConfigProblemBadges.ReadFindingsAsync(flagged.Select(i => i._pivot.id).ToList(), (int)Telbevex.Base.Objects.ObjTypes.PivotTree);
                        foreach (var i in flagged)
                        {
                            // A tree that is missing from the findings gets the dictionary's
                            // default value.
                            i.SetConfigAlert(findings.GetValueOrDefault(i._pivot.id));
                        }
                    }
                }
            }
        }
    }
}
