/*
 * A factory that picks the loader for a saved scope and prepares it. The switch on ss.C maps the
 * PivotTree, SavedSearch, ActivityIds, UserDrivenEvents and WorkHistory sources to their loader
 * classes, and any other value returns null without calling Prep. The returned loader has been
 * prepped but its temp table is not yet built. GetLoadedScope does not add the result to this
 * list.
 */
using System.Windows.Threading;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.GeneralControls.ActivityListView;
using Telbevex.Desktop.GeneralControls.QuickSearch;
using Telbevex.Desktop.MainInterface.CurrentContext;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using static Telbevex.Desktop.GeneralControls.ActivityListView.ActivityListItem_VM;

namespace Telbevex.Desktop.ScopesAndReports.LoadedScopes
{
    public class LoadedScopes : List<LoadedScopeBase_VM>
    {
        public async Task<LoadedScopeBase_VM> GetLoadedScope(Dispatcher dispatcher, LoadedScopeBase_VM.Contexts destinationContext, SavedScope ss)
        {
            return await CreateLoadedScope(dispatcher, destinationContext, ss);
        }

        private static async Task<LoadedScopeBase_VM> CreateLoadedScope(Dispatcher dispatcher, LoadedScopeBase_VM.Contexts destinationContext, SavedScope ss)
        {
            LoadedScopeBase_VM _loadedScope;
            switch (ss.C)
            {
                case SavedScope.ScopeSource.PivotTree: _loadedScope = new LoadedScope_viaPivotTree(destinationContext, ss); break;
                case SavedScope.ScopeSource.SavedSearch: _loadedScope = new LoadedScope_viaSearch(destinationContext, ss); break;
                case SavedScope.ScopeSource.ActivityIds: _loadedScope = new LoadedScope_viaManuallySelectedIds(destinationContext, ss); break;
                case SavedScope.ScopeSource.UserDrivenEvents: _loadedScope = new LoadedScope_viaUserDrivenEvents(destinationContext, ss); break;
                case SavedScope.ScopeSource.WorkHistory: _loadedScope = new LoadedScope_viaWorkHistory(destinationContext, ss); break;
                default: return null;
            }
            // Prep can throw, for example when a pivot-tree scope has no linked tree. The
            // exception reaches the caller and no loader is returned.
            await _loadedScope.Prep(dispatcher);
            return _loadedScope;
        }
    }
}
