/*
 * Holds the context-menu selection, sorted into activity instances (each with its team relations)
 * and world objects, so that menu functions can read it when they decide whether to show and when
 * they run. A PrepForPopupAsync overload must run first. It clears the old state and classifies
 * the new selection. For team roles it loads relations, and then it asks IsAnyMenuItemValidAsync
 * whether any item applies. StatusCatalogue picks the destination statuses for a role, and
 * AddChangeStatusItems turns them into change-status menu items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ContextFunctions
{
    public class BaseMenu : WpfInterop.BaseContextFunctions.BaseMenu
    {
        /// <summary>
        /// Image cache handed to the menu items built here.
        /// </summary>
        protected CachedImages ci { get; set; }
        /// <summary>
        /// One entry per selected activity, in selection order, paired with its team relations. The
        /// list of relations is empty for roles that do not load them.
        /// </summary>
        public List<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>> Selected_Activities_And_TeamRelations { get; protected set; }
        /// <summary>
        /// Every overload replaces this list; the general overload fills it with the XObjs found in
        /// the mixed selection.
        /// </summary>
        public List<XObj> Selected_XObjs { get; private set; }

        /// <summary>
        /// Activities the signed-on user is personally assigned to. Populated by PrepForPopupAsync
        /// for the team member role when activities are selected; null otherwise.
        /// </summary>
        public HashSet<int> MyAssignedActivityIds { get; private set; }

        protected BaseMenu() : base() { ci = new CachedImages(); }

        /// <summary>
        /// PC, PCA and PV share the PC list, and TL, TLA and TV share the TL list. Any other role
        /// gets null, which AddChangeStatusItems takes to mean no status items.
        /// </summary>
        public static List<Telbevex.Base.DestinationStatus_Base> StatusCatalogue(Telbevex.Base.TelbevexConstants.TelbevexRoles role)
        {
            var dsWpf = new Telbevex.Desktop.ChangeActivityStatus2.DestinationStatuses_WPF();

            switch (role)
            {
                case Base.TelbevexConstants.TelbevexRoles.PC:
                case Base.TelbevexConstants.TelbevexRoles.PCA:
                case Base.TelbevexConstants.TelbevexRoles.PV:
                    return dsWpf.GetForPC();
                case Base.TelbevexConstants.TelbevexRoles.PE:
                    return dsWpf.GetForPE();
                case Base.TelbevexConstants.TelbevexRoles.TL:
                case Base.TelbevexConstants.TelbevexRoles.TLA:
                case Base.TelbevexConstants.TelbevexRoles.TV:
                    return dsWpf.GetForTL();
                case Base.TelbevexConstants.TelbevexRoles.TM:
                    return dsWpf.GetForTM();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Adds a separator, then one item per status. Nothing is added, not even the separator,
        /// when the role has no catalogue. Each entry is cast to DestinationStatus_WPF by the
        /// foreach.
        /// </summary>
        protected void AddChangeStatusItems(CachedImages ci)
        {
            var statuses = StatusCatalogue(App.CurrentRole);
            if (statuses != null)
            {
                Items.Add(new System.Windows.Controls.Separator());
                foreach (Telbevex.Desktop.ChangeActivityStatus2.DestinationStatus_WPF ds in statuses)
                    Items.Add(new WpfInterop.BaseContextFunctions.BaseMenuItem(new Telbevex.Desktop.ChangeActivityStatus2.ChangeStatusFunction(this, ds), ci));
            }
        }

        /// <summary>
        /// Use when selection only includes Activity Instances.
        /// </summary>
        public async Task<bool> PrepForPopupAsync(List<ActivityInstance> selected_ai)
        {
            // Copies the activities into a List<Obj> so the general overload does the work;
            // Selected_Objs is set as a result.
            var fl = new List<Obj>();
            fl.AddRange(selected_ai);
            return await PrepForPopupAsync(fl);
        }

        /// <summary>
        /// Use when selection only includes extobjs
        /// </summary>
        public async Task<bool> PrepForPopupAsync(List<XObj> selected_xo)
        {
            // Unlike the general overload, this one leaves Selected_Objs unchanged and does not
            // check whether the menu has items. It also empties the activity list so that no
            // activity function treats itself as applicable.
            Selected_XObjs = selected_xo;
            Selected_Activities_And_TeamRelations = new List<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>>();
            MyAssignedActivityIds = null;
            return await IsAnyMenuItemValidAsync();
        }

        public override async Task<bool> PrepForPopupAsync(List<Obj> selection)
        {
            // All selection state is reset before the empty-menu shortcut, so values from an
            // earlier popup never survive into this one.
            Selected_Objs = selection;

            Selected_Activities_And_TeamRelations = new List<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>>();
            Selected_XObjs = new List<XObj>();
            MyAssignedActivityIds = null;

            // If there are no items in the context menu, shortcut
            if (Items == null || Items.Count == 0)
                return false;

            // Categorize inputs
            var ais = new List<ActivityInstance>();
            var ais_ids = new List<int>();
            List<Tier1> team_relations = new List<Tier1>();

            // Objects that are neither activities nor XObjs stay only in Selected_Objs.
            if (selection != null)
            {
                foreach (Obj o in selection)
                {
                    if (o is ActivityInstance)
                    {
                        ais.Add((ActivityInstance)o);
                        ais_ids.Add(o.id);
                    }
                    else if (o is XObj)
                    {
                        Selected_XObjs.Add((XObj)o);
                    }
                }
            }

            // Team roles collect the team relations of the selected activities; team members also
            // collect the activities they are assigned to. Other roles get empty relation lists.
            if (ais_ids.Count > 0)
            {
                // Roles outside TL, TLA, TV and TM make no relation call, so every activity gets an
                // empty team list.
                switch (App.CurrentRole)
                {
                    case Base.TelbevexConstants.TelbevexRoles.TL:
                    case Base.TelbevexConstants.TelbevexRoles.TLA:
                    case Base.TelbevexConstants.TelbevexRoles.TV:
                        team_relations = await Tools.AE.GetRelParentMatchesAsync(ais_ids, (int)Base.Rel.RelTypes.Team_ActivityInstance);
                        break;
                    case Base.TelbevexConstants.TelbevexRoles.TM:
                        team_relations = await Tools.AE.GetRelParentMatchesAsync(ais_ids, (int)Base.Rel.RelTypes.Team_ActivityInstance);
                        // With no current user, meAeId is 0; the filter below then matches
                        // nothing, and MyAssignedActivityIds becomes an empty set rather than
                        // null.
                        int meAeId = App.CurrentScopeContainer.CurrentUserAE?.id ?? 0;
                        var assignments = await Tools.AE.GetRelParentMatchesAsync(ais_ids, (int)Base.Rel.RelTypes.User_ActivityInstance);
                        // Keeps assignment relations whose parent is the user and collects their
                        // child activity ids. For example, with relations (idP 7, idC 101) and
                        // (idP 9, idC 102) and user id 7, the set is {101}.
                        MyAssignedActivityIds = new HashSet<int>(
                            (assignments ?? new List<Tier1>())
                                .Where(t => t.rel0 != null && meAeId > 0 && t.rel0.idP == meAeId)
                                .Select(t => t.rel0.idC));
                        break;
                }

                // For roles that make no relation call, team_relations is still the empty list
                // created above, so each activity is paired with an empty list.
                foreach (ActivityInstance ai in ais)
                {
                    var team_relations_for_ai = new List<Rel_Team_ActivityInstance>();
                    // A relation belongs to an activity when its child id equals the activity id;
                    // each activity scans the whole relation list.
                    foreach (Tier1 t1 in team_relations)
                        if (t1.rel0.idC == ai.id)
                            team_relations_for_ai.Add((Rel_Team_ActivityInstance)t1.rel0);

                    Selected_Activities_And_TeamRelations.Add(new Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>(ai, team_relations_for_ai));
                }
            }

            return await IsAnyMenuItemValidAsync();
        }

        /// <summary>
        /// Return a list of ActivityInstances that are currently selected.
        /// </summary>
        public List<ActivityInstance> Selected_Activities()
        {
            // Returns a new list each time and an empty one when no selection has been prepared.
            var ais = new List<ActivityInstance>();
            if (Selected_Activities_And_TeamRelations == null)
                return ais;

            foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> v in Selected_Activities_And_TeamRelations)
                ais.Add(v.Item1);
            return ais;
        }

        /// <summary>
        /// Return a list of ids for ActivityInstances that are currently selected.
        /// </summary>
        public List<int> Selected_Activity_ids()
        {
            // Same order as Selected_Activities, so index i in both refers to the same activity.
            var ids = new List<int>();
            if (Selected_Activities_And_TeamRelations == null)
                return ids;

            foreach (Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>> v in Selected_Activities_And_TeamRelations)
                ids.Add(v.Item1.id);
            return ids;
        }
    }
}
