/*
 * Builds the activity list's rows from a set of activities. Init clears the old rows, records the
 * count and the empty state, and picks the date column caption. When LoadUserComments is set, it
 * fetches the latest user-driven events for all activities in one batch. Each activity then
 * becomes a row view model that shares a new image cache and carries its last-modified time in
 * local time and its matching event.
 */
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.GeneralControls.ActivityListView
{
    public class ActivityListView_VM : Base_VM
    {
        public ActivityListView_VM() 
        {
            activities = new ObservableCollection<ActivityListItem_VM>();
        }

        public ObservableCollection<ActivityListItem_VM> activities { get; set; }

        public int ActivityCount { get; set; }

        public CachedImages _cachedImages;

        public string colDateHeaderCaption;

        public bool LoadUserComments;

        private bool _HasZeroItems;
        public bool HasZeroItems
        {
            get { return _HasZeroItems; }
            set { _HasZeroItems = value; RaisePropertyChanged("HasZeroItems");}
        }


        public async Task Init(IEnumerable<ActivityInstance> ais, int context)
        {
            activities.Clear();

            // Null is treated as zero items here, and ais is replaced by an empty sequence.
            HasZeroItems = (ais == null ? true : ais.ToList().Count == 0);
            ais = ais ?? Enumerable.Empty<ActivityInstance>();

            ActivityCount = ais.ToList().Count;

            _cachedImages = new CachedImages();

            // Context values 1 and 2 set the caption; any other value leaves the caption that an
            // earlier Init set.
            if (context == 1)
            {
                colDateHeaderCaption = "Last Modified";
            }
            if (context == 2)
            {
                colDateHeaderCaption = "Due Date";
            }

            List<Obj> ude_objs = null;

            if (LoadUserComments)
            {
                // Collects distinct positive event ids so that each event is fetched only once.
                // For example, ids 5, 5, 0 and 8 produce a single request for 5 and 8.
                List<int> ids = new List<int>();
                foreach (ActivityInstance ai in ais)
                {
                    if (ai.LastUserDrivenEvent_id > 0)
                    {
                        if (!ids.Contains(ai.LastUserDrivenEvent_id))
                        {
                            ids.Add(ai.LastUserDrivenEvent_id);
                        }
                    }
                }

                if (ids.Count > 0)
                {
                    ude_objs = await Tools.AE.GetObjsAsync(ids);
                }
            }


            foreach (ActivityInstance ai in ais)
            {
                DateTime? lmdt = null;

                // Ticks are read as UTC and shown in local time; null or non-positive ticks leave
                // the date null.
                if (ai.LastModifiedDateTicks != null && ai.LastModifiedDateTicks > 0)
                {
                    lmdt = new DateTime(ai.LastModifiedDateTicks.GetValueOrDefault(), DateTimeKind.Utc).ToLocalTime();
                }

                ActivityListItem_VM vm = new ActivityListItem_VM(ai, lmdt, _cachedImages);

                activities.Add(vm);

                if (LoadUserComments && ude_objs != null && ude_objs.Count > 0)
                {
                    // An activity whose event id is 0, or whose event was not returned, gets no
                    // comment. A matched object is cast to UserDrivenEvent.
                    if (ai.LastUserDrivenEvent_id > 0)
                    {
                        foreach (Obj o2 in ude_objs)
                        {
                            if (ai.LastUserDrivenEvent_id == o2.id)
                            {
                                vm._ude = (UserDrivenEvent)o2;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
