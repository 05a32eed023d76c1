/*
 * Shows the project selection screen, with a rail of project tiles, a client filter flyout and a
 * detail pane. Init clears all state and fetches the listing through a tool call, dropping
 * unlisted projects in demo mode. It then builds one tile per distinct client/asset/project,
 * builds a rules model from the memberships plus the stored memory, and marks the last-opened
 * tile. ApplyClientFilter narrows the rail to one client (0 means all), sets the headings and
 * focuses the model's start tile or shows the pick prompt. SetFocus keeps exactly one tile flagged
 * and the detail pane in step with it. Refresh, request submission and a failed reload all go back
 * through Init, and pending access requests are recounted in the background after each load.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.ViewModels.ProjectSelection;
using Telbevex.Desktop.UserPermissions;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace Telbevex.Desktop.ProjectSelection
{
    /// <summary>
    /// The project/open-in selection: a rail of project cards on the left and, when one is focused,
    /// its detail drawn in the main area to the right.
    /// </summary>
    public partial class ProjectSelectionWindow: UserControl
    {
        /// <summary>
        /// One entry of the client flyout; ClientId 0 is the synthetic all-clients entry, so it
        /// gets the AutomationId "ProjectSelection.Client.All", while ClientId 42 gives
        /// "ProjectSelection.Client.42".
        /// </summary>
        public class ClientEntry_VM: Telbevex.WpfInterop.Base_VM
        {
            public int    ClientId { get; init; }

            public string Name     { get; init; }

            public int    Count    { get; init; }

            /// <summary>The AutomationId of the flyout menu item.</summary>
            public string AutomationId
                => ClientId == 0 ? "ProjectSelection.Client.All"
                                 : $"ProjectSelection.Client.{ClientId}";

            private bool _IsCurrent                     = false;
            /// <summary>
            /// Raises PropertyChanged only on a real change, so when ApplyClientFilter reassigns
            /// every entry, only the entries that flip notify.
            /// </summary>
            public  bool IsCurrent
            {
                get => _IsCurrent;
                set { if (value != _IsCurrent) { _IsCurrent = value; RaisePropertyChanged(nameof(IsCurrent)); } }
            }
        }

        /// <summary>
        /// Every tile from the last load across all clients; the rail is bound to a filtered copy,
        /// never to this list.
        /// </summary>
        private readonly List<ProjectSelectionTile_VM>       _projects = new List<ProjectSelectionTile_VM>();
        /// <summary>
        /// Kept so Refresh can rerun Init with the same flag, which decides whether Cancel is
        /// shown.
        /// </summary>
        private          bool                                firstTime;
        private          readonly List<ClientEntry_VM>       _clients  = new List<ClientEntry_VM>();
        /// <summary>
        /// Set on the first Loaded only, so later Loaded events do not restart the spinner.
        /// </summary>
        private Storyboard _spinnerStoryboard;

        // The group whose detail is drawn in the main area. Null while no project is open and the
        // user has not picked one.
        private ProjectSelectionTile_VM _focused;

        // The group carrying the last opened candidate, when the user has one; null when it is not
        // in the listing or has never been recorded.
        private ProjectSelectionTile_VM _lastOpened;

        // BtnClient belongs to both places that close the flyout: a click outside closes it
        // (StaysOpen=False) before the button's own toggle runs, so without swallowing that toggle
        // the button would just re-open the menu you meant to dismiss.
        private bool _swallowNextToggle;

        /// <summary>
        /// The ClientId 0 entry shown above the client list; null until a nonempty listing is
        /// loaded.
        /// </summary>
        private ClientEntry_VM _allClients;
        /// <summary>
        /// 0 means all clients; ClientMenuItem_Click compares against it to skip re-applying the
        /// filter already shown.
        /// </summary>
        private int            _clientFilter = 0;
        /// <summary>
        /// Null until a nonempty listing is loaded; ApplyClientFilter dereferences it, so it is
        /// only called after such a load.
        /// </summary>
        private ProjectSelectionModel _model;
        public ProjectSelectionWindow()
        {
            InitializeComponent();

            btnCancel.Click        += OnBtnCancel_Click;

            btnRequestAccess.Click += OnBtnRequestAccess_Click;
            btnRefresh.Click       += OnBtnRefresh_Click;

            // The popup closes on the outside press before the button sees it, so the flag is only
            // raised when that press landed on the button itself.
            popClient.Closed                += (s, e) => { if (btnClient.IsMouseOver) _swallowNextToggle = true; };
            // Handling the press consumes the flag and stops the toggle from reopening the flyout.
            btnClient.PreviewMouseLeftButtonDown += (s, e) =>
            {
                if (_swallowNextToggle) { _swallowNextToggle = false; e.Handled = true; }
            };
            // Leaving the button drops the flag, so a stale flag cannot swallow a later, unrelated
            // click.
            btnClient.MouseLeave            += (s, e) => { _swallowNextToggle = false; };
            Loaded  += OnLoaded_StartSpinner;
        }



        /// <summary>
        /// Missing parts become id 0 and an empty name, and an o4 id of -1 is treated like a
        /// missing one: o4.id -1 gives 0, o4.id 7 gives 7.
        /// </summary>
        internal static Telbevex.Base.ViewModels.ProjectSelection.ProjectSelectionMembership ToMembership(
            ClientAssetProjectTeamUser c)
        {
                return new Telbevex.Base.ViewModels.ProjectSelection.ProjectSelectionMembership(
                    c.client?.id ?? 0,  c.client?.D ?? "",
                    c.asset?.id ?? 0,   c.asset?.D  ?? "",
                    c.project?.id ?? 0, c.project?.D ?? "", c.project?.B ?? 0,
                    c.o4?.id is int x and not -1 ? x : 0,
                    c.o4?.D ?? "",
                    c.rel4?.rtC ?? 0,
                    c.rel4?.Seq ?? 0);
        }

        /// <summary>
        /// Begin is called with isControllable true; any failure, such as a missing resource, is
        /// swallowed so loading goes on without the spinner.
        /// </summary>
        private void OnLoaded_StartSpinner(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (_spinnerStoryboard == null && Resources["SpinnerSpinStoryboard"] is Storyboard sb)
                {
                    _spinnerStoryboard = sb;
                    _spinnerStoryboard.Begin(this, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Throws when the listing tool fails, so callers must catch; RefreshOrShowRequestAccess
        /// does. All state is reset before the await so stale tiles, focus or filter are never
        /// shown during the reload.
        /// </summary>
        public async Task Init(bool firstTime)
        {
            this.firstTime = firstTime;
            if (firstTime)
                btnCancel.Visibility = System.Windows.Visibility.Collapsed;
            else
                btnCancel.Visibility = System.Windows.Visibility.Visible;

            grdLoading.Visibility   = Visibility.Visible;
            tilesScroll.Opacity      = 0;

            _projects.Clear();
            _focused     = null;
            _lastOpened  = null;
            rail.ItemsSource = null;
            // Empties the detail pane along with the focus reset, so a tile from the previous load
            // is not left displayed.
            detail.Show(null);
            txtPick.Visibility = Visibility.Collapsed;

            pnlClient.Visibility = Visibility.Collapsed;
            btnClient.IsChecked  = false;
            _clients.Clear();
            _allClients  = null;
            _clientFilter     = 0;
            _model       = null;

            // Removes a request-access form left from an earlier empty or failed load, so a second
            // one is not stacked under it.
            pnlEmpty.Children.Clear();

            List<ClientAssetProjectTeamUser> loaded = null;
            try
            {
                var listing = await GeneralContext.Tools.Execute(
                    new Telbevex.L4.Toolbox.Telbevex.Tools.Startup.ProjectSelectionTool(),
                    new Telbevex.L4.Toolbox.Telbevex.Tools.Startup.ProjectSelectionInput());
                // The message falls back from UserMessage to Callinfo to the literal "no detail".
                if (!listing.Success)
                    throw new Exception("AppStartup/ProjectSelection failed: "
                        + (listing.UserMessage ?? listing.Callinfo?.ToString() ?? "no detail"));
                loaded = Interop.TelbevexCompositeShim.ToLegacyProjectSelection(listing.Value);
            }
            finally
            {
                // Runs on success and failure alike, so the loading overlay never stays up after
                // an error.
                grdLoading.Visibility = Visibility.Collapsed;
            }

            List<ClientAssetProjectTeamUser> allCAP = null;

            if (loaded != null)
            {
                // Filtering before the dedupe and the model build keeps hidden projects out of
                // both the tiles and the client counts.
                if (Telbevex.Desktop.Features.DemoMode.IsActive)
                    loaded = loaded.Where(c => Telbevex.Desktop.Features.DemoMode.ShouldList(c.project)).ToList();
                    
                // Tiles come from the deduplicated list, while each tile still receives the full
                // loaded list.
                allCAP = loaded.Distinct(new ClientAssetProjectTeamUser.Comparer()).ToList();

                _model = ProjectSelectionRules.Build(loaded.Select(ToMembership),
                                                     ProjectSelectionMemory.Read(), true);

                foreach (var cap in allCAP)
                {
                    var vm = new ProjectSelectionTile_VM(cap.client, cap.asset, cap.project, loaded);
                    // Matches the model's entry on project, client and asset together, since the
                    // same project can appear under several assets.
                    var entry = _model.Projects.FirstOrDefault(p => p.ProjectId == vm.ProjectId
                                                                 && p.ClientId  == vm.ClientId
                                                                 && p.AssetId   == cap.asset?.id);
                    if (entry?.IsLastOpened == true)
                    {
                        // Prefers the row for the recorded team and falls back to the first row;
                        // with no team recorded the id is 0, which falls through to the first row
                        // unless some row has TeamId 0.
                        int lastTeam = entry.LastOpenedTeam?.TeamId ?? 0;
                        vm.LastOpenedRow = vm.Rows.FirstOrDefault(row => row.TeamId == lastTeam)
                                           ?? vm.Rows.FirstOrDefault();
                        vm.IsLastOpened  = true;
                        // Assigned on every flagged entry, so if several are flagged the last one
                        // in listing order is kept.
                        _lastOpened      = vm;
                    }
                    _projects.Add(vm);
                }
            }


            // Short-circuiting means allCAP.Count is read only when loaded is non-null; an empty
            // result after demo filtering also lands here.
            if (loaded == null || allCAP.Count == 0)
            {
                ShowInlineRequestAccess();
            }
            else
            {
                _clients.AddRange(_model.Organisations.Select(o =>
                    new ClientEntry_VM { ClientId = o.ClientId, Name = o.Name, Count = o.Count }));
                _allClients = new ClientEntry_VM
                   { ClientId = 0, Name = _model.AllOrganisations.Name, Count = _model.AllOrganisations.Count };
                lstClients.ItemsSource  = _clients;
                itmAllClients.Content   = _allClients;

                // Without a switcher the client button is disabled and its chevron hidden, leaving
                // the heading as a fixed label.
                bool fixedClient = !_model.HasSwitcher;
                btnClient.IsEnabled        = !fixedClient;
                icoClientChevron.Visibility = fixedClient
                                             ? Visibility.Collapsed : Visibility.Visible;
                // With no organisations the whole client panel is hidden.
                pnlClient.Visibility        = _clients.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

                // Only the initial filter asks the model to focus the last opened project; menu
                // picks later pass false.
                ApplyClientFilter(_model.DefaultClientId, true);
            }

            try
            {
                // Opacity was set to 0 at the start of Init, so every path here ends visible: the
                // fade, or a direct reset when the resource is missing or Begin throws.
                if (Resources["TilesFadeInStoryboard"] is Storyboard sb)
                    sb.Begin(this, true);
                else
                    tilesScroll.Opacity = 1;
            }
            catch { tilesScroll.Opacity = 1; }



            // Not awaited; the method catches its own errors and hides the badge on failure.
            _ = CheckPendingAccessRequestsAsync();
        }

        private void ApplyClientFilter(int clientId, bool focusLastOpened = false)
        {
            _clientFilter = clientId;
            bool all = clientId == 0;

            foreach (var e in _clients)
                e.IsCurrent = (e.ClientId == clientId);
            if (_allClients != null)
                _allClients.IsCurrent = all;

            // The model supplies the heading, count text, whether tiles show their organisation
            // line, and the preferred start project.
            var view = _model.View(clientId, focusLastOpened);

            var entries        = _projects.Where(p => all || p.ClientId == clientId).ToList();

            // Set on every tile, not just the visible ones, so tiles shown by a later filter are
            // already correct.
            foreach (var e in _projects)
                e.ShowClient = view.ShowOrganisationLine;

            rail.ItemsSource = entries;
            txtClientName.Text = view.Heading;
            txtClientCount.Text = view.CountText;

            // Focus is cleared before a start tile is chosen, so a tile from another client never
            // stays highlighted.
            if (_focused != null)
            {
                _focused.IsFocused = false;
                _focused = null;
            }

            // The start project is used only if it is among the filtered entries; otherwise the
            // detail pane is emptied and the pick prompt shown.
            var want = view.FocusOnStart;
            var start = want != null
                ? entries.FirstOrDefault(p => p.ProjectId == want.ProjectId && p.ClientId == want.ClientId)
                : null;

            if (start != null) SetFocus(start);
            else
            {
                detail.Show(null);
                txtPick.Visibility = Visibility.Visible;
            }
            railScroll.ScrollToTop();
        }
        private void ClientMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes the flyout even when the chosen client is already current.
            btnClient.IsChecked = false;
            if (sender is System.Windows.FrameworkElement fe
                && fe.DataContext is ClientEntry_VM entry
                && entry.ClientId != _clientFilter)
            {
                ApplyClientFilter(entry.ClientId);
            }
        }

        private void SetFocus(ProjectSelectionTile_VM vm)
        {
            // Ignores null and re-focusing the current tile, so the detail pane is not redrawn for
            // nothing.
            if (vm == null || vm == _focused) return;

            if (_focused != null) _focused.IsFocused = false;
            _focused           = vm;
            _focused.IsFocused = true;
            txtPick.Visibility = Visibility.Collapsed;

            detail.Show(_focused);
            ScrollRailTo(_focused);
        }

        private void ScrollRailTo(ProjectSelectionTile_VM vm)
        {
            try
            {
                // The container is null when the card is not generated yet; the rectangle adds 8
                // px above and 8 below (height + 16) so the card is not flush with the edge.
                if (rail.ItemContainerGenerator.ContainerFromItem(vm) is System.Windows.FrameworkElement fe)
                    fe.BringIntoView(new System.Windows.Rect(0, -8, fe.ActualWidth, fe.ActualHeight + 16));
            }
            catch { }
        }

        // Detach first so the card's event is not doubled when the item is recycled.
        private void RailCard_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is ProjectSelectionRailCard card)
            {
                card.FocusRequested -= OnRailCard_FocusRequested;
                card.FocusRequested += OnRailCard_FocusRequested;

                // Covers the case where SetFocus ran before this card existed and ScrollRailTo
                // found no container.
                if (card.DataContext is ProjectSelectionTile_VM vm && vm == _focused)
                    ScrollRailTo(vm);
            }
        }

        private void OnRailCard_FocusRequested(object sender, ProjectSelectionTile_VM vm) => SetFocus(vm);

        private async Task CheckPendingAccessRequestsAsync()
        {
            try
            {
                var pending = await GeneralContext.Tools.Execute(
                    new Telbevex.L4.Toolbox.Telbevex.Tools.Access.ListPendingAccessRequestsTool(),
                    new Telbevex.L4.Toolbox.Telbevex.Tools.Access.ListPendingAccessRequestsInput());
                // A failed call or a null value both count as 0, which hides the badge.
                int count = pending.Success ? pending.Value?.Count ?? 0 : 0;
                if (count > 0)
                {
                    txtPendingCount.Text = count.ToString();
                    pnlPendingRequests.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    pnlPendingRequests.Visibility = System.Windows.Visibility.Collapsed;
                }

            }
            catch
            {
                pnlPendingRequests.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void PendingRequests_Click(object sender, MouseButtonEventArgs e)
        {
            var window = new Telbevex.Desktop.UserPermissions.PendingAccessRequestsWindow();
            CustomChromeLibrary.ModalDialog.Show(window);
            // Recounts once Show returns, so the badge reflects requests handled in the window.
            _ = CheckPendingAccessRequestsAsync();
        }

        /// <summary>
        /// Reuses the flag given to the last Init, so Cancel keeps its visibility.
        /// </summary>
        public async Task Refresh()
        {
            await Init(firstTime);
        }

        private void OnBtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((MainDesktopWindow)System.Windows.Application.Current.MainWindow).ProjectSelection_Cancelled();
        }

        private void OnBtnRefresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshOrShowRequestAccess();
        }

        // A failed reload leaves the screen cleared, so the error is shown, as on the first open,
        // and the inline request-access form, as for an empty listing.
        private async void RefreshOrShowRequestAccess()
        {
            // Being async void, this is the last place an exception from Init can be caught; it
            // would otherwise escape to the dispatcher.
            try
            {
                await Refresh();
            }
            catch (Exception ex)
            {
                Display.Notify("Error", ex.Message, Display2.Category.Error);
                // Init left the tiles at opacity 0 and never reached the fade, so it is restored
                // here.
                tilesScroll.Opacity = 1;
                pnlEmpty.Children.Clear();
                ShowInlineRequestAccess();
            }
        }

        private void ShowInlineRequestAccess()
        {
            // The inline form for the empty state; a submission reloads the listing.
            var rac = new RequestAccessControl();
            rac.Init(false, true);
            rac.Submitted += OnRequestAccess_Submitted;
            pnlEmpty.Children.Add(rac);
        }

        private void OnBtnRequestAccess_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The overlay variant of the form, centered and cancellable, shown over the listing.
            var rac = new RequestAccessControl();
            rac.Init(true, false);
            rac.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            rac.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            rac.Cancelled += OnRequestAccessOverlay_Cancelled;
            rac.Submitted += OnRequestAccessOverlay_Submitted;
            grdOverlay.Children.Add(rac);
            grdOverlay.Visibility = System.Windows.Visibility.Visible;
        }

        private void OnRequestAccessOverlay_Cancelled(object sender, EventArgs e)
        {
            grdOverlay.Children.Clear();
            // Both overlay handlers empty the children first, so the next open starts with a
            // single form.
            grdOverlay.Visibility = System.Windows.Visibility.Hidden;
        }

        private void OnRequestAccessOverlay_Submitted(object sender, EventArgs e)
        {
            grdOverlay.Children.Clear();
            grdOverlay.Visibility = System.Windows.Visibility.Hidden;
            // The overlay is removed before the reload, which may then show the inline form if the
            // listing is still empty.
            RefreshOrShowRequestAccess();
        }

        /// <summary>
        /// Submitting the inline form reloads; if the listing is still empty, Init builds a fresh
        /// form.
        /// </summary>
        private void OnRequestAccess_Submitted(object sender, EventArgs e) => RefreshOrShowRequestAccess();
    }
}
