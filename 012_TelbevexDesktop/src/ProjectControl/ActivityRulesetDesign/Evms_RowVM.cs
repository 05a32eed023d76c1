using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Telbevex.Base.Business.Evms;
using Telbevex.Base.Objects;
using Telbevex.UI.Core.Evms;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    /// <summary>
    /// Preview model for one earned-value row: the role, the token formula with its per-variable
    /// sample values, and the derived hours, cost and validity, recomputed whenever any of them
    /// changes.
    /// </summary>
    public class Evms_RowVM : INotifyPropertyChanged
    {
        private ResourceRole? _selectedRole;
        private bool _isPreviewOpen;
        private double _estimatedHours;
        private double _rowCost;
        private string? _formulaError;
        private double? _estValue;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raised at the end of every recompute, independently of XAML binding, so the
        /// owner can auto-save the row.
        /// </summary>
        public event Action? Changed;

        private void Raise([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>The ordered tokens of the working formula — the tree-builder truth the canvas renders.</summary>
        public ObservableCollection<FormulaTokenVM> FormulaTokens { get; } = new();

        /// <summary>Additional activity variables (att ids), each with one local sample value for preview.</summary>
        public ObservableCollection<Obj> Variables { get; } = new();

        /// <summary>Sample value for each available variable in the "Insert Variable" popup.</summary>
        /// <remarks>
        /// These sample values are what the formula is evaluated against, keyed by att id.
        /// </remarks>
        public ObservableCollection<Evms_SampleVarVM> SampleVariables { get; } = new();

        /// <summary>Roles that may be chosen for this row's activity.</summary>
        public List<ResourceRole> AvailableRoles { get; set; } = new();

        /// <summary>The unit of the estimate, e.g. <c>hours</c>.</summary>
        public string UnitLabel { get; set; } = string.Empty;

        public Evms_RowVM()
        {
            // Subscribed here so every later add or remove of a variable or token re-syncs samples
            // and recomputes; items added before these lines would never be wired to Recompute.
            Variables.CollectionChanged += OnVariablesChanged;
            FormulaTokens.CollectionChanged += OnFormulaTokensChanged;
        }

        /// <summary>The canonical save artifact — see <see cref="FormulaTokenizer.ToFormula"/>.</summary>
        public string Formula => FormulaTokenizer.ToFormula(FormulaTokens);

        /// <remarks>
        /// Attaches <see cref="Recompute"/> to each new token's <c>Changed</c> event and
        /// detaches it from each removed token.
        /// </remarks>
        private void OnFormulaTokensChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // On a Reset such as Clear, OldItems is null, so cleared tokens keep their Recompute
            // handler attached.
            if (e.NewItems is not null)
                foreach (FormulaTokenVM t in e.NewItems)
                    t.Changed += Recompute;
            if (e.OldItems is not null)
                foreach (FormulaTokenVM t in e.OldItems)
                    t.Changed -= Recompute;
            Raise(nameof(Formula));
            Recompute();
        }

        /// <summary>
        /// Replaces the tokens with the parse of a saved formula, naming variables after
        /// their sample variables.
        /// </summary>
        public void LoadFormula(string saved)
        {
            // ToDictionary throws on a duplicate AttId; SyncSampleVariables skips only null or
            // non-positive ids, so two Variables entries with the same id would make this fail.
            Dictionary<int, string> friendly = SampleVariables.ToDictionary(s => s.AttId, s => s.Name);
            // Clear and each Add raise CollectionChanged, so loading a formula of n tokens runs
            // Recompute and fires Changed n + 1 times.
            FormulaTokens.Clear();
            foreach (FormulaTokenVM token in FormulaTokenizer.Parse(saved, friendly))
                FormulaTokens.Add(token);
        }

        private void OnVariablesChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            SyncSampleVariables();
            Raise(nameof(HasVariables));
            Raise(nameof(NoVariablesVisibility));
            Recompute();
        }

        private void SyncSampleVariables()
        {
            // Captures the current sample values before rebuilding, so a value the user typed
            // survives any change to Variables; a newly added variable starts at 1.0.
            var existing = SampleVariables.ToDictionary(s => s.AttId, s => s.SampleValue);
            // The old sample objects are dropped without unsubscribing their Changed handlers;
            // from here on they are no longer part of SampleVariables.
            SampleVariables.Clear();
            foreach (var att in Variables)
            {
                // Null entries and non-positive ids get no sample, so HasVariables can be false
                // even when Variables is not empty.
                if (att is null || att.id <= 0) continue;
                var sample = new Evms_SampleVarVM(att.id, att.D ?? $"col {att.id}",
                    existing.TryGetValue(att.id, out var v) ? v : 1.0);
                sample.Changed += Recompute;
                SampleVariables.Add(sample);
            }
        }

        public bool HasVariables => SampleVariables.Count > 0;
        public Visibility NoVariablesVisibility => HasVariables ? Visibility.Collapsed : Visibility.Visible;

        public ResourceRole? SelectedRole
        {
            get => _selectedRole;
            // Rate and HasValidRole derive from the role, so both are announced before Recompute
            // reprices RowCost.
            set { _selectedRole = value; Raise(); Raise(nameof(Rate)); Raise(nameof(HasValidRole)); Recompute(); }
        }

        /// <summary>
        /// Whether a role with a positive id is selected; this also gates <see cref="IsValid"/>.
        /// </summary>
        public bool HasValidRole => _selectedRole is not null && _selectedRole.id > 0;

        /// <summary>
        /// Persistable ⇔ a role is selected <b>and</b> the formula is non-blank and
        /// evaluates complete. A blank, partially-typed or non-numeric formula keeps the
        /// Activate button disabled.
        /// </summary>
        public bool IsValid => HasValidRole && !string.IsNullOrWhiteSpace(Formula) && string.IsNullOrEmpty(FormulaError);

        /// <summary>True while this row's formula-preview popup should be open (single selected chip → open).</summary>
        public bool IsPreviewOpen
        {
            get => _isPreviewOpen;
            set { _isPreviewOpen = value; Raise(); }
        }

        /// <summary>Estimate per activity unit, used while no formula is set.</summary>
        public double? EstValue
        {
            get => _estValue;
            set { _estValue = value; Raise(); Recompute(); }
        }

        /// <summary>Selected role's rate; 0 when no role or rate is set.</summary>
        public double Rate => SelectedRole?.Rate ?? 0;

        public double EstimatedHours
        {
            get => _estimatedHours;
            private set { _estimatedHours = value; Raise(); }
        }

        public double RowCost
        {
            get => _rowCost;
            private set { _rowCost = value; Raise(); }
        }

        /// <summary>Empty when <see cref="Formula"/> evaluates (or is blank), else a short diagnostic — drives the "define the inputs" nudge.</summary>
        public string? FormulaError
        {
            get => _formulaError;
            private set { _formulaError = value; Raise(); Raise(nameof(HasFormulaError)); }
        }
        public Visibility HasFormulaError => string.IsNullOrEmpty(_formulaError) ? Visibility.Collapsed : Visibility.Visible;

        private void Recompute()
        {
            // Formula is rebuilt from the tokens on every read, so each Recompute serializes the
            // tokens several times.
            if (string.IsNullOrWhiteSpace(Formula))
            {
                // No formula yet — estimate times the first available sample variable.
                double sample = SampleVariables.Count > 0 ? SampleVariables[0].SampleValue : 1.0;
                // Example: EstValue 2.5 with a first sample of 4 gives 10 hours; with no samples
                // the multiplier is 1, and a null EstValue gives 0.
                EstimatedHours = (EstValue ?? 0) * sample;
                FormulaError = null;
            }
            else
            {
                // The same duplicate-AttId rule as in LoadFormula applies here.
                Dictionary<int, double> values = SampleVariables.ToDictionary(s => s.AttId, s => s.SampleValue);

                FormulaResult result = EvmsFormulaEvaluator.Evaluate(Formula, values);
                // Only report a value once the formula evaluates complete; otherwise hours stay 0.
                bool priceable = result.Complete;
                // Incomplete results are pinned to 0 hours, so RowCost is also 0 while the formula
                // has an error.
                EstimatedHours = priceable ? result.Value : 0;
                FormulaError = priceable ? null : result.Error;
            }
            // Example: 10 hours at rate 85 gives a cost of 850; with no role, Rate is 0 and so is
            // the cost.
            RowCost = EstimatedHours * Rate;
            // IsValid depends on FormulaError and the role, so it is re-announced after both are
            // settled.
            Raise(nameof(IsValid));
            Changed?.Invoke();   // auto-save hook
        }
    }
}
