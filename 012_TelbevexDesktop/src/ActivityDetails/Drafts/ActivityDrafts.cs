/*
 * Provides the desktop's shared activity draft store and the modal dialogue that asks whether to
 * restore a draft. DesktopDrafts creates one JSON file store lazily and can sweep expired drafts
 * in the background without waiting. RestoreDraftWindow shows a DraftPreview as change groups of
 * field rows. Each row can switch between shortened and full saved and draft text, and an optional
 * find box filters rows and hides groups left empty. Ask converts the timestamps to local time,
 * shows the window modally and returns the answer that the buttons or Escape leave in _answer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.ActivityDetails.Drafts;
using Telbevex.UI.Core.ActivityDetails.Drafts;
using Telbevex.WpfInterop;
using CustomChromeLibrary;

namespace Telbevex.Desktop.ActivityDetails.Drafts
{
    public static class DesktopDrafts
    {
        /// <summary>
        /// Lazy with its default thread-safety mode builds the store once even when several threads
        /// ask at the same moment; nothing is created until Store is first read.
        /// </summary>
        private static readonly Lazy<IActivityDraftStore> _store = new Lazy<IActivityDraftStore>(
            () => new JsonFileActivityDraftStore(JsonFileActivityDraftStore.DesktopRoot));

        /// <summary>One store for the whole desktop, whichever window or tab asks.</summary>
        public static IActivityDraftStore Store { get { return _store.Value; } }

        /// <summary>
        /// The 7-day clean-up, run in the background. Its own failure is only traced.
        /// </summary>
        public static void SweepExpiredInBackground()
        {
            // Task.Run returns at once and the task is not awaited, so callers never see its
            // result or exception; the catch below traces any failure instead.
            Task.Run(async () =>
            {
                try
                {
                    int deleted = await Store.DeleteExpiredAsync(DateTime.UtcNow);
                    if (deleted > 0)
                        Trace.TraceInformation($"Activity drafts: deleted {deleted} older than 7 days.");
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Activity drafts: the 7-day clean-up failed - " + ex.Message);
                }
            });
        }
    }

    /// <summary>
    /// Asks whether to continue the changes from a previous session.
    /// </summary>
    public partial class RestoreDraftWindow : CustomChromeWindow
    {
        /// <summary>What one change group looks like in the dialogue box.</summary>
        public sealed class GroupVm : ObservableObject
        {
            private readonly bool _showTitle;
            private bool _isVisible = true;

            public GroupVm(DraftPreviewGroup group, bool showTitle)
            {
                _showTitle = showTitle;
                // Changed-since groups keep their title as given; other groups fall back to
                // "Fields" when the title is blank, e.g. a blank title with a count of 3 gives
                // "Fields · 3".
                TitleText = group.IsChangedSince ? group.Title + " · " + group.Count : (string.IsNullOrWhiteSpace(group.Title) ? "Fields" : group.Title) + " · " + group.Count;
                // The row view models are built once; Filter only toggles their visibility and
                // never rebuilds the list.
                Rows = group.Rows.Select(r => new RowVm(r)).ToList();
            }

            public string TitleText { get; }
            public List<RowVm> Rows { get; }
            public bool ShowTitle { get { return _showTitle; } }

            /// <summary>Whether this group has any row left with hits: the group controls are
            /// hidden otherwise, instead of being left with a dangling heading.</summary>
            public bool IsVisible
            {
                get { return _isVisible; }
                private set { SetProperty(ref _isVisible, value); }
            }

            public void Filter(string text)
            {
                // An empty needle shows every row; otherwise a row stays visible when its Label
                // contains the text, ignoring case under the current culture, e.g. "due" matches
                // "Due Date".
                foreach (RowVm row in Rows)
                    row.IsVisible = text.Length == 0 || row.Label.Contains(text, StringComparison.CurrentCultureIgnoreCase);

                // A group with no rows ends up hidden after any filter pass, even an empty one;
                // SetProperty raises a change only when the value differs.
                IsVisible = Rows.Any(r => r.IsVisible);
            }
        }

        /// <summary>What one changed field looks like in the dialogue box.</summary>
        public sealed class RowVm : ObservableObject
        {
            private readonly DraftPreviewRow _row;
            private bool _isExpanded;
            private bool _isVisible = true;

            public bool IsVisible
            {
                get { return _isVisible; }
                set { SetProperty(ref _isVisible, value); }
            }

            public RowVm(DraftPreviewRow row)
            {
                _row = row;
                // The command only flips IsExpanded; the setter raises the notifications for the
                // text.
                ToggleCommand = new RelayCommand(() => { IsExpanded = !IsExpanded; });
            }

            public string Label { get { return _row.Label; } }
            public bool ChangedSince { get { return _row.ChangedSince; } }
            public string ChangedSinceTag { get { return "Changed since"; } }
            /// <summary>
            /// True when either the saved text or the draft text was cut.
            /// </summary>
            public bool CanExpand { get { return _row.SavedNowIsCut || _row.DraftIsCut; } }
            public System.Windows.Input.ICommand ToggleCommand { get; }

            public bool IsExpanded
            {
                get { return _isExpanded; }
                set
                {
                    // SetProperty returns false when the value is unchanged, and then nothing more
                    // is raised. The three computed properties below have no setters, so their
                    // changes must be announced here.
                    if (!SetProperty(ref _isExpanded, value))
                        return;

                    OnPropertyChanged(nameof(SavedText));
                    OnPropertyChanged(nameof(DraftText));
                    OnPropertyChanged(nameof(ToggleText));
                }
            }

            public string SavedText { get { return _isExpanded ? _row.SavedNow : _row.SavedNowShort; } }
            public string DraftText { get { return _isExpanded ? _row.Draft : _row.DraftShort; } }
            public string ToggleText { get { return _isExpanded ? "Show less" : "Show all"; } }
        }

        /// <summary>
        /// Stays null until Finish runs, so any close that bypasses Finish leaves the answer null.
        /// </summary>
        private bool? _answer;
        private readonly List<GroupVm> _groups;

        private RestoreDraftWindow(DraftPreview preview, DateTime draftSavedLocal, DateTime? savedSinceLocal)
        {
            InitializeComponent();

            // Read once, so the lead text and the saved-since line measure against the same
            // moment.
            DateTime now = DateTime.Now;
            Title = ActivityDraftText.CaptionFor(preview);
            txtLead.Text = ActivityDraftText.Lead(preview, draftSavedLocal, now);
            txtHint.Text = ActivityDraftText.Hint(preview);
            btnRestore.Content = ActivityDraftText.RestoreButton(preview);

            // With SavedSince, the banner shows (using now when no valid time was passed) and
            // Restore is restyled as a secondary button; otherwise Restore becomes the default
            // button, which Enter activates.
            if (preview.SavedSince)
            {
                bdrSavedSince.Visibility = Visibility.Visible;
                txtSavedSince.Text = ActivityDraftText.SavedSinceLead(preview, savedSinceLocal ?? now, now);

                Style secondary = TryFindResource("GhostButton_withIconAndText") as Style;
                if (secondary != null)
                {
                    btnRestore.Style = secondary;
                    // A local Background value would override the style's setter, so it is cleared
                    // to let the new style's background apply.
                    btnRestore.ClearValue(Control.BackgroundProperty);
                }
            }
            else
            {
                btnRestore.IsDefault = true;
            }

            string dropped = ActivityDraftText.DroppedLine(preview);
            if (dropped.Length > 0)
            {
                txtDropped.Text = dropped;
                txtDropped.Visibility = Visibility.Visible;
            }

            // The find panel, the count and the text handler are set up only for non-inline
            // previews, so inline previews never filter.
            if (!preview.ShowInline)
            {
                pnlFind.Visibility = Visibility.Visible;
                txtCount.Text = preview.ChangeCount + " changes";
                txtFind.TextChanged += (_, __) => ApplyFind(txtFind.Text);
            }

            // In the non-inline layout every group shows its title; inline, only changed-since
            // groups do.
            _groups = preview.Groups.Select(g => new GroupVm(g, !preview.ShowInline || g.IsChangedSince)).ToList();
            lstGroups.ItemsSource = _groups;

            btnRestore.Click += (_, __) => Finish(true);
            btnDiscard.Click += (_, __) => Finish(false);
            PreviewKeyDown += OnPreviewKeyDown;
        }

        private void Finish(bool answer)
        {
            // The answer is kept in _answer as well as DialogResult, because Ask returns _answer.
            _answer = answer;
            DialogResult = answer;
        }

        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes without an answer, which keeps the draft.
            if (e.Key != System.Windows.Input.Key.Escape)
                return;

            // Marking the key handled stops other handlers from acting on Escape.
            e.Handled = true;
            _answer = null;
            Close();
        }

        private void ApplyFind(string text)
        {
            // A null box becomes empty and spaces are trimmed, so a blank box shows everything
            // again.
            string needle = (text ?? string.Empty).Trim();
            foreach (GroupVm group in _groups)
                group.Filter(needle);
        }

        /// <summary>
        /// Restore returns true, discard returns false; any other close returns null.
        /// </summary>
        public static bool? Ask(Window owner, DraftPreview preview, DateTime draftSavedUtc, long? savedSinceTicks)
        {
            // Only ticks from 1 up to DateTime.MaxValue.Ticks are converted, since the DateTime
            // constructor throws outside its range. Missing, zero or negative values give null,
            // and the window then falls back to the current time.
            DateTime? savedSinceLocal = savedSinceTicks.HasValue && savedSinceTicks.Value > 0
                && savedSinceTicks.Value <= DateTime.MaxValue.Ticks
                ? new DateTime(savedSinceTicks.Value, DateTimeKind.Utc).ToLocalTime()
                : (DateTime?)null;

            // SpecifyKind makes ToLocalTime treat the draft time as UTC whatever kind it arrives
            // with.
            RestoreDraftWindow window = new RestoreDraftWindow(
                preview, DateTime.SpecifyKind(draftSavedUtc, DateTimeKind.Utc).ToLocalTime(), savedSinceLocal);

            ModalDialog.Show(window, owner);
            // Read after ModalDialog.Show returns, so it holds whatever Finish or the Escape
            // handler left there.
            return window._answer;
        }
    }
}
