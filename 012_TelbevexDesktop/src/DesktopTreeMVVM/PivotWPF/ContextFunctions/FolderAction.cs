using Telbevex.Base;
using static Telbevex.Base.TelbevexConstants;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ChangeActivityStatus2;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.L4.Toolbox.AE;
using Telbevex.Base.Rel;
using Material.Icons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using WpfFunctions = Telbevex.WpfInterop.BaseContextFunctions;

namespace Telbevex.Desktop.DesktopTreeMVVM.PivotWPF.ContextFunctions
{
  /// <summary>
  /// Adds the "This Folder" items to the pivot tree's right-click menu.
  ///
  /// One item per status from the role's status catalogue that may be offered on a folder.
  ///
  /// This code carries no eligibility rule of its own: PivotFolderActionRules decides both
  /// whether a verb is offered (IsOfferedOnFolder) and what comes of it (Evaluate), so the
  /// menu and the action cannot disagree.
  /// </summary>
  public static class FolderActionItems
  {
    /// <summary>Automation-Id root of the menu items; the suffix is the verb's context.</summary>
    public const string AutomationIdPrefix = "PivotFolder.Action.";

    public const string ConfirmAutomationId = "PivotFolderAction.Confirm";

    public const string NoticeAutomationId = "PivotFolderAction.Notice";

    public static void AddTo(Menu menu, CachedImages ci)
    {
      // Folder items are offered only to roles the rules allow; for any other role the menu gets
      // no separator and no items.
      if (!PivotFolderActionRules.RoleMayActOnFolders(App.CurrentRole))
        return;

      List<DestinationStatus_Base> catalogue = BaseMenu.StatusCatalogue(App.CurrentRole);
      if (catalogue == null)
        return;

      // Catalogue entries that are not DestinationStatus_WPF are dropped, and so are verbs the
      // rules do not offer on a folder.
      List<DestinationStatus_WPF> verbs = catalogue
        .OfType<DestinationStatus_WPF>()
        .Where(v => PivotFolderActionRules.IsOfferedOnFolder(v.context))
        .ToList();

      // With no verbs there is no item, so no separator is added either.
      if (verbs.Count == 0)
        return;

      menu.Items.Add(new Separator());
      foreach (DestinationStatus_WPF verb in verbs)
      {
        WpfFunctions.BaseMenuItem item = new WpfFunctions.BaseMenuItem(new FolderStatusAction(menu, verb), ci);
        // The id is the prefix plus the verb's context, so each item can be found by its status.
        AutomationProperties.SetAutomationId(item, AutomationIdPrefix + verb.context);
        menu.Items.Add(item);
      }
    }
  }

  /// <summary>One "set the whole folder to X" menu item.</summary>
  public class FolderStatusAction : WpfFunctions.BaseFunction
  {
    // The catalogue verb this item sets.
    private readonly DestinationStatus_WPF _verb;

    /// <summary>
    /// The constructor only accepts a Menu, so this cast holds for every instance.
    /// </summary>
    private Menu menu => (Menu)cm;

    public FolderStatusAction(Menu cm, DestinationStatus_WPF verb) : base(cm)
    {
      _verb = verb;
      caption = PivotFolderActionRules.MenuCaption(verb);
      Icon = verb.img1;
      if (verb.GlyphColor != null)
        IconColour = Color.FromRgb((byte)verb.GlyphColor.Item1, (byte)verb.GlyphColor.Item2, (byte)verb.GlyphColor.Item3);
      if (!string.IsNullOrEmpty(verb.h2))
        tooltip = verb.h2;
    }

    /// <summary>The single real folder node selected, or null when the selection is not one.</summary>
    private PivotNodeWPF_VM SelectedFolder()
    {
      // The selection must be exactly one node. Zero or several nodes give null, which also
      // disables the item.
      List<Telbevex.Base.ViewModels.GenericNode_VM> nodes = menu.ptsd?.SelectedNodes;
      if (nodes == null || nodes.Count != 1)
        return null;
      // The cap notice, object-less nodes and the root level (Level 0) are not folders.
      if (nodes[0] is not PivotNodeWPF_VM n || n.IsCapNotice || n.Obj == null || n.Level < 1)
        return null;
      // Activity rows are not folders either.
      if (n.Obj is spPivot_Activities2_Row)
        return null;
      // The read clones Filter and scopes through pt, so both must be present.
      if (menu.ptsd.pt == null || menu.ptsd.Filter == null)
        return null;
      return n;
    }

    public override Task<bool> IsValidAsync()
    {
      return Task.FromResult(SelectedFolder() != null);
    }

    public override async Task GoAsync()
    {
      // The selection is checked again because it may have changed since IsValidAsync.
      PivotNodeWPF_VM folderNode = SelectedFolder();
      if (folderNode == null)
        return;

      PivotCoreWPF_VM core = menu.ptsd;
      string folderName = folderNode.Description;
      string title = PivotFolderActionRules.Title(_verb, folderName);

      Grid overlay = ((MainDesktopWindow)Application.Current.MainWindow).grdOverlay;
      PivotFolderActionRules.Summary summary;
      try
      {
        overlay.Visibility = Visibility.Visible;

        (List<spPivot_Activities2_Row> rows, int total, string problem) =
          await ReadFolderActivitiesAsync(core, folderNode);

        if (problem != null)
        {
          // Returning here still runs the finally, which hides the overlay.
          Display.Notify("Could not read the folder", problem, Telbevex.WpfInterop.Display2.Category.Error);
          return;
        }

        // The cap is checked before the team relations are read, so an oversized folder costs no
        // further server calls.
        if (PivotFolderActionRules.IsOverCap(total))
        {
          // The overlay is hidden before the modal notice is shown, because the finally runs only
          // after the notice closes.
          overlay.Visibility = Visibility.Collapsed;
          AttributeSetMessageWindow.Notice(title, PivotFolderActionRules.OverCapMessage(total),
            automationId: FolderActionItems.NoticeAutomationId);
          return;
        }

        // Activities with no team relation get an empty list, so every tuple carries a non-null
        // list.
        Dictionary<int, List<Rel_Team_ActivityInstance>> teams = await TeamRelationsAsync(rows.Select(a => a.id).ToList());

        List<Tuple<ActivityInstance, List<Telbevex.Base.Rel.Rel_Team_ActivityInstance>>> activities = rows
          .Select(a => new Tuple<ActivityInstance, List<Telbevex.Base.Rel.Rel_Team_ActivityInstance>>(
            a, teams.TryGetValue(a.id, out List<Telbevex.Base.Rel.Rel_Team_ActivityInstance> t) ? t : new List<Telbevex.Base.Rel.Rel_Team_ActivityInstance>()))
          .ToList();

        // With no team the id passes as null, and with no project the pull-back flag counts as
        // false.
        summary = PivotFolderActionRules.Evaluate(_verb, activities, App.CurrentRole,
          GeneralContext.teamAE?.id, GeneralContext.proj?.TeamsMayPullBackApproved ?? false);
      }
      catch (System.Exception ex)
      {
        // This also catches failures inside Evaluate. Every path through the catch returns, so
        // summary is assigned whenever the code below runs.
        Display.Notify("Could not read the folder", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
        return;
      }
      finally
      {
        overlay.Visibility = Visibility.Collapsed;
      }

      // When nothing is eligible, only a notice is shown and the user is never asked to confirm.
      if (summary.Eligible.Count == 0)
      {
        AttributeSetMessageWindow.Notice(title, PivotFolderActionRules.NoneMessage(_verb, summary.Total),
          automationId: FolderActionItems.NoticeAutomationId);
        return;
      }

      if (!AttributeSetMessageWindow.Confirm(title,
            PivotFolderActionRules.Question(_verb, summary), _verb.h1,
            automationId: FolderActionItems.ConfirmAutomationId))
        return;

      // The eligible members go through the common status-change path.
      FolderActionCarrier carrier = new FolderActionCarrier(folderName, summary.Eligible);
      ChangeStatusFunction action = new ChangeStatusFunction(carrier, _verb);
      // ChangeStatusFunction does its own validation. If it refuses, nothing changes and no
      // message is shown here.
      if (await action.IsValidAsync())
        await action.GoAsync();
    }

    /// <summary>
    /// Every activity of the folder as currently scoped and filtered:
    /// (rows, count of the matching activities, problem).
    /// </summary>
    private static async Task<(List<spPivot_Activities2_Row> rows, int total, string problem)> ReadFolderActivitiesAsync(
      PivotCoreWPF_VM core, Telbevex.Base.ViewModels.Pivot.PivotNode_VM folder)
    {
      // The clone keeps the scope changes below off the tree's own filter.
      Telbevex.Base.Objects.PivotTree.PivotTreeFilter filter = core.Filter.Clone();

      // The folder's own scope plus the filters the user set on the tree.
      SavedScopeChanges.UpdateFilterWhereClauseToNewScopedNodes(core, new List<Telbevex.Base.ViewModels.Pivot.PivotNode_VM>() { folder }, filter);

      // Attribute values are requested only when the results are grouped on an attribute.
      filter.includeAttValue = !string.IsNullOrEmpty(filter.group_results_on_attribute) ? 1 : 0;
      filter.includeRulesetInfo = 1;

      (string tempRef, string problem) = await Tools.AE.TryBuildPivotTableAsync(filter);
      // An empty reference counts as a failure. The try below is never entered, so no drop is
      // attempted.
      if (problem != null || string.IsNullOrEmpty(tempRef))
        return (new List<spPivot_Activities2_Row>(), 0, problem ?? "The server could not build the activity list.");

      try
      {
        // One read of up to 5000 activities.
        Telbevex.L4.Toolbox.AE.Tools.Pivot.PivotActivitiesPage page = await Tools.AE.GetPivotActivitiesPageAsync(tempRef, 5000);
        if (page == null)
          return (new List<spPivot_Activities2_Row>(), 0, "The server could not read the folder's activities.");

        // Null rows are skipped, and for a repeated id only the first row is kept.
        HashSet<int> seen = new HashSet<int>();
        List<spPivot_Activities2_Row> rows = (page.Activities ?? new List<spPivot_Activities2_Row>())
          .Where(a => a != null && seen.Add(a.id))
          .ToList();

        // The total is never below the rows actually read. For example, TotalRows 0 with 12 rows
        // read gives 12.
        int total = System.Math.Max(page.TotalRows, rows.Count);
        // Under the cap, a short read is an error, so the action never runs on part of a folder.
        // For example, 100 rows read of 120 gives a problem. Over the cap, the caller reports the
        // cap instead.
        if (!PivotFolderActionRules.IsOverCap(total) && rows.Count < total)
          return (rows, total, $"Only {rows.Count} of the folder's {total} activities could be read. Try a smaller folder.");

        return (rows, total, null);
      }
      finally
      {
        // Best effort.
        try { await Tools.AE.DropTempTableAsync(tempRef); }
        catch (System.Exception ex) { System.Diagnostics.Trace.TraceWarning($"Folder action: could not drop {tempRef}: {ex.Message}"); }
      }
    }

    /// <summary>
    /// Rel_Team_ActivityInstance relations for the given activities, keyed by activity id.
    /// Roles that do not read them get an empty team set, not an error.
    /// </summary>
    private static async Task<Dictionary<int, List<Rel_Team_ActivityInstance>>> TeamRelationsAsync(List<int> ids)
    {
      Dictionary<int, List<Rel_Team_ActivityInstance>> result = new Dictionary<int, List<Rel_Team_ActivityInstance>>();
      // An empty id list returns at once, with no server call.
      if (ids.Count == 0)
        return result;

      switch (App.CurrentRole)
      {
        case TelbevexRoles.TLA:
        case TelbevexRoles.TL:

          foreach (Tier1 rp in await Tools.AE.GetRelParentMatchesAsync(ids, (int)RelTypes.Team_ActivityInstance) ?? new List<Tier1>())
          {
            // Entries whose rel0 is not a team relation are skipped.
            if (rp?.rel0 is not Rel_Team_ActivityInstance rel)
              continue;
            // Relations are grouped by idC, which the caller matches against the activity id.
            if (!result.TryGetValue(rel.idC, out List<Rel_Team_ActivityInstance> list))
              result[rel.idC] = list = new List<Rel_Team_ActivityInstance>();
            list.Add(rel);
          }
          return result;
        // Other roles get an empty dictionary, so every activity gets an empty team list.
        default:
          return result;
      }
    }
  }

  /// <summary>
  /// Carries a folder's eligible activities through the standard status-change path: it is a
  /// BaseMenu, so ChangeStatusFunction's validation and destination handling see the same
  /// shape every other context function sees. The folder's name stands in as the job scope name.
  /// </summary>
  public class FolderActionCarrier : Telbevex.Desktop.ContextFunctions.BaseMenu
  {
    public FolderActionCarrier(string folderName,
      List<Tuple<ActivityInstance, List<Rel_Team_ActivityInstance>>> activities)
    {
      JobScopeName = folderName;
      Selected_Activities_And_TeamRelations = activities;
    }

    public string JobScopeName { get; }
  }
}
