/*
 * Shows a floating panel on the main window's overlay grid that edits the activity filter of a
 * saved-scope view model. Init must run after construction: it builds the panel view model from
 * the parent's filter, stamps the filter's current state, adds the panel to the overlay, anchors
 * it and starts loading saved scopes in the background. Every exit goes through Close, which
 * detaches the overlay click handler and removes the panel. OK and Save write the settings into
 * the filter and report them to the parent, Save also opens the save dialog, and picking a saved
 * scope switches to it without applying edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.MainInterface.CurrentContext;
using Telbevex.Desktop.ScopesAndReports.SaveAndEdit;
using Telbevex.Desktop.ScopesAndReports.ScopesTree;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.MainInterface.ActivityFilterSettings
{
    /// <summary>
    /// The scope panel content: a floating lookup over the main window, closed clicking outside.
    /// Anchored under the element that opened it.
    /// </summary>
    public partial class ActivityFilterSettingsControl : UserControl
    {
        public ActivityFilterSettingsControl()
        {
            InitializeComponent();
            btnCancel.Click += OnBtnCancel_Click;
            btnOK.Click += OnBtnOK_Click;
            btnSaveScope.Click += OnBtnSaveScope_Click;
            cboSavedScopes.SelectionChanged += OnSavedScopePicked;
            PreviewKeyDown += OnPreviewKeyDown;
        }

        /// <summary>
        /// Must be called once before any handler can fire, because the handlers use parent_vm, vm
        /// and wdw, which are only set here.
        /// </summary>
        public void Init(SavedScope_VM parent_vm, FrameworkElement anchor)
        {
            this.parent_vm = parent_vm;
            vm = new ActivityFilterSettings_VM(parent_vm.filter);
            vm.RefreshSettings_FromFilter(Application.Current.Dispatcher);
            vm.SetFolders(parent_vm.ScopedFolders(), SavedScope_VM.IsTeamTree());
            vm.SetSelectableFolders(parent_vm.SelectedTreeFolders());
            DataContext = vm;
            // Taken before anything is applied, so the save handler can compare against it and
            // tell whether the period or states were edited.
            _filterBefore = Snapshot(parent_vm.filter);
            wdw = (MainDesktopWindow)System.Windows.Application.Current.MainWindow;
            wdw.grdOverlay.Children.Add(this);
            wdw.grdOverlay.Visibility = Visibility.Visible;
            wdw.grdOverlay.MouseLeftButtonDown += OnOverlayMouseDown;
            Place(anchor);
            // Not awaited; load failures are caught inside and shown as a hint instead of
            // surfacing here.
            _ = LoadSavedScopesAsync();
        }

        private void Place(FrameworkElement? anchor)
        {
            var grd = wdw.grdOverlay;

            // Without a visible anchor or before the overlay has been laid out (zero width), the
            // translated point would be meaningless, so the panel is centred instead.
            if (anchor == null || !anchor.IsVisible || grd.ActualWidth <= 0)
            {
                HorizontalAlignment = HorizontalAlignment.Center;
                VerticalAlignment = VerticalAlignment.Center;
                return;
            }

            System.Windows.Point pt = anchor.TranslatePoint(new System.Windows.Point(0, anchor.ActualHeight + 4), grd);
            // Clamps the panel inside the overlay with an 8-pixel gap; with an overlay 1000 wide
            // and Width 400, an anchor at X 700 gives min(700, 592) = 592, and an anchor at X 2
            // gives 8.
            double left = Math.Max(8, Math.Min(pt.X, grd.ActualWidth - Width - 8));
            Margin = new Thickness(left, pt.Y, 0, 0);
            // Keeps at least 260 even when less room is left; overlay height 700 and top 500 give
            // 188, raised to 260.
            MaxHeight = Math.Max(260, grd.ActualHeight - pt.Y - 12);
        }

        private void Close()
        {
            wdw.grdOverlay.MouseLeftButtonDown -= OnOverlayMouseDown;
            wdw.grdOverlay.Children.Remove(this);
            // The overlay is hidden only once no other child remains on it.
            if (wdw.grdOverlay.Children.Count == 0)
            {
                wdw.grdOverlay.Visibility = Visibility.Collapsed;
            }
        }

        private void OnOverlayMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only clicks whose source is the bare overlay count; clicks inside the panel bubble
            // up with another source and are ignored.
            if (e.OriginalSource == wdw.grdOverlay)
            {
                Close(); // clicking outside closes without applying
            }
        }

        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                Close(); // Escape closes without applying
            }
        }

        private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void OnBtnOK_Click(object sender, RoutedEventArgs e)
        {
            // A false result leaves the panel open and nothing is applied.
            if (!vm.ApplySettings_ToFilter(Dispatcher))
            {
                return;
            }

            Close();
            // Null tells the parent its folder set is unchanged; the panel is already closed while
            // the apply runs.
            await parent_vm.PanelApplied(vm.FoldersChanged ? vm.KeptFolders() : null);
        }

        private async void OnBtnSaveScope_Click(object sender, RoutedEventArgs e)
        {
            if (!vm.ApplySettings_ToFilter(Dispatcher))
            {
                return;
            }

            Close();

            // A changed scope is applied once, here, before being saved.
            if (vm.FoldersChanged || Snapshot(parent_vm.filter) != _filterBefore)
            {
                await parent_vm.PanelApplied(vm.FoldersChanged ? vm.KeptFolders() : null);
            }

            var parent_telbevex = App.Proj_or_TeamAE();
            // Without a project or team the applied filter stays but no save dialog opens.
            if (parent_telbevex == null)
            {
                return;
            }

            var window = new SaveNewReportWindow
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = new SaveAndEdit_VM(SaveAndEdit_VM.Contexts.Scope, parent_telbevex)
            };

            window.Init(Application.Current.MainWindow);
            // Only a confirmed save refreshes the scopes tree root so the new scope appears.
            if (CustomChromeLibrary.ModalDialog.Show(window, null) == true)
            {
                if (App.CurrentScopeContainer?.ScopesTree_VM is { } tree)
                {
                    await tree.RefreshSomething(Application.Current.Dispatcher,
                        Telbevex.WpfInterop.Tree.BaseWithTree_VM.RefreshType.RefreshRoot, true);
                }
            }
        }

        private async void OnSavedScopePicked(object sender, SelectionChangedEventArgs e)
        {
            // Selections that are cleared or not a saved-scope choice are ignored; any unapplied
            // panel edits are dropped when switching.
            if (cboSavedScopes.SelectedItem is not SavedScopeChoice choice)
            {
                return;
            }

            Close();
            await Telbevex.Desktop.AppWorkflows.SavedScopeChanges.SwitchToSavedScope(choice.Scope);
        }

        private async Task LoadSavedScopesAsync()
        {
            // Results are gathered locally first, so a failure partway adds nothing to the list
            // shown.
            var found = new List<SavedScopeChoice>();
            try
            {
                Obj? parent_telbevex = App.Proj_or_TeamAE();
                if (parent_telbevex != null)
                {
                    // An empty path at the top level means top-level names carry no prefix.
                    await CollectAsync(found, parent_telbevex.id, "", 0);
                }
            }
            catch (Exception ex)
            {
                vm.SavedScopesHint = "The saved scopes could not be loaded";
                GeneralContext.pipeAENew?.WriteToLog($"Scope panel: loading saved scopes failed: {ex.Message}");
                return;
            }

            foreach (SavedScopeChoice choice in found)
            {
                vm.SavedScopes.Add(choice);
            }

            vm.SavedScopesHint = "Choose a saved scope";
            vm.SavedScopesLoaded();
        }

        /// <summary>
        /// Browses the real child objects of the container (columns and folders), guarded:
        /// a bounded depth and a maximum number of found scopes.
        /// </summary>
        private async Task CollectAsync(List<SavedScopeChoice> found, int idP, string path, int depth)
        {
            // Depth starts at 0, so folders down to depth 4 are read. The count is checked only on
            // entry, so one folder's children can overshoot: 199 found plus a folder holding 10
            // scopes gives 209.
            if (depth > MaxDepth || found.Count >= MaxScopes)
            {
                return;
            }

            System.Collections.Generic.IReadOnlyList<Tier1> children = await Tools.AE.GetScopesTreeAsync(idP, 1);

            foreach (Tier1 child in children)
            {
                if (child.o1 is SavedScope scope)
                {
                    // A scope two folders deep is shown as "Folder / Sub / Scope".
                    found.Add(new SavedScopeChoice(scope,
                        path.Length == 0 ? scope.D! : $"{path} / {scope.D}"));
                }
                else if (child.o1 != null && child.o1.A == ObjTypes.Folder && child.hasChildren)
                {
                    // Only folders reporting children are descended into, which saves a tree call
                    // per empty folder.
                    await CollectAsync(found, child.o1.id, path.Length == 0 ? child.o1.D! : $"{path} / {child.o1.D}",
                        depth + 1);
                }
            }
        }

        // ==================================================================
        // An equality stamp over the applied period and states; comparing the old and the new
        // stamps tells whether the filter changed without diffing values that are or are not
        // initialized yet.
        private static string Snapshot(PivotTreeFilter f)
        {
            // States are sorted, so {3,1} and {1,3} both give "1,3", and a null list stamps the
            // same as an empty one.
            return $"{f.Category}|{f.param1}|{f.param2}|{f.param3}|{string.Join(",", (f.VisibleActivityStates ?? new List<int>()).OrderBy(x => x))}";
        }

        private SavedScope_VM? parent_vm;
        private ActivityFilterSettings_VM? vm;
        private MainDesktopWindow? wdw; // window that hosts the overlay
        private string _filterBefore = "";
        private const int MaxDepth = 4;
        private const int MaxScopes = 200;
    }
}
