using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Telbevex.Base.ViewModels {
    /// <summary>
    /// Abstract tree node: lazy <see cref="LoadChildren"/> with a shared
    /// <see cref="GenericCore_VM"/> and subclass-defined child creation.
    /// </summary>
    public abstract class GenericNode_VM : Base_VM {
        public GenericNode_VM() {
        }

        private bool _IsExpanded;
        [JsonIgnore]
        public bool IsExpanded {
            get => _IsExpanded;
            // Unlike IsEnabled, these setters raise the change notice even when the value is
            // unchanged.
            set { _IsExpanded = value; RaisePropertyChanged(nameof(IsExpanded)); }
        }

        [JsonIgnore]
        public GenericNode_VM ParentNode { get; set; }

        private bool _IsSelected;
        [JsonIgnore]
        public bool IsSelected {
            get => _IsSelected;
            set { _IsSelected = value; RaisePropertyChanged(nameof(IsSelected)); }
        }

        [JsonIgnore]
        public bool IsRootNode { get; set; }
        /// <summary>
        /// True when expanding will load child rows. Do NOT infer this from
        /// <see cref="Children"/>.Count, because that collection may also hold a
        /// placeholder / loading node.
        /// </summary>
        public bool HasChildren { get; set; } = false;
        [JsonIgnore]
        public bool IsLoaded { get; set; } = false;
        [JsonIgnore]
        public bool ChildrenLoaded { get; set; } = false;

        // Child nodes of this node; may hold a loading placeholder.
        [JsonIgnore]
        public ObservableCollection<GenericNode_VM> Children { get; set; } = new ObservableCollection<GenericNode_VM>();

        public abstract GenericNode_VM NewChildNode(GenericCore_VM core);
        public abstract Task LoadChildren(GenericCore_VM core, object dispatcher);

        /// <summary>
        /// Custom AddChild method bc sometimes we have preexisting Children added from parsing the response XML
        /// And sometimes we want to have them to be added to the dispatcher
        /// </summary>
        public virtual async Task AddChild(object dispatcher, GenericNode_VM child) {
            // The base ignores the dispatcher; overrides can use it to marshal the add.
            Children.Add(child);
        }

        /// <summary>
        /// Clear <see cref="Children"/> and always reset <see cref="ChildrenLoaded"/> so the next expand triggers
        /// a fresh <see cref="LoadChildren"/>. Optionally re-add a single <see cref="NewChildNode"/> placeholder when the node had prior content.
        /// </summary>
        public virtual async Task ResetChildren(GenericCore_VM core, object dispatcher, bool addLoadingNodeIfItHadChildren) {
            // Children.Count is read before clearing, because after Clear it would always be zero.
            bool wantChild = Children != null && Children.Count > 0;
            Children.Clear();
            // Reset even when no placeholder is added, so the next expand always reloads.
            ChildrenLoaded = false;
            if (addLoadingNodeIfItHadChildren && wantChild) {
                // The placeholder keeps the expander visible, so the user can expand again to
                // trigger a reload.
                Children.Add(NewChildNode(core));
            }
        }

    }
}
