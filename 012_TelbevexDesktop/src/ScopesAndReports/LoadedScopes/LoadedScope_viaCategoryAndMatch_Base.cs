/*
 * Scope loaders that turn a comma-separated id list stored on the saved scope into a parent where
 * clause, plus a loader driven by a text search. The three small subclasses only pick a category
 * and whether the ids are matched against Attrib_Value or E_id. The shared base does the filter
 * work in Prep and builds the temp table from that filter. LoadedScope_viaSearch instead reruns
 * the scope's search text to collect activity ids, but its BuildTheTempTable works from the search
 * text rather than from filter.
 */
using System.Windows.Threading;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.GeneralControls.QuickSearch;
using Telbevex.Desktop.MainInterface.CurrentContext;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ScopesAndReports.LoadedScopes
{
    public class LoadedScope_viaManuallySelectedIds : LoadedScope_viaCategoryAndMatch_Base
    {
        public LoadedScope_viaManuallySelectedIds(Contexts destinationContext, SavedScope ss) : base(destinationContext, ss)
        {
            Category = PivotTreeLevel.Category.AE_ActivityIds;
            MatchOn = Telbevex.Desktop.ScopesAndReports.LoadedScopes.MatchOn.AttribValue;
        }
    }

    public class LoadedScope_viaUserDrivenEvents : LoadedScope_viaCategoryAndMatch_Base
    {
        public LoadedScope_viaUserDrivenEvents(Contexts destinationContext, SavedScope ss) : base(destinationContext, ss)
        {
            Category = PivotTreeLevel.Category.AE_UserDrivenEvent;
            MatchOn = Telbevex.Desktop.ScopesAndReports.LoadedScopes.MatchOn.AttribValue;
        }
    }

    public class LoadedScope_viaWorkHistory : LoadedScope_viaCategoryAndMatch_Base
    {
        public LoadedScope_viaWorkHistory(Contexts destinationContext, SavedScope ss) : base(destinationContext, ss)
        {
            // Uses the same category as user-driven events; only the match column differs.
            Category = PivotTreeLevel.Category.AE_UserDrivenEvent;
            MatchOn = Telbevex.Desktop.ScopesAndReports.LoadedScopes.MatchOn.E_id;
        }
    }

    public abstract class LoadedScope_viaCategoryAndMatch_Base : LoadedScopeBase_VM
    {
        public PivotTreeLevel.Category Category { get; protected set; }
        public MatchOn MatchOn { get; protected set; }
        public LoadedScope_viaCategoryAndMatch_Base(Contexts destinationContext, SavedScope ss) : base(destinationContext, ss) { }

        public override async Task Prep(Dispatcher dispatcher)
        {
            await base.Prep(dispatcher);
            // The record at index 6 must hold comma-separated integers: "12,40,7" yields [12, 40,
            // 7], and an empty or non-numeric entry makes int.Parse throw.
            var _idsOfScopedNodes = savedScope.SystemAtts[6].DataRec.vString().Split(',').Select(x => int.Parse(x)).ToList();
            // Replaces the filter that base.Prep populated from the saved scope; only the parent
            // clause built below and the flags that base.Prep forced for the destination apply.
            var _filter = App.CurrentScopeContainer.GetNewPivotTreeFilter();
            _filter.includeAttValue = filter.includeAttValue;
            _filter.includeRulesetInfo = filter.includeRulesetInfo;
            var _where = "";
            // For AttribValue with ids [12, 40] and a category value c, _where becomes " Attrib_a
            // = c and Attrib_Value in (12,40) ". E_id swaps in that column instead. The ids are
            // written into the text as they are.
            switch (MatchOn)
            {
                case MatchOn.AttribValue: _where = $" Attrib_a = {(int)Category} and Attrib_Value in ({string.Join(",", _idsOfScopedNodes)}) "; break;
                case MatchOn.E_id: _where = $" Attrib_a = {(int)Category} and E_id in ({string.Join(",", _idsOfScopedNodes)}) "; break;
            }
            _filter.parentWhere = _where;

            // Must be assigned before PrepFinish, which applies filter to the new context view
            // model.
            filter = _filter;

            await PrepFinish(dispatcher);
        }

        public override async Task BuildTheTempTable()
        {
            // Reads filter, so Prep has to have run first.
            TempTableRef = await Tools.AE.BuildPivotTableAsync(filter);
            IsLoaded = true;
        }
    }

    public class LoadedScope_viaSearch : LoadedScopeBase_VM
    {
        public LoadedScope_viaSearch(Contexts destinationContext, SavedScope ss) : base(destinationContext, ss) { }

        public override async Task Prep(Dispatcher dispatcher)
        {
            await base.Prep(dispatcher);
            var _quickSearchVm = new QuickSearch_VM { IsExternalSearchEnabled = false };
            // The scope's D value is the search text both here and in BuildTheTempTable.
            _quickSearchVm.SearchText = savedScope.D;
            await _quickSearchVm.Go();
            var _activityItems = _quickSearchVm.ActivityResults.ToList();
            var _ids = new List<int>();
            if (_activityItems == null) { filter = null; return; }

            // Collects the id of each result. With no results, the clause below becomes "in ()".
            foreach (var _activity in _activityItems) { _ids.Add(_activity._ai.id); }

            // This fresh filter does not copy the includeAttValue or includeRulesetInfo flags that
            // base.Prep set.
            var _filter = App.CurrentScopeContainer.GetNewPivotTreeFilter();

            var _where = $" Attrib_a = {(int)PivotTreeLevel.Category.AE_ActivityIds} and Attrib_Value in ({string.Join(",", _ids)}) ";
            _filter.parentWhere = _where;

            filter = _filter;

            await PrepFinish(dispatcher);
        }

        public override async Task BuildTheTempTable()
        {
            var _projId = 0;
            // Passes the project id only when the current context is a project; otherwise it
            // passes 0.
            if (App.Proj_or_TeamAE().A == ObjTypes.Project)
            {
                _projId = App.Proj_or_TeamAE().id;
            }

            TempTableRef = await Tools.AE.SearchActivitiesToTempTableAsync(_projId, savedScope.GetSavedScopeVisibleActivityStatesAsList(), savedScope.D);
            IsLoaded = true;
        }
    }
}
