/*
 * View model for the work history list. It reuses ActivityListView_VM for display and delegates
 * loading and opening a spreadsheet to a WorkHistoryViewModel created with the view model.
 * InitAsync loads the activities for an id and passes them to the base Init; OpenSpreadsheet
 * forwards an optional saved report.
 */
using System.Threading.Tasks;

using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.UI.Core.ActivityDetails;
using Telbevex.WpfInterop;

using Telbevex.Desktop.GeneralControls.ActivityListView;


//----------------------------------------------------------------------------
//
//----------------------------------------------------------------------------
namespace Telbevex.Desktop.GeneralControls.WorkHistory
    {
    public class WorkHistory_VM : ActivityListView_VM
        {
        //----------------------------------------------------------------
        // Member fields
        //----------------------------------------------------------------
        private readonly WorkHistoryViewModel _core = new(Tools.AE, Interop.CoreServices.Navigator);


        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public async Task InitAsync(Obj proj_or_team, int xo_id)
            {
            var ais = await _core.LoadActivitiesAsync(xo_id);
            // The base view model is filled only after loading completes.
            await this.Init(ais, 1);
            }

        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public async Task OpenSpreadsheet(Telbevex.Base.Objects.PivotTree.SavedReport savedReport = null)
            {
            // No await inside, so the returned task is already finished when this call returns.
            _core.OpenSpreadsheet(savedReport);
            }
        }
    }
