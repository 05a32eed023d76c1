/*
 * Edits a ruleset's name, verb, user category, scope description, RWF number and, for recurring
 * rulesets, four recurrence settings. InitAsync copies the stored system attributes into the text
 * boxes and combos. RefreshUI shows or hides the recurrence group and swaps the example hints for
 * a workflow category. UpdateRulesetAsync writes the edited values back through Tools.AE, and its
 * helpers skip values that have not changed. Every text or selection change raises
 * EnableDisableShowHideTabs, so the host can re-check IsValid.
 */
#region Using directives

using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.UI.Core.Features;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static Telbevex.Base.Objects.ActivityRuleset;
using Tools = Telbevex.L4.Toolbox.AE.Tools;

#endregion

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign;

public partial class CombinedProperties : UserControl
{
    /// <summary>
    /// Both fields are set by RefreshUI from the category it receives.
    /// </summary>
    private bool             _hasRecurring;
    private Category         _workflow;

    public CombinedProperties()
    {
        InitializeComponent();

        // The gate only hides the RWF controls; InitAsync still loads the RWF box and
        // UpdateRulesetAsync still saves it.
        var rwfVis = FeatureGate.IsEnabled(AppFeature.RequirementsWorkflow) ? Visibility.Visible : Visibility.Collapsed;
        lblRulesetRWF.Visibility        = rwfVis;
        txtRulesetRWF.Visibility        = rwfVis;
        lblRulesetRWFCaption.Visibility = rwfVis;

        // These handlers are attached before InitAsync fills the controls, so loading a ruleset
        // also raises EnableDisableShowHideTabs once per changed control.
        txtRulesetName.TextChanged += OnTxtRuleset_TextChanged;
        txtRulesetVerb.TextChanged += OnTxtRuleset_TextChanged;
        cboRecurringTrigger.SelectionChanged += Cbo_SelectionChanged;
        cboRecurringInterval.SelectionChanged += Cbo_SelectionChanged;
        cboRecurringDateSpawn.SelectionChanged += Cbo_SelectionChanged;
        cboRecurringCarryAssignees.SelectionChanged += Cbo_SelectionChanged;
    }

    public ActivityRuleset _ruleset { get; set; }

    /// <summary>
    /// Whitespace counts as content here, so a name of a single space passes.
    /// </summary>
    public bool IsValid => txtRulesetName.Text.Length > 0 && txtRulesetVerb.Text.Length > 0;

    public event EventHandler EnableDisableShowHideTabs;

    /// <summary>
    /// Stores the ruleset for SysAttText and loads every control from it. It awaits nothing, so it
    /// finishes before returning.
    /// </summary>
    public async Task InitAsync(ActivityRuleset ruleset)
    {
        _ruleset = ruleset;

        // Name
        txtRulesetName.Text               = _ruleset.D;
        // System attributes
        txtRulesetVerb.Text               = SysAttText(ActivityRuleset.SysAttIdx.Verb);
        txtRulesetAtt1.Text               = SysAttText(ActivityRuleset.SysAttIdx.UserCategoryA);
        txtRulesetScopeDescription.Text   = SysAttText(ActivityRuleset.SysAttIdx.ScopeDescription);
        txtRulesetRWF.Text                = SysAttText(ActivityRuleset.SysAttIdx.RWF);

        // Only recurring rulesets load the recurrence combos; for other categories they keep
        // whatever selection they already had.
        if (_ruleset.B == Category.Recurring)
        {
            int recInt = 0;
            // Stored numbers are read as doubles and truncated by the cast, so 3.0 becomes 3,
            // which is then matched as the string "3".
            var sa    = _ruleset.SystemAtts[(int)ActivityRuleset.SysAttIdx.RecurringInterval].DataRec;
            if (sa != null) recInt = (int)sa.vDouble();
            // A missing or non-positive stored interval falls back to 4, which selects the
            // Monthly item by its Tag.
            if (recInt <= 0)  recInt = 4;

            // If no item's Tag equals the value, the loop selects nothing and the earlier
            // selection stays.
            foreach (ComboBoxItem item in cboRecurringInterval.Items)
            {
                if ((string)item.Tag == recInt.ToString())
                {
                    cboRecurringInterval.SelectedItem = item;
                    break;
                }
            }

            int recTrigger = 0;
            sa = _ruleset.SystemAtts[(int)ActivityRuleset.SysAttIdx.RecurringTrigger].DataRec;
            if (sa != null) recTrigger = (int)sa.vDouble();
            // A missing or non-positive trigger falls back to 2, so index 1, "Team Leader First
            // Approve", is selected.
            if (recTrigger <= 0)  recTrigger = 2;

            // Stored trigger values are 1-based while combo indexes are 0-based; a stored value
            // above 3 gives an index past the items.
            cboRecurringTrigger.SelectedIndex = recTrigger - 1;

            int recSpawn = 0;
            sa = _ruleset.SystemAtts[(int)ActivityRuleset.SysAttIdx.RecurringDateSpawn].DataRec;
            if (sa != null) recSpawn = (int)sa.vDouble();
            // A missing date rule falls back to 1, "Triggered Date + Interval".
            if (recSpawn <= 0)  recSpawn = 1;

            cboRecurringDateSpawn.SelectedIndex = recSpawn - 1;
            // A missing row reads as false, so index 0 is selected. True selects index 1, the same
            // mapping UpdateRulesetAsync uses when saving.
            bool carryAssignees = _ruleset.SystemAtts[(int)ActivityRuleset.SysAttIdx.RecurringCarryAssignees].DataRec?.vBoolean() ?? false;
            cboRecurringCarryAssignees.SelectedIndex = carryAssignees ? 1 : 0;
        }

    }

    /// <summary>
    /// The recurrence group is visible only for Recurring; the example hints are then refreshed for
    /// the same category.
    /// </summary>
    public void RefreshUI(Category workflow)
    {
        _hasRecurring = workflow == Category.Recurring;
        _workflow     = workflow;

        if (_hasRecurring)
            grpRecurrency.Visibility = Visibility.Visible;
        else
            grpRecurrency.Visibility = Visibility.Collapsed;

        RefreshUIAccordingToWorkflow(workflow);
    }

    public void RefreshUIAccordingToWorkflow(Category workflow)
    {
        // Any other category falls to default and keeps the hint text from the previous call.
        switch (workflow)
        {
            case Category.Planned:
                lblRulesetNameExample.Content = "e.g. Security Camera Installations";
                lblRulesetVerbExample.Content = "e.g. Install, Terminate, Test, Final Inspection";
                break;

            case Category.Recurring:
                lblRulesetNameExample.Content = "e.g. Quarterly Service of Motors";
                lblRulesetVerbExample.Content = "e.g. Maintain, Service, Inspect, Test";
                break;

            case Category.AdHoc:
                lblRulesetNameExample.Content = "e.g. Emergency Repair Report";
                lblRulesetVerbExample.Content = "e.g. Repair";
                break;

            case Category.DesignReview:
                lblRulesetNameExample.Content = "e.g. Review Design For Construction";
                lblRulesetVerbExample.Content = "e.g. Review";
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// A null ruleset, attribute list, slot or data row at any step yields an empty string instead
    /// of throwing.
    /// </summary>
    private string SysAttText(ActivityRuleset.SysAttIdx idx)
        => _ruleset?.SystemAtts?[(int)idx]?.DataRec?.vString() ?? "";

    /// <summary>
    /// Null and empty compare equal, so clearing an absent value writes nothing. It returns true
    /// only when a database write happened. An existing row is updated by its row id and its cached
    /// value is patched in place. A missing row is created only for non-empty text.
    /// </summary>
    private static async Task<bool> WriteSysAttAsync(ActivityRuleset rs,
        ActivityRuleset.SysAttIdx idx, string newValue)
    {
        var slot = rs.SystemAtts[(int)idx];
        var dr   = slot.DataRec;
        if ((dr?.vString() ?? "") == (newValue ?? "")) return false;

        if (dr != null)
        {
            await Tools.AE.UpdateStringByRowIdAsync(dr.idD, newValue);
            dr.v = newValue;
        }
        else if (!string.IsNullOrEmpty(newValue))
        {
            await Tools.AE.SetSystemAttsManyAsync(new[]
            {
                new DataValueWrite(rs.id, slot.id, DataAtt.DataTypes.String, newValue)
            });
            // The new row is read back with its row id, so a second save in the same session
            // updates that row.
            slot.DataRec = (await Tools.AE.GetSystemDataRecsAsync(rs.id, (int)rs.A)).FirstOrDefault(d => d.id == slot.id && d.DataRec != null)?.DataRec;
        }
        else return false;

        return true;
    }

    /// <summary>
    /// A missing row reads as false, so saving false over no row is skipped. Saving true over no
    /// row creates one, then reads it back the same way as WriteSysAttAsync.
    /// </summary>
    private static async Task<bool> WriteSysAttBoolAsync(ActivityRuleset rs,
        ActivityRuleset.SysAttIdx idx, bool newValue)
    {
        var slot = rs.SystemAtts[(int)idx];
        var dr   = slot.DataRec;
        if ((dr?.vBoolean() ?? false) == newValue) return false;

        if (dr != null)
        {
            await Tools.AE.UpdateBoolByRowIdAsync(dr.idD, newValue);
            dr.v = newValue;
        }
        else
        {
            await Tools.AE.SetSystemAttsManyAsync(new[]
            {
                new DataValueWrite(rs.id, slot.id, DataAtt.DataTypes.Boolean, newValue)
            });
            slot.DataRec = (await Tools.AE.GetSystemDataRecsAsync(rs.id, (int)rs.A)).FirstOrDefault(d => d.id == slot.id && d.DataRec != null)?.DataRec;
        }

        return true;
    }

    /// <summary>
    /// The name is written every time, whether or not it changed. The result is true only when the
    /// verb was written, so a change to the name alone returns false.
    /// </summary>
    public async Task<bool> UpdateRulesetAsync(ActivityRuleset rs)
    {
        bool rulesetNameUpdated = false;

        await Tools.AE.UpdateObjDAsync(rs.id, "", txtRulesetName.Text);
        rs.D = txtRulesetName.Text;

        if (await WriteSysAttAsync(rs, ActivityRuleset.SysAttIdx.Verb, txtRulesetVerb.Text))
            rulesetNameUpdated = true;

        var att1Changed = await WriteSysAttAsync(rs, ActivityRuleset.SysAttIdx.UserCategoryA,
                                                 txtRulesetAtt1.Text);
        // The pivot table is resynced only when user category A actually changed.
        if (att1Changed)
        {
            await Tools.AE.ResyncRulesetsPivotTableAsync();
        }

        await WriteSysAttAsync(rs, ActivityRuleset.SysAttIdx.ScopeDescription,
                               txtRulesetScopeDescription.Text ?? "");

        // A blank box clears RWF. A non-negative integer is stored in normal form, so " 007 " is
        // saved as "7". Any other text, such as "abc" or "-3", reuses the stored value, so
        // WriteSysAttAsync sees no change and writes nothing.
        var rwfTrim = (txtRulesetRWF.Text ?? "").Trim();
        string rwfOut;
        if (rwfTrim.Length == 0)
            rwfOut = "";
        else if (int.TryParse(rwfTrim, out var rwfInt) && rwfInt >= 0)
            rwfOut = rwfInt.ToString();
        else
            rwfOut = rs.SystemAtts[(int)ActivityRuleset.SysAttIdx.RWF].DataRec?.vString() ?? "";
        await WriteSysAttAsync(rs, ActivityRuleset.SysAttIdx.RWF, rwfOut);

        // This tests the ruleset's own B rather than the category last passed to RefreshUI.
        if (rs.B == Category.Recurring)
        {
            RecurringIntervals sel = (RecurringIntervals)int.Parse((string)((ComboBoxItem)cboRecurringInterval.SelectedItem).Tag);
            await WriteSysAttAsync(rs, ActivityRuleset.SysAttIdx.RecurringInterval, ((int)sel).ToString());

            // Adding 1 reverses the 1-based to 0-based shift in InitAsync. For example, index 1 is
            // saved as "2".
            var rt = (RecurringTrigger)(cboRecurringTrigger.SelectedIndex + 1);
            await WriteSysAttAsync(rs, ActivityRuleset.SysAttIdx.RecurringTrigger, ((int)rt).ToString());

            var rs2 = (RecurringDateSpawn)(cboRecurringDateSpawn.SelectedIndex + 1);
            await WriteSysAttAsync(rs, ActivityRuleset.SysAttIdx.RecurringDateSpawn, ((int)rs2).ToString());

            // Index 1 means true, the same mapping InitAsync uses when loading.
            await WriteSysAttBoolAsync(rs, ActivityRuleset.SysAttIdx.RecurringCarryAssignees,
                                            cboRecurringCarryAssignees.SelectedIndex == 1);
        }

        return rulesetNameUpdated;
    }

    private void Cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Both handlers pass null arguments; listeners only learn that something changed.
        EnableDisableShowHideTabs?.Invoke(this, null);
    }

    private void OnTxtRuleset_TextChanged(object sender, TextChangedEventArgs e)
    {
        EnableDisableShowHideTabs?.Invoke(this, null);
    }
}
