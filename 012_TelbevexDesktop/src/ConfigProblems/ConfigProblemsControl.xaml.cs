using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.L4.Toolbox.AE.Tools.Pivot;
using Telbevex.L4.Toolbox.AE.Tools.Primitives;
using Telbevex.L4.Toolbox.Core;
using static Telbevex.WpfInterop.Display2;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ConfigProblems;

/// <summary>
/// The list of things that do not work as set up.
/// </summary>
/// <remarks>
/// <para>
/// <b>Show</b> asks the shell to open the place where the thing lives: a type at its place in the
/// Activity Types tree, a pivot tree or a saved scope on its own page.
/// </para>
/// </remarks>
public partial class ConfigProblemsControl : UserControl
{
    /// <summary>
    /// Guards against a second Show while the first is still awaiting the shell, so a double click
    /// does not open the page twice.
    /// </summary>
    private bool _showing;

    public ConfigProblemsControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Raised when a row's Show is used. The shell brings the owning page up and selects the thing.
    /// </summary>
    public event Func<ConfigProblemRow_VM, Task>? ShowRequested;

    public async Task InitAsync()
    {
        await LoadAsync();
    }

    private async void OnRefresh_Click(object sender, RoutedEventArgs e)
    {
        await LoadAsync();
    }

    /// <summary>
    /// Selects the row, then asks the shell to open the place the alert is about.
    /// </summary>
    private async void OnShow_Click(object sender, RoutedEventArgs e)
    {
        // Rows that cannot show, a missing handler or a Show already running end here without
        // selecting anything.
        if (sender is not FrameworkElement { DataContext: ConfigProblemRow_VM row }
            || !row.CanShow
            || ShowRequested is null
            || _showing)
        {
            return;
        }
        _showing = true;
        try
        {
            lvw.SelectedItem = row;
            await ShowRequested(row);
        }
        catch (Exception x)
        {
            // Any failure from the shell is reported and not rethrown, since an exception leaving
            // an async void handler would reach the dispatcher.
            Display.Notify("Show", $"It could not be shown: {x.Message}", Category.Error);
        }
        finally
        {
            // Cleared in finally, so a failed Show does not leave the button dead.
            _showing = false;
        }
    }

    /// <summary>
    /// Reads the Activity Types tree, for filing a type. Null when it cannot be read, which leaves
    /// the type named without a tree to point into.
    /// </summary>
    /// <remarks>
    /// The tree is read once per refresh and shared by every type in the list.
    /// </remarks>
    public static async Task<PivotTreeTypeFilterPicker?> ReadActivityTypeTreeAsync()
    {
        try
        {
            List<ActivityTypeTreeNode>? nodes = await Tools.AE.GetActivityTypeTreeAsync();
            if (nodes is null)
            {
                return null;
            }
            // Built only from the rows that were read; a null list or a thrown read both give
            // null, and the types then have no place.
            return new PivotTreeTypeFilterPicker(nodes.Select(r => new PivotTreeTypeFilterPicker.Node(r.Id, r.ParentId, r.IsFolder, r.Name, r.Seq)), null);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Reads which infocenter team's tree owns each of these saved scopes, without reading any tree.
    /// </summary>
    /// <remarks>
    /// Climbs from each scope through its parent relation, past folders, at most twelve levels, until
    /// it reaches an object that names the team. Nothing is found for a scope that climbs nowhere,
    /// and that row then names no team.
    /// </remarks>
    public static async Task<Dictionary<int, ScopeOwner>> ReadScopeOwnersAsync(IReadOnlyList<int> scopeIds)
    {
        Dictionary<int, ScopeOwner> owners = [];
        if (scopeIds.Count == 0)
        {
            return owners;
        }
        try
        {
            int mine = App.Proj_or_TeamAE()?.id ?? 0;
            // from the scope id to the id the parent relation is about, because a scope's parent is a folder and not a team
            Dictionary<int, int> at = scopeIds.Distinct().ToDictionary(id => id, id => id);
            for (int level = 0; level < 12 && at.Count > 0; level++)
            {
                // Ids are deduplicated because scopes in the same folder climb the same path after
                // the first level.
                var found = await Tools.AE.GetRelParentMatchesAsync([.. at.Values.Distinct()], 66);
                // When an object has several parents only the first is kept, so each link has
                // exactly one step up.
                Dictionary<int, Obj> parent = found.Where(t => t.rel0 is not null && t.o1 is not null)
                    .GroupBy(t => t.rel0!.idC)
                    .ToDictionary(g => g.Key, g => g.First().o1!);
                foreach ((int scope, int link) in at.ToList())
                {
                    // A scope with no parent drops out of the climb and gets no owner.
                    if (!parent.TryGetValue(link, out Obj? o) || o is null)
                    {
                        at.Remove(scope);
                        continue;
                    }
                    if (o.A == ObjTypes.Folder)
                    {
                        // a folder: climb on to the object above it
                        at[scope] = o.id;
                        continue;
                    }
                    // An object of kind 601 is always named "Project Control"; any other object
                    // uses its trimmed name, and when that is blank no owner is recorded.
                    string name = o.A == ObjTypes.Project ? "Project Control" : (o.D ?? "").Trim();
                    if (name.Length > 0)
                    {
                        // With no current team id, mine is zero and no scope counts as being in
                        // this staff member's tree.
                        owners[scope] = new ScopeOwner(o.id, name, mine > 0 && o.id == mine);
                    }
                    at.Remove(scope);
                }
            }
        }
        catch (Exception)
        {
            // the team simply is not named. The rest of the list is still correct.
        }
        return owners;
    }

    private async Task LoadAsync()
    {
        // Disabled for the whole load, so a second refresh cannot overlap the first and overwrite
        // its DataContext.
        btnRefresh.IsEnabled = false;
        try
        {
            if (!ConfigProblemBadges.Enabled)
            {
                // With the gate off, the page shows the empty state with no empty text and reads
                // nothing.
                DataContext = new ConfigProblems_VM();
                return;
            }
            List<(int id, int type, string name, int flag)> items = [];
            bool failed = false;
            foreach (int type in new[] { (int)ObjTypes.ActivityRuleset, (int)ObjTypes.PivotTree, (int)ObjTypes.PivotTreeSavedScope })
            {
                var result = await GeneralContext.Tools.Execute<QueryObjsInput, List<Obj>>(new QueryObjsTool(),
                    new QueryObjsInput(type, null, null, false, null, ToolDbTarget.AE),
                    null, false, true, false, CancellationToken.None);
                // A type that fails to read is skipped, so the other types can still be listed;
                // the failure is only shown when nothing at all was found.
                if (!result.Success || result.Value is null)
                {
                    failed = true;
                    continue;
                }
                items.AddRange(result.Value.Select(o => (o.id, type, o.D ?? "", o.E)));
            }
            // Groomed down to problems before anything is read per object.
            List<(int id, int type, string name, int flag)> problems = [.. items.Where(i => ConfigAlert.HasProblem(i.flag))];
            // The finding line is not on the row. One query per type asks for it, and a type without
            // a findings attribute is not asked at all.
            Dictionary<int, string> findings = [];
            foreach (IGrouping<int, (int id, int type, string name, int flag)> group in problems.GroupBy(i => i.type))
            {
                foreach ((int id, string line) in await ConfigProblemBadges.ReadFindingsAsync([.. group.Select(i => i.id)], group.Key))
                {
                    findings[id] = line;
                }
            }
            // Every read item goes in, not only the flagged ones, and the findings are looked up
            // by id.
            var rows = ConfigProblemList.Build(items, findings);

            // A type has to point into a tree when there is one, and a saved scope has to point at
            // the team that owns it. Each is read once per refresh, not per row.
            PivotTreeTypeFilterPicker? typeTree = rows.Any(r => r.ObjType == (int)ObjTypes.ActivityRuleset)
                ? await ReadActivityTypeTreeAsync()
                : null;
            // Only scope rows are passed, so with no scopes the owner read returns at once.
            var owners = await ReadScopeOwnersAsync([.. rows.Where(r => r.ObjType == (int)ObjTypes.PivotTreeSavedScope).Select(r => r.ObjId)]);

            // Types come first, then pivot trees, then scopes; equal names are ordered by id so a
            // refresh does not move rows around.
            var ordered = rows
                .Select(r => new ConfigProblemRow_VM(r,
                    r.ObjType == (int)ObjTypes.ActivityRuleset && typeTree is not null
                        ? ConfigProblemPaths.Place(r.ObjId, r.Name, typeTree)
                        : null,
                    r.ObjType == (int)ObjTypes.PivotTreeSavedScope
                        ? owners.GetValueOrDefault(r.ObjId)
                        : null))
                .OrderBy(r => r.ObjType == (int)ObjTypes.ActivityRuleset ? 0
                    : r.ObjType == (int)ObjTypes.PivotTree ? 1 : 2)
                .ThenBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(r => r.ObjId)
                .ToList();
            DataContext = new ConfigProblems_VM
            {
                Rows = ordered,
                Failed = failed && ordered.Count == 0,
                EmptyText = failed ? "The list could not be read. Try Refresh." : "Nothing needs attention."
            };
        }
        catch (Exception x)
        {
            DataContext = new ConfigProblems_VM { Failed = true, EmptyText = "The list could not be read: " + x.Message };
        }
        finally
        {
            btnRefresh.IsEnabled = true;
        }
    }
}
