/*
 * Drives an attribute list that works in three modes: the project's editable attribute tree, a
 * picker with tick boxes, and a palette whose rows are dragged onto a form designer. GetItems
 * loads the flat rows, set membership and folder placements and marks the tree dirty. The next
 * ItemsToShow call turns the rows into an AttributeTreeNode tree with BuildTree, and every pass
 * then filters that tree and flattens its shown, expanded part into the visible rows. Expanding,
 * ticking and moving change nodes in place and patch Children through SyncChildren rather than
 * reloading. Drops inside the editable list save folder placements and order, and drops from a
 * form onto the palette take attributes back off the form.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.List;
using Telbevex.WpfInterop.ResequenceItems;
using Material.Icons;
using System.Collections;
using System.Windows;
using GongSolutions.Wpf.DragDrop;

namespace Telbevex.Desktop.ProjectControl.Attributes;

/// <summary>
/// Serves as both the list's data source and its drop handler. isAttributeList separates the
/// project attribute list from the form palette, and IsPicker, read from the parent control, adds
/// tick boxes and turns editing and dragging off.
/// </summary>
public class AttributeList_VM : GenericList_VM, IDropTarget
{
    /// <summary>
    /// True for the project attribute list, false for the form palette. It decides drop handling,
    /// grip tips and on-form shading, and through CanEditTree whether the tree can be edited.
    /// </summary>
    public bool isAttributeList = false;
    /// <summary>
    /// Source of the picker mode and the candidate list, and the control refreshed after set edits
    /// and told which rows to select after a move.
    /// </summary>
    readonly AttributeListControl parentControl;

    //Folder shape changed; the tree is rebuilt on the next load
    bool _treeDirty = false;
    /// <summary>
    /// Set by ApplyFilterToTree from the last filter text. AttributesInScope and the tick helpers
    /// read it, so with no filter every attribute counts as in scope.
    /// </summary>
    bool _filterOn = false;
    /// <summary>
    /// Backs LoadFailed, which is true only when the item source returned null on the last load.
    /// </summary>
    bool _loadFailed = false;

    //So ticking many attributes at once does not raise the tick state
    //once per attribute
    bool _bulkTick = false;

    /// <summary>
    /// Maps an attribute id to the caption shown for an external attribute whose world link is
    /// marked as filled from a dad object property. GetItems fills it and GetNewListItem reads it.
    /// </summary>
    Dictionary<int, string> _specialExternalCaptions = [];

    /// <summary>
    /// Maps an attribute id to the tooltip that DadLinkedAttributeRules builds from the same links,
    /// and GetNewListItem hands that tooltip to the row.
    /// </summary>
    Dictionary<int, string> _dadLinkTips = [];
    /// <summary>
    /// Folders and placements of the current project. It is replaced on each load and updated in
    /// place by MoveAsync through Place, so later moves compare against what was saved.
    /// </summary>
    AttributeFolderTree _folderTree = new(0);

    //Folders with open state, folders are per project, sets are not
    readonly HashSet<string> _openKeys = [];

    //Which folders to open at the next load
    readonly HashSet<string> _forceOpen = [];

    /// <summary>
    /// Set rows, in the order AttributeSets.ListAsync returns them, plus any set an attribute
    /// points at that the list left out. BuildTree files the set nodes in this order.
    /// </summary>
    List<SetChoice> _sets = [];
    /// <summary>
    /// Maps an attribute id to its index in its set's member list and is used to order set members.
    /// Attributes with no entry go last.
    /// </summary>
    Dictionary<int, int> _setPosition = [];
    /// <summary>
    /// Folder and set rows for the current load, handed to the base list through ExtraItemsFirst.
    /// </summary>
    List<GenericListItem_VM> _containerRows = [];

    //A copy can have no value either, carry the whole instance,
    //so finding any copy shades the whole set
    IReadOnlyDictionary<int, int> _onFormSets = new Dictionary<int, int>();
    /// <summary>
    /// Attribute ids already on the open form. A matching palette row gets on-form state 1, every
    /// other row gets 0.
    /// </summary>
    IReadOnlySet<int> _onFormAtts = new HashSet<int>();
    /// <summary>
    /// Ids ticked before the reload, so GetNewListItem can tick the freshly made rows again.
    /// </summary>
    HashSet<int> _tickedIds = [];

    //The tree the attribute rows are filtered and drawn through
    AttributeTreeNode _root = new(AttributeTreeNode.Kinds.Root, 0, "", null);

    public AttributeList_VM(AttributeListControl parentControl, Obj parent, bool isAttributeList) : base(parent)
    {
        this.isAttributeList = isAttributeList;
        this.parentControl = parentControl;
    }

    public bool IsPicker => parentControl?.IsPicker ?? false;
    /// <summary>
    /// Null outside a picker, and GetItems then loads every attribute instead.
    /// </summary>
    IReadOnlyList<Tuple5_ObjObjIntIntInt> Candidates => parentControl?.PickerCandidates;
    /// <summary>
    /// Reads 0 when no project is open. Sets, folders and filing are all skipped on 0.
    /// </summary>
    static int ProjectId => GeneralContext.projAE?.id ?? 0;

    /// <summary>
    /// Editing needs the full attribute list rather than a picker, an open project, and a parent
    /// object that is that project itself. Any other case shows the tree with empty containers
    /// pruned and without drag moves.
    /// </summary>
    public bool CanEditTree => isAttributeList && !IsPicker && ProjectId > 0 && _parent?.id == ProjectId;
    bool CanEditSets => CanEditTree;

    /// <summary>
    /// There are no categories, because the tree takes their place. ItemsToShow ignores the
    /// category it is passed.
    /// </summary>
    protected override Task<List<string>> GetCategories() => Task.FromResult(new List<string>());

    public AttributeFolderTree FolderTree => _folderTree;    

    //The rooted tree the tab draws through
    public AttributeTreeNode Root => _root;

    public bool LoadFailed
    {
        get => _loadFailed;
        // EmptyTitle and EmptyHint are derived from this flag, so their change is raised too.
        private set { _loadFailed = value; RaisePropertyChanged("LoadFailed"); RaisePropertyChanged("EmptyTitle"); RaisePropertyChanged("EmptyHint"); }
    }

    public string EmptyTitle => LoadFailed ? "The attributes could not be loaded" : "No attributes to show";
    public string EmptyHint => LoadFailed ? "Close and try again." : "Adjust the filter above, or create attributes to see them here.";

    /// <summary>
    /// Runs on every load and refresh. It fetches the rows, rebuilds the side data that BuildTree
    /// and GetNewListItem need, and marks the tree dirty, but it never builds the tree itself.
    /// </summary>
    protected override async Task<List<Tuple5_ObjObjIntIntInt>> GetItems()
    {
        IReadOnlyList<Tuple5_ObjObjIntIntInt> candidates = Candidates;
        // A picker's candidates are copied into a new list. Otherwise all attributes are fetched,
        // and a null result means the fetch failed.
        List<Tuple5_ObjObjIntIntInt> items = candidates != null ? [..candidates]
                                                                : await Tools.AE.TryGetAttributes2Async();        

        LoadFailed = items == null;
        // On failure the container rows are dropped and the tree is marked dirty, so the next pass
        // shows an empty tree with the failure texts.
        if (items == null)
        {
            _containerRows = [];
            _treeDirty = true;
            return [];
        }

        //Rebuilt on every load and search, the flags on rows outlive the row
            _specialExternalCaptions = [];

        _dadLinkTips = [];

        // Captions and tips are extras. Any failure here is swallowed, and the rows load without
        // them.
        try
        {
            if(items!=null)
            {
                // External attributes are those whose fourth tuple value is positive, and only
                // they are looked up for world-attribute links.
                List<int> externalAttIDs = [..from t in items where t.Item4 > 0 && t.Item1 != null select t.Item1.id];
                if (externalAttIDs.Count > 0)
                {
                    List<Rel> dadLinks = await ((Telbevex.UI.Core.Toolsets.DomainTools)Tools.AE).GetRelChildMatchesAsync((int)RelTypes.Attribute_WorldAttribute, externalAttIDs);

                    _dadLinkTips = DadLinkedAttributeRules.ToolTips(dadLinks);

                    if (dadLinks != null)
                    {
                        // A link with a negative idE gets the caption, which is keyed by idP, the
                        // parent side of the relation.
                        foreach (Rel_Attribute_WorldAttribute rel in dadLinks.OfType<Rel_Attribute_WorldAttribute>())
                            if (rel.idE < 0)
                                _specialExternalCaptions[rel.idP] = "Filled from a dad object property";
                    }
                }
            }            
        }
        catch (Exception)
        {
        }

        // Keeps only data attributes and the first tuple per id. For example, id 7 returned in two
        // tuples gives one row and one tree node.
        items = [.. items.Where(t => t.Item1 is DataAtt).GroupBy(t => t.Item1.id).Select(g => g.First())];

        // Reads the ticks from the rows AllItems holds while the new items are being fetched.
        // GetNewListItem reapplies them by id.
        _tickedIds = [.. AllItems?.OfType<AttributeListItem_VM>().Where(i => i.IsChecked == true && i.da != null).Select(i => i.da.id)];

        // Captures the open state from the old tree before BuildTree replaces it. Folders opened
        // only by a search are left out, so a reload after a search does not leave them open.
        _openKeys.Clear();
        foreach (AttributeTreeNode node in _root.SelfAndDescendants())
            if (node.IsContainer && node.Kind != AttributeTreeNode.Kinds.Root && node.IsExpanded && !node.OpenedByFilter)
                _openKeys.Add(node.Key);
        // Adds the folders that FileNewAsync or AddSetAsync queued, each honoured once.
        _openKeys.UnionWith(_forceOpen);
        _forceOpen.Clear();

        int projectId = ProjectId;

        CachedImages ci = new CachedImages();

        _sets = [];
        _setPosition = [];

        // Sets and member order are read only for an open project whose rows did not come from
        // picker candidates.
        if (candidates == null && projectId > 0)
        {
            try
            {
                _sets = await AttributeSets.ListAsync(projectId);

                HashSet<int> listed = [.. _sets.Select(s => s.Id)];

                // A set that an attribute names but the project list lacks is added under the
                // attribute's set name, or an empty name. listed.Add keeps the same set from being
                // added twice.
                foreach (Tuple5_ObjObjIntIntInt item in items)
                    if (item.Item1 is DataAtt a && a.SetId is int id && id > 0 && listed.Add(id))
                        _sets.Add(new SetChoice(id, a.SetName ?? ""));

                if (_sets.Count > 0)
                {
                    Dictionary<int, List<int>> byId = await AttributeSets.MemberIdsAsync(_sets.Select(s => s.Id));

                    // TryAdd keeps the first position seen, so an attribute in two sets takes its
                    // index from whichever set the dictionary yields first. For example, members
                    // 12, 5, 9 give 12→0, 5→1, 9→2.
                    foreach (List<int> members in byId.Values)
                        for (int k = 0 ; k < members.Count ; k++)
                            _setPosition.TryAdd(members[k], k);                    
                }                
            }
            catch (Exception)
            {
            }
        }

        // Starts as an empty tree, so with no project or a failed read every node is unplaced and
        // BuildTree puts it at the root.
        _folderTree = new AttributeFolderTree(projectId);
        if (projectId > 0)
        {
            try 
            { 
                _folderTree = await AttributeFolders.ReadAsync(projectId, items.Select(t=>t.Item1.id).Concat(_sets.Select(s=>s.Id)).ToHashSet()); 
            }
            catch(Exception) 
            { 
                _folderTree = new AttributeFolderTree(projectId); 
            }
        }

        // Folder rows come first, then set rows in _sets order. Each folder row gets a new Folder
        // built from the id and name in the folder tree.
        _containerRows = [];
        foreach (KeyValuePair<int, string> folder in _folderTree.Folders)
            _containerRows.Add(new AttributeFolderListItem_VM(new Folder { id = folder.Key, D = folder.Value, B = Folder.Category.ProjectControl_Attribute }));

        foreach (SetChoice set in _sets)
        {
            AttributeSetListItem_VM row = new(set, "", ci);

            // Only an editable tree gets the edit command. setId is copied so each row's command
            // edits its own set.
            if (CanEditSets)
            {
                int setId = set.Id;
                row.EditSetCommand = new CommandHandler(() => { _ = EditSetAsync(setId); }, () => true);
            }

            _containerRows.Add(row);
        }

        // The flag makes the next ItemsToShow call build the tree from AllItems.
        _treeDirty = true;
        return items;
    }

    protected override IEnumerable<GenericListItem_VM> ExtraItemsFirst() => _containerRows;

    /// <summary>
    /// Builds one attribute row and applies this load's side data by attribute id: the caption, the
    /// dad link tip, the palette grip tip and, in a picker, the tick box with its restored tick and
    /// change callback.
    /// </summary>
    protected override GenericListItem_VM GetNewListItem(Tuple5_ObjObjIntIntInt t, Telbevex.WpfInterop.CachedImages ci)
    {
        AttributeListItem_VM item = new(t, ci);

        if (item.da != null && _specialExternalCaptions.TryGetValue(item.da.id, out string caption))
            item.ExternalCaption = caption;

        if (item.da != null && _dadLinkTips.TryGetValue(item.da.id, out string tip))
            item.SetDadLink(tip);

        if (!isAttributeList)
            item.GripTip = "Drag onto the form";

        if (IsPicker)
        {
            item.IsCheckboxVisible = true;
            if (item.da != null && _tickedIds.Contains(item.da.id))
                item.IsChecked = true;
            // Lets a single tick refresh the tri-state boxes of the folders and sets above the
            // row.
            item.TickChanged = () => OnAttributeTickChanged(item);
        }
        return item;
    }

    //The flat rows as a tree of the tabs own, rows made once, nodes made per load
    void BuildTree()
    {
        // A fresh root every build. Only the open state saved by GetItems carries over from the
        // old nodes.
        _root = new AttributeTreeNode(AttributeTreeNode.Kinds.Root, 0, "", null);

        //Nodes keyed by the row, so a move remakes the nodes and not the rows
        Dictionary<int, AttributeTreeNode> folders = [];
        Dictionary<int, AttributeTreeNode> sets = [];
        List<AttributeTreeNode> attributes = [];
        Dictionary<AttributeTreeNode, int> libraryOrder = [];
        HashSet<int> seenAttributeIds = [];
        foreach (GenericListItem_VM row in AllItems)
        {
            if (row is AttributeFolderListItem_VM folderRow)
            {                
                folders[folderRow.Id] = new AttributeTreeNode(AttributeTreeNode.Kinds.Folder, folderRow.Id, folderRow.Name, folderRow);
            }
            else if (row is AttributeSetListItem_VM setRow)
            {
                sets[setRow.Set.Id] = new AttributeTreeNode(AttributeTreeNode.Kinds.Set, setRow.Set.Id, setRow.Name, setRow);
            }
            else if (row is AttributeListItem_VM attRow)
            {
                // An attribute row with a null da gets no node and never shows in the tree.
                // seenAttributeIds keeps one node per id.
                if (attRow.da != null && seenAttributeIds.Add(attRow.da.id))
                {
                    AttributeTreeNode node = new(AttributeTreeNode.Kinds.Attribute, attRow.da.id, attRow.da.D ?? "", attRow);
                    // Records row order, which breaks ties among set members that have no set
                    // position.
                    libraryOrder[node] = attributes.Count;
                    attributes.Add(node);
                }
            }
        }

        //An attribute in a set, draws in the set, however it was filed
        List<AttributeTreeNode> loose = [];
        foreach (AttributeTreeNode node in attributes)
        {
            DataAtt att = ((AttributeListItem_VM)node.Row).da;
            // An attribute whose set has no node is treated as loose and placed like any other
            // attribute.
            if (att.SetId is int setId && att.SetId > 0 && sets.TryGetValue(setId, out AttributeTreeNode setNode))
                setNode.Kids.Add(node);
            else
                loose.Add(node);
        }
        foreach (AttributeTreeNode setNode in sets.Values)
        {
            // Members sort by their index in the set, with unknown ones last, then by row order.
            // For example, positions 12→0 and 9→2 with 30 unknown give 12, 9, 30.
            List<AttributeTreeNode> ordered = [.. setNode.Kids.OrderBy(k => _setPosition.TryGetValue(k.Id, out int rank) ? rank : int.MaxValue).ThenBy(k => libraryOrder[k])];

            setNode.Kids.Clear();
            setNode.Kids.AddRange(ordered);
            foreach (AttributeTreeNode member in ordered)
                member.Parent = setNode;
            ((AttributeSetListItem_VM)setNode.Row).SetMembers(ordered.Select(k => (AttributeListItem_VM)k.Row));
        }


        // Dynamic Foldered Containers
        Dictionary<AttributeTreeNode, List<(AttributeTreeNode node, AttributeFolderTree.Placement pl)>> filedIn = [];
        // Collects every node without a placement, and these join the root after the placed ones.
        List<AttributeTreeNode> outside = [];
        // Set nodes are taken in _sets order, and only for sets that have a node.
        IEnumerable<AttributeTreeNode> setNodes = from s in _sets where sets.ContainsKey(s.Id) select sets[s.Id];
        foreach (AttributeTreeNode node in folders.Values.Concat(setNodes).Concat(loose))
        {
            // A placement whose parent is not a loaded folder puts the node at the root. This
            // includes the project id, which MoveAsync stores for root placements.
            if (_folderTree.Placements.TryGetValue(node.Id, out AttributeFolderTree.Placement pl))
            {
                AttributeTreeNode parent = folders.TryGetValue(pl.ParentId, out AttributeTreeNode home) ? home : _root;
                if (!filedIn.TryGetValue(parent, out List<(AttributeTreeNode node, AttributeFolderTree.Placement pl)> kids))
                    filedIn[parent] = kids = [];
                kids.Add((node, pl));
            }
            else
            {
                outside.Add(node);
            }
        }

        // Kids are appended in list order here. The seq in each placement is not used for display,
        // because SortSiblings reorders the root and every folder next.
        foreach ((AttributeTreeNode parent, List<(AttributeTreeNode node, AttributeFolderTree.Placement pl)> kids) in filedIn)
        {
            foreach ((AttributeTreeNode node, _) in kids)
            {
                parent.Kids.Add(node);
                node.Parent = parent;
            }
        }

        foreach (AttributeTreeNode node in outside)
        {
            _root.Kids.Add(node);
            node.Parent = _root;
        }

        // Sets are skipped by SortSiblings, so their members keep set order.
        SortSiblings(_root);
        foreach (AttributeTreeNode folder in folders.Values)
            SortSiblings(folder);

        // Views that cannot be edited lose the containers with no attributes beneath them. An
        // editable tree keeps empty folders so they can still be dropped into.
        if (!CanEditTree)
            Prune(_root);

        _root.SetDepths();
        // Each folder and set gets its saved open state and the expand handler. In a picker it
        // also gets a tick box wired to TickStateOf and SetTicks.
        foreach (AttributeTreeNode node in _root.SelfAndDescendants())
        {
            if (node.IsContainer && node.Kind != AttributeTreeNode.Kinds.Root)
            {                
                node.RestoreExpanded(_openKeys.Contains(node.Key));
                node.ExpandedChanged += OnNodeExpandedChanged;
                if (IsPicker)
                {
                    node.ShowTick = true;
                    node.TickStateOf = TickStateOf;
                    node.SetTicks = SetTicks;
                }
            }
        }
    }

    /// <summary>
    /// True for an attribute node, or for any container with an attribute at any depth.
    /// </summary>
    static bool HasAttributes(AttributeTreeNode n) => n.Kind == AttributeTreeNode.Kinds.Attribute || n.Kids.Any(HasAttributes);
    static void Prune(AttributeTreeNode n)
    {
        // Removes empty containers at this level, then recurses into the ones kept. A folder
        // holding only an empty folder is itself empty, so both go.
        n.Kids.RemoveAll(k => k.IsContainer && !HasAttributes(k));
        foreach (AttributeTreeNode k in n.Kids)
            Prune(k);
    }

    protected override IEnumerable<GenericListItem_VM> ItemsToShow(string cat)
    {
        //This is the filter pass, so it runs on every keystroke, it filters
        //the tree and never rebuilds it, the tree is rebuilt by GetItems
        if (_treeDirty)
        {
            BuildTree();
            _treeDirty = false;
        }

        // The filter and tick refresh must come before VisibleRows, which reads the Shown and open
        // states that the filter sets.
        ApplyFilterToTree();
        if (IsPicker)
            RaiseAllTicks();
        return VisibleRows();        
    }

    //Stamps Match on every node, bottom up, a folder that has a match anywhere
    //below it shows its whole subtree, so that subtree is never brought down.
    //Opens the folders a search matched into, every match in view, restores
    //what was open when it is cleared.
    void ApplyFilterToTree()
    {
        // Lowercased once. Node names are lowercased before the Contains test, and rows receive
        // the lowercased text through MeetsFilter.
        string f = (Filter ?? "").ToLower();

        // Returns the number of matching attributes under n, and sets Match, HasMatch and, for
        // containers, Count. pathMatch is true when an enclosing container's name contains the
        // filter, so everything under that name stays in. For example, filter "col" on folder
        // "Colors" holding "Red" and "Blue" matches the folder and both attributes, giving Count
        // 2.
        int Mark(AttributeTreeNode n, bool pathMatch)
        {
            if (n.Kind == AttributeTreeNode.Kinds.Attribute)
            {
                n.Match = !_filterOn || pathMatch || n.Row?.MeetsFilter(f) == true;
                n.HasMatch = false;
                return n.Match ? 1 : 0;
            }

            bool typed = n.Kind != AttributeTreeNode.Kinds.Root && _filterOn && n.Name.ToLower().Contains(f);
            bool beneath = pathMatch || typed;
            int count = 0;
            foreach (AttributeTreeNode k in n.Kids)
                count += Mark(k, beneath);
            n.Match = !_filterOn || beneath;
            // Reads Shown on the kids, which their own Mark calls have already stamped.
            n.HasMatch = n.Kids.Any(k => k.Shown);
            n.Count = count;
            return count;
        }

        // Set before Mark, which reads it.
        _filterOn = f.Length > 0;
        Mark(_root, false);

        //Open a match into view, put back what was open when the filter ends,
        //a folder open in the toolbox is one the designer is working in
        foreach (AttributeTreeNode node in _root.SelfAndDescendants())
        {
            if (!node.IsContainer || node.Kind == AttributeTreeNode.Kinds.Root)
                continue;

            // While filtering, a container with any shown kid opens. Every other container, and
            // all containers once the filter is empty, goes through CloseAfterFilter.
            if (_filterOn && node.Kids.Any(k => k.Shown))
                node.OpenForFilter();
            else
                node.CloseAfterFilter();
        }
    }

    /// <summary>
    /// Flattens the tree depth first into the visible row order. A hidden node hides its whole
    /// subtree, a node without a row is skipped, and a container's kids follow it only when it is
    /// expanded.
    /// </summary>
    List<GenericListItem_VM> VisibleRows()
    {
        List<GenericListItem_VM> rows = [];
        void Walk(AttributeTreeNode n)
        {
            foreach (AttributeTreeNode c in n.Kids)
            {
                if (!c.Shown || c.Row == null)
                    continue;
                rows.Add(c.Row);
                if (c.IsContainer && c.IsExpanded)
                    Walk(c);
            }
        }
        Walk(_root);
        return rows;
    }

    void OnNodeExpandedChanged(object sender, EventArgs e)
    {
        //Change in place, never through the box, that rebuilds every row
        SyncChildren(VisibleRows());
    }

    //The list has been changed through VisibleRows, one that reads the
    //folders open state and redraws it is the setter, base.Filter does that
    void Redraw()
    {
        // Runs the same steps as ItemsToShow without the rebuild. It is used after MoveAsync has
        // changed the tree in place.
        ApplyFilterToTree();
        if (IsPicker)
            RaiseAllTicks();
        SyncChildren(VisibleRows());
    }

    /// <summary>
    /// Edits Children into the target order using only removes, moves and inserts. For example,
    /// with Children A,B,C,D and target C,A,E: removing B and D leaves A,C; at 0, C is found at 1
    /// and moved up, giving C,A; at 1, A is already in place; at 2, E is inserted.
    /// </summary>
    void SyncChildren(List<GenericListItem_VM> target)
    {
        //Leaving first, so an Insert below never pushes a removed row up
        HashSet<GenericListItem_VM> keep = [..target];
        for (int i = Children.Count - 1 ; i >= 0 ; i--)
            if (!keep.Contains(Children[i]))
                Children.RemoveAt(i);

        //Walk down the target, bring each row to its place, move an existing
        //one rather than remake it, so its control is not drawn again
        for (int t = 0 ; t < target.Count ; t++)
        {
            if (t < Children.Count && Children[t] == target[t])
                continue;

            int old = -1;
            // The search starts after t, because every place before t already holds its target
            // row.
            for (int i = t + 1 ; i < Children.Count ; i++)
            {
                if (Children[i] == target[t])
                {
                    old = i;
                    break;
                }
            }
            if (old >= 0)
                Children.Move(old, t);
            else
                Children.Insert(t, target[t]);
        }

        while (Children.Count > target.Count)
            Children.RemoveAt(Children.Count - 1);
    }

    //Every attribute the current filter lets show
    public List<AttributeListItem_VM> AttributesInScope()
        => _root.SelfAndDescendants().Where(n => n.Kind == AttributeTreeNode.Kinds.Attribute && (!_filterOn || n.Match)).Select(n => n.Row).OfType<AttributeListItem_VM>().ToList();

    //The node of the selected row, if any
    public AttributeTreeNode SelectedNode => _selected is IAttributeTreeRow r ? r.Node : null;
    /// <summary>
    /// Nodes of every selected tree row. Rows without a node are dropped, and no selection gives an
    /// empty list.
    /// </summary>
    public List<AttributeTreeNode> SelectedNodes() => _selecteds?.OfType<IAttributeTreeRow>().Select(r => r.Node).OfType<AttributeTreeNode>().ToList() ?? [];

    //Where a new object goes, the selected row's folder, if it is one
    public int TargetFolderId()
    {
        // Walks up to the nearest folder, so an attribute in a set inside folder 4 gives 4. With
        // no folder above it, or nothing selected, 0 stands for the root.
        for (AttributeTreeNode n = SelectedNode ; n != null ; n = n.Parent)
            if (n.Kind == AttributeTreeNode.Kinds.Folder)
                return n.Id;
        return 0;
    }

    public async Task FileNewAsync(int folderId, IEnumerable<int> ids)
    {
        // Filing needs a real folder and an open project, so folder 0, the root, files nothing.
        if (folderId <= 0 || ProjectId <= 0)
            return;

        // Files the ids one at a time, skipping non-positive and repeated ids. A failure stops the
        // rest and passes up to the caller.
        foreach (int id in ids.Where(i => i > 0).Distinct())
            await AttributeFolders.FileAsync(_folderTree, folderId, id);

        // Only queues the folder, which opens at the next load through GetItems.
        OpenFolderAfterRefresh(folderId);
    }

    public void OpenFolderAfterRefresh(int folderId)
    {
        HashSet<int> seen = [];
        // Queues the folder and each folder above it. It stops at 0, at an id the tree does not
        // know as a folder, or at an id already met, which ends a loop in the parent chain. A key
        // is the kind name, a colon and the id, for example Folder:12.
        for (int f = folderId ; f > 0 && _folderTree.IsFolder(f) && seen.Add(f) ; f = _folderTree.ParentOf(f))
            _forceOpen.Add(AttributeTreeNode.Kinds.Folder + ":" + f);
    }

    /// <summary>
    /// Attribute rows at or under n that the current filter lets show, and with no filter all of
    /// them.
    /// </summary>
    IEnumerable<AttributeListItem_VM> InScopeAttributes(AttributeTreeNode n) => n.SelfAndDescendants().Where(d => d.Kind == AttributeTreeNode.Kinds.Attribute && (!_filterOn || d.Match)).Select(d => d.Row).OfType<AttributeListItem_VM>();
    /// <summary>
    /// Counts the in-scope attributes under n and how many are ticked. AttributeTreeRules.TickState
    /// turns the two counts into the box state.
    /// </summary>
    bool? TickStateOf(AttributeTreeNode n)
    {
        int seen = 0, ticked = 0;
        foreach (AttributeListItem_VM item in InScopeAttributes(n))
        {
            seen++;
            if (item.IsChecked == true)
                ticked++;
        }
        return AttributeTreeRules.TickState(ticked, seen);
    }

    //One tick is one change, through the passed row, never per attribute
    void SetTicks(AttributeTreeNode n, bool? value)
    {
        // _bulkTick stops each row's change from walking up the tree, and one RaiseAllTicks
        // afterwards refreshes every box. A null value unticks. Rows are copied to a list first,
        // and only attributes the filter shows are changed.
        _bulkTick = true;
        try
        {
            foreach (AttributeListItem_VM item in InScopeAttributes(n).ToList())
                item.IsChecked = value == true;
        }
        finally
        {
            _bulkTick = false;
        }
        RaiseAllTicks();
    }

    void OnAttributeTickChanged(AttributeListItem_VM item)
    {
        if (_bulkTick)
            return;

        //Up through the nodes only, the folder rows are not in the list
        for (AttributeTreeNode n = item.Node?.Parent ; n != null && n.Kind != AttributeTreeNode.Kinds.Root ; n = n.Parent)
            n.RaiseTick();
        // The counts are raised after the ancestors, so the summary text follows each single tick.
        RaisePropertyChanged("TickedCount");
        RaisePropertyChanged("ChosenText");
    }

    void RaiseAllTicks()
    {
        // Refreshes every folder and set box. It runs after filtering because the in-scope
        // attributes behind each box change with the filter.
        foreach (AttributeTreeNode n in _root.SelfAndDescendants())
            if (n.IsContainer && n.Kind != AttributeTreeNode.Kinds.Root)
                n.RaiseTick();
        RaisePropertyChanged("TickedCount");
        RaisePropertyChanged("ChosenText");
    }

    /// <summary>
    /// Gathers ticked rows from both the tree and AllItems, one per attribute id, so a ticked row
    /// missing from the tree is still returned.
    /// </summary>
    public List<DataAtt> Ticked() => _root.SelfAndDescendants().Select(n => n.Row).OfType<AttributeListItem_VM>().Concat(AllItems?.OfType<AttributeListItem_VM>() ?? [])
                                         .Where(i => i.IsChecked == true && i.da != null).Select(i => i.da).DistinctBy(d => d.id).ToList();
    /// <summary>
    /// Counts the rows in AllItems only, one per row.
    /// </summary>
    public int TickedCount => AllItems?.OfType<AttributeListItem_VM>().Count(i => i.IsChecked == true) ?? 0;
    public string ChosenText => AttributeTreeRules.ChosenText(TickedCount);

    public async Task EditSetAsync(int setId)
    {
        // Refreshes only when the set window reports a change.
        if (await AttributeSetsWindow.EditAsync(setId))
            parentControl.Refresh(false);
    }

    public async Task AddSetAsync()
    {
        // The new set goes into the selected row's folder, and 0 puts it at the root. A result of
        // 0 or less means no set was made.
        int folder = TargetFolderId();
        if (await AttributeSetsWindow.NewAsync(folder, _folderTree) <= 0)
            return;
        // The folder is queued open before the refresh so the new set shows.
        if (folder > 0)
            OpenFolderAfterRefresh(folder);
        parentControl.Refresh(false);
    }

    public void MarkOnThisForm(IReadOnlyDictionary<int, int> setCopies, IReadOnlySet<int> attIds)
    {
        // Kept as well as applied, because RefreshPostProcess reapplies them after every rebuild.
        _onFormSets = setCopies;
        _onFormAtts = attIds;
        ApplyOnThisForm();
    }

    void ApplyOnThisForm()
    {
        // Only the palette is shaded, and a list with no rows is skipped.
        if (isAttributeList || AllItems == null)
            return;

        foreach (GenericListItem_VM row in AllItems)
        {
            // A set row gets its copy count from setCopies, or 0 if it is absent. An attribute row
            // gets 1 or 0.
            if (row is AttributeSetListItem_VM s)
                s.SetOnThisForm(_onFormSets.TryGetValue(s.Set.Id, out int k) ? k : 0);
            else if (row is AttributeListItem_VM a && a.da != null)
                a.SetOnThisForm(_onFormAtts.Contains(a.da.id) ? 1 : 0);
        }
    }

    //A rebuild does not redo this, it has to follow it, or the shading
    //lasts one drag and is gone
    protected override async Task RefreshPostProcess()
    {
        ApplyOnThisForm();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Picker rows cannot be dragged.
    /// </summary>
    public bool CanDrag => !IsPicker;

    /// <summary>
    /// The single selected attribute or folder becomes the menu's parent object, and every selected
    /// attribute or folder joins the object list. Set rows add neither. The menu opens only when
    /// preparing it succeeds.
    /// </summary>
    async Task OpenNewMenu(bool fromMenuButton)
    {
        AttributeListContextFunctions.Menu menu = new(parentControl) { NewFolderAtRoot = fromMenuButton };

        Obj parent = _selected is AttributeListItem_VM a ? a.da : _selected is AttributeFolderListItem_VM f ? f.Folder : null;
        List<Obj> objs = _selecteds?.Select(x => x is AttributeListItem_VM i ? (Obj)i.da : x is AttributeFolderListItem_VM j ? j.Folder : null).Where(x => x is not null).ToList();

        if (await menu.PrepForPopupAsync(parent, objs))
            menu.IsOpen = true;
    }

    #region Button "3 lines" clicked

    /// <summary>
    /// From the menu button, a new folder goes to the root rather than into the selection.
    /// </summary>
    public override void MenuButtonClicked() => OpenNewMenu(true);

    #endregion
    #region Right mouse button down in list (single list item)

    public override void RightMouseButtonDown() => OpenNewMenu(false);

    #endregion

    //The rules are in AttributeTreeRules, pure, the drop glue stays here
    static void SortSiblings(AttributeTreeNode parent)
    {
        // A set's kids keep their set order.
        if (parent.Kind == AttributeTreeNode.Kinds.Set)
            return;

        //Folders first, then sets, then attributes, each by name
        List<AttributeTreeNode> ordered = [.. parent.Kids.OrderBy(k => k.Kind switch
        {
            AttributeTreeNode.Kinds.Folder => 0,
            AttributeTreeNode.Kinds.Set => 1,
            _ => 2
        }).ThenBy(k => k.ToString(), System.StringComparer.CurrentCultureIgnoreCase).ThenBy(k => k.Id)];

        parent.Kids.Clear();
        parent.Kids.AddRange(ordered);
    }

    /// <summary>
    /// A planned move: the nodes, the new parent, the insert index, a flag that is true on drop
    /// plans and false on refusals, and the message when the whole drag is refused.
    /// </summary>
    sealed record DropPlan(List<AttributeTreeNode> Moving, AttributeTreeNode Parent, int Index, bool Into, string Refusal);

    //What was dragged, nested containers count once, the root never moves,
    //a container that was not picked up keeps its own place
    List<AttributeTreeNode> DraggedNodes(object data)
    {
        // Accepts null, a collection of dragged rows, or a single row. A row is kept whole even if
        // it is itself enumerable.
        IEnumerable<object> items = data switch
        {
            null => [],
            IEnumerable e when data is not GenericListItem_VM => e.Cast<object>(),
            _ => new[] { data }
        };

        List<AttributeTreeNode> nodes = [.. items.OfType<IAttributeTreeRow>().Select(r => r.Node).OfType<AttributeTreeNode>()
                                     .Where(n => n.Kind != AttributeTreeNode.Kinds.Root && n.Parent != null).Distinct()];
        // Drops any node that lies inside another dragged node. For example, dragging folder F
        // together with an attribute inside it moves only F.
        nodes = [.. nodes.Where(n => !nodes.Any(o => o != n && n.Parent.IsInside(o)))];

        // Returns the nodes in tree order from top to bottom, leaving out any node no longer in
        // the current tree.
        Dictionary<AttributeTreeNode, int> order = _root.SelfAndDescendants().Select((n, i) => (n, i)).ToDictionary(x => x.n, x => x.i);
        return [.. nodes.Where(order.ContainsKey).OrderBy(n => order[n])];
    }

    /// <summary>
    /// Works out a move from the drag and the row under the pointer, and null means no move. A drop
    /// on a folder goes into it, a drop on any other row goes to that row's parent, and empty space
    /// means the root. The index is always the end of the new parent's kids.
    /// </summary>
    DropPlan PlanDrop(IDropInfo d)
    {
        List<AttributeTreeNode> moving = DraggedNodes(d.Data);
        if (moving.Count == 0)
            return null;

        //A set moves as one, any member refuses the whole drag
        if (moving.FirstOrDefault(m => m.IsSetMember) is AttributeTreeNode member)
            return new DropPlan(moving, _root, 0, false, AttributeTreeRules.SetMemberMoveRefusal(member.Row?.ToString() ?? member.Name, member.Parent?.Name ?? ""));

        AttributeTreeNode target = (d.TargetItem as IAttributeTreeRow)?.Node;

        // A folder that is itself being dragged is never its own target, so a drop onto it falls
        // to its parent.
        AttributeTreeNode parent;
        if (target == null || target.Parent == null)
            parent = _root;
        else if (target.IsSetMember)
            return null;
        else if (target.Kind == AttributeTreeNode.Kinds.Folder && !moving.Contains(target))
            parent = target;
        else
            parent = target.Parent;

        // Nothing can be dropped into a set.
        if (parent.Kind == AttributeTreeNode.Kinds.Set)
            return null;

        // A drag that changes no node's parent is not a move, so drags never reorder within one
        // parent.
        if (moving.All(m => m.Parent == parent))
            return null;

        // Stops a folder from going into itself or one of its own subfolders.
        if (moving.Any(m => m.Kind == AttributeTreeNode.Kinds.Folder && parent.IsInside(m)))
            return null;

        return new DropPlan(moving, parent, parent.Kids.Count, true, null);
    }

    /// <summary>
    /// Only sets the effect and the adorner. All the work happens in Drop.
    /// </summary>
    void IDropTarget.DragOver(IDropInfo dropInfo)
    {
        if (dropInfo == null || dropInfo.DragInfo == null)
            return;

        //Declined on every path, below the path where acceptable drops are
        //allowed, neither gets an effect it cannot use
        dropInfo.Effects = DragDropEffects.None;

        // True when the drag began in this same list.
        bool withinRows = dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget;
        if (!isAttributeList)
        {
            //A list drops onto a designer, two lists give no effect at all
            if (withinRows || IsPicker)
                return;

            // The palette takes only drops from another visual, such as the form, that carry
            // attribute rows, and it copies them.
            if (AttributeListItem_VM.GetDragItems(dropInfo).Count == 0)
                return;

            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.Copy;
            return;
        }

        // The attribute list takes only drags within itself, and only when the tree is editable.
        if (!withinRows || !CanEditTree)
            return;

        DropPlan plan = PlanDrop(dropInfo);
        if (plan == null)
            return;

        // A refused plan still gets the Move effect, without a highlight, so the drop happens and
        // Drop can show why it was refused.
        dropInfo.DropTargetAdorner = plan.Refusal == null ? DropTargetAdorners.Highlight : null;
        dropInfo.Effects = DragDropEffects.Move;
    }

    async void IDropTarget.Drop(IDropInfo dropInfo)
    {
        // Repeats the checks of DragOver and plans again from the same drop info before acting.
        if (dropInfo?.DragInfo == null)
            return;

        if (!isAttributeList)
        {
            // On the palette, a drop from another visual takes the rows back off the form.
            if (dropInfo.DragInfo.VisualSource != dropInfo.VisualTarget && !IsPicker)
                await TakeBackFromFormAsync(dropInfo);
            return;
        }

        if (dropInfo.DragInfo.VisualSource != dropInfo.VisualTarget || !CanEditTree)
            return;

        DropPlan plan = PlanDrop(dropInfo);
        if (plan == null)
            return;

        if (plan.Refusal is string refusal)
        {
            AttributeSetMessageWindow.Notice("Move", refusal);
            return;
        }

        await MoveAsync(plan.Moving, plan.Parent, plan.Index);
    }

    /// <summary>
    /// Saves the move, then patches the tree in place. Root placements are stored under the project
    /// id. Only moved and already filed nodes get sequence numbers, so unfiled siblings stay
    /// unfiled. If saving fails, the list reloads, since _folderTree may already hold some of the
    /// new places.
    /// </summary>
    async Task MoveAsync(List<AttributeTreeNode> moving, AttributeTreeNode parent, int index)
    {
        int projectId = ProjectId;
        int parentId = parent.Kind == AttributeTreeNode.Kinds.Root ? projectId : parent.Id;

        int rt = (int)RelTypes.AttributeViewFolders;
        HashSet<AttributeTreeNode> movingSet = [.. moving];
        bool Placed(AttributeTreeNode n) => movingSet.Contains(n) || _folderTree.IsFiled(n.Id);
        List<AttributeTreeNode> newOrder = AttributeTreeRules.Reorder(parent.Kids, moving, index);
        // At the root, placed nodes go ahead of unfiled ones in newOrder, each group keeping its
        // relative order.
        if (parent.Kind == AttributeTreeNode.Kinds.Root)
            newOrder = [.. newOrder.Where(n => Placed(n)),
                        .. newOrder.Where(n => !Placed(n))];

        try
        {
            Update_Busy_Status(true, "Moving...");

            // Moving nodes already filed under another parent are reparented in one call first.
            // Nodes not yet filed get a new relation in the loop below instead.
            List<int> reparent = [.. moving.Where(m => _folderTree.IsFiled(m.Id) && _folderTree.ParentOf(m.Id) != parentId).Select(m => m.Id)];
            if (reparent.Count > 0)
                await Tools.AE.ReparentObjAsync(parentId, reparent, rt, rt);

            int seq = 0;
            foreach (AttributeTreeNode n in newOrder)
            {
                //Only what is moving or already filed takes a place
                if (!Placed(n))
                    continue;

                // For example, with kids X at seq 1 and Y at seq 2 and A moving in, if newOrder is
                // X, Y, A then X and Y keep their seq and need no call, and A is created or
                // updated at 3.
                seq++;
                if (!_folderTree.IsFiled(n.Id))
                    await Tools.AE.CreateRelAsync(parentId, n.Id, RelTypes.AttributeViewFolders, 0, 0, seq);
                else if (reparent.Contains(n.Id) || _folderTree.Placements[n.Id].Seq != seq)
                    await Tools.AE.UpdateRelSeqAsync(rt, parentId, n.Id, seq);

                // Updates the local folder tree to match what was just saved.
                _folderTree.Place(n.Id, parentId, seq);
            }

            // Nodes leave their old parents, and the new parent takes newOrder and is then sorted
            // by kind and name, so the saved seq does not set the display order.
            foreach (AttributeTreeNode m in moving)
                m.Parent?.Kids.Remove(m);
            parent.Kids.Clear();
            parent.Kids.AddRange(newOrder);
            foreach (AttributeTreeNode n in newOrder)
                n.Parent = parent;
            SortSiblings(parent);

            _root.SetDepths();
            // A closed target folder is opened so the moved rows show and can be selected.
            if (parent.Kind == AttributeTreeNode.Kinds.Folder && !parent.IsExpanded)
                parent.RestoreExpanded(true);

            Redraw();
            parentControl.SelectRows([.. moving.Select(m => m.Row).OfType<GenericListItem_VM>()]);
        }
        catch (Exception ex)
        {
            Display.Notify("Move", "The move could not be saved. " + ex.Message, Display2.Category.Error);
            // Reloads to bring the tree back in line with what was actually saved.
            await Refresh(false);
        }
        finally
        {
            Update_Busy_Status(false);
        }
    }

    /// <summary>
    /// Finds the designer above the drop target and removes each dragged row from every section,
    /// marking any section left empty. Text, image, attachment and hyperlink blocks with a positive
    /// id are then prepared for deletion under the current role, and the palette shading is updated
    /// after each row.
    /// </summary>
    async Task TakeBackFromFormAsync(IDropInfo dropInfo)
    {
        // supports picking multiple
        List<AttributeListItem_VM> items = AttributeListItem_VM.GetDragItems(dropInfo);
        if (items.Count == 0)
            return;

        Telbevex.Desktop.ProjectControl.ActivityRulesetDesign.TemplateDesigner designer = Telbevex.WpfInterop.VisualTreeHelpers.GetDependencyObjectFromVisualTree(dropInfo.VisualTarget, typeof(Telbevex.Desktop.ProjectControl.ActivityRulesetDesign.TemplateDesigner)) as Telbevex.Desktop.ProjectControl.ActivityRulesetDesign.TemplateDesigner;
        if (designer == null)
            return;

        ArrangePanel sectionHost = designer.spSections;

        // Works over a copy of the dragged rows. Each row is removed from every section, whichever
        // one holds it.
        foreach (AttributeListItem_VM it in new List<AttributeListItem_VM>(items))
        {
            foreach (object child in sectionHost.Children)
            {
                Telbevex.Desktop.GeneralControls.ActivityTemplates.TemplateSection_VM vMTs = ((Telbevex.Desktop.GeneralControls.ActivityTemplates.TemplateSection)child)._vm;
                vMTs.Children.Remove(it);

                if (vMTs.Children.Count == 0)
                    vMTs.IsEmpty = Visibility.Visible;
            }

            // Only these block kinds go on to deletion prep. Any other attribute is just taken off
            // the form.
            DataAtt.DataTypes sensing = it.da.C;
            if (sensing == DataAtt.DataTypes.TextBlock ||
                sensing == DataAtt.DataTypes.ImageBlock ||
                sensing == DataAtt.DataTypes.AttachmentBlock ||
                sensing == DataAtt.DataTypes.HyperlinkBlock)
            {
                if (it.da.id > 0)
                    await Tools.AE.PrepareObjForDeleteAsync(it.da.id, (int)App.CurrentRole);
            }

            designer.UpdatePaletteOnThisForm();
        }
    }
}
