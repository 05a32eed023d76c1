/*
 * Holds one formula variable's sample value, keyed by att id, with its display name. Setting
 * SampleValue notifies bindings and then raises Changed, which Evms_RowVM subscribes to so the row
 * recomputes its estimate and auto-saves.
 */
using System;
using System.ComponentModel;
using Telbevex.UI.Core.Evms;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    public class Evms_SampleVarVM : INotifyPropertyChanged, IFormulaVariable
    {
        private double _sampleValue;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Raised whenever the sample value is set — the row reacts by recomputing.</summary>
        public event Action? Changed;

        public Evms_SampleVarVM(int attId, string name, double sampleValue)
        {
            AttId = attId;
            Name = name;
            // Assigned to the field, not the property, so construction raises no events.
            _sampleValue = sampleValue;
        }

        public int AttId { get; }

        public string Name { get; }

        /// <summary>The canonical save token — see <see cref="FormulaTokenizer"/>.</summary>
        public string Token => $"{{a:{AttId}}}";

        public double SampleValue
        {
            get => _sampleValue;
            // Both events fire on every set, even an unchanged value, so each assignment triggers
            // a row recompute.
            set { _sampleValue = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SampleValue))); Changed?.Invoke(); }
        }
    }
}
