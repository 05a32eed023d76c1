/*
 * Holds the tab's bindable state: the project roles, the selected technique, the rows and a
 * computed cost total. The technique lives in one field exposed two ways, as the enum and as an
 * option object for the ComboBox, and setting either raises change notifications for both. AddRow
 * and RemoveRow keep each row's Changed event hooked to a notification for EstimatedTotal, which
 * is summed afresh on every read.
 */
using Telbevex.Base.Business.Evms;
using Telbevex.Base.Objects;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    /// <summary>
    /// EVMS authoring tab view-model (shared across all activity types — EVMS applies to any activity or
    /// schedule).
    /// </summary>
    public class Evms_VM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>The project's labor roles.</summary>
        public List<ResourceRole> AvailableRoles { get; set; } = new List<ResourceRole>();

        private EvTechnique _selectedTechnique = EvTechnique.PercentComplete;
        public EvTechnique SelectedTechnique
        {
            get => _selectedTechnique;
            set { _selectedTechnique = value; Raise(nameof(SelectedTechnique)); Raise(nameof(SelectedTechniqueOption)); }
        }

        /// <summary>Selected technique for the two-way ComboBox binding.</summary>
        public EvTechniqueOption? SelectedTechniqueOption
        {
            // Returns null when the technique is not among the authorable options.
            get => TechniqueOptions.FirstOrDefault(o => o.Value == _selectedTechnique);
            // A null from the ComboBox is ignored, so clearing the selection keeps the technique.
            set { if (value != null) SelectedTechnique = value.Value; }
        }
        public IReadOnlyList<EvTechniqueOption> TechniqueOptions { get; } = EvTechniqueOption.Authorable;

        public ObservableCollection<Evms_RowVM> Rows { get; } = new ObservableCollection<Evms_RowVM>();

        public bool HasRoles => AvailableRoles != null && AvailableRoles.Count > 0;
        public Visibility NoRolesVisibility => HasRoles ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>Sum of the rows' costs — informational footer; never persisted on the ruleset.</summary>
        public double EstimatedTotal => Rows.Sum(r => r.RowCost);

        public Evms_RowVM AddRow()
        {
            var row = new Evms_RowVM { AvailableRoles = AvailableRoles };
            // Any change on the row re-raises the total.
            row.Changed += RecomputeTotal;
            Rows.Add(row);
            RecomputeTotal();
            return row;
        }

        public void RemoveRow(Evms_RowVM row)
        {
            if (row == null) return;
            // Unhooked so a removed row no longer raises the total.
            row.Changed -= RecomputeTotal;
            Rows.Remove(row);
            RecomputeTotal();
        }

        /// <summary>
        /// The total is not cached; raising the name makes bindings re-read the sum.
        /// </summary>
        private void RecomputeTotal() => Raise(nameof(EstimatedTotal));
    }
}
