using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Desktop.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.AppWorkflows
{
    /// <summary>
    /// Tracks the server's background save jobs, polls the ones still running,
    /// and tells the user about finished jobs that no longer have a sheet open.
    /// </summary>
    public class ChangeSetJobMonitor
    {
        // How often the running jobs are polled.
        private const double PollIntervalSeconds = 3d;

        // A finished, successful job stays on the tray this long before it is removed.
        private const double FinishedLingerSeconds = 5d;

        /// <summary>
        /// Created once on first Track and then reused; stopped when nothing needs polling and
        /// restarted by EnsureTimer.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// Guards against a tick starting while the previous one is still awaiting server calls,
        /// since DispatcherTimer keeps firing during awaits.
        /// </summary>
        private bool _polling;

        /// <summary>
        /// Zero means no project recorded yet; ProjectOpenedAsync compares against it to decide
        /// whether to clear the tray.
        /// </summary>
        private int _projectId;

        public ObservableCollection<TrackedJob_VM> Jobs { get; } = new ObservableCollection<TrackedJob_VM>();

        public int RunningCount => Jobs.Count(j => !j.IsFinished);

        public int FailedCount => Jobs.Count(j => j.IsFailed);

        /// <summary>
        /// Keyed by the JOB: each job id is its own entry, and a job that is
        /// tracked again keeps its entry, only taking the new sheet.
        /// </summary>
        public TrackedJob_VM Track(int jobId, string name, IReadOnlyList<int> orderedActivityIds, Spreadsheet_VM sheet, IReadOnlyDictionary<int, string> activityNames = null)
        {
            TrackedJob_VM existing = Jobs.FirstOrDefault(j => j.JobId == jobId);
            if (existing == null)
            {
                existing = new TrackedJob_VM(jobId, name, orderedActivityIds, sheet, activityNames);
                Jobs.Add(existing);
            }
            else if (sheet != null)
            {
                existing.SetSheet(sheet);
            }

            // Only fills the project id when none is set, so tracking a job never overwrites the
            // project the tray belongs to.
            if (_projectId == 0)
            {
                _projectId = GeneralContext.proj?.id ?? 0;
            }
            RaiseChanged();
            EnsureTimer();
            return existing;
        }

        public TrackedJob_VM ForSheet(Spreadsheet_VM sheet)
        {
            // Unfinished jobs first, then the most recent one.
            return Jobs.Where(j => j.IsForSheet(sheet))
                       .OrderBy(j => j.IsFinished)
                       .ThenByDescending(j => j.JobId)
                       .FirstOrDefault();
        }

        /// <summary>
        /// Find a running job that has lost its sheet and whose name matches
        /// this scope, and put the sheet back on it.
        /// </summary>
        public TrackedJob_VM Adopt(Spreadsheet_VM sheet, string scopeName)
        {
            if (sheet == null)
            {
                return null;
            }

            // The match rebuilds the expected job name from the job's own activity total and this
            // scope, so the name format must stay the same as when the job was submitted.
            TrackedJob_VM job = Jobs.FirstOrDefault(j => !j.IsFinished
                                                         && !j.HasLiveSheet
                                                         && string.Equals(j.Info.Name, ChangeSetJobRules.JobName(j.Info.ActivitiesTotal, scopeName), StringComparison.Ordinal));
            if (job == null)
            {
                return null;
            }
            job.SetSheet(sheet);
            RaiseChanged();
            return job;
        }

        /// <summary>
        /// A spreadsheet went away. Any job still pointing at it lets go of it.
        /// </summary>
        public void DetachSheet(Spreadsheet_VM sheet)
        {
            bool changed = false;
            // ToList takes a snapshot before the jobs are changed, so the query is not re-run
            // while entries are updated.
            foreach (TrackedJob_VM job in Jobs.Where(j => j.IsForSheet(sheet)).ToList())
            {
                job.SetSheet(null);
                changed = true;
            }
            if (changed)
            {
                RaiseChanged();
            }
        }

        public void Dismiss(TrackedJob_VM job)
        {
            if (job != null && Jobs.Remove(job))
            {
                RaiseChanged();
            }
        }

        /// <summary>
        /// Forget every job and stop polling.
        /// </summary>
        public void Clear()
        {
            _timer?.Stop();
            _projectId = 0;
            // Skips the Changed event when there was nothing to clear, but the timer and project
            // id are reset either way.
            if (Jobs.Count == 0)
            {
                return;
            }
            Jobs.Clear();
            RaiseChanged();
        }

        /// <summary>
        /// The project has opened. A different project clears the tray; then the
        /// server is asked for every unfinished job.
        /// </summary>
        public async Task ProjectOpenedAsync(int projectId)
        {
            // Reopening the same project keeps the tracked jobs, including their sheets, and only
            // merges in the server's list.
            if (projectId != _projectId)
            {
                Clear();
            }
            _projectId = projectId;
            await RestoreUnfinishedAsync();
        }

        /// <summary>
        /// Ask the server what is unfinished and bring the tray in line.
        /// </summary>
        public async Task RestoreUnfinishedAsync()
        {
            try
            {
                List<ChangeSetJobInfo> unfinished = await ChangeSetJobs.ListUnfinishedAsync()
                                                    ?? new List<ChangeSetJobInfo>();

                foreach (ChangeSetJobInfo listed in unfinished)
                {
                    // Null entries and job ids of zero or less are skipped because polling by id
                    // needs a real server job.
                    if (listed == null || listed.JobId <= 0)
                    {
                        continue;
                    }
                    // Restored jobs have no activity list or sheet; a sheet can be attached later
                    // through Adopt.
                    TrackedJob_VM vm = Track(listed.JobId, listed.Name, Array.Empty<int>(), sheet: null);
                    vm.Update(listed);
                }
                RaiseChanged();
            }
            catch (Exception ex)
            {
                // A failed listing only leaves a trace, so opening a project never fails because
                // the job list is unavailable.
                Trace.TraceWarning("Background saves: could not list unfinished jobs: " + ex.Message);
            }
        }

        private void EnsureTimer()
        {
            if (_timer == null)
            {
                // Falls back to the current thread's dispatcher when no WPF application exists.
                var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
                _timer = new DispatcherTimer(DispatcherPriority.Background, dispatcher)
                {
                    Interval = TimeSpan.FromSeconds(PollIntervalSeconds),
                };
                _timer.Tick += OnTick;
            }
            // Starting only when needed and not already running means Track can call this on every
            // add without queuing extra starts.
            if (NeedsTimer() && !_timer.IsEnabled)
            {
                _timer.Start();
            }
        }

        private bool NeedsTimer()
        {
            if (!ChangeSetJobRules.ShouldPoll(Jobs.Select(j => j.Info)))
            {
                // Keep ticking while a successful job is still waiting to be removed.
                return Jobs.Any(j => j.IsFinished && !j.IsFailed);
            }
            return true;
        }

        private async void OnTick(object sender, EventArgs e)
        {
            if (_polling)
            {
                return;
            }
            _polling = true;
            try
            {
                // The snapshot lets jobs be dismissed or cleared while a server call is awaited
                // without breaking the loop.
                foreach (TrackedJob_VM job in Jobs.Where(j => !j.IsFinished).ToList())
                {
                    try
                    {
                        ChangeSetJobInfo info = await ChangeSetJobs.GetAsync(job.JobId);
                        // The job may have been dismissed during the await, so results for jobs no
                        // longer in the tray are dropped.
                        if (info != null && Jobs.Contains(job))
                        {
                            job.Update(info);
                        }
                    }
                    catch (Exception ex)
                    {
                        // One failed poll is logged and the other jobs are still polled; the job
                        // stays unfinished and is tried next tick.
                        Trace.TraceWarning($"Background saves: poll of job {job.JobId} failed: {ex.Message}");
                    }
                }

                DateTime now = DateTime.UtcNow;
                // Successful jobs are removed once they have been seen finished for at least 5
                // seconds, e.g. seen at 10:00:00 and gone on the first tick at or after 10:00:05;
                // failed jobs stay until dismissed.
                foreach (TrackedJob_VM done in Jobs.Where(j => j.IsFinished
                                                               && !j.IsFailed
                                                               && j.FinishedSeenUtc.HasValue
                                                               && (now - j.FinishedSeenUtc.Value).TotalSeconds >= FinishedLingerSeconds).ToList())
                {
                    Jobs.Remove(done);
                }
                NotifyFinishedWithoutSheet();
                RaiseChanged();
            }
            finally
            {
                _polling = false;
                // Runs in finally so the timer also stops after an exception once no running or
                // lingering job remains.
                if (_timer != null && !NeedsTimer())
                {
                    _timer.Stop();
                }
            }
        }

        private void NotifyFinishedWithoutSheet()
        {
            // FinishHandled makes each finished job produce at most one notice; jobs with a live
            // sheet are left for that sheet to report.
            foreach (TrackedJob_VM job in Jobs.Where(j => j.IsFinished && !j.FinishHandled && !j.HasLiveSheet).ToList())
            {
                job.FinishHandled = true;
                if (job.IsFailed)
                {
                    Telbevex.Desktop.Display.Notify("Some activities were not saved",
                        job.Name + Environment.NewLine + job.BandText,
                        Telbevex.WpfInterop.Display2.Category.Error);
                }
                else
                {
                    Telbevex.Desktop.Display.Notify("Success",
                        $"{job.Name}{Environment.NewLine}{job.BandText}{Environment.NewLine}Transaction id: {job.JobId}",
                        Telbevex.WpfInterop.Display2.Category.Success);
                }
            }
        }

        private void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Changed;
    }
}
