#region

using System.Collections;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop.Tree;
using Material.Icons;
using Application = System.Windows.Application;

#endregion

namespace Telbevex.Desktop.DesktopTreeMVVM.SpreadsheetAttributes;

/// <summary>
///     A checkable node in the "Add Columns" tree: General Data Attributes on top, Activity Attributes
///     (sheet type forms -> form sections -> items) underneath, then the project delivery status and,
///     where the activity has object rows, the World Objects / dad Object sections.
/// </summary>
public class SSAttribsNode_VM : MaterialNode_VM
{
    private bool _IsChecked;

    public bool IsChecked
    {
        get => _IsChecked;
        set
        {
            // Nothing guards against setting the same value: the change is always raised and the
            // twins are always walked, even when nothing changes.
            _IsChecked = value;
            RaisePropertyChanged(nameof(IsChecked));
            // A general folder's badge counts its checked children, so every tick below such a
            // folder must refresh it.
            if (ParentNode is SSAttribsNode_VM folderParent && folderParent.GeneralFolderKey != null)
            {
                folderParent.RaisePropertyChanged(nameof(FolderBadge));
            }

            if (Twins != null)
            {
                foreach (var twin in Twins)
                {
                    if (twin == this || twin._IsChecked == value)
                    {
                        continue;
                    }

                    twin._IsChecked = value;
                    twin.RaisePropertyChanged(nameof(IsChecked));
                }
            }
        }
    }

    public QueryAttributeBase qab { get; set; }
    public string Verbose { get; set; }

    // A Placements item stands for several QueryAttributeDataAtt columns: GroupQabs holds them so a
    // click adds them all.
    public List<QueryAttributeBase> GroupQabs { get; set; }

    // Ticks of one form item across the sheet type forms; IsChecked fans out over the group.
    public List<SSAttribsNode_VM> Twins { get; set; }

    public bool IsSection { get; set; }

    /// <summary>
    ///     Non-null on the General Data Attributes folder nodes; names the remembered left-open flag
    ///     (SpreadsheetPickerScope.IsFolderLeftOpen) and keys the checked-count badge of IsExpanded.
    /// </summary>
    public string GeneralFolderKey { get; set; }

    /// <summary>
    ///     The folder's badge built from its checkable columns and how many of them are checked;
    ///     "" on every other node.
    /// </summary>
    public string FolderBadge
    {
        get
        {
            if (GeneralFolderKey == null)
            {
                return "";
            }

            // Example: a folder with 5 checkable columns, 3 of them ticked, passes (IsExpanded, 5,
            // 3). Counting runs over the full captured children, so the badge does not change when
            // a filter hides some of them.
            List<SSAttribsNode_VM> checkable = AllChildren.Where(x => x.IsCheckableAttribute()).ToList();
            return SpreadsheetGeneralFolders.Badge(IsExpanded, checkable.Count, checkable.Count(x => x.IsChecked));
        }
    }

    private void SetExpandedQuietly(bool value)
    {
        // Returns early when nothing changes, so no change is raised and nothing is remembered.
        if (IsExpanded == value)
        {
            return;
        }

        // The flag is cleared in finally so an exception from an expand handler cannot leave later
        // user expands unrecorded.
        _quietExpand = true;
        try
        {
            IsExpanded = value;
        }
        finally
        {
            _quietExpand = false;
        }
    }

    protected override void RaisePropertyChanged(string propName)
    {
        base.RaisePropertyChanged(propName);
        if (GeneralFolderKey != null && propName == nameof(IsExpanded))
        {
            // Only user-driven expands are remembered; expands made by the code through
            // SetExpandedQuietly must not overwrite the user's left-open flag.
            if (!_quietExpand)
            {
                SpreadsheetPickerScope.RememberFolder(GeneralFolderKey, IsExpanded);
            }

            // The badge text depends on IsExpanded, so it is refreshed on every expand change,
            // quiet ones included.
            RaisePropertyChanged(nameof(FolderBadge));
        }
    }

    private void SetFolderOpenState()
    {
        if (GeneralFolderKey == null)
        {
            return;
        }

        // Hidden children count too: a folder stays open after filtering when a ticked column sits
        // in it.
        bool anyColumnChecked =
            AllChildren.Any(x => x.IsCheckableAttribute() && x.IsChecked);
        bool userLeftOpen = SpreadsheetPickerScope.IsFolderLeftOpen(GeneralFolderKey);
        SetExpandedQuietly(SpreadsheetGeneralFolders.StartsOpen(anyColumnChecked, userLeftOpen));
        RaisePropertyChanged(nameof(FolderBadge));
    }
    
    // Set when the activity already dad-links this attribute; null = none
    public bool IsDadLinked => _dadLinkedToolTip != null;
    public string DadLinkedToolTip => _dadLinkedToolTip;

    private bool _quietExpand;
    private string _dadLinkedToolTip;

    private void SetDadLink(string toolTip)
    {
        if (_dadLinkedToolTip == toolTip)
        {
            return;
        }

        _dadLinkedToolTip = toolTip;
        RaisePropertyChanged(nameof(IsDadLinked));
        RaisePropertyChanged(nameof(DadLinkedToolTip));
    }

    public IEnumerable<QueryAttributeBase> ColumnsToAdd()
    {
        if (GroupQabs != null)
        {
            // A Placements node's group takes precedence over its own qab. The own qab is only
            // cols[0] of that same group.
            return GroupQabs;
        }

        // A folder has no qab and yields nothing, so the id and link queries never see folders.
        return qab == null ? new List<QueryAttributeBase>() : new List<QueryAttributeBase> { qab };
    }
    
    private List<SSAttribsNode_VM> _allChildren;

    /// <summary>
    /// Before any filtering there is no captured list, and Children is still the full set.
    /// </summary>
    private IEnumerable<SSAttribsNode_VM> AllChildren => _allChildren ?? Children.Cast<SSAttribsNode_VM>();

    public override GenericNode_VM NewChildNode(GenericCore_VM core) =>
        new SSAttribsNode_VM { ParentNode = this };

    private SSAttribsNode_VM n(SSAttribsCore_VM core, SSAttribsNode_VM parent, QueryAttributeBase qab)
    {
        // Each child gets the passed parent as ParentNode, so the badge refresh in IsChecked
        // reaches a general folder through the ParentNode its nodes are given here.
        var rs = (SSAttribsNode_VM)NewChildNode(core);
        rs.ParentNode = parent;
        rs.IsLoaded = true;
        rs.qab = qab;
        // The label comes from the qab here; form items replace it with the item label after this
        // call.
        rs.Description = qab.D;
        parent.Children.Add(rs);
        return rs;
    }

    /// A plain-text child (folder headings like "General", "Activity Attributes", ...) -- without a
    /// qab it is no checkable attribute and behaves as a folder
    private SSAttribsNode_VM n(SSAttribsCore_VM core, SSAttribsNode_VM parent, string d)
    {
        var rs = (SSAttribsNode_VM)NewChildNode(core);
        rs.ParentNode = parent;
        rs.Description = d;
        rs.IsLoaded = true;
        parent.Children.Add(rs);
        return rs;
    }

    public void CheckAll(bool value)
    {
        // A checkable node sets itself and stops; a folder passes the value down. Twins follow
        // through the setter.
        if (IsCheckableAttribute())
        {
            IsChecked = value;
        }
        else
        {
            foreach (SSAttribsNode_VM n in Children)
            {
                n.CheckAll(value);
            }
        }
    }

    /// <summary>
    ///     This node (tree order) followed by every descendant's
    /// </summary>
    private IEnumerable<SSAttribsNode_VM> SelfAndDescendants()
    {
        yield return this;
        foreach (var child in AllChildren)
        {
            foreach (var node in child.SelfAndDescendants())
            {
                yield return node;
            }
        }
    }

    /// <summary>
    ///     Every activity attribute id offered (ticked or not): the anchors the dad-link query follows,
    ///     so the icon appears as soon as the panel opens, before a single tick. Distinct ids, tree order.
    /// </summary>
    public List<int> ActivityAttributeIds() =>
        SelfAndDescendants()
            .Where(x => x.IsCheckableAttribute())
            .SelectMany(x => x.ColumnsToAdd())
            .Where(q => q.colType == QueryColumn.ColTypes.TemplateAttributeData)
            .Select(q => q.UniqueId)
            .Distinct()
            .ToList();

    /// <summary>
    ///     Checks every checkable activity attribute that already dad-links and returns how many
    ///     (twins follow through the shared IsChecked pairing). Other attributes and misses stay as
    ///     they are.
    /// </summary>
    public int CheckDadLinked(ISet<int> linkedIds)
    {
        int marked = 0;
        foreach (var node in SelfAndDescendants())
        {
            if (!node.IsCheckableAttribute())
            {
                continue;
            }

            bool linked = node.ColumnsToAdd().Any(q =>
                q.colType == QueryColumn.ColTypes.TemplateAttributeData && linkedIds.Contains(q.UniqueId));
            if (linked)
            {
                // A node that is already checked is not set again, but it still counts, so the
                // result is the number of linked nodes, not the number newly ticked.
                if (!node.IsChecked)
                {
                    node.IsChecked = true; // rides the Twins so both tree copies stay paired
                }

                marked++;
            }
        }

        return marked;
    }
    
    /// <summary>
    ///     Sets the dad-link hover tip on every checkable activity attribute from `toolTips` (by
    ///     attribute id) and returns how many got one; the others are cleared.
    /// </summary>
    public int MarkDadLinked(IReadOnlyDictionary<int, string> toolTips)
    {
        int marked = 0;
        foreach (var node in SelfAndDescendants())
        {
            if (!node.IsCheckableAttribute())
            {
                continue;
            }

            // The tip starts as null for every node, so a node whose ids no longer appear in the
            // map has its earlier tip cleared. A miss from TryGetValue also leaves it null; the
            // loop stops at the first id that has a tip.
            string tip = null;
            foreach (var q in node.ColumnsToAdd())
            {
                if (q.colType == QueryColumn.ColTypes.TemplateAttributeData && toolTips.TryGetValue(q.UniqueId, out tip))
                {
                    break;
                }
            }

            // SetDadLink ignores an unchanged tip, so calling this on every pass raises no
            // needless change.
            node.SetDadLink(tip);
            if (tip != null)
            {
                marked++;
            }
        }

        return marked;
    }
    
    /// <summary>
    ///     Fetches the dad-link join for the activity's attribute ids and marks the open tree. Every
    ///     failure is swallowed (the icons simply stay off) rather than breaking the column menu.
    /// </summary>
    public async Task MarkDadLinkedAsync()
    {
        try
        {
            // Any missing link in the scope chain counts as "not enabled" and skips the query.
            if (App.CurrentScopeContainer?.cap?.project?.IsDadEnabled() != true)
            {
                return; // only Dad projects have a L2 to link against
            }

            var ids = ActivityAttributeIds();
            // With no activity attribute ids there is nothing to match, so the remote call is
            // skipped.
            if (ids.Count == 0)
            {
                return;
            }

            var result = await Tools.AE.GetRelChildMatchesAsync((int)RelTypes.Attribute_WorldAttribute, ids);
            // This runs after the await, so the tree may have been refiltered meanwhile;
            // SelfAndDescendants walks the full captured list, so hidden nodes get their tips as
            // well.
            MarkDadLinked(DadLinkedAttributeRules.ToolTips(result));
        }
        catch (Exception)
        {
        }
    }

    public void GetCheckedNodes(ref List<SSAttribsNode_VM> CheckedNodes)
    {
        // Walk the full baked tree, not whatever the filter left visible
        foreach (var n in AllChildren)
        {
            if (n.IsChecked)
            {
                CheckedNodes.Add(n);
            }

            // The check goes on below checked nodes as well, so a checked node and its checked
            // descendants are both collected.
            n.GetCheckedNodes(ref CheckedNodes);
        }
    }

    /// <summary>
    ///     Search box in the Add Activity Attributes tree: a node stays visible when its own text, or any
    ///     descendant's, matches -- so the matching leaf shows together with the folder path leading to
    ///     it. An empty filter restores everything.
    ///     Returns whether this node should stay in its parent's filtered list.
    /// </summary>
    public bool ApplyFilter(string text)
    {
        // Tree is already loaded once a user is filtering it
        if (_allChildren == null)
        {
            // The full child list is captured once, before the first filter prunes Children; every
            // later pass rebuilds Children from this list, so a child hidden by one filter can
            // return under the next.
            _allChildren = Children.Cast<SSAttribsNode_VM>().ToList();
        }

        string filter = text?.Trim() ?? "";
        bool selfMatch = filter.Length == 0 ||
                         (Description ?? "").Contains(filter, StringComparison.CurrentCultureIgnoreCase);

        var kept = new List<SSAttribsNode_VM>();
        foreach (var child in _allChildren)
        {
            // Once this node itself matches the filter, keep all of its descendants -- including ones
            // that do not match by themselves
            if (child.ApplyFilter(selfMatch && !IsRootNode ? "" : filter))
            {
                kept.Add(child);
            }
        }

        Children.Clear();
        foreach (var child in kept)
        {
            Children.Add(child);
        }

        if (GeneralFolderKey != null)
        {
            // Empty filter = check-state rule, a filter = everything that still matched shows
            if (filter.Length == 0)
            {
                SetFolderOpenState();
            }
            else if (kept.Count > 0)
            {
                SetExpandedQuietly(true);
            }
        }
        else
        {
            // Open matching folders on the way -- but only while filtering
            if (filter.Length > 0 && kept.Count > 0)
            {
                IsExpanded = true;
            }
        }

        return selfMatch || kept.Count > 0;
    }

    /// <summary>
    ///     Only the leaf QueryAttributes that reference an actual spreadsheet column are rows you can
    ///     tick -- so that IsChecked == can-tick and attribute == selectable, by construction. Group
    ///     headings and sections stay plain labels, so there's no limbo checkbox that ticks but never
    ///     adds a column.
    /// </summary>
    public bool IsCheckableAttribute()
    {
        if (qab == null)
        {
            return false;
        }

        switch (qab.colType)
        {
            case QueryColumn.ColTypes.TemplateAttributeData:
            case QueryColumn.ColTypes.GeneralData:
            case QueryColumn.ColTypes.WorldDataSource:
            case QueryColumn.ColTypes.PlannedRuleset:
                return true;
            default:
                return false;
        }
    }

    public override async Task LoadChildren(GenericCore_VM core, object dispatcher)
    {
        // Only the root builds the tree; every lower node is built here already loaded.
        if (!IsRootNode)
        {
            return;
        }

        if (IsLoaded)
        {
            return;
        }

        var ssCore = (SSAttribsCore_VM)core;
        // The tree is built once, so expanding a node must not rebuild its children.
        ssCore.RefreshChildrenOnEveryExpandNode = false;
        ((Dispatcher)dispatcher).Invoke(() =>
        {
            // Clear on the UI thread -- appending from the thread pool while the control enumerates
            // TreeView.Items hangs the UI thread
            Children.Clear();
            // The captured list from an earlier filter would point at the old nodes, so it is
            // dropped together with Children.
            _allChildren = null;
            // General first, then Activity Attributes, then the project delivery status
            SSAttribsNode_VM generalRoot = n(ssCore, this, "General");
            generalRoot.IsExpanded = true;
            generalRoot.FontIconContent = MaterialIconKind.Domain;
            generalRoot.FontIconColor = AccentBrush;
            generalRoot.IsFontIconVisible = true;

            foreach (var item in SpreadsheetGeneralFolders.All)
            {
                SSAttribsNode_VM folder = n(ssCore, generalRoot, item.Name);
                folder.GeneralFolderKey = item.Key;
                folder.FontIconContent = MaterialIconKind.FolderCog;
                folder.FontIconColor = AccentBrush;
                folder.FontIconSize = 22;
                folder.IsFontIconVisible = true;
                foreach (var enumItem in SpreadsheetGeneralFolders.ColumnsShown(item,
                             ssCore.OffersExecutionTeamStatus))
                {
                    n(ssCore, folder, new QueryAttributeGeneral(enumItem));
                }

                // Remembered left-open flags decide per folder
                folder.SetExpandedQuietly(SpreadsheetPickerScope.IsFolderLeftOpen(item.Key));
            }

            SSAttribsNode_VM activityAttributesRoot = n(ssCore, this, "Activity Attributes");
            activityAttributesRoot.FontIconContent = MaterialIconKind.ClipboardList;
            activityAttributesRoot.FontIconColor = AccentBrush;
            activityAttributesRoot.IsFontIconVisible = true;
            activityAttributesRoot.IsExpanded =
                true;

            List<SheetTypeForm> forms = ssCore.TypeForms ?? new List<SheetTypeForm>();
            // Items occurring on more than one sheet type form get a tick on each occurrence, kept
            // together as twins
            var twins = new Dictionary<int, List<SSAttribsNode_VM>>();
            foreach (SheetTypeForm form in forms)
            {
                SSAttribsNode_VM formNode = n(ssCore, activityAttributesRoot, form.Name);
                formNode.FontIconContent = MaterialIconKind.ClipboardEditOutline;
                formNode.FontIconColor = AccentBrush;
                formNode.FontIconSize = 22;
                formNode.IsFontIconVisible = true;
                // When a single form is available, auto expand it on open
                formNode.IsExpanded = forms.Count == 1;

                foreach (SheetFormSection section in form.Sections)
                {
                    SSAttribsNode_VM sectionNode = formNode;
                    if (!string.IsNullOrWhiteSpace(section.Title))
                    {
                        sectionNode = n(ssCore, formNode, section.Title);
                        sectionNode.IsSection = true;
                        sectionNode.IsExpanded = true;
                    }

                    foreach (SheetFormItem item in section.Items)
                    {
                        List<QueryAttributeDataAtt> cols = item.Columns();
                        if (cols.Count == 0)
                        {
                            // Also keeps cols[0] below from going out of range.
                            continue; // an item without columns can't be a column
                        }

                        SSAttribsNode_VM node = n(ssCore, sectionNode, cols[0]);
                        node.Description = item.Label;

                        if (item.IsPlacement)
                        {
                            // The node names the union and a click adds every column it holds
                            node.GroupQabs = cols.Cast<QueryAttributeBase>().ToList();
                        }
                        else
                        {
                            // Only the first field's first system attribute supplies the Verbose
                            // text; an empty string is treated as none.
                            DataRec val = item.Fields[0].SystemAtts is { Count: > 0 }
                                ? item.Fields[0].SystemAtts[0].DataRec
                                : null;
                            if (val != null && val.vString().Length > 0)
                            {
                                node.Verbose = val.vString();
                            }

                            // Only Form items get a twin map
                            if (!twins.TryGetValue(cols[0].UniqueId, out List<SSAttribsNode_VM> sameAttr))
                            {
                                twins[cols[0].UniqueId] = sameAttr = new List<SSAttribsNode_VM>();
                            }

                            sameAttr.Add(node);
                            node.Twins = sameAttr;
                        }
                    }
                }
            }

            // Project delivery status: one entry per ruleset the planned types offer
            SSAttribsNode_VM projectStatusRoot = n(ssCore, this, "Project Delivery Status");
            projectStatusRoot.FontIconContent = MaterialIconKind.PlayCircle;
            projectStatusRoot.FontIconColor = AccentBrush;
            projectStatusRoot.IsFontIconVisible = true;
            foreach (ActivityRuleset ruleset in ssCore.Qr.AvailablePlannedTypes.ToList())
            {
                n(ssCore, projectStatusRoot, new QueryAttributePlannedRuleset(ruleset));
            }

            if (ssCore.IsKedge && ssCore.Eqj_AttributeRows is { Count: > 0 })
            {
                SSAttribsNode_VM worldObjectsRoot = n(ssCore, this, GeneralContext.WorldObjectNoun);
                worldObjectsRoot.IsExpanded = false;
                worldObjectsRoot.FontIconContent = MaterialIconKind.Domain;
                worldObjectsRoot.FontIconColor = AccentBrush;
                worldObjectsRoot.IsFontIconVisible = true;

                // Object (Eqj) System Attributes sit first
                n(ssCore, worldObjectsRoot,
                    new QueryAttributeXObj(new XObj { id = -1, B = -1, D = "id" }));
                n(ssCore, worldObjectsRoot,
                    new QueryAttributeXObj(new XObj { id = -2, B = -1, D = "Name" }));
                n(ssCore, worldObjectsRoot,
                    new QueryAttributeXObj(new XObj { id = -9, B = -1, D = "Type" }));

                // Folder rows share one "Where it sits" node; every other row gets a node of its own
                List<WorldAttributeRow> folderRows = ssCore.Eqj_AttributeRows.Where(r => r.view.B == -3).ToList();

                if (folderRows.Count > 0)
                {
                    SSAttribsNode_VM whereItSits = n(ssCore, this, "Where it sits");
                    whereItSits.IsExpanded = false;
                    whereItSits.FontIconContent = MaterialIconKind.MapMarkerPath;
                    whereItSits.FontIconColor = AccentBrush;
                    whereItSits.IsFontIconVisible = true;
                    foreach (WorldAttributeRow folder in folderRows)
                    {
                        SSAttribsNode_VM folderNode = n(ssCore, whereItSits, folder.header);
                        folderNode.FontIconContent = MaterialIconKind.FolderCog;
                        folderNode.FontIconColor = AccentBrush;
                        folderNode.FontIconSize = 22;
                        folderNode.IsFontIconVisible = true;
                        foreach (XObj attr in folder.attribs)
                        {
                            n(ssCore, folderNode, new QueryAttributeXObj(attr));
                        }
                    }
                }

                foreach (WorldAttributeRow row in ssCore.Eqj_AttributeRows.Where(r => r.view.B != -3))
                {
                    SSAttribsNode_VM widNode = n(ssCore, this, row.header);
                    widNode.HasChildren = true;
                    widNode.ChildrenLoaded = true;
                    widNode.IsExpanded = true;
                    widNode.FontIconContent = MaterialIconKind.PackageVariant;
                    widNode.FontIconColor = AccentBrush;
                    widNode.IsFontIconVisible = true;
                    List<IGrouping<string, XObj>> groupedAttribs = row.attribs.GroupBy(x => x.OtherString ?? "").ToList();
                    // An attribute set with a single category skips this second fold level: the node's own header already is the category name, nesting it
                    // one more level under a duplicate row of that same name just (needlessly) pushes every leaf another indent to the right.
                    if (groupedAttribs.Count <= 1)
                    {
                        foreach (XObj attr in row.attribs)
                        {
                            n(ssCore, widNode, new QueryAttributeXObj(attr));
                        }
                    }
                    else
                    {
                        foreach (IGrouping<string, XObj> grouping in groupedAttribs)
                        {
                            // Attributes with a null category are grouped under "" and shown as
                            // "(no category)".
                            SSAttribsNode_VM categoryNode = n(ssCore, widNode, grouping.Key.Length == 0 ? "(no category)" : grouping.Key);
                            categoryNode.FontIconContent = MaterialIconKind.FolderCog;
                            categoryNode.FontIconColor = AccentBrush;
                            categoryNode.FontIconSize = 22;
                            categoryNode.IsFontIconVisible = true;
                            foreach (XObj attr in grouping.ToList())
                            {
                                n(ssCore, categoryNode, new QueryAttributeXObj(attr));
                            }
                        }
                    }
                }
            }
            else if (ssCore.Eqj_AttributeRows is { Count: > 0 })
            {
                SSAttribsNode_VM dadObjectRoot = n(ssCore, this, "dad Object");
                dadObjectRoot.IsExpanded = false;
                dadObjectRoot.FontIconContent = MaterialIconKind.Domain;
                dadObjectRoot.FontIconColor = AccentBrush;
                dadObjectRoot.IsFontIconVisible = true;
                // Object (Eqj) System Attributes, built from synthetic XObj rows: these are column-header
                // display rows, not real attribute data
                n(ssCore, dadObjectRoot,
                    new QueryAttributeXObj(new XObj { id = -1, B = -1, D = "id" }));
                n(ssCore, dadObjectRoot,
                    new QueryAttributeXObj(new XObj { id = -2, B = -1, D = "Tag Name" }));
                n(ssCore, dadObjectRoot,
                    new QueryAttributeXObj(new XObj { id = -7, B = -1, D = "Connector From" }));
                n(ssCore, dadObjectRoot,
                    new QueryAttributeXObj(new XObj { id = -8, B = -1, D = "Connector To" }));
                n(ssCore, dadObjectRoot,
                    new QueryAttributeXObj(new XObj { id = -3, B = -1, D = "Layer" }));
                n(ssCore, dadObjectRoot,
                    new QueryAttributeXObj(new XObj { id = -4, B = -1, D = "Layer Links" }));
                n(ssCore, dadObjectRoot,
                    new QueryAttributeXObj(new XObj { id = -5, B = -1, D = "Object URL" }));
                n(ssCore, dadObjectRoot,
                    new QueryAttributeXObj(new XObj { id = -6, B = -1, D = "Open Document (button)" }));

                // Each distinct layer id gets one asset node, in the order the rows first list
                // them.
                foreach (int layer_id in ssCore.Eqj_AttributeRows.Select(x => x.view.E).Distinct().ToList())
                {
                    XObj layer = App.CurrentScopeContainer.CachedLayers.FirstOrDefault(x => x.id == layer_id);
                    if (layer == null)
                    {
                        // A layer id missing from the cached layers is skipped together with all
                        // its rows.
                        continue;
                    }

                    SSAttribsNode_VM widNode = n(ssCore, this, "Asset - " + layer.D + " Layer");
                    widNode.HasChildren = true;
                    widNode.ChildrenLoaded = true;
                    widNode.IsExpanded = true;
                    widNode.FontIconContent = MaterialIconKind.Layers;
                    widNode.FontIconColor = AccentBrush;
                    widNode.IsFontIconVisible = true;
                    List<WorldAttributeRow> views = ssCore.Eqj_AttributeRows.Where(x => x.view.E == layer_id).Distinct().ToList();
                    // The folders this asset hangs below come first: one "Where it sits" sub-node
                    // under the asset, a row per folder
                    List<XObj> where_it_sits = SpreadsheetDadPickerRules.HierarchyColumns(views);
                    if (where_it_sits.Count > 0)
                    {
                        SSAttribsNode_VM whereItSits = n(ssCore, widNode, "Where it sits");
                        whereItSits.IsExpanded = false;
                        whereItSits.FontIconContent = MaterialIconKind.MapMarkerPath;
                        whereItSits.FontIconColor = AccentBrush;
                        whereItSits.FontIconSize = 24;
                        whereItSits.IsFontIconVisible = true;
                        foreach (XObj attr in where_it_sits)
                        {
                            n(ssCore, whereItSits, new QueryAttributeXObj(attr));
                        }
                    }

                    foreach (WorldAttributeRow folder in views)
                    {
                        // Attribute-less folders contribute nothing (no node, no header)
                        List<XObj> folder_values = SpreadsheetDadPickerRules.AttributeColumns(folder);
                        // A folder with no attribute columns adds no node, so no empty heading
                        // appears.
                        if (folder_values.Count == 0)
                        {
                            continue;
                        }

                        SSAttribsNode_VM folderNode = n(ssCore, widNode,
                            SpreadsheetDadPickerRules.ViewFolderCaption(folder));
                        folderNode.FontIconContent = MaterialIconKind.FolderInformation;
                        folderNode.FontIconColor = AccentBrush;
                        folderNode.FontIconSize = 24;
                        folderNode.IsFontIconVisible = true;
                        List<IGrouping<string, XObj>> groupedAttribs = folder_values
                            .GroupBy(x => x.OtherString ?? "").ToList();
                        // Never zero here, because empty folders are skipped above.
                        if (groupedAttribs.Count == 1)
                        {
                            foreach (XObj attr in folder_values)
                            {
                                n(ssCore, folderNode, new QueryAttributeXObj(attr));
                            }

                            continue;
                        }

                        foreach (IGrouping<string, XObj> grouping in groupedAttribs)
                        {
                            SSAttribsNode_VM categoryNode = n(ssCore, folderNode,
                                grouping.Key == "" ? "(no category)" : grouping.Key);
                            categoryNode.FontIconContent = MaterialIconKind.FolderCog;
                            categoryNode.FontIconColor = AccentBrush;
                            categoryNode.FontIconSize = 22;
                            categoryNode.IsFontIconVisible = true;
                            foreach (XObj attr in grouping.ToList())
                            {
                                n(ssCore, categoryNode, new QueryAttributeXObj(attr));
                            }
                        }
                    }
                }
            }

            return;
        });
        // Set after Invoke returns, so it is only true once the build on the UI thread has
        // finished.
        ChildrenLoaded = true;
    }

    /// <summary>
    ///     Ticks the nodes that mirror `columns` (identity: ColumnKey for general columns, PlacementId
    ///     for Placements columns) and opens the folders along the way.
    /// </summary>
    public void SetCheckedNodes(IReadOnlyList<QueryAttributeBase> columns) =>
        SetCheckedNodes(new HashSet<string>(columns.Where(q => q != null).Select(q => q.ColumnKey)),
            new HashSet<int>(columns.OfType<QueryAttributeDataAtt>().Where(q => q.PlacementId > 0)
                .Select(q => q.PlacementId)));
    
    private void SetCheckedNodes(HashSet<string> keys, HashSet<int> placements)
    {
        foreach (var n in AllChildren)
        {
            // Folders and other non-checkable nodes keep their state but are still walked, so
            // their descendants are restored too.
            if (n.qab != null && n.IsCheckableAttribute())
            {
                // Placements nodes by identity alone, so a Form column sharing an attribute id with a
                // Placements one must not tick it
                n._IsChecked = n.GroupQabs == null
                    ? keys.Contains(n.qab.ColumnKey)
                    : n.qab is QueryAttributeDataAtt { PlacementId: > 0 } placed && placements.Contains(placed.PlacementId);
            }

            n.RaisePropertyChanged(nameof(IsChecked));

            n.SetCheckedNodes(keys, placements);
        }

        // Runs after the children are restored, so a folder opens or closes from the restored
        // ticks rather than from ticks set earlier.
        SetFolderOpenState();
    }

    /// <summary>
    /// Null when no application or no "Accent" resource is found.
    /// </summary>
    private static Brush AccentBrush => Application.Current?.TryFindResource("Accent") as Brush;
}
