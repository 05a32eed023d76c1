/*
 * Presents the alert state of one loaded activity. The constructor decodes the activity's E flags
 * into an ActivityAlert and its icon, sets the orphaned, modified and out-of-scope booleans, and
 * grants clearing rights by role. Init then loads the external history recorded since the last
 * acknowledgement, and AcknowledgeDesignChange clears the alert with the user's comment and asks
 * the owner to refresh.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.TrafficRouter.DesktopAE;
using Telbevex.TrafficRouter.DesktopDAD;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Telbevex.Desktop.ActivityDetails.Alerts
{
    public class Alerts_VM : Base_VM
    {
        public ActivityAlert alert { get; private set; }
        public bool CanClearAlert { get; set; }
        private ActivityFullyLoaded _afl;
        public event EventHandler RequiresRefresh;

        private bool _CanSeeDetailedInfo;
        public bool CanSeeDetailedInfo
        {
            get { return _CanSeeDetailedInfo; }
            set
            {
                _CanSeeDetailedInfo = value;
                RaisePropertyChanged("CanSeeDetailedInfo");
            }
        }
        public string UserComment { get; set; }
        public System.Windows.Media.ImageSource Icon { get; set; }
        public bool IsOrphaned { get; set; }
        public bool IsModified { get; set; }
        public bool IsOutOfScope { get; set; }
        private string _LastModified_AE;
        public string LastModified_AE 
        {
            get
            {
                return _LastModified_AE;
            }
            set
            {
                _LastModified_AE=value;
                RaisePropertyChanged("LastModified_AE");
            }
        }
        public string LastModified_SIM { get; set; }
        public ObservableCollection<Tuple<string,string>> ExternalHistoryItems { get; set; }


        /// <summary>
        /// Returns true when any of the OutOfDate, OutOfScope or Orphaned bits is set in E. For
        /// example, E with only the OutOfScope bit gives true, and E of 0 gives false.
        /// </summary>
        public static bool NeedsAlert(int E)
        {
            if ((E & ActivityInstance.ActivityFlags.OutOfDate) == ActivityInstance.ActivityFlags.OutOfDate)
            { return true; }
            if ((E & ActivityInstance.ActivityFlags.OutOfScope) == ActivityInstance.ActivityFlags.OutOfScope)
            {return true;}

            if ((E & ActivityInstance.ActivityFlags.Orphaned) == ActivityInstance.ActivityFlags.Orphaned)
            { return true; }

            return false;
        }


        public Alerts_VM(ActivityFullyLoaded afl)
        {
            _afl = afl;

            // Any positive E creates an alert, even one with none of the three bits above. Zero or
            // a negative value leaves alert null and Icon unset.
            if (_afl.Activity.E > 0)
            {
                alert = new ActivityAlert((ActivityAlert.InfoFlag)_afl.Activity.E);
                Icon = new CachedImage(alert.Icon).ImageSource;
            }
            else
            {
                alert = null;
            }

            ExternalHistoryItems = new ObservableCollection<Tuple<string, string>>();

            if ((_afl.Activity.E & ActivityInstance.ActivityFlags.Orphaned) == ActivityInstance.ActivityFlags.Orphaned)
            {
                IsOrphaned = true;
            }

            if ((_afl.Activity.E & ActivityInstance.ActivityFlags.OutOfDate) == ActivityInstance.ActivityFlags.OutOfDate)
            {
                IsModified = true;
            }

            if ((_afl.Activity.E & ActivityInstance.ActivityFlags.OutOfScope) == ActivityInstance.ActivityFlags.OutOfScope)
            {
                IsOutOfScope = true;
            }

            var role = App.CurrentRole;
            // Only Admin and PMSuper may clear alerts; every other role gets false.
            switch (role)
            {
                case TelbevexConstants.TelbevexRoles.Admin:
                case TelbevexConstants.TelbevexRoles.PMSuper:
                    {
                        CanClearAlert = true; break;
                    }
                default:
                    {
                        CanClearAlert = false; break;
                    }
            }
        }

        /// <summary>
        /// Does nothing without an external match. Otherwise it uses the match's rtB as the
        /// external activity id.
        /// </summary>
        public async Task Init()
        {
            if (_afl.ExternalMatch == null)
            {
                return;
            }

            int DadActivityId = _afl.ExternalMatch.rtB;
            // The last-acknowledged time is stored as a double holding DateTime ticks and is
            // truncated to a long here.
            long LastAcknowledged_Ticks = (long)_afl.Activity.SystemAtts[ActivityInstance.ATaI_LastAcknowledged].DataRec.vDouble();
            var results =  await SingleObjectCalls.GetHistorySince(GeneralContext.pipeDAD, DadActivityId, LastAcknowledged_Ticks);
            // Runs on the UI dispatcher because the bound ObservableCollection must be changed on
            // the UI thread; Invoke blocks until the refill ends.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
            { 
                ExternalHistoryItems.Clear();
                foreach (var item in results)
                { ExternalHistoryItems.Add(item); }
            }));
            // A tick count of 0 gives DateTime.MinValue's date.
            LastModified_AE = "Last acknowledged: " + new DateTime(LastAcknowledged_Ticks).ToLongDateString();
        }
        /// <summary>
        /// Shows failures rather than rethrowing them, and raises RequiresRefresh in both cases.
        /// </summary>
        public async Task AcknowledgeDesignChange()
        {
            try
            {
                var list = new List<ActivityInstance>() { _afl.Activity };
                await Telbevex.Desktop.ContextFunctions.ClearActivityAlert.ClearForActivities(this, list, UserComment);
            }
            catch (Exception ex)
            {
                Globals.Display.Notify_Error(ex.Message, ex);
            }

            RequiresRefresh?.Invoke(this, null);
        }
    }
}
