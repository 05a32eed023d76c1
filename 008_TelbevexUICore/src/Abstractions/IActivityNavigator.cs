using System.Threading.Tasks;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.UI.Core.Abstractions
{
    /// <summary>
    /// Opens activity-related screens from a tappable reference.</summary>
    public interface IActivityNavigator
    {
        /// <summary>
        /// Opens the activity's details screen, keyed by activity id.
        /// </summary>
        void OpenActivityDetails(int activityId);

        /// <summary>Open the spreadsheet for the activity behind this user-driven-event,
        /// keyed by the UDE's id rather than an activity id.</summary>
        void OpenSpreadsheetFromUserDrivenEvent(int udeId);

        /// <summary>Open the spreadsheet for this work-history entry, optionally with a
        /// <see cref="SavedReport"/> supplied by the caller.</summary>
        void OpenSpreadsheetFromWorkHistory(int xoId, SavedReport savedReport = null);

        /// <summary>Open an existing ruleset for editing.</summary>
        Task OpenRulesetEditorAsync(ActivityRuleset ruleset);

        /// <summary>Open an external world object's details, keyed by the <see cref="XObj"/> clicked.</summary>
        void OpenWorldObjectDetails(XObj externalObject);
    }
}
