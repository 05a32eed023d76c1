using Newtonsoft.Json;
namespace Telbevex.Base.ViewModels
{
    /// <summary>
    /// Tree view root context: holds the root node and the tree loading options.
    /// </summary>
    public abstract class GenericCore_VM : Base_VM
    {
        public bool LoadAllChildren { get; set; }

        /// <summary>
        /// When true, each expand reloads children instead of reusing ones already loaded.
        /// </summary>
        public bool RefreshChildrenOnEveryExpandNode { get; set; } = true;

        private GenericNode_VM _TreeRoot_DataNode;
        // Raised so a tree bound to the root's children shows a root that is set after binding.
        public GenericNode_VM TreeRoot_DataNode { get => _TreeRoot_DataNode; set { _TreeRoot_DataNode = value; RaisePropertyChanged(nameof(TreeRoot_DataNode)); } }

        /// <summary>
        /// Default cap on nodes, which subclasses can use.
        /// </summary>
        public int maxNodeResults { get; set; } = 200;
        /// <summary>Hook for data context changes; override to inspect the incoming object.</summary>
        public virtual void DataContextChanged(object sender) {
        }
    }
}
