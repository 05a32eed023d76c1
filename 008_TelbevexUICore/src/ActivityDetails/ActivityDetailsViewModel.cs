using System;
using System.Diagnostics;
using System.Threading.Tasks;

using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.AE.Tools.Activities;
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core.Abstractions;

namespace Telbevex.UI.Core.ActivityDetails
{
	/// <summary>Activity details page state: loads the activity and reports whether it
	/// is still available in the current scope.
	/// Extends <see cref="BusyViewModelBase"/> for the property-changed / busy
	/// scaffolding.</summary>
	public class ActivityDetailsViewModel : BusyViewModelBase
    {
        private readonly ToolDispatcher _tools;
        private readonly ISessionContext _session;
        private readonly INotificationService _notifications;

        private bool _isActivityLoaded = false;
        public int activity_id { get; }

		public ActivityFullyLoaded afl { get; private set; }
		public ActivityStateForAppScope StateForAppScope { get; private set; }

		public bool IsActivityLoaded
		{
			get { return _isActivityLoaded; }
			set { SetProperty(ref _isActivityLoaded, value); }
		}

		public ActivityDetailsViewModel(int activityId, ToolDispatcher tools, ISessionContext session, INotificationService notifications)
        {
            _tools = tools;
            _session = session;
            _notifications = notifications;
            activity_id = activityId;
            // Default message, replaced by a more specific refusal from the load result when one
            // is found.
            ShowActivityIsNoLongerVisibleMsg = $"Activity id {activityId} is no longer available. It may have been deleted or is outside of your current scope.";
            Update_Busy_Status(true, "Initialising...");
        }

		private bool _isActivityValid = false;
		public bool IsActivityValid
		{
			get	{ return _isActivityValid; }
			set	{ SetProperty(ref _isActivityValid, value); }
		}

		private bool _showActivityIsNoLongerVisible;
		public bool ShowActivityIsNoLongerVisible
		{
			get { return _showActivityIsNoLongerVisible; }
			set
			{
				SetProperty(ref _showActivityIsNoLongerVisible, value);
			}
		}

		private string _showActivityIsNoLongerVisibleMsg;
		public string ShowActivityIsNoLongerVisibleMsg
		{
			get { return _showActivityIsNoLongerVisibleMsg; }
			set
			{
				SetProperty(ref _showActivityIsNoLongerVisibleMsg, value);
			}
		}

        //This VM sets everything up so that the user only has to visually scroll through things.
        public async Task Init_ActivityFullyLoaded()
        {
		    // Loads only once; a later call after a successful load does nothing. Reset leaves an
		    // empty Activity, so the next call loads again.
		    if (afl == null || afl.Activity == null)
		    {
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                // Reset the bound flags and show the busy indicator while downloading.
                IsActivityLoaded = false;
				IsActivityValid = false;
                // Both flags are cleared before the download so the view never shows stale state
                // from an earlier load.
                Update_Busy_Status(true, "Downloading activity...");

				try
				{
					// The tool reports an off-scope, denied, or missing activity as a failed result,
					// so it yields a safe "no longer available" result rather than a raw
					// forbidden/not-found error escaping this load. The world object wrapper is
					// loaded too: the status and external-object panels show it.
					var r = await _tools.Execute<LoadFullActivityInput, ActivityFullyLoaded>(
						new LoadFullActivityTool(),
						new LoadFullActivityInput(activity_id, IncludeDadWrapper: true));
					// Value is read before Success is checked; a failed load may still carry a
					// value.
					afl = r.Value;
					if (!r.Success)
					{
						// UserMessage carries the detail; the call info messages are the fallback.
						var why = r.UserMessage ?? (r.Callinfo?.msgs is { Count: > 0 } list ? string.Join(" | ", list) : null);
						var refusal = ActivityTeamWriteRules.RefusalIn(why);
						if (refusal != null)
							ShowActivityIsNoLongerVisibleMsg = refusal;
					}

					if (afl != null && afl.Activity != null)
					{
						// The activity counts as valid only when the session has a state for its C
						// value in the app scope; otherwise the page reports it unavailable.
						StateForAppScope = _session.GetActivityStateForAppScope(afl.Activity.C);

						if (StateForAppScope != null)
						{
							//You got an activity AND states that are active for your team.
							IsActivityValid = true;
							IsActivityLoaded = true;
						}
						else
						{
							ShowActivityIsNoLongerVisible = true;
						}
					}
					else
					{
						ShowActivityIsNoLongerVisible = true;
					}
				}
				catch (Exception ex)
				{
					// Exceptions are shown to the user but leave both flags false and do not show
					// the unavailable message.
					_notifications.Notify("Error Loading Activity", ex.Message, Abstractions.NotificationCategory.Error);
				}
				finally
				{
                    // Timing and busy-indicator clearing run on every path, including failures.
                    Trace.TraceInformation($"Init_ActivityFullyLoaded took {sw.ElapsedMilliseconds}ms");
                    Update_Busy_Status(false, "");
                }
            }
        }

        public virtual void Reset()
		{
			//Start fresh
			this.afl = new ActivityFullyLoaded();
		}
    }
}
