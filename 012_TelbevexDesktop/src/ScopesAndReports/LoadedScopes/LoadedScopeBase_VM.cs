/*
 * Base class for loading a saved scope into a destination view. Prep makes sure the scope's system
 * attributes are present, builds a pivot tree filter from them and forces flags by destination.
 * Subclasses then refine the filter, call PrepFinish to build the context view model, and
 * implement BuildTheTempTable, which sets TempTableRef. RefreshTempTable drops any existing temp
 * table before rebuilding it, and Dispose drops it as well and clears the scope and the filter.
 */
using System.Windows.Threading;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.MainInterface.CurrentContext;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ScopesAndReports.LoadedScopes
{
    public abstract class LoadedScopeBase_VM : Base_VM, IDisposable
    {
        public SavedScope_VM vm_Context { get; set; }
        /// <summary>
        /// Prep gives the four dashboard members one filter flag and Spreadsheet another.
        /// </summary>
        public enum Contexts
        {
            Dashboard_StatusOverview = 1001,
            Dashboard_TeamsOverview = 1003,
            Dashboard_Schedule = 1004,
            Dashboard_Alerts = 1005,
            Spreadsheet = 2001
        }
        public Contexts DestinationContext { get; private set; }
        public bool IsLoaded { get; set; }
        public PivotTreeFilter filter { get; set; }
        public SavedScope savedScope { get; set; }

        public LoadedScopeBase_VM(Contexts destinationContext, SavedScope ss)
        {
            DestinationContext = destinationContext;
            savedScope = ss;
        }

        public virtual async Task Prep(Dispatcher dispatcher)
        {
            // Records the use before anything is loaded or validated.
            Telbevex.Desktop.AppWorkflows.SavedScopeLastUsed.Touch(savedScope?.id ?? 0);
            // The record at index 6 acts as the loaded marker. If it is missing, all system
            // attributes are fetched by id, so a scope with an id of 0 or less must arrive already
            // populated or the next line throws.
            if (savedScope.SystemAtts[6].DataRec == null)
            {
                if (savedScope.id <= 0) throw new Exception("To prep a SavedScope you must either provide an id or manually pre-load it");
                savedScope.SystemAtts = await Tools.AE.GetSystemDataRecsAsync(savedScope);
            }

            filter = App.CurrentScopeContainer.GetNewPivotTreeFilter();
            filter.PopulateFromSavedScope(savedScope);

            // Dashboard destinations force includeAttValue to 1 and Spreadsheet forces
            // includeRulesetInfo to 1, while other filter settings keep what the saved scope
            // supplied. LoadedScope_viaCategoryAndMatch_Base copies both flags into its
            // replacement filter.
            switch (DestinationContext)
            {
                case Contexts.Dashboard_StatusOverview:
                case Contexts.Dashboard_TeamsOverview:
                case Contexts.Dashboard_Schedule:
                case Contexts.Dashboard_Alerts:
                    if (filter != null)
                    {
                        if (filter.includeAttValue != 1) filter.includeAttValue = 1;
                    }
                    break;
                case Contexts.Spreadsheet:
                    if (filter != null)
                    {
                        if (filter.includeRulesetInfo != 1) filter.includeRulesetInfo = 1;
                    }
                    break;
            }
        }

        public abstract Task BuildTheTempTable();

        public virtual async Task ContextSpecificLoading(Dispatcher dispatcher)
        {
        }

        /// <summary>
        /// Must run after the subclass has settled filter, because it applies that filter to the
        /// new SavedScope_VM using one image cache for both steps.
        /// </summary>
        protected async Task PrepFinish(Dispatcher dispatcher)
        {
            var _cachedImages = new CachedImages();
            vm_Context = new SavedScope_VM(savedScope, _cachedImages);
            vm_Context.ApplyCustomFilter(filter, _cachedImages);
        }

        public string TempTableRef { get; set; }

        public async Task DropTempTable(string TempTableRef)
        {
            await Tools.AE.DropTempTableAsync(TempTableRef);
        }
        /// <summary>
        /// Drops the old table first so it is not left behind when BuildTheTempTable assigns a new
        /// TempTableRef.
        /// </summary>
        public virtual async Task RefreshTempTable()
        {
            if (TempTableRef != null)
            {
                await DropTempTable(TempTableRef);
            }
            await BuildTheTempTable();
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// disposedValue makes a second Dispose call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (TempTableRef != null) { DropTempTable(TempTableRef); }
                    savedScope = null; filter = null;
                }
                disposedValue = true;
            }
        }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        #endregion
    }
}
