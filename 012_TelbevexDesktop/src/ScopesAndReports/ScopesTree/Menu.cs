/*
 * Builds the context menu for the scopes and report-formats tree and holds one function class per
 * command. Menu records the right-clicked item and the whole selection on each popup, and every
 * function reads them back by casting its cm reference to Menu. Most commands also require
 * App.CurrentScopeContainer.AllowEditReports. OpenScope and OpenSpreadsheet read the tree
 * view-model's own selection instead of the menu's. Cut and Paste share state: Cut puts a payload
 * carrying itself into GeneralContext.Clipboard, and Paste later reads that Cut's parentNode to
 * check the context and choose the relation type. After a change succeeds, the commands reload the
 * tree through vm.RefreshSomething.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.ScopesAndReports.ScopesTree;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using Material.Icons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ScopesAndReports.ScopesTree
{
	public class Menu : BaseMenu
	{
		/// <summary>
		/// The right-clicked item. It is null until the first PrepForPopupAsync call and is
		/// replaced on every popup.
		/// </summary>
		public Obj selected { get; private set; }

		/// <summary>
		/// The whole tree selection at popup time. Cut places these objects on the clipboard.
		/// </summary>
		public List<Obj> selecteds { get; private set; }

		public ScopesTree_VM vm { get; private set; }

		public Menu(ScopesTree_VM vm)
		{
			this.vm = vm;

			// Items appear in this order, and each function is given this menu so it can read
			// selected and selecteds.
			this.Items.Add(new BaseMenuItem(new AddScope(this), ci));
			this.Items.Add(new BaseMenuItem(new AddFolder(this), ci));
			this.Items.Add(new BaseMenuItem(new OpenScope(this), ci));
			this.Items.Add(new BaseMenuItem(new OpenSpreadsheet(this), ci));
			this.Items.Add(new BaseMenuItem(new CopyScopeLinkToClipboard(this), ci));
			this.Items.Add(new BaseMenuItem(new Refresh(this), ci));
			this.Items.Add(new BaseMenuItem(new Resequence(this), ci));
			this.Items.Add(new BaseMenuItem(new Cut(this), ci));
			this.Items.Add(new BaseMenuItem(new Paste(this), ci));
			this.Items.Add(new BaseMenuItem(new Edit(this), ci));
			this.Items.Add(new BaseMenuItem(new Rename(this), ci));
			this.Items.Add(new BaseMenuItem(new Delete(this), ci));
		}

		/// <summary>
		/// True when the item is a built-in (not persisted, id not positive) SavedScope or
		/// SavedReport, which users cannot edit, cut or open.
		/// </summary>
		public static bool IsBuiltInLeaf(Obj o)
			=> o != null && o.id <= 0
			&& (o.A == ObjTypes.PivotTreeSavedScope || o.A == ObjTypes.PivotTreeSavedReport);

		/// <summary>
		/// Stores the clicked item and the selection, then prepares the menu for popup.
		/// </summary>
		public new async Task<bool> PrepForPopupAsync(Obj selected, List<Obj> selecteds)
		{
			// This method hides the base method rather than overriding it, so it only runs when
			// called through a Menu reference. A call made through a BaseMenu reference skips
			// storing the selection.
			this.selected = selected;
			this.selecteds = selecteds;
			return await base.PrepForPopupAsync(selecteds);
		}
	}
	public class AddFolder : BaseFunction
	{
		/// <summary>
		/// The cast throws if the function was built with a menu that is not a Menu.
		/// </summary>
		Menu menu { get { return (Menu)cm; } }

		public AddFolder(BaseMenu cm) : base(cm)
		{
			caption = "Add New Folder(s)...";
			Icon = AppIcon.NewFolder;
		}

		public override async Task<bool> IsValidAsync()
		{
			// Folders can only be added under a folder or a project.
			if (this.menu.selected == null) return false;
			// Without edit rights the command is hidden even on a valid target.
			if (!App.CurrentScopeContainer.AllowEditReports) return false;

			if (
				this.menu.selected.A == ObjTypes.Folder ||
				this.menu.selected.A == ObjTypes.Project
			)
				return true;
			return false;
		}

		public override async Task GoAsync()
		{
			// The folder types offered by CreateNewObj depend on role and context. Project access
			// is checked first, so a role that has both accesses gets the project values. For
			// example, project access in the Reports context offers (Folder, 13). If neither role
			// check passes, or the context is neither Scopes nor Reports, the list stays empty.
			List<Tuple<ObjTypes, int>> list = new List<Tuple<ObjTypes, int>>();
			if (TelbevexConstants.HasProjectAccess(App.CurrentRole))
			{
				if (menu.vm.Context == Contexts.Reports)
					list.Add(new Tuple<ObjTypes, int>(ObjTypes.Folder, 13));
				else if (menu.vm.Context == Contexts.Scopes)
					list.Add(new Tuple<ObjTypes, int>(ObjTypes.Folder, 11));
			}
			else if (TelbevexConstants.HasTeamAccess(App.CurrentRole))
			{
				if (menu.vm.Context == Contexts.Reports)
					list.Add(new Tuple<ObjTypes, int>(ObjTypes.Folder, 14));
				else if (menu.vm.Context == Contexts.Scopes)
					list.Add(new Tuple<ObjTypes, int>(ObjTypes.Folder, 12));
			}
			CreateNewObj window = new CreateNewObj();
			window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			window.Init(list);
			// Shows the target's D value as the place where the new folders go.
			window.PlaceName = this.menu.selected.D;
			bool? result = ModalDialog.Show(window);
			if (result != true)
				return;

			// The relation subtype follows the tree's context, and idP is fixed to the target. Any
			// other context returns here, after the dialog has already succeeded, and no links are
			// created.
			Rel rel;
			if (menu.vm.Context == Contexts.Reports)
				rel = new Rel_ReportsViewFolders() { idP = this.menu.selected.id };
			else if (menu.vm.Context == Contexts.Scopes)
				rel = new Rel_ScopesViewFolders() { idP = this.menu.selected.id };
			else
				return;

			// One Rel instance is reused, with only idC changing for each new id. Each create is
			// awaited in turn, so an exception leaves the earlier links in place and skips both
			// the notice and the refresh.
			foreach (int id in window.result_ids)
			{
				rel.idC = id;
				await Tools.AE.CreateRelAsync(rel);
			}

			Display.Notify("Success", $"{window.result_ids.Count} added successfully.", Display2.Category.Success);

			await this.menu.vm.RefreshSomething(
				Application.Current.Dispatcher,
				Telbevex.WpfInterop.Tree.BaseWithTree_VM.RefreshType.RefreshRoot,
				true
			);
		}
	}
	public class AddScope : BaseFunction
	{
		Menu menu { get { return (Menu)cm; } }

		public AddScope(BaseMenu cm) : base(cm)
		{
			caption = "Save Current Scope...";
			Icon = AppIcon.SavedScope;
		}

		public override async Task<bool> IsValidAsync()
		{
			if (this.menu.selected == null) return false;
			if (!App.CurrentScopeContainer.AllowEditReports) return false;

			// Scopes can only be saved into folders in the Scopes tree. The cast to Folder in
			// GoAsync relies on this check.
			if (this.menu.selected.A == ObjTypes.Folder)
			{
				if (menu.vm.Context == Contexts.Scopes)
					return true;
				return false;
			}
			return false;
		}

		public override async Task GoAsync()
		{
			SaveAndEdit.SaveNewReportWindow window = new SaveAndEdit.SaveNewReportWindow()
			{
				WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
				DataContext = new SaveAndEdit.SaveAndEdit_VM(SaveAndEdit.SaveAndEdit_VM.Contexts.Scope, (Folder)this.menu.selected)
			};
			window.Init(Application.Current.MainWindow);
			if (ModalDialog.Show(window) == true)
			{
				await menu.vm.RefreshSomething(
					Application.Current.Dispatcher,
					Telbevex.WpfInterop.Tree.BaseWithTree_VM.RefreshType.RefreshRoot,
					true
				);
			}
		}
	}
	public class EditDashboard : BaseFunction
	{
		Menu menu { get { return (Menu)cm; } }

		public EditDashboard(BaseMenu cm) : base(cm)
		{
			caption = "Refresh";
			Icon = AppIcon.Refresh;
		}

		/// <summary>
		/// This check depends only on edit rights and ignores the selection.
		/// </summary>
		public override async Task<bool> IsValidAsync()
		{
			if (!App.CurrentScopeContainer.AllowEditReports) return false;
			return true;
		}

		public override async Task GoAsync()
		{

		}
	}
	public class OpenScope : BaseFunction
	{
		Menu menu { get { return (Menu)cm; } }

		public OpenScope(BaseMenu cm) : base(cm)
		{
			caption = "Scope To This";
			Icon = AppIcon.Filter;
		}

		public override async Task<bool> IsValidAsync()
		{
			// Reads vm._selected rather than menu.selected. Built-in scopes cannot be applied.
			if (menu.vm._selected is null) return false;
			return menu.vm._selected.A == ObjTypes.PivotTreeSavedScope
				&& !Menu.IsBuiltInLeaf(menu.vm._selected);
		}

		public override async Task GoAsync()
		{
			await AppWorkflows.SavedScopeChanges.SwitchToSavedScope((SavedScope)menu.vm._selected);
		}
	}
	public class OpenSpreadsheet : BaseFunction
	{
		Menu menu { get { return (Menu)cm; } }

		public OpenSpreadsheet(BaseMenu cm) : base(cm)
		{
			caption = "Open Spreadsheet";
			Icon = AppIcon.Grid;
		}

		public override async Task<bool> IsValidAsync()
		{
			if (menu.vm._selected is null) return false;
			// Built-ins are excluded except the one whose id is -1. For example, id -1 passes,
			// while a built-in with id 0 or -2 fails.
			return menu.vm._selected.A == ObjTypes.PivotTreeSavedScope
				&& (!Menu.IsBuiltInLeaf(menu.vm._selected) || menu.vm._selected.id == -1);
		}

		public override async Task GoAsync()
		{
			SavedScope selected = (SavedScope)menu.vm._selected;

			// Id -1 uses the app's current selections instead of a stored scope.
			if (selected.id == -1)  // defer to current selections
				await AppWorkflows.OpenSpreadsheet.Go_FromCurrentApp();
			else
				await AppWorkflows.OpenSpreadsheet.Go_FromSavedScope(selected);
		}
	}
	public class Refresh : BaseFunction
	{
		Menu menu { get { return (Menu)cm; } }

		public Refresh(BaseMenu cm) : base(cm)
		{
			caption = "Refresh";
			Icon = AppIcon.Refresh;
		}

		public override async Task<bool> IsValidAsync()
		{
			// This command has no conditions, so it is always valid.
			return true;
		}

		public override async Task GoAsync()
		{
			await menu.vm.RefreshSomething(
				Application.Current.Dispatcher,
				Telbevex.WpfInterop.Tree.BaseWithTree_VM.RefreshType.RefreshRoot,
				true
			);
		}
	}
	public class Cut : BaseFunction
	{
		Menu menu { get { return (Menu)cm; } }
		/// <summary>
		/// Set by GoAsync to the cut items' parent node and read by Paste. It stays null until a
		/// cut runs.
		/// </summary>
		public ScopeNode_VM parentNode;

		public Cut(BaseMenu cm) : base(cm)
		{
			caption = "Cut";
			Icon = AppIcon.Cut;
		}

		public override async Task<bool> IsValidAsync()
		{
			if (menu.selecteds == null || menu.selecteds.Count == 0) return false;
			if (!App.CurrentScopeContainer.AllowEditReports) return false;
			// A single built-in item anywhere in the selection disables Cut.
			if (menu.selecteds.Any(Menu.IsBuiltInLeaf)) return false; // built-ins are not movable

			// The whole selection must report one shared type through AllOfA.
			int oType = menu.vm._selecteds.AllOfA();

			if (oType == (int)ObjTypes.Folder
				|| oType == (int)ObjTypes.PivotTreeSavedScope
			)
				return true;
			// For reports, only the right-clicked item's destination is checked. Reports with an
			// Undefined destination cannot be cut.
			if (oType == (int)ObjTypes.PivotTreeSavedReport)
			{
				// only allow cuts of formats with a destination
				if (((SavedReport)menu.selected).B != SavedReport.OutputDestination.Undefined)
					return true;
			}
			return false;
		}

		public override async Task GoAsync()
		{
			// The parent of the first selected tree node is taken as the source folder. Its
			// Context decides the payload kind.
			this.parentNode = (ScopeNode_VM)menu.vm.Core.SelectedNodes[0].ParentNode;

			switch (parentNode.Context)
			{
				case Contexts.Scopes:
					// The payload stores this Cut instance as Source, which is how Paste reaches
					// parentNode.
					GeneralContext.Clipboard = new Clipboard.Payload(
						Clipboard.Payload.Contexts.Cut_Scopes,
						menu.selecteds,
						this
					);
					break;
				case Contexts.Reports:
					GeneralContext.Clipboard = new Clipboard.Payload(
						Clipboard.Payload.Contexts.Cut_Reports,
						menu.selecteds,
						this
					);
					break;
				default:
					// In any other context the clipboard is left as it was.
					break;
			}
		}
	}
	public class Paste : BaseFunction
	{
		Menu menu { get { return (Menu)cm; } }

		public Paste(BaseMenu cm) : base(cm)
		{
			caption = "Paste";
			Icon = AppIcon.Paste;
		}

		public override async Task<bool> IsValidAsync()
		{
			if (!App.CurrentScopeContainer.AllowEditReports) return false;
			// A paste needs a non-empty payload that came from a Cut whose parent node was
			// recorded.
			if (GeneralContext.Clipboard is null) return false;
			if (GeneralContext.Clipboard.Objects is null
				|| GeneralContext.Clipboard.Objects.Count == 0)
				return false;
			if (GeneralContext.Clipboard.Source is null
				|| !(GeneralContext.Clipboard.Source is Cut))
				return false;
			if (menu.selected == null) return false;

			Cut cut = (Cut)GeneralContext.Clipboard.Source;
			if (cut.parentNode == null)
				return false;

			// The payload kind must match the source node's context, and that context must match
			// this tree's. For example, items cut in Scopes cannot be pasted into the Reports
			// tree.
			if (GeneralContext.Clipboard.Context == Clipboard.Payload.Contexts.Cut_Reports)
			{
				if (cut.parentNode.Context != Contexts.Reports) return false;
			}
			else if (GeneralContext.Clipboard.Context == Clipboard.Payload.Contexts.Cut_Scopes)
			{
				if (cut.parentNode.Context != Contexts.Scopes) return false;
			}
			else return false;

			if (cut.parentNode.Context != menu.vm.Context)
				return false;
			// Targets follow the same rule as AddFolder: a folder or a project.
			if (menu.selected.A == ObjTypes.Folder
				|| menu.selected.A == ObjTypes.Project)
			{
				// The clipboard contents must be uniformly folders, reports or scopes.
				switch (GeneralContext.Clipboard.Objects.AllOfA())
				{
					case (int)ObjTypes.Folder:
						return true;
					case (int)ObjTypes.PivotTreeSavedReport:
						return true;
					case (int)ObjTypes.PivotTreeSavedScope:
						return true;
				}
			}
			return false;
		}

		// Returns a message when the paste is known to be refused (wrong column, onto itself,
		// into a descendant), or null when the paste may proceed.
		private string Refusal()
		{
			// Returns null when there is not enough information to judge, leaving the rejection to
			// IsValidAsync.
			Cut cut = GeneralContext.Clipboard?.Source as Cut;
			if (cut == null || cut.parentNode == null || menu.selected == null)
				return null;
			if (cut.parentNode.Context != menu.vm.Context)
			{
				return cut.parentNode.Context == Contexts.Scopes
					? "Scopes and their folders can only be pasted in the Scopes column. Nothing was moved."
					: "Report formats and their folders can only be pasted in the Report Formats column. Nothing was moved.";
			}
			// For example, if folders 5 and 8 are cut and the target is 8, the paste is refused as
			// a paste onto itself.
			List<int> movedIds = GeneralContext.Clipboard.Objects?.ids() ?? new List<int>();
			if (movedIds.Contains(menu.selected.id))
				return "A folder cannot be pasted onto itself. Nothing was moved.";
			// Walk up from the target; refuse when one of its ancestors is being moved.
			for (GenericNode_VM n = menu.vm.Core.SelectedNodes
				.OfType<ScopeNode_VM>()
				.FirstOrDefault(node => node.Obj?.id == menu.selected.id)?.ParentNode;
				n != null; n = n.ParentNode)
			{
				// The walk starts from the SelectedNodes entry whose id matches the target. If
				// none matches, the loop never runs. For example, pasting 5 into 12, whose
				// ancestors are 9 then 5, is refused when the walk reaches 5.
				if (n is ScopeNode_VM sn && sn.Obj != null && movedIds.Contains(sn.Obj.id))
					return "A folder cannot be pasted into a folder inside it. Nothing was moved.";
			}
			return null;
		}

		public override async Task GoAsync()
		{
			// Refusal runs first so the user gets a specific reason instead of the generic invalid
			// message below.
			string refusal = Refusal();
			if (refusal != null)
			{
				Display.Notify("Cannot paste here", refusal, Display2.Category.Info);
				return;
			}
			// Validity is checked again because the clipboard or edit rights may have changed
			// since the menu opened.
			if (!(await IsValidAsync()))
			{
				Display.Notify(
					"Invalid Paste",
					"Paste operation is no longer valid.",
					Display2.Category.Info
				);
				return;
			}
			try
			{
				int idTarget = menu.selected.id;
				List<int> toMove = GeneralContext.Clipboard.Objects.ids();

				// The same relation type is passed for both arguments, since source and target
				// were checked to share one context.
				RelTypes parentType = ((Cut)GeneralContext.Clipboard.Source).parentNode.GetRelTypeForContext();
				await Tools.AE.ReparentObjAsync(
					idTarget,
					toMove,
					(int)parentType,
					(int)parentType
				);
			}
			catch (Exception e)
			{
				// Errors are only reported. The refresh below still runs.
				Display.Notify("Paste Error",e.Message, Display2.Category.Error);
			}
			// Full refresh
			await this.menu.vm.RefreshSomething(
				Application.Current.Dispatcher,
				Telbevex.WpfInterop.Tree.BaseWithTree_VM.RefreshType.RefreshRoot,
				true
			);
		}
	}
	public class Edit : BaseFunction
	{
		Menu menu { get { return (Menu)cm; } }

		public Edit(BaseMenu cm) : base(cm)
		{
			caption = "Rename";
			Icon = AppIcon.Edit;
		}

		public override async Task<bool> IsValidAsync()
		{
			// Built-ins and reports with an Undefined destination are excluded, using the same
			// rule as Cut.
			if (menu.selected is null || Menu.IsBuiltInLeaf(menu.selected)) return false;
			if (!App.CurrentScopeContainer.AllowEditReports) return false;

			if (menu.selected.A == ObjTypes.PivotTreeSavedScope)
				return true;
			else if (menu.selected.A == ObjTypes.PivotTreeSavedReport)
			{
				// Report formats with no destination are left out, matching the Cut rule.
				if (((SavedReport)menu.selected).B != SavedReport.OutputDestination.Undefined)
					return true;
			}
			return false;

		}

		public override async Task GoAsync()
		{
			SaveAndEdit.SaveNewReportWindow window = new SaveAndEdit.SaveNewReportWindow()
			{
				WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
				DataContext = new SaveAndEdit.SaveAndEdit_VM(this.menu.selected)
			};
			window.Init(Application.Current.MainWindow);
			if (ModalDialog.Show(window) == true)
			{
				// Only the selected nodes are reloaded, not the whole tree.
				await menu.vm.RefreshSomething(
					Application.Current.Dispatcher,
					Telbevex.WpfInterop.Tree.BaseWithTree_VM.RefreshType.RefreshSelectedNodes,
					true
				);
			}
		}
	}
	public class Rename : BaseFunction
	{
		Menu menu { get { return (Menu)cm; } }

		public Rename(BaseMenu cm) : base(cm)
		{
			caption = "Rename";
			Icon = AppIcon.Edit;
		}

		public override async Task<bool> IsValidAsync()
		{
			if (menu.selected is null) return false;
			if (!App.CurrentScopeContainer.AllowEditReports) return false;
			// Only folders can be renamed here. Scopes and reports go through Edit.
			if (menu.selected.A == ObjTypes.Folder)
				return true;
			return false;
		}

		public override async Task GoAsync()
		{
			RenameObject window = new RenameObject();
			window.Init(this.menu.selected);
			if (ModalDialog.Show(window) == true)
			{
				await menu.vm.RefreshSomething(
					Application.Current.Dispatcher,
					Telbevex.WpfInterop.Tree.BaseWithTree_VM.RefreshType.RefreshSelectedNodes,
					true
				);
			}
		}
	}

	public class Resequence : BaseFunction
	{
		Menu menu { get { return (Menu)cm; } }

		public Resequence(BaseMenu cm) : base(cm)
		{
			caption = "Resequence";
			Icon = AppIcon.Resequence;
		}

		public override async Task<bool> IsValidAsync()
		{
			if (menu.selected is null) return false;
			if (!App.CurrentScopeContainer.AllowEditReports) return false;

			switch (this.menu.selected.A)
			{
				case ObjTypes.Folder:
				case ObjTypes.Project:
					return true;
				default:
					return false;
			}
		}

		public override async Task GoAsync()
		{
			RelTypes relType;
			// The relation type follows the tree's context. Any other context exits without
			// resequencing.
			switch (menu.vm.Context)
			{
				case Contexts.Scopes:
					relType = RelTypes.ScopesViewFolders;
					break;
				case Contexts.Reports:
					relType = RelTypes.ReportsViewFolders;
					break;
				default:
					return;
			}

			// The tree is reloaded only when the workflow reports success.
			if (await AppWorkflows.Resequence.Go(
				menu.vm,
				Application.Current.Dispatcher,
				relType)
				)
			{
				await menu.vm.RefreshSomething(
					Application.Current.Dispatcher,
					Telbevex.WpfInterop.Tree.BaseWithTree_VM.RefreshType.RefreshRoot,
					true
				);
			}
		}
	}
}
