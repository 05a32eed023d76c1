/*
 * Holds one variable's name and value, shown as "Hours = 2.5" with up to two decimals.
 */
namespace Telbevex.UI.Core.ActivityDetails {
    public sealed class ActivityEvmsVarValue_VM {
        public ActivityEvmsVarValue_VM(string name, double value) { Name = name; Value = value; }
        public string Name { get; }
        public double Value { get; }
        public string Display => $"{Name} = {Value:0.##}";
    }
}
