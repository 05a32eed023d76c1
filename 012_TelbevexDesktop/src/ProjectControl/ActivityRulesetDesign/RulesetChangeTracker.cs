/*
 * Records a snapshot of an activity ruleset's editable state and later compares it with the live
 * editor controls to produce SaveChange entries. CaptureOriginalState must run first. Until it
 * does, _originalSnapshot is null, so HasChanges and SignoffTeamsChanged return false,
 * CollectChangeList returns an empty list and BuildChangeDescription returns a generic line.
 * CollectChanges reads the view model and its child controls (properties, teams, applies-to,
 * template designer and EVMS), then hands list, template, placement and attribute comparisons to
 * static helpers. BuildChangeDescription joins the change texts into lines, and CollectChangeList
 * hands the entries to the save panel. Template capture calls UpdateAllAttributes on the designer
 * each time it reads the template, both at capture and on every comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Data;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign;

/// <summary>
/// Tracks changes to an activity ruleset and generates human-readable change summaries
/// </summary>
internal class RulesetChangeTracker
{
    /// <summary>
    /// The view model supplies the ruleset and every child control. It is read both when the
    /// snapshot is taken and on each comparison, and the reference is fixed at construction.
    /// </summary>
    private readonly EditRuleset_VM _vm;
    /// <summary>
    /// Null until CaptureOriginalState runs, and every public query checks it first. Each capture
    /// replaces the whole snapshot, so a second call rebases all later comparisons on the state at
    /// that moment.
    /// </summary>
    private RulesetSnapshot _originalSnapshot;

    /// <summary>
    /// Initializes a new RulesetChangeTracker instance
    /// </summary>
    public RulesetChangeTracker(EditRuleset_VM vm)
    {
        _vm = vm;
    }

    /// <summary>
    /// Captures the original state of the ruleset for comparison
    /// </summary>
    public void CaptureOriginalState()
    {
        // Prefers the live selection in the workflow view model and falls back to the ruleset's B
        // value when that is null. CollectChanges uses the same expression, so both sides of the
        // comparison come from the same source.
        ActivityRuleset.Category workflow = _vm.WorkflowVM?.SelectedCategory ?? _vm.Ruleset.B;
        // Name, verb and pivot tag fall back to empty strings. The text boxes read in
        // CollectChanges use the same ?? "" rule, so a missing record and an empty box compare
        // equal. SystemAtts index 0 feeds Verb and index 4 feeds PivotTag.
        _originalSnapshot = new RulesetSnapshot
        {
            Name = _vm.Ruleset.D ?? "",
            Category = workflow,
            Verb = _vm.Ruleset.SystemAtts[0].DataRec?.vString() ?? "",
            PivotTag = _vm.Ruleset.SystemAtts[4].DataRec?.vString() ?? "",
            TemplateSections = CaptureTemplateSections()
        };
        // Recurring settings are read only for the Recurring category. Otherwise they keep
        // whatever RulesetSnapshot initialises them to, and CollectChanges compares against those
        // values if the user later switches to Recurring.
        if (workflow == ActivityRuleset.Category.Recurring)
        {
            DataRec recurringInterval = _vm.Ruleset.SystemAtts[1].DataRec;
            // A missing record becomes 0, and the cast truncates any fraction. A non-positive
            // result is then replaced by Monthly, so a stored 0 or -3 is recorded as Monthly's
            // value.
            int interval = (int)(recurringInterval?.vDouble() ?? 0);
            if (interval <= 0) interval = (int)ActivityRuleset.RecurringIntervals.Monthly;
            _originalSnapshot.RecurringInterval = interval;

            DataRec recurringTrigger = _vm.Ruleset.SystemAtts[7].DataRec;
            int trigger = (int)(recurringTrigger?.vDouble() ?? 0);
            // The same defaulting applies: a non-positive trigger is recorded as TL_FirstApprove.
            // CollectChanges takes the current trigger as the combo box index plus one, so this
            // stored number is compared with that position number.
            if (trigger <= 0) trigger = (int)ActivityRuleset.RecurringTrigger.TL_FirstApprove;
            _originalSnapshot.RecurringTrigger = trigger;

            DataRec recurringDateSpawn = _vm.Ruleset.SystemAtts[6].DataRec;
            int dateSpawn = (int)(recurringDateSpawn?.vDouble() ?? 0);
            // The same defaulting applies here, with TriggeredDate_plus_RecurringInterval
            // replacing any non-positive value.
            if (dateSpawn <= 0) dateSpawn = (int)ActivityRuleset.RecurringDateSpawn.TriggeredDate_plus_RecurringInterval;
            _originalSnapshot.RecurringDateSpawn = dateSpawn;

            // A null record at index 11 counts as false. CollectChanges treats only combo index 1
            // as true.
            _originalSnapshot.RecurringCarryAssignees = _vm.Ruleset.SystemAtts[11].DataRec?.vBoolean() ?? false;
        }

        // Teams and qualifications are stored as names (null D becomes "") in list order, because
        // BuildListChanges reports resequencing as well as additions and removals. When
        // TeamsControl is null they are skipped, and CollectChanges skips the team comparison too.
        if (_vm.TeamsControl != null)
        {
            _originalSnapshot.ExecutionTeams =
                _vm.TeamsControl.vm_execTeam?.items?.Select(t => t.D ?? "").ToList() ?? new List<string>();
            _originalSnapshot.SignoffTeams =
                _vm.TeamsControl.vm_signoffTeams?.items?.Select(t => t.D ?? "").ToList() ?? new List<string>();
            _originalSnapshot.AdditionalSignoffs = _vm.TeamsControl.vm_signoffTeams?.AdditionalSignoffs ?? false;
            _originalSnapshot.RequiredQualifications =
                _vm.TeamsControl.vm_requiredQualifications?.items?.Select(q => q.D ?? "").ToList() ?? new List<string>();
        }

        if (_vm.WorldObjectOptionsControl != null)
        {
            // Applies To is captured as item names from the list view's current items, in display
            // order.
            _originalSnapshot.AppliesTo =
                _vm.WorldObjectOptionsControl.lvwAppliesTo._currentItems?.Select(o => o.D ?? "").ToList() ??
                new List<string>();
        }

        // The saved-layouts flag is read from the model only for a ruleset with a positive id. A
        // null record counts as false. CollectChanges still compares the checkbox against the
        // snapshot value whatever the id.
        if (_vm.Ruleset.id > 0)
        {
            DataRec includeSavedLayouts = _vm.Ruleset.SystemAtts[3].DataRec;
            _originalSnapshot.IncludeSavedLayouts = includeSavedLayouts != null && includeSavedLayouts.vBoolean();
        }

        // The EVMS control builds its own snapshot. A null result is tolerated, because
        // BuildEvmsChanges substitutes an empty snapshot.
        if (_vm.EvmsControl != null)
            _originalSnapshot.Evms = _vm.EvmsControl.CaptureSnapshot();
    }

    /// <summary>
    /// Determines if there are any changes to the ruleset
    /// </summary>
    public bool HasChanges()
    {
        // Runs the full comparison, which re-reads the template through UpdateAllAttributes, just
        // to test whether any entry exists.
        if (_originalSnapshot == null) return false;
        var changes = CollectChanges();
        return changes.Count > 0;
    }

    /// <summary>
    /// Checks if the signoff teams list has been modified
    /// </summary>
    public bool SignoffTeamsChanged()
    {
        // Returns false when there is no snapshot or no teams control. Otherwise the original and
        // current approval team names go to TypeTeamsText.OfferApplyAfterSave, which makes the
        // decision.
        if (_originalSnapshot == null || _vm.TeamsControl == null) return false;
        List<string> currentTeams = _vm.TeamsControl.vm_signoffTeams?.items?.Select(t => t.D ?? "").ToList()
                                    ?? new List<string>();
        return TypeTeamsText.OfferApplyAfterSave(false, _originalSnapshot.SignoffTeams
            , currentTeams);
    }

    /// <summary>
    /// Builds a detailed description of changes made to the ruleset
    /// </summary>
    public string BuildChangeDescription()
    {
        // Without a snapshot there is nothing to diff, so a single line naming the ruleset is
        // returned.
        if (_originalSnapshot == null)
            return $"Configuration changes to Activity Type '{_vm.Ruleset.D}'";

        ChangeList changes = CollectChanges();

        if (changes.Count == 0)
            return _vm.JustCreated ? $"Created Activity Type '{_vm.Ruleset.D}'" : "No changes detected";

        // One line per entry, in the order CollectChanges adds them: workflow, properties,
        // recurring, template, teams, applies to, saved layouts, EVMS.
        return string.Join(Environment.NewLine, changes.Select(c => c.Text));
    }

    /// <summary>
    /// Returns the detected changes for the UI save-change panel. For a brand-new ruleset (no
    /// original snapshot) an empty list is returned so the panel stays hidden.
    /// </summary>
    public List<SaveChange> CollectChangeList() =>
        _originalSnapshot != null ? CollectChanges() : new List<SaveChange>();

    /// <summary>
    /// Compares the original snapshot against the current state collecting field changes and
    /// detailed template/list changes
    /// </summary>
    private ChangeList CollectChanges()
    {
        // ChangeList turns plain strings into Changed entries. Typed entries (Added, Removed,
        // Moved) go in through the inherited Add.
        ChangeList changes = new ChangeList();

        ActivityRuleset.Category workflow = _vm.WorkflowVM?.SelectedCategory ?? _vm.Ruleset.B;

        // Track field changes
        if (workflow != _originalSnapshot.Category)
            changes.Add($"Changed workflow type from '{GetCategoryDisplayName(_originalSnapshot.Category)}' to '{GetCategoryDisplayName(workflow)}'");

        // Name, verb and pivot tag come from the text boxes only when the properties control
        // exists; txtRulesetAtt1 holds the pivot tag. Clearing a name that had a value reports
        // "Renamed from 'X' to ''".
        if (_vm.PropertiesControl != null)
        {
            // Track name changes
            string currentName = _vm.PropertiesControl.txtRulesetName.Text ?? "";
            if (currentName != _originalSnapshot.Name)
            {
                if (string.IsNullOrEmpty(_originalSnapshot.Name))
                    changes.Add($"Set name to '{currentName}'");
                else
                    changes.Add($"Renamed from '{_originalSnapshot.Name}' to '{currentName}'");
            }

            // Track verb changes
            string currentVerb = _vm.PropertiesControl.txtRulesetVerb.Text ?? "";
            if (currentVerb != _originalSnapshot.Verb)
            {
                if (string.IsNullOrEmpty(_originalSnapshot.Verb))
                    changes.Add($"Set verb to '{currentVerb}'");
                else
                    changes.Add($"Changed verb from '{_originalSnapshot.Verb}' to '{currentVerb}'");
            }

            // Track pivot tag changes
            string currentPivotTag = _vm.PropertiesControl.txtRulesetAtt1.Text ?? "";
            if (currentPivotTag != _originalSnapshot.PivotTag)
            {
                // Three outcomes: '' to 'Area' reads "Set pivot tag", 'Area' to '' reads "Removed
                // pivot tag (was 'Area')", and 'Area' to 'Zone' reads "Changed".
                if (string.IsNullOrEmpty(_originalSnapshot.PivotTag) && !string.IsNullOrEmpty(currentPivotTag))
                    changes.Add($"Set pivot tag to '{currentPivotTag}'");
                else if (!string.IsNullOrEmpty(_originalSnapshot.PivotTag) && string.IsNullOrEmpty(currentPivotTag))
                    changes.Add($"Removed pivot tag (was '{_originalSnapshot.PivotTag}')");
                else
                    changes.Add($"Changed pivot tag from '{_originalSnapshot.PivotTag}' to '{currentPivotTag}'");
            }
        }

        // Recurring fields are compared only while the current workflow is Recurring. Switching
        // away from Recurring therefore reports just the workflow change.
        if (workflow == ActivityRuleset.Category.Recurring && _vm.PropertiesControl != null)
        {
            // Track recurring interval changes
            if (_vm.PropertiesControl.cboRecurringInterval.SelectedItem is ComboBoxItem selectedInterval)
            {
                // The interval comes from the selected item's Tag string parsed as an int. No
                // selection, an item that is not a ComboBoxItem, or an unparsable tag reports
                // nothing.
                string intervalValue = selectedInterval.Tag as string;
                if (intervalValue != null && int.TryParse(intervalValue, out int currentInterval))
                    if (currentInterval != _originalSnapshot.RecurringInterval)
                        changes.Add($"Changed recurring interval from '{GetRecurringIntervalDisplayName(_originalSnapshot.RecurringInterval)}' to '{GetRecurringIntervalDisplayName(currentInterval)}'");
            }

            // Track recurring trigger changes
            int currentTrigger = _vm.PropertiesControl.cboRecurringTrigger.SelectedIndex + 1;
            // SelectedIndex -1 (no selection) gives 0 and is skipped. For example, with a snapshot
            // value of 2 and SelectedIndex 0, current is 1, which differs and is reported.
            if (currentTrigger > 0 && currentTrigger != _originalSnapshot.RecurringTrigger)
            {
                changes.Add($"Changed recurring trigger from '{GetRecurringTriggerDisplayName(_originalSnapshot.RecurringTrigger)}' to '{GetRecurringTriggerDisplayName(currentTrigger)}'");
            }

            // Track recurring date spawn changes
            int currentDateSpawn = _vm.PropertiesControl.cboRecurringDateSpawn.SelectedIndex + 1;
            // Uses the same index-plus-one rule and the same skip for no selection as the trigger.
            if (currentDateSpawn > 0 && currentDateSpawn != _originalSnapshot.RecurringDateSpawn)
            {
                changes.Add($"Changed recurring date calculation from '{GetRecurringDateSpawnDisplayName(_originalSnapshot.RecurringDateSpawn)}' to '{GetRecurringDateSpawnDisplayName(currentDateSpawn)}'");
            }

            // Track recurring carry assignees changes
            bool currentCarryAssignees = _vm.PropertiesControl.cboRecurringCarryAssignees.SelectedIndex == 1;
            // Only index 1 means true. Any other index, including no selection, counts as false.
            if (currentCarryAssignees != _originalSnapshot.RecurringCarryAssignees)
            {
                changes.Add($"Changed who the next recurring activity is assigned to from '{GetRecurringCarryAssigneesDisplayName(_originalSnapshot.RecurringCarryAssignees)}' to '{GetRecurringCarryAssigneesDisplayName(currentCarryAssignees)}'");
            }
        }

        // Track template changes with detail
        if (_vm.TemplateDesignerControl != null)
        {
            // Re-captures sections from the designer, so edits not yet pushed into TemplateAtts
            // are flushed by UpdateAllAttributes first.
            List<TemplateSectionSnapshot> currentSections = CaptureTemplateSections();
            BuildTemplateChanges(changes, _originalSnapshot.TemplateSections, currentSections);
        }

        // Track teams changes (execution, approval and required qualifications): added/removed
        // plus any resequencing as one summary
        if (_vm.TeamsControl != null)
        {
            // Teams are compared by name. Because the helper uses set differences, a duplicated
            // name is reported once.
            BuildListChanges(
                changes, "Execution Team", _originalSnapshot.ExecutionTeams,
                _vm.TeamsControl.vm_execTeam?.items?.Select(t => t.D ?? "").ToList() ?? new List<string>());

            BuildListChanges(
                changes, "Approval Team", _originalSnapshot.SignoffTeams,
                _vm.TeamsControl.vm_signoffTeams?.items?.Select(t => t.D ?? "").ToList() ?? new List<string>());

            // A null signoff view model counts as false, the same rule used at capture.
            bool currentAdditionalSignoffs = _vm.TeamsControl.vm_signoffTeams?.AdditionalSignoffs ?? false;
            if (currentAdditionalSignoffs != _originalSnapshot.AdditionalSignoffs)
            {
                changes.Add(currentAdditionalSignoffs
                    ? "Enabled additional data signoffs"
                    : "Disabled additional data signoffs");
            }

            BuildListChanges(
                changes, "Required Qualification", _originalSnapshot.RequiredQualifications,
                _vm.TeamsControl.vm_requiredQualifications?.items?.Select(q => q.D ?? "").ToList() ?? new List<string>());
        }

        // Track Applies To (world objects) changes: added/removed plus resequencing as one
        // summary line
        if (_vm.WorldObjectOptionsControl != null)
        {
            BuildListChanges(
                changes, "Applies To", _originalSnapshot.AppliesTo,
                _vm.WorldObjectOptionsControl.lvwAppliesTo._currentItems?.Select(o => o.D ?? "").ToList() ??
                new List<string>());
        }

        // A null or indeterminate checkbox counts as unchecked. This runs whenever the control
        // exists, even for a ruleset whose snapshot flag was never read from the model.
        if (_vm.WorldObjectOptionsControl != null &&
            (_vm.WorldObjectOptionsControl.chkSimSavedLayouts).IsChecked.GetValueOrDefault() !=
            _originalSnapshot.IncludeSavedLayouts)
        {
            bool current = _vm.WorldObjectOptionsControl.chkSimSavedLayouts.IsChecked.GetValueOrDefault();
            changes.Add(current ? "Enabled include saved layouts" : "Disabled include saved layouts");
        }

        // The current EVMS state is snapshotted again for each comparison.
        if (_vm.EvmsControl != null)
            BuildEvmsChanges(changes, _originalSnapshot.Evms, _vm.EvmsControl.CaptureSnapshot());

        return changes;
    }

    /// <summary>
    /// Captures the current template section structure for comparison
    /// </summary>
    private List<TemplateSectionSnapshot> CaptureTemplateSections()
    {
        // An empty list also covers a missing designer. When both sides are empty,
        // BuildTemplateChanges returns at once.
        List<TemplateSectionSnapshot> sections = [];

        if (_vm.TemplateDesignerControl?.vm_template?.template == null)
            return sections;

        // Pushes the designer's edits into TemplateAtts so the flat attribute list reflects what
        // is on screen.
        _vm.TemplateDesignerControl.UpdateAllAttributes();
        List<DataAtt> atts = _vm.TemplateDesignerControl.vm_template.template.TemplateAtts;

        if (atts == null || atts.Count == 0)
            return sections;

        // The walk is flat: a section header opens a section, a set header opens a placement, and
        // following attributes with that SetId belong to it. Attributes before the first section
        // header are ignored because currentSection is still null.
        TemplateSectionSnapshot currentSection = null;
        int currentSetId = 0;
        // The counter spans the whole template, not one section. If set 7 is placed twice in
        // section A and once in B, the copies are 1, 2 and 3.
        Dictionary<int, int> copyCounter = new Dictionary<int, int>();

        foreach (DataAtt att in atts)
        {
            // A section header starts a new section snapshot
            if (att.C == DataAtt.DataTypes.SectionHeader)
            {
                currentSection = new TemplateSectionSnapshot
                {
                    Name = att.D ?? "",
                    ExcludeFromPdf = att.IsExcludedFromPdf(),
                    Columns = att.SectionColumns()
                };
                sections.Add(currentSection);
                // Reset so attributes after a new section header are not swallowed by the previous
                // section's placement.
                currentSetId = 0;
                continue;
            }

            // A placement header. A repeated set shares the same set id, so count the copies
            // to give each placement its copy index
            if (currentSection != null && att.C == DataAtt.DataTypes.SetHeader)
            {
                // A null SetId becomes 0, which also disables the membership skip below for the
                // attributes that follow.
                currentSetId = att.SetId ?? 0;
                int copy = copyCounter.GetValueOrDefault(currentSetId) + 1;
                copyCounter[currentSetId] = copy;

                // A slot of zero or less is stored as 1. att.id becomes the HeaderId that later
                // drives matching and removal ids.
                currentSection.Placements.Add(new PlacementSnapshot(
                    currentSetId, att.SetName ?? "", att.D ?? "", att.HasComments(), att.id,
                    att.Slot <= 0 ? 1 : att.Slot, copy));
                continue;
            }

            // Attributes belonging to the current placement are covered by that placement
            if (currentSection != null && currentSetId != 0 && att.SetId == currentSetId)
                continue;

            // Plain attribute held directly in the section
            if (currentSection != null)
            {
                // A plain attribute ends the current placement, so later attributes with the old
                // SetId count as plain. Names and ids are added together, so the same index works
                // in both lists.
                currentSetId = 0;
                currentSection.Attributes.Add(att.D ?? "");
                currentSection.AttributeIds.Add(att.id);
            }
        }

        return sections;
    }

    /// <summary>
    /// A technique change is reported with the new label only. Rows are compared by Signature in
    /// order.
    /// </summary>
    private static void BuildEvmsChanges(ChangeList changes, EvmsSnapshot original, EvmsSnapshot current)
    {
        // Null snapshots become empty ones, so a control that returns null compares as having no
        // rows.
        original = original ?? new EvmsSnapshot();
        current = current ?? new EvmsSnapshot();

        if (original.Technique != current.Technique)
            changes.Add($"Changed earned-value technique to '{EvmsSnapshot.TechniqueLabel(current.Technique)}'");

        var origSigs = original.Rows.Select(r => r.Signature).ToList();
        var currSigs = current.Rows.Select(r => r.Signature).ToList();
        // Any difference in content or order gives one line. The row counts appear only when they
        // differ, for example "(2 → 3)".
        if (!origSigs.SequenceEqual(currSigs))
        {
            if (current.Rows.Count != original.Rows.Count)
                changes.Add($"Changed EVMS resource assignments ({original.Rows.Count} → {current.Rows.Count})");
            else
                changes.Add("Updated EVMS resource assignment(s)");
        }
    }

    /// <summary>
    /// Builds change descriptions for simple list changes (teams, qualifications)
    /// </summary>
    private static void BuildListChanges(
        ChangeList changes,
        string itemLabel,
        List<string> originalItems,
        List<string> currentItems)
    {
        // Except is set-based. With orig [A,B,C] and curr [C,A,D], D is added and B removed. The
        // common items are [A,C] versus [C,A], so "resequenced" is reported as well.
        var addedItems = currentItems.Except(originalItems).ToList();
        var removedItems = originalItems.Except(currentItems).ToList();

        if (addedItems.Count > 0)
            changes.Add($"Added {itemLabel}(s): {string.Join(", ", addedItems)}");

        if (removedItems.Count > 0)
            changes.Add($"Removed {itemLabel}(s): {string.Join(", ", removedItems)}");

        // Position changes: items present in both lists that now sit in a different order.
        // Reported as one summary line
        var commonOriginal = originalItems.Where(currentItems.Contains).ToList();
        var commonCurrent = currentItems.Where(originalItems.Contains).ToList();
        // At least two shared items are needed, since a single item has no relative order.
        if (commonOriginal.Count > 1 && !commonOriginal.SequenceEqual(commonCurrent))
            changes.Add($"{itemLabel}(s) resequenced");
    }

    /// <summary>
    /// Builds detailed change descriptions for template section changes
    /// </summary>
    private static void BuildTemplateChanges(
        ChangeList changes,
        List<TemplateSectionSnapshot> originalSections,
        List<TemplateSectionSnapshot> currentSections)
    {
        if (originalSections.Count == 0 && currentSections.Count == 0)
            return;

        // Track added and removed sections
        List<string> origNames = originalSections.Select(s => s.Name).ToList();
        List<string> currNames = currentSections.Select(s => s.Name).ToList();

        List<string> addedSectionNames = currNames.Except(origNames).ToList();
        List<string> removedSectionNames = origNames.Except(currNames).ToList();

        // Detect renames: removed + added sections with identical attributes and placements
        HashSet<string> usedAdded = new HashSet<string>();
        HashSet<string> usedRemoved = new HashSet<string>();

        // Each removed section is paired with the first unused added section that has the same
        // attribute names in order and equal placements. A pair is reported as a rename instead of
        // a removal plus an addition.
        foreach (string removed in removedSectionNames)
        {
            TemplateSectionSnapshot origSection = originalSections.First(s => s.Name == removed);
            foreach (string added in addedSectionNames)
            {
                if (usedAdded.Contains(added)) continue;
                TemplateSectionSnapshot currSection = currentSections.First(s => s.Name == added);
                // Copy is zeroed before comparing because it counts occurrences across the whole
                // template and can shift when other sections change. The other placement members,
                // including HeaderId, must still be equal.
                if (origSection.Attributes.SequenceEqual(currSection.Attributes) &&
                    origSection.Placements.Select(p => p with { Copy = 0 }).SequenceEqual(currSection.Placements.Select(p => p with { Copy = 0 })))
                {
                    changes.Add($"Template: Renamed section '{removed}' to '{added}'");
                    usedAdded.Add(added);
                    usedRemoved.Add(removed);
                    break;
                }
            }
        }

        List<string> remainingRemoved = removedSectionNames.Where(n => !usedRemoved.Contains(n)).ToList();
        List<string> remainingAdded = addedSectionNames.Where(n => !usedAdded.Contains(n)).ToList();

        // Sections removed outright are deletions. Each carries the database ids of its
        // placements and attributes
        foreach (string removed in remainingRemoved)
        {
            // A removed section carries the positive ids of its placement headers and plain
            // attributes. Attributes inside placements contribute no ids of their own.
            TemplateSectionSnapshot origSection = originalSections.First(s => s.Name == removed);
            List<int> removalIds = origSection.Placements.Select(p => p.HeaderId)
                .Concat(origSection.AttributeIds)
                .Where(id => id > 0)
                .ToList();
            changes.Add(new SaveChange(TypeDesignerText.RemovedSectionLine(removed), SaveChangeKind.Removed, removalIds));
        }
        // Added sections that were not renames share one Changed line.
        if (remainingAdded.Count > 0)
            changes.Add($"Template: Added section(s): {string.Join(", ", remainingAdded.Select(n => $"'{n}'"))}");

        // Track section reordering as one summary line
        List<string> originalOrder = origNames.Where(n => currNames.Contains(n)).ToList();
        List<string> currentOrder = currNames.Where(n => origNames.Contains(n)).ToList();
        if (originalOrder.Count > 1 && !originalOrder.SequenceEqual(currentOrder))
            changes.Add("Template: Sections resequenced");

        // Track changes within existing sections
        foreach (string sectionName in origNames.Intersect(currNames).ToList())
        {
            // Only sections whose name survives are diffed in detail. Renamed sections get only
            // the rename line.
            TemplateSectionSnapshot origSection = originalSections.First(s => s.Name == sectionName);
            TemplateSectionSnapshot currSection = currentSections.First(s => s.Name == sectionName);

            // Exclude from PDF toggle
            if (origSection.ExcludeFromPdf != currSection.ExcludeFromPdf)
            {
                if (currSection.ExcludeFromPdf)
                    changes.Add($"Template section '{sectionName}': Excluded from PDF");
                else
                    changes.Add($"Template section '{sectionName}': Included in PDF");
            }

            // Layout column change
            if (origSection.Columns != currSection.Columns)
                changes.Add(SectionLayoutRules.ChangeText(sectionName, currSection.Columns));

            // Attribute (field) changes within the section
            BuildSectionAttributeChanges(changes, sectionName, origSection, currSection);

            // Placement changes within the section
            BuildSectionPlacementChanges(changes, sectionName,
                origSection.Placements, currSection.Placements);
        }
    }

    /// <summary>
    /// Placement changes within a section: placed, removed, relabelled, comment toggles and
    /// reordering
    /// </summary>
    private static void BuildSectionPlacementChanges(ChangeList changes, string sectionName,
        List<PlacementSnapshot> orig, List<PlacementSnapshot> curr)
    {
        // Match placements by identity; unmatched current ones are added, unmatched original
        // ones are removed
        Dictionary<PlacementSnapshot, PlacementSnapshot> pairs = MatchPlacements(orig, curr);

        // A current placement with no original partner is reported as Added with no ids.
        foreach (PlacementSnapshot added in curr.Where(c => !pairs.ContainsKey(c)))
            changes.Add(new SaveChange(TypeDesignerText.PlacedLine(
                added.Label, added.SetName, added.Copy, sectionName), SaveChangeKind.Added, null));

        // An unpaired original is reported as Removed with its HeaderId as it stands. Unlike
        // section removal, non-positive ids are not filtered out here.
        foreach (PlacementSnapshot removed in orig.Where(o => !pairs.ContainsValue(o)))
            changes.Add(new SaveChange(TypeDesignerText.RemovedPlacementLine(
                removed.Label, removed.SetName, removed.Copy, sectionName), SaveChangeKind.Removed, new[] { removed.HeaderId }));

        // Paired placements report label and comment changes. A comment change carries the header
        // id only when the original had comments off.
        foreach (var (o, c) in pairs)
        {
            if (c.Label != o.Label)
                changes.Add(TypeDesignerText.RenamedPlacementLine(c.Label, o.Label));
            if (c.Comments != o.Comments)
                changes.Add(new SaveChange(TypeDesignerText.CommentsLine(o.Label, o.Comments), SaveChangeKind.Changed,
                    o.Comments ? null : new[] { o.HeaderId }));
        }

        // Reordering of matched placements is one summary line
        var commonOrig = orig.Where(o => pairs.ContainsValue(o)).ToList();
        // Current placements are mapped to their originals so both lists hold the same instances.
        // With orig [P1,P2] and curr [Q2,Q1], where Q1 pairs with P1, the lists differ and a Moved
        // line is added.
        var commonCurr = curr.Where(c => pairs.ContainsKey(c)).Select(c => pairs[c]).ToList();
        if (commonOrig.Count > 1 && !commonOrig.SequenceEqual(commonCurr))
            changes.Add(new SaveChange(TypeDesignerText.SetsReorderedLine(sectionName), SaveChangeKind.Moved, null));
    }

    /// <summary>
    /// Matches placements by the identity the editor carries: the database header first, then
    /// the set and slot pair, provided the candidate is not present in the current state and
    /// not already matched
    /// </summary>
    private static Dictionary<PlacementSnapshot, PlacementSnapshot> MatchPlacements(List<PlacementSnapshot> orig, List<PlacementSnapshot> curr)
    {
        // Keyed by the current placement, with the original as the value.
        Dictionary<PlacementSnapshot, PlacementSnapshot> pairs = new Dictionary<PlacementSnapshot, PlacementSnapshot>();
        foreach (PlacementSnapshot c in curr)
        {
            // A positive header id matches the first original with that id. Otherwise the fallback
            // needs the same SetId and Slot, an original not yet paired, and an id that no current
            // placement carries, including c's own. For example, an original with id 12 (set 5,
            // slot 2) pairs with a new id-0 placement at set 5, slot 2 when no current placement
            // has id 12.
            PlacementSnapshot match = c.HeaderId > 0
                ? orig.FirstOrDefault(x => x.HeaderId == c.HeaderId)
                : orig.FirstOrDefault(x => x.SetId == c.SetId && x.Slot == c.Slot
                    && curr.All(y => y.HeaderId != x.HeaderId) && !pairs.ContainsValue(x));
            if (match != null)
                pairs[c] = match;
        }
        return pairs;
    }

    /// <summary>
    /// Builds change descriptions for attribute changes within a template section
    /// </summary>
    private static void BuildSectionAttributeChanges(
        ChangeList changes,
        string sectionName,
        TemplateSectionSnapshot origSection,
        TemplateSectionSnapshot currSection)
    {
        // Attributes are compared by name, so renaming a field shows as one removal plus one
        // addition.
        var origAtts = origSection.Attributes;
        var currAtts = currSection.Attributes;

        var addedAtts = currAtts.Except(origAtts).ToList();
        var removedAtts = origAtts.Except(currAtts).ToList();

        // Removed attributes are deletions. Each carries its database id when known
        foreach (string attName in removedAtts)
        {
            // IndexOf finds the first occurrence, and its id is read at the same index of
            // AttributeIds. An index out of range or an id of zero or less gives null ids.
            int origIndex = origAtts.IndexOf(attName);
            int attId = origIndex >= 0 && origIndex < origSection.AttributeIds.Count
                ? origSection.AttributeIds[origIndex] : 0;
            changes.Add(new SaveChange(
                TypeDesignerText.RemovedFieldLine(attName, sectionName),
                SaveChangeKind.Removed,
                attId > 0 ? new[] { attId } : null));
        }

        // Added attributes are listed on one line
        if (addedAtts.Count > 0)
            changes.Add($"Template section '{sectionName}': Added attribute(s): {string.Join(", ", addedAtts.Select(a => $"'{a}'"))}");

        // Position changes, reported as one summary line
        var commonOrig = origAtts.Where(currAtts.Contains).ToList();
        var commonCurr = currAtts.Where(origAtts.Contains).ToList();
        // The same rule as the lists: at least two shared names whose relative order differs.
        if (commonOrig.Count > 1 && !commonOrig.SequenceEqual(commonCurr))
            changes.Add($"Template section '{sectionName}': Attributes resequenced");
    }

    /// <summary>
    /// Category names for the workflow line. Any unlisted value falls back to the enum's ToString.
    /// </summary>
    private static string GetCategoryDisplayName(ActivityRuleset.Category category) =>
        category switch
        {
            ActivityRuleset.Category.None => "None",
            ActivityRuleset.Category.Planned => "Planned",
            ActivityRuleset.Category.Recurring => "Recurring",
            ActivityRuleset.Category.AdHoc => "Ad-Hoc",
            ActivityRuleset.Category.DesignReview => "Design Review",
            _ => category.ToString()
        };

    /// <summary>
    /// The int is cast to the enum. An unlisted number such as 0 is shown by interval.ToString().
    /// </summary>
    private static string GetRecurringIntervalDisplayName(int interval) =>
        (ActivityRuleset.RecurringIntervals)interval switch
        {
            ActivityRuleset.RecurringIntervals.Daily => "Daily",
            ActivityRuleset.RecurringIntervals.Weekly => "Weekly",
            ActivityRuleset.RecurringIntervals.Fortnightly => "Fortnightly",
            ActivityRuleset.RecurringIntervals.Monthly => "Monthly",
            ActivityRuleset.RecurringIntervals.Quarterly => "Quarterly",
            ActivityRuleset.RecurringIntervals.Biannually => "Biannually",
            ActivityRuleset.RecurringIntervals.Annually => "Annually",
            ActivityRuleset.RecurringIntervals.Bimonthly => "Bimonthly",
            ActivityRuleset.RecurringIntervals.Biennially => "Biennially",
            _ => interval.ToString()
        };

    /// <summary>
    /// The trigger number is cast the same way, and unlisted values are shown as numbers.
    /// </summary>
    private static string GetRecurringTriggerDisplayName(int trigger) =>
        (ActivityRuleset.RecurringTrigger)trigger switch
        {
            ActivityRuleset.RecurringTrigger.TM_FirstComplete => "Team Member First Complete",
            ActivityRuleset.RecurringTrigger.TL_FirstApprove => "Team Leader First Approve",
            ActivityRuleset.RecurringTrigger.PC_FirstApprove => "Project Controller First Approve",
            _ => trigger.ToString()
        };

    /// <summary>
    /// Unlisted date-spawn values are likewise shown as numbers.
    /// </summary>
    private static string GetRecurringDateSpawnDisplayName(int dateSpawn) =>
        (ActivityRuleset.RecurringDateSpawn)dateSpawn switch
        {
            ActivityRuleset.RecurringDateSpawn.TriggeredDate_plus_RecurringInterval => "Triggered Date + Interval",
            ActivityRuleset.RecurringDateSpawn.PlannedDate_plus_RecurringInterval => "Planned Date + Interval",
            _ => dateSpawn.ToString()
        };

    /// <summary>
    /// Wording for both states of the carry flag, which CollectChanges reads as combo index 1.
    /// </summary>
    private static string GetRecurringCarryAssigneesDisplayName(bool carry) =>
        carry ? "The same team members as the activity it follows" : "Nobody yet. The Team Leader assigns it";

    /// <summary>
    /// A change list whose Add(string) records a plain summary line
    /// </summary>
    private sealed class ChangeList : List<SaveChange>
    {
        /// <summary>
        /// Plain summary lines become Changed entries with no ids.
        /// </summary>
        public void Add(string text) => Add(new SaveChange(text, SaveChangeKind.Changed, null));
    }
}
