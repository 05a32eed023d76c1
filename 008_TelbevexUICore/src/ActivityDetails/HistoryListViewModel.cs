/*
 * Builds the history rows shown for an activity instance, a wrapper's referenced files, a pivot
 * tree or an activity ruleset. Each InitAsync overload replaces Items, gets user-driven events
 * through the AE toolset (or takes the wrapper's files), and wraps each one in a
 * HistoryItemViewModel that shares the injected services. The event-based overloads collect
 * distinct user ids so the session can load user and team names in one call, then pass the rows to
 * ChangeLogTimeline.Arrange. IsAttachmentsOnly must be set before the activity overload runs,
 * because that overload reads it while building.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base;
using Telbevex.Base.ViewModels.ActivityDetails;
using Telbevex.Base.ViewModels;
using Telbevex.UI.Core.Toolsets;
using Telbevex.UI.Core.Abstractions;

namespace Telbevex.UI.Core.ActivityDetails
{
    public class HistoryListViewModel
    {
        readonly AeToolset _ae;
        readonly IFileCache _files;
        readonly ISessionContext _session;
        readonly IDialogService _dialogs;
        readonly INotificationService _notifications;
        readonly IActivityNavigator _navigator;
        readonly IAttachmentFactory _attachments;

        /// <summary>
        /// Each InitAsync assigns a new list instead of clearing this one, so a caller holding the
        /// old reference keeps the old rows.
        /// </summary>
        public List<HistoryItemViewModel> Items { get; private set; } = new();

        /// <summary>
        /// Only the activity-instance overload reads this flag.
        /// </summary>
        public bool IsAttachmentsOnly { get; set; }

        /// <summary>
        /// Only the activity overload fills this, and only when not in attachments-only mode; the
        /// other overloads leave it empty.
        /// </summary>
        public List<ChangeLogPathStep> Path { get; private set; } = new();

        public HistoryListViewModel(
            AeToolset ae,
            IFileCache files,
            ISessionContext session,
            IDialogService dialogs,
            INotificationService notifications,
            IActivityNavigator navigator,
            IAttachmentFactory attachments)
        {
            _ae = ae;
            _files = files;
            _session = session;
            _dialogs = dialogs;
            _notifications = notifications;
            _navigator = navigator;
            _attachments = attachments;
        }

        void ArrangeTimeline()
        {
            ChangeLogTimeline.Arrange(Items);
        }

        void BuildPath()
        {
            Path = ChangeLogTimeline.BuildPath(Items, 6);
        }

        /// <summary>
        /// Gives every row the same service instances this view model holds.
        /// </summary>
        HistoryItemViewModel NewItem(UserDrivenEvent? ude, bool showOpenButton, bool showImagePreview)
        {
            return new HistoryItemViewModel(
                ude, showOpenButton, showImagePreview,
                _ae, _files, _session, _dialogs, _notifications, _navigator, _attachments);
        }

        public async Task InitAsync(ActivityInstance? ai, bool showImagePreview)
        {
            Items = new();
            Path = new();

            var userTelbevex_ids = new List<int>();
            var udes = new List<UserDrivenEvent>();

            if (ai is not null)
            {
                // Events are cached on the instance and fetched only when null, so an already
                // present empty list is not fetched again.
                if (ai.UserDrivenEvents is null)
                {
                    try
                    {
                        ai.UserDrivenEvents = await _ae.GetUserEventsForActivityAsync(ai.id, _session.TeamAEId, true);
                    }
                    catch (Exception ex)
                    {
                        // A failed fetch is only logged; ai.UserDrivenEvents stays null and the
                        // fallback below yields an empty list.
                        Console.WriteLine(ex);
                    }
                }
                udes = ai.UserDrivenEvents ?? new();
            }

            if (IsAttachmentsOnly && ai is not null)
            {
                var children = await _ae.GetRelChildMatchesAsync((int)RelTypes.ActivityInstance_BlobFile, new List<int>() { ai.id });

                if (children is not null && children.Count > 0)
                {
                    // Maps each child file id to its sequence; duplicate idC values would make
                    // ToDictionary throw.
                    var idC_seq = children.ToDictionary(r => r.idC, r => r.Seq);

                    foreach (var ude in udes)
                    {
                        if (ude.Files is not null)
                        {
                            foreach (var f in ude.Files)
                            {
                                // Files without a matching child keep their current
                                // AttachmentSequence.
                                if (idC_seq.TryGetValue(f.id, out var s))
                                    f.AttachmentSequence = s;
                            }

                            // A sequence of 0 counts as unset and sorts last, so sequences 3, 0, 1
                            // become 1, 3, 0.
                            ude.Files = ude.Files.OrderBy(f => f.AttachmentSequence == 0 ? int.MaxValue : f.AttachmentSequence).ToList();
                        }
                    }

                    // Events sort by the smallest positive sequence among their files; with null
                    // files or no positive sequence they get int.MaxValue and go last. For
                    // example, an event with sequences {0, 4} sorts after one with {2}.
                    udes = udes.OrderBy(u =>
                        u.Files is var files && files is null
                            ? int.MaxValue
                            : files.Where(f => f.AttachmentSequence > 0).Select(f => f.AttachmentSequence).DefaultIfEmpty(int.MaxValue).Min()
                    ).ToList();
                }
            }

            foreach (var ude in udes)
            {
                var row = NewItem(ude, showOpenButton: ai is null, showImagePreview);
                row.ShowAttachmentsOnly = IsAttachmentsOnly;

                // The row's ude can be null, and such rows are skipped before icons or user ids
                // are touched.
                if (row.ude is null)
                    continue;

                // In attachments-only mode, rows with no attachments are left out.
                if (row.ShowAttachmentsOnly && row.Attachments.Count <= 0)
                    continue;

                row.SetIcons();
                Items.Add(row);

                // Collects each positive user id once for the single name lookup below.
                if (row.UserTelbevex_id > 0 && !userTelbevex_ids.Contains(row.UserTelbevex_id))
                    userTelbevex_ids.Add(row.UserTelbevex_id);
            }

            // Names are loaded after all rows exist and are skipped when no row has a user id.
            if (userTelbevex_ids.Count > 0)
                await _session.LoadUserAndTeamNames(userTelbevex_ids);

            ArrangeTimeline();

            if (!IsAttachmentsOnly)
                BuildPath();
        }

        public async Task InitAsync(DadObjectWrapper? sow)
        {
            Items = new();
            Path = new();

            // A null wrapper or an empty file list leaves both lists empty.
            if (sow?.RefFiles is null || sow.RefFiles.Count == 0)
                return;

            foreach (var xo in sow.RefFiles)
            {
                var afo = _attachments.FromExternalFile(xo);
                // Every attachment built here is forced to be treated as a non-image.
                afo.IsImage = false;

                var xo_ude = new HistoryItemViewModel(sow, afo, _ae, _files, _session, _dialogs, _notifications, _navigator);

                // The filename is awaited before the row is added; this overload neither arranges
                // the timeline nor loads user names.
                await afo.GetFilename();
                Items.Add(xo_ude);
            }
        }

        public async Task InitAsync(Telbevex.Base.Objects.PivotTree.PivotTree? pt, bool showImagePreview)
        {
            Items = new();

            var userTelbevex_ids = new List<int>();
            var udes = new List<UserDrivenEvent>();

            // The tree must have a positive id, or no events are fetched and Items stays empty.
            if (pt is not null && pt.id > 0)
            {
                try
                {
                    udes = await _ae.GetUserEventsForPivotTreeAsync(pt.id);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            AddSimpleRows(udes, showImagePreview, userTelbevex_ids);

            if (userTelbevex_ids.Count > 0)
                await _session.LoadUserAndTeamNames(userTelbevex_ids);

            Path = new();
            ArrangeTimeline();
        }

        public async Task InitAsync(ActivityRuleset? ar, bool showImagePreview)
        {
            Items = new();

            var userTelbevex_ids = new List<int>();
            var udes = new List<UserDrivenEvent>();

            if (ar is not null && ar.id > 0)
            {
                try
                {
                    udes = await _ae.GetUserEventsForActivityRulesetAsync(ar.id);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            AddSimpleRows(udes, showImagePreview, userTelbevex_ids);

            if (userTelbevex_ids.Count > 0)
                await _session.LoadUserAndTeamNames(userTelbevex_ids);

            Path = new();
            ArrangeTimeline();
        }

        /// <summary>
        /// Shared by the pivot tree and ruleset overloads. These rows never show an open button and
        /// skip attachment filtering. It appends to Items and adds distinct positive user ids to
        /// the caller's list.
        /// </summary>
        void AddSimpleRows(List<UserDrivenEvent> udes, bool showImagePreview, List<int> userTelbevex_ids)
        {
            foreach (var ude in udes)
            {
                var row = NewItem(ude, showOpenButton: false, showImagePreview);
                if (row.ude is null)
                    continue;

                row.SetIcons();
                Items.Add(row);

                if (row.UserTelbevex_id > 0 && !userTelbevex_ids.Contains(row.UserTelbevex_id))
                    userTelbevex_ids.Add(row.UserTelbevex_id);
            }
        }
    }
}
