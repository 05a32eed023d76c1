using Newtonsoft.Json;

namespace Telbevex.Base.ViewModels
{
    /// <summary>
    /// Base view-model discipline: simple typed properties with private observable fields.
    /// Call RaisePropertyChanged("Name") from the setter when overriding.
    /// </summary>
    public class Base_VM
    {
        private bool _IsEnabled;
        [JsonIgnore]
        public bool IsEnabled {
            get => _IsEnabled;
            // Notification fires only on a real change, so setting the same value raises nothing.
            set { if (value != _IsEnabled) { _IsEnabled = value; RaisePropertyChanged(nameof(IsEnabled)); } }
        }

        private readonly object _node_lock = new object();
        private int _NumberOfLoadingNodes;
        [JsonIgnore]
        public int NumberOfLoadingNodes {
            get => _NumberOfLoadingNodes;
            set {
                // The lock covers only the write; the comparison and the change callback run
                // outside it.
                if (value != _NumberOfLoadingNodes) {
                    lock (_node_lock) {
                        _NumberOfLoadingNodes = value;
                    }
                    NumberOfLoadingNodesChanged();
                }
            }
        }

        /// <summary>
        /// Called after NumberOfLoadingNodes is changed. Base is a no-op.
        /// </summary>
        protected virtual void NumberOfLoadingNodesChanged() { }

        /// <summary>Property change notification hook. Base is a no-op.</summary>
        protected virtual void RaisePropertyChanged(string propName) { }
    }
}
