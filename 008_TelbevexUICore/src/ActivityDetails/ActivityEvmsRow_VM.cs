/*
 * Builds a fixed, display-ready view of one EVM line from its row model. Hours come either from
 * explicit hours or from evaluating the line's formula against its variables, with the formula
 * also split into tokens for display. Planned value, actual cost and the line's cost variance all
 * derive from those hours and the rate, and nothing changes after construction.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Telbevex.Base.Business.Evms;
using Telbevex.UI.Core.Evms;

namespace Telbevex.UI.Core.ActivityDetails {
    public class ActivityEvmsRow_VM : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action Changed;
        private void Raise(string n) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n)); }

        public string RoleName { get; }
        public double Rate { get; }
        public ObservableCollection<FormulaTokenVM> FormulaTokens { get; } = new();
        public ObservableCollection<ActivityEvmsVarValue_VM> VariableValues { get; } = new();
        public ActivityEvmsRow_VM(ActivityEvmsRowModel m) {
            RoleName = m.RoleName; Rate = m.Rate;
            RelId = m.RelId; AssignmentId = m.AssignmentId;
            ActualHours = m.ActualHours;
            // Explicit hours skip the formula entirely, leaving tokens and variable values empty,
            // and only this path allows removal.
            if (m.ExplicitHours is double ex) { EstimatedHours = ex; IsIncomplete = false; CanRemove = true; }
            else {
                // Duplicate AttIds keep the last variable's name; the value map below does the
                // same for values.
                var byAtt = m.Variables.GroupBy(v => v.AttId).ToDictionary(g => g.Key, g => g.Last().Name);
                foreach (var t in FormulaTokenizer.Parse(m.Formula, byAtt)) FormulaTokens.Add(t);
                foreach (var v in m.Variables) VariableValues.Add(new(v.Name, v.Value));
                var variables = m.Variables.GroupBy(v => v.AttId).ToDictionary(g => g.Key, g => g.Last().Value);
                var res = EvmsFormulaEvaluator.Evaluate(m.Formula, variables);
                // A failed evaluation counts as zero hours, so PlannedValue is zero and the
                // evaluator's error becomes the reason.
                EstimatedHours = res.Complete ? res.Value! : 0; IsIncomplete = !res.Complete; IncompleteReason = res.Error;
            }
        }

        public int RelId { get; }
        public int AssignmentId { get; }
        public double? ActualHours { get; }
        /// <summary>
        /// Zero or missing actual hours hide both the actual and the variance texts.
        /// </summary>
        public bool HasActual => ActualHours is > 0;
        public double ActualCost => (ActualHours ?? 0) * Rate;

        public double EstimatedHours { get; }
        public double PlannedValue => EstimatedHours * Rate;
        public bool IsIncomplete { get; }
        public string IncompleteReason { get; }
        public bool HasVariables => VariableValues.Count > 0;
        public bool HasFormula => FormulaTokens.Count > 0;

        // Actual vs EV for this single line (EV = PlannedValue). <0 means over the plan.
        public double LineCv => PlannedValue - ActualCost;
        public bool CanRemove { get; private set; }

        public string ActualDisplay => HasActual ? $"{ActualHours:0.##} h × {Rate:C} = {ActualCost:C}" : "";
        public string LineCvDisplay => HasActual ? $"{(LineCv >= 0 ? "+" : "−")}{Math.Abs(LineCv):C} {(LineCv >= 0 ? "under" : "over")}" : "";
        /// <summary>
        /// Tolerates half a cent of rounding: a LineCv of -0.004 still reads Success, while -0.01
        /// reads Error.
        /// </summary>
        public string LineCvStatusKey => LineCv >= -0.005 ? "Success" : "Error";
    }
}
