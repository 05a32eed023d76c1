/*
 * Holds a fixed snapshot of a SavedScope_VM for the save and edit dialog's scope preview. CopyOf
 * is the only place values are set, because every property is init-only. Everything else is a
 * constant that reports reset, edit and temp-table features as hidden or empty.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Material.Icons;
using Telbevex.Desktop.MainInterface.CurrentContext;
using Telbevex.Desktop.MainInterface.ActivityFilterSettings;
using Telbevex.Base;
using Telbevex.WpfInterop;
using Telbevex.Desktop.Dashboard;

namespace Telbevex.Desktop.ScopesAndReports.SaveAndEdit;

// A read-only copy of the pieces of SavedScope_VM the preview renders: the tree name and node
// count, the what / states / where lines, and the activity-state filter it shows.
internal sealed class ScopePreview_VM : Base_VM
{
    public string PivotTreeName { get; init; }
    public string PivotTreeNodes { get; init; }
    public string PivotTreeNodesTooltip { get; init; }

    public string FilterCaption { get; init; }

    public string LineWhat { get; init; }
    public bool LineWhatNarrowed { get; init; }

    public string LineStatesLead { get; init; }
    public string LineStates { get; init; }
    public string LineStatesTail { get; init; }

    public string LineWhere { get; init; }
    public bool LineWhereNarrowed { get; init; }

    public bool IsNarrowed { get; init; }
    public string LineText { get; init; }
    public string LineTooltip { get; init; }

    /// <summary>
    /// Defaults to an empty collection, so the list is never null even when the copy finds no
    /// items.
    /// </summary>
    public ObservableCollection<ActivityFilterSettingsStateItem_VM> CheckedActivityStateItems { get; init; }
        = new ObservableCollection<ActivityFilterSettingsStateItem_VM>();

    // The preview is not a control surface: nothing it could reset is reachable from here.
    public bool ResetVisible => false;
    /// <summary>
    /// Constant values: no change notification is ever needed for them.
    /// </summary>
    public bool ResetScopeVisible => false;
    public bool EditFilterVisible => false;

    /// <summary>
    /// Null commands, so nothing is run from the preview.
    /// </summary>
    public ICommand ResetAllCommand => null;
    public ICommand ResetScopeCommand => null;

    public bool IsTempTableDiagnosticsVisible => false;
    public object ActiveTempTables => null;
    public int ActiveTempTablesCount => 0;

    /// <summary>
    /// Returns null when given null. The text and flags are copied once, so later changes to the
    /// live view model do not reach the preview.
    /// </summary>
    public static ScopePreview_VM CopyOf(SavedScope_VM live)
    {
        if (live is null) return null;

        return new ScopePreview_VM
        {
            PivotTreeName = live.PivotTreeName,
            PivotTreeNodes = live.PivotTreeNodes,
            PivotTreeNodesTooltip = live.PivotTreeNodesTooltip,

            FilterCaption = live.FilterCaption,

            LineWhat = live.LineWhat,
            LineWhatNarrowed = live.LineWhatNarrowed,

            LineStatesLead = live.LineStatesLead,
            LineStates = live.LineStates,
            LineStatesTail = live.LineStatesTail,

            LineWhere = live.LineWhere,
            LineWhereNarrowed = live.LineWhereNarrowed,

            IsNarrowed = live.IsNarrowed,
            LineText = live.LineText,
            LineTooltip = live.LineTooltip,

            // New collection over the same item view models.
            CheckedActivityStateItems = live.CheckedActivityStateItems is null
                ? new ObservableCollection<ActivityFilterSettingsStateItem_VM>()
                : new ObservableCollection<ActivityFilterSettingsStateItem_VM>(live.CheckedActivityStateItems)
        };

    }
}
