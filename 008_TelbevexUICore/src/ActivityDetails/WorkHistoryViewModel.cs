/*
 * Loads the activities recorded against one external object and opens them as a spreadsheet
 * through the navigator. LoadActivitiesAsync remembers the object id, and OpenSpreadsheet uses
 * that remembered id, so the spreadsheet always shows the most recently requested object, or 0
 * before any load.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Toolsets;
using Telbevex.Base.Objects;


namespace Telbevex.UI.Core.ActivityDetails
{
    /// <summary>
    /// Activities recorded against one external object, with a way to open
    /// them as a spreadsheet.
    /// </summary>
    public class WorkHistoryViewModel
    {
        public int xo_id { get; private set; }

        readonly AeToolset _ae;
        readonly IActivityNavigator _navigator;

        public WorkHistoryViewModel(AeToolset ae, IActivityNavigator navigator)
        {
            _ae = ae;
            _navigator = navigator;
        }

        public async Task<List<ActivityInstance>> LoadActivitiesAsync(int worldObjectId)
        {
            // The id is stored before the await, so it is already recorded even if the fetch
            // fails.
            xo_id = worldObjectId;
            return await _ae.GetActivitiesForXObjAsync(worldObjectId);
        }

        /// <summary>
        /// A null savedReport is passed through to the navigator unchanged.
        /// </summary>
        public void OpenSpreadsheet(SavedReport savedReport = null)
        {
            _navigator.OpenSpreadsheetFromWorkHistory(xo_id, savedReport);
        }
    }
}
