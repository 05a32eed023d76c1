/*
 * Hosts the pivot-tree list used to configure a project or team, with a context menu whose actions
 * add, edit, rename, resequence, delete, export, import and rebuild trees. Init starts an
 * asynchronous load that builds a ListView_VM, binds its items and creates the menu, and
 * ShowPivotTreeAsync waits for that load before it selects a tree by id. Selection changes record
 * the chosen trees on the view model, and each menu action reads them back through the menu's lvw
 * property, both when checking whether it is valid and when it runs. Actions that change data call
 * Refresh, which reloads the list and also asks the main window's dashboard to refresh its pivot
 * views. Busy and progress text go through PivotTreesConfig_VM, which is the control's
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Menu = Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView.ContextFunctions.Menu;
using Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView.ContextFunctions;
using Telbevex.Desktop.GeneralControls.Deletions;
using System.Threading.Tasks;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView
{
    public partial class PivotTreesConfig : UserControl
    {
        /// <summary>
        /// The field starts as an already finished task, so a call to ShowPivotTreeAsync before
        /// Init neither blocks nor awaits a null task.
        /// </summary>
        private Task _loading = Task.CompletedTask;

        Menu? _menu;

        public Telbevex.Base.Objects.PivotTree.PivotTree? _selected
        {
            get { return _vm?._selected; }
        }

        /// <summary>
        /// This is assigned only after a load completes, so it stays null until the first load
        /// succeeds.
        /// </summary>
        public ListView_VM? _vm;
        /// <summary>
        /// Serves as the DataContext and carries the busy flag and progress header shown during
        /// loads, refreshes and rebuilds.
        /// </summary>
        public PivotTreesConfig_VM _prog_vm;

        public PivotTreesConfig() // this "DataContext" stuff is cool, but so mysterious
        {
            InitializeComponent();
            _prog_vm = new PivotTreesConfig_VM();
            this.DataContext = _prog_vm;
            btnMenu.Click += OnBtnMenu_Click;
            // Passing true receives presses even when the list has already handled them, so right
            // clicks on rows still open the menu.
            AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnLvw_MouseDown), true);
            lvw.SelectionChanged += OnLvw_SelectionChanged;
        }

        public void Init()
        {
            // The load is not awaited here; the task is stored so later callers can wait on it,
            // and each call replaces it with a new load.
            _loading = LoadAsync();
        }

        public async Task<bool> ShowPivotTreeAsync(int pivotTreeId)
        {
            // the list must be populated before an item can be selected
            await _loading;

            // The id is matched against the loaded items; if the load failed, _vm is null, the
            // null-conditional chain yields null, and the method returns false.
            var item = _vm?._pivotTrees?.FirstOrDefault(i => i._pivot?.id == pivotTreeId);
            if (item == null) { return false; }
            // Setting SelectedItem raises SelectionChanged, which updates _selecteds and _selected
            // the same way a click would.
            lvw.SelectedItem = item;
            lvw.ScrollIntoView(item);
            return true;
        }

        private async Task LoadAsync()
        {
            try
            {
                // Busy state is set before any work, so the progress display covers the server
                // round trip inside vm.Init.
                _prog_vm.Update_Busy_Status(true, "");
                _prog_vm.ProgressHeader = "Loading";

                // The new view model is fully initialised before it replaces _vm, so menu checks
                // made during the load still see the previous list.
                var vm = new ListView_VM();
                await vm.Init();
                _vm = vm;
                // The menu is built once and kept across reloads; its actions read _vm through
                // this control each time they run, so they follow the newest list.
                _menu ??= new Menu(this);

                lvw.ItemsSource = _vm._pivotTrees;
                // Resets the selection fields for the new items, because the list starts with no
                // rows selected.
                OnLvw_SelectionChanged(null, null);
            }
            catch (Exception ex)
            {
                // Load errors are shown to the user rather than rethrown, so the stored _loading
                // task does not fault from them and ShowPivotTreeAsync simply finds no item.
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
            finally
            {
                _prog_vm.Update_Busy_Status(false, "");
            }
        }

        // Exposed so menu actions (Add / Edit / Delete / Resequence) can trigger a
        // reload of the pivot-trees list.
        public async void Refresh()
        {
            try
            {
                _prog_vm.Update_Busy_Status(true, "");
                _prog_vm.ProgressHeader = "Refreshing";
                // Starts a new load without waiting for it, so the dashboard refresh below runs
                // alongside it.
                Init();

                // The dashboard is reached through the main window's DataContext, which must be a
                // MainWindow_VM or the cast throws; this one refresh covers the pivot combo, the
                // pivot tree and the dashboard.
                await ((Telbevex.Desktop.MainInterface.MainWindow_VM)(Application.Current.MainWindow).DataContext).Dash_VM.RefreshClicked(Application.Current.Dispatcher,
                    Telbevex.Desktop.Dashboard.AllDashboards_VM.WhatToRefresh.PivotCombo_and_PivotTree_and_Dashboard);
            }
            finally
            {
                // Busy state is cleared when the dashboard refresh ends; the load started above
                // clears it again in its own finally block.
                _prog_vm.Update_Busy_Status(false, "");
            }
        }

        /// <summary>
        /// Both menu entry points skip the popup until the first load has created the menu, and
        /// they open it only when preparation reports true.
        /// </summary>
        private async void OnBtnMenu_Click(object sender, RoutedEventArgs e)
        {
            // waits required
            if (_menu != null && await _menu.PrepForPopupAsync(_vm?._selecteds))
            {
                _menu.IsOpen = true;
            }
        }

        private async void OnLvw_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a pressed right button continues to the menu.
            if (e.RightButton != MouseButtonState.Pressed)
            {
                return;
            }
            // waits required
            if (_menu != null && await _menu.PrepForPopupAsync(_vm?._selecteds))
            {
                _menu.IsOpen = true;
            }
        }

        private void OnLvw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _vm._selecteds = [];
            if ((lvw.SelectedItems != null) && (lvw.SelectedItems.Count > 0))
            {
                foreach (ListItem_VM entry in lvw.SelectedItems)
                {
                    _vm._selecteds.Add(entry._pivot);
                }
            }
            // Only a single selection sets _selected, and Edit, Rename, Delete and Export need it,
            // so choosing several rows hides those actions.
            if (_vm._selecteds.Count == 1)
            {
                _vm._selected = (Telbevex.Base.Objects.PivotTree.PivotTree)_vm._selecteds[0];
            }
            else
            {
                _vm._selected = null;
            }
        }
    }

    /// <summary>
    /// Adds nothing of its own; members used here, such as Update_Busy_Status and ProgressHeader,
    /// come from Base_VM.
    /// </summary>
    public class PivotTreesConfig_VM : Telbevex.WpfInterop.Base_VM
    {
        public PivotTreesConfig_VM() { }
    }
}

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView.ContextFunctions
{
    /// <summary>
    /// The order in which items are added in the constructor is the order they appear in the popup.
    /// </summary>
    public class Menu : Telbevex.Desktop.ContextFunctions.BaseMenu
    {
        public PivotTreesConfig cptw { get; private set; }
        /// <summary>
        /// A second name for the same control; the actions use cptw and lvw interchangeably.
        /// </summary>
        public PivotTreesConfig lvw
        {
            get { return cptw; }
        }

        public Menu(PivotTreesConfig cptw)
        {
            this.cptw = cptw;
            Items.Add(new Desktop.ContextFunctions.BaseMenuItem(new AddPivotTree(this), ci));
            Items.Add(new Desktop.ContextFunctions.BaseMenuItem(new EditPivotTree(this), ci));
            Items.Add(new Desktop.ContextFunctions.BaseMenuItem(new Refresh(this), ci));
            Items.Add(new Desktop.ContextFunctions.BaseMenuItem(new Rename(this), ci));
            Items.Add(new Desktop.ContextFunctions.BaseMenuItem(new Resequence(this), ci));
            Items.Add(new Desktop.ContextFunctions.BaseMenuItem(new Delete(this), ci));
            Items.Add(new Desktop.ContextFunctions.BaseMenuItem(new ExportToJson(this), ci));
            Items.Add(new Desktop.ContextFunctions.BaseMenuItem(new ImportFromJson(this), ci));
            Items.Add(new Desktop.ContextFunctions.BaseMenuItem(new BuildTrees(this), ci));
        }

        /// <summary>
        /// Checks each menu item in turn, shows the valid ones, collapses the rest, and reports
        /// whether at least one was valid; a missing or empty item list returns false without any
        /// checks.
        /// </summary>
        public new async Task<bool> PrepForPopupAsync()
        {
            if ((Items == null) || (Items.Count == 0)) { return false; }

            int validCount = 0;
            foreach (System.Windows.UIElement uie in Items)
            {
                if (uie is Desktop.ContextFunctions.BaseMenuItem)
                {
                    // Items are awaited one at a time, so the total wait is the sum of every
                    // item's check.
                    var r = await ((Desktop.ContextFunctions.BaseMenuItem)uie).IsValidAsync();
                    ((Desktop.ContextFunctions.BaseMenuItem)uie).Visibility = (r == true) ? Visibility.Visible : Visibility.Collapsed;
                    if (r == true) { validCount++; }
                }
            }

            return (validCount > 0);
        }
    }

    public class AddPivotTree : Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public AddPivotTree(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
        {
            this.caption = "Add New Pivot Tree";
            this.Icon = Telbevex.Base.Objects.AppIcon.PivotTree;
        }
        
        /// <summary>
        /// Always offered, whatever is selected.
        /// </summary>
        public override async Task<bool> IsValidAsync()
        {
            return true;
        }

        public override async Task GoAsync()
        {
            bool? wasDLG_OK = false;
            try
            {
                var vm = new Telbevex.Desktop.GeneralControls.ConfigurePivotTree.ConfigurePivotTree_VM();
                var w = new ConfigurePivotTree.ConfigurePivotTreeWindow();
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                w.DataContext = vm;

                // Unlike EditPivotTree, this passes no tree to the dialog.
                await w.Init(null);

                wasDLG_OK = CustomChromeLibrary.ModalDialog.Show(w, null);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }

            // An exception leaves wasDLG_OK false, and a dialog that is not confirmed gives false
            // or null; in either case the list is not reloaded.
            if (wasDLG_OK != true) { return; }

            menu.lvw.Refresh();
        }
    }

    public class EditPivotTree : Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public EditPivotTree(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
        {
            this.caption = "Edit";
            this.Icon = Base.Objects.AppIcon.Edit;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Because _selected is set only for a single selection, Edit is hidden when no rows or
            // several rows are chosen; the selected item's A value must also be PivotTree.
            if (menu.lvw._selected == null) { return false; }
            if (menu.lvw._selected.A != Base.Objects.ObjTypes.PivotTree) { return false; }
            return true;
        }

        public override async Task GoAsync()
        {
            bool? wasDLG_OK = false;
            try
            {
                var vm = new Telbevex.Desktop.GeneralControls.ConfigurePivotTree.ConfigurePivotTree_VM();
                var w = new ConfigurePivotTree.ConfigurePivotTreeWindow();
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                w.DataContext = vm;

                await w.Init(menu.lvw._selected);

                wasDLG_OK = CustomChromeLibrary.ModalDialog.Show(w, null);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }

            if (wasDLG_OK != true) { return; }

            menu.lvw.Refresh();
        }
    }

    public class Refresh : Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public Refresh(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
        {
            this.caption = "Refresh";
            this.Icon = Base.Objects.AppIcon.Refresh;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Always offered, even before any tree is loaded.
            return true;
        }

        public override async Task GoAsync()
        {
            // Reloads the list and refreshes the dashboard; Refresh is async void, so nothing here
            // waits for it to finish.
            menu.lvw.Refresh();
        }
    }

    public class Rename : Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public Rename(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
        {
            this.caption = "Rename";
            this.Icon = Base.Objects.AppIcon.Edit;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Needs exactly one selected item whose A value is PivotTree, the same as Edit.
            if (menu.lvw._selected == null) { return false; }
            if (menu.lvw._selected.A != Base.Objects.ObjTypes.PivotTree) { return false; }
            return true;
        }

        public override async Task GoAsync()
        {
            var dlg = new RenameObject();
            dlg.Init(menu.lvw._selected);

            bool? wasDLG_OK = CustomChromeLibrary.ModalDialog.Show(dlg, null);
            // Only an OK result reloads the list.
            if (wasDLG_OK != true) { return; }

            menu.lvw.Refresh();
        }
    }

    public class Resequence : Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public Resequence(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
        {
            this.caption = "Resequence";
            this.Icon = Base.Objects.AppIcon.Resequence;
        }

        public override async Task<bool> IsValidAsync()
        {
            // With zero or one tree there is nothing to reorder, so the action is hidden; two or
            // more trees make it visible.
            if (menu.lvw._vm._pivotTrees.Count <= 1) { return false; }
            return true;
        }

        public override async Task GoAsync()
        {
            Telbevex.Base.Rel.RelTypes relType;
            // The role here comes from the current scope container rather than App.CurrentRole,
            // and a role with neither kind of access ends the action without calling the workflow.
            switch (App.CurrentScopeContainer.role)
            {
                case var r when Telbevex.Base.TelbevexConstants.HasProjectAccess(r):
                    relType = Telbevex.Base.Rel.RelTypes.Project_PivotTree;
                    break;
                case var r when Telbevex.Base.TelbevexConstants.HasTeamAccess(r):
                    relType = Telbevex.Base.Rel.RelTypes.Team_PivotTree;
                    break;
                default:
                    return;
            }

            // The workflow receives the whole view model, and the list reloads only when the
            // workflow returns true.
            if (await AppWorkflows.Resequence.Go(menu.lvw._vm, relType))
            {
                menu.lvw.Refresh();
            }

        }
    }

    public class Delete : Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public Delete(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
        {
            this.caption = "Delete";
            this.Icon = Base.Objects.AppIcon.Delete;
        }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.lvw._selected == null) { return false; }
            // An id of 0 is rejected along with null, so only trees that already have a stored id
            // can be deleted.
            if (menu.lvw._selected.id == 0) { return false; }
            if (menu.lvw._selected.A != Base.Objects.ObjTypes.PivotTree) { return false; }
            return true;
        }

        public override async Task GoAsync()
        {
            var targetPivotTree = menu.lvw._selected;
            // The selection is read again at run time, and negative ids are rejected here as well.
            if (targetPivotTree == null || targetPivotTree.id <= 0) { return; }

            // Confirmation and deletion both happen inside this call; the role is passed as its
            // integer value and the type as the name of A.
            await CascadeDeletePreview.ConfirmAndDeleteAsync(
                targetPivotTree.id,
                (int)App.CurrentRole,
                targetPivotTree.A.ToString(),
                targetPivotTree.D
            );

            // The list reloads no matter how the call above ended, because its outcome is not
            // checked.
            menu.lvw.Refresh();
        }
    }

    public class ExportToJson : Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public ExportToJson(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
        {
            this.caption = "Export to JSON";
            this.Icon = Base.Objects.AppIcon.Save;
        }

        public override async Task<bool> IsValidAsync()
        {
            if (menu.lvw._selected != null && menu.lvw._selected.A == Base.Objects.ObjTypes.PivotTree)
            {
                return true;
            }
            return false;
        }

        public override async Task GoAsync()
        {
            try
            {
                // Only _selected is ever added, so the list holds at most one tree.
                var selectedTrees = new List<Base.Objects.PivotTree.PivotTree>();

                if (menu.lvw._selected != null && menu.lvw._selected.A == Base.Objects.ObjTypes.PivotTree)
                {
                    selectedTrees.Add(menu.lvw._selected);
                }

                // Reached only if the selection became empty or plural after the menu was
                // validated.
                if (selectedTrees.Count == 0)
                {
                    Display.Notify("No Selection", "Please select at least one pivot tree to export.", Display2.Category.Info);
                    return;
                }

                // The export reports its progress through the control's busy view model.
                await ExportPivotTreesToFile.Go(menu.cptw._prog_vm, selectedTrees);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
        }
    }

    public class ImportFromJson : Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public ImportFromJson(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
        {
            this.caption = "Import from JSON";
            this.Icon = Base.Objects.AppIcon.FolderOpen;
        }

        /// <summary>
        /// Does not depend on the selection, only on the role.
        /// </summary>
        public override async Task<bool> IsValidAsync()
        {
            // Only Project and Team roles have pivot trees
            if (Base.TelbevexConstants.HasProjectAccess(App.CurrentRole) || Base.TelbevexConstants.HasTeamAccess(App.CurrentRole))
            {
                return true;
            }
            return false;
        }

        public override async Task GoAsync()
        {
            try
            {
                // The import reuses the busy view model, and the list reloads only if the import
                // returns without throwing.
                await ImportPivotTreesFromFile.Go(menu.cptw._prog_vm);
                menu.lvw.Refresh();
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
        }
    }

    public class BuildTrees : Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        private Menu menu
        {
            get { return (Menu)cm; }
        }

        public BuildTrees(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
        {
            this.caption = "Rebuild Pivot Trees";
            this.Icon = Base.Objects.AppIcon.Refresh;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Like import, this is offered to project and team roles whatever the selection.
            if (Base.TelbevexConstants.HasProjectAccess(App.CurrentRole) || Base.TelbevexConstants.HasTeamAccess(App.CurrentRole))
            {
                return true;
            }
            return false;
        }

        public override async Task GoAsync()
        {
            // Any answer other than Yes cancels the rebuild before busy state is set.
            var result = Display2.QuestionDialog("Rebuild Pivot Trees?", "This process can take several minutes. Are you sure you wish to continue?");
            if (result != System.Windows.MessageBoxResult.Yes)
            {
                return;
            }

            try
            {
                // Busy state goes on before the long call, and the finally block clears it whether
                // the call succeeds or fails.
                menu.cptw._prog_vm.Update_Busy_Status(true, "This process can take several minutes to complete.");
                menu.cptw._prog_vm.ProgressHeader = "Rebuilding Pivot Trees";

                await Tools.AE.RebuildProjectPivotCacheAsync();

                // Reached only when the rebuild call completes; the list itself is not reloaded
                // afterwards.
                Display.Notify("Success", "Pivot trees have been rebuilt successfully.", Display2.Category.Success);
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
            finally
            {
                menu.cptw._prog_vm.Update_Busy_Status(false, "");
            }
        }
    }
}
