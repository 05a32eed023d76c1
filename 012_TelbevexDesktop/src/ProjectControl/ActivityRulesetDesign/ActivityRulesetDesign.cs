/*
 * Plain data holders that keep a copy of a ruleset's editable values: name, verb, category, pivot
 * tag, recurrence numbers, flags, template sections with their attributes and placements, team and
 * qualification lists, and EVMS settings. They only hold values; filling and comparing them
 * happens elsewhere. Two members derive text: EvmsSnapshot turns a technique into a display label,
 * and EvmsRowSnapshot folds a row into a single signature string.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Win32;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    /// <summary>
    /// Captures a ruleset's editable state so it can be compared against the last
    /// persisted snapshot without coupling to live UI elements.
    /// </summary>
    internal class RulesetSnapshot {
        /// <summary>
        /// Strings default to "" rather than null, so a fresh snapshot compares and prints without
        /// null checks.
        /// </summary>
        public string Name { get; set; } = "";
        public string Verb { get; set; } = "";
        public ActivityRuleset.Category Category { get; set; }
        public string PivotTag { get; set; } = "";
        public int RecurringInterval { get; set; }
        public int RecurringTrigger { get; set; }
        public int RecurringDateSpawn { get; set; }
        public bool RecurringCarryAssignees { get; set; }
        public bool AdditionalSignoffs { get; set; }

        /// <summary>
        /// Every list starts empty rather than null, so callers can add to or enumerate a new
        /// snapshot directly.
        /// </summary>
        public List<TemplateSectionSnapshot> TemplateSections { get; set; } = new();
        public List<string> ExecutionTeams { get; set; } = new();
        public List<string> SignoffTeams { get; set; } = new();
        public List<string> RequiredQualifications { get; set; } = new();
        public List<string> AppliesTo { get; set; } = new();
        public EvmsSnapshot Evms { get; set; } = new();

        /// <summary>
        /// Whether saved-layout changes take part in the snapshot.
        /// </summary>
        public bool IncludeSavedLayouts { get; set; }
    }

    internal class TemplateSectionSnapshot {
        public string Name { get; set; } = "";
        public List<string> Attributes { get; set; } = new();
        // Ordered, position-parallel to Attributes.
        public List<int> AttributeIds { get; set; } = new();
        public List<PlacementSnapshot> Placements { get; set; } = new();
        public bool ExcludeFromPdf { get; set; }
        public int Columns { get; set; }
    }

    /// <summary>
    /// A record gives value equality, so two placements with the same fields compare equal; unset
    /// optional fields default to no comments, header 0, slot 1 and copy 1.
    /// </summary>
    internal record PlacementSnapshot(int SetId, string SetName, string Label, bool Comments = false,
        int HeaderId = 0, int Slot = 1, int Copy = 1);

    internal class EvmsSnapshot {
        /// <summary>
        /// A new snapshot starts with the technique Unset until a value is assigned.
        /// </summary>
        public Telbevex.Base.Business.Evms.EvTechnique Technique { get; set; } = Telbevex.Base.Business.Evms.EvTechnique.Unset;
        public List<EvmsRowSnapshot> Rows { get; set; } = new();

        /// <summary>Display label for a technique, drawn from the authorable-technique list.</summary>
        public static string TechniqueLabel(Telbevex.Base.Business.Evms.EvTechnique t)
            => EvTechniqueOption.Authorable.FirstOrDefault(o => o.Value == t)?.Label ?? t.ToString();
    }

    internal class EvmsRowSnapshot {
        public int RoleId { get; set; }
        public string Formula { get; set; } = "";
        /// <summary>
        /// Null means no estimate; the signature renders it as an empty field.
        /// </summary>
        public double? EstValue { get; set; }
        public string UnitLabel { get; set; } = "";
        public List<int> VariableIds { get; set; } = new();

        /// <summary>
        /// Joins the row's fields with '|' and the variable ids with ','. The estimate is formatted
        /// with the invariant culture so the same value gives the same text on any machine locale.
        /// For example, RoleId 3, Formula "a*b", EstValue 2.5, UnitLabel "h" and VariableIds [4,7]
        /// give "3|a*b|2.5|h|4,7".
        /// </summary>
        public string Signature
            => $"{RoleId}|{Formula}|{EstValue?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? ""}|{UnitLabel}|{string.Join(",", VariableIds)}";
    }
}
