/*
 * Builds the right-click menu for the attribute list and the folder actions on it. The constructor
 * adds one BaseMenuItem per function, and each function gets the menu itself, so it reaches the
 * list control and its view model through cm. A picker list offers only export and refresh.
 * Otherwise the menu adds folder, attribute and set actions. Before the menu shows,
 * PrepForPopupAsync stores the clicked object and enables folder deletion only for an empty
 * folder. Each folder action checks CanEditTree and the selection, changes the tree and then
 * refreshes the list.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop.List;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Material.Icons;
using Telbevex.Base.Business;

namespace Telbevex.Desktop.ProjectControl.Attributes.AttributeListContextFunctions;

public class Menu : BaseMenu
{
	public Obj selected { get; private set; }
	public AttributeListControl attList { get; private set; }

	/// <summary>
	/// Kept so PrepForPopupAsync can switch it on or off. It stays null for a picker, and
	/// PrepForPopupAsync checks for that.
	/// </summary>
	readonly BaseMenuItem _deleteFolderItem;
	/// <summary>Set when a new folder should go to the root rather than the selected folder.</summary>
	public bool NewFolderAtRoot { get; init; }

	public Menu(AttributeListControl attList)
	{
		this.attList = attList;

		// A picker returns after two items, so none of the editing functions exist on its menu.
		if (attList.IsPicker)
		{
			Items.Add(new BaseMenuItem(new ExportToExcel(this), ci));
			Items.Add(new BaseMenuItem(new Refresh(this), ci));
			return;
		}

		Items.Add(new BaseMenuItem(new NewFolder(this), ci));
		Items.Add(new BaseMenuItem(new RenameFolder(this), ci));
		_deleteFolderItem = new BaseMenuItem(new DeleteFolder(this), ci);
		Items.Add(_deleteFolderItem);
		Items.Add(new System.Windows.Controls.Separator());
		Items.Add(new BaseMenuItem(new Add(this), ci));
		Items.Add(new BaseMenuItem(new AddAttributeSet(this), ci));
		Items.Add(new BaseMenuItem(new Edit(this), ci));
		Items.Add(new BaseMenuItem(new EditAttributeSet(this), ci));
		Items.Add(new BaseMenuItem(new Delete(this), ci));
		Items.Add(new BaseMenuItem(new ShowActivitiesUsing(this), ci));
		Items.Add(new BaseMenuItem(new ExportToExcel(this), ci));
		Items.Add(new BaseMenuItem(new RequeryPicklistAttributes(this), ci));
		Items.Add(new BaseMenuItem(new ConsolidateAttributes(this), ci));
		Items.Add(new BaseMenuItem(new Refresh(this), ci));
	}

	internal AttributeList_VM vm => attList._vm;

	/// <summary>The one selected folder, or null.</summary>
	internal AttributeTreeNode SelectedFolder
	{
		get
		{
			// A null view model gives an empty list, so the result is null rather than an
			// exception.
			var nodes = vm?.SelectedNodes() ?? new List<AttributeTreeNode>();
			// Exactly one selected node that is a folder is returned. Two folders, or one set,
			// give null.
			return nodes.Count == 1 && nodes[0].Kind == AttributeTreeNode.Kinds.Folder ? nodes[0] : null;
		}
	}

	internal SetChoice SelectedSet
	{
		get
		{
			var nodes = vm?.SelectedNodes() ?? new List<AttributeTreeNode>();
			// Null also comes back when the lone set node's row is not an AttributeSetListItem_VM.
			return nodes.Count == 1 && nodes[0].Kind == AttributeTreeNode.Kinds.Set
				? (nodes[0].Row as AttributeSetListItem_VM)?.Set : null;
		}
	}

	/// <summary>
	/// Only EditRuleset and AttributeListWindow have an overlay grid. Any other window, or no
	/// window at all, gives null.
	/// </summary>
	internal System.Windows.Controls.Grid ParentWindows_GridOverlay()
	{
		var window = Telbevex.WpfInterop.Extensions.GetParentWindow(attList);

		if (window == null) return null;

		if (window is Telbevex.Desktop.ProjectControl.ActivityRulesetDesign.EditRuleset) return ((Telbevex.Desktop.ProjectControl.ActivityRulesetDesign.EditRuleset)window).grdOverlay;
		if (window is AttributeListWindow) return ((AttributeListWindow)window).grdOverlay;

		return null;
	}

	public async Task<bool> PrepForPopupAsync(Obj selected, List<Obj> selecteds)
	{
		this.selected = selected;
		var ok = await base.PrepForPopupAsync(selecteds);

		// Only an empty folder can be deleted.
		if (_deleteFolderItem != null) _deleteFolderItem.IsEnabled = SelectedFolder is { Kids.Count: 0 };

		// The base result is passed through unchanged. The enabling step above only touches the
		// delete-folder item.
		return ok;
	}
}

public class NewFolder : BaseFunction
{
	Menu menu => (Menu)cm;

	public NewFolder(BaseMenu cm) : base(cm)
	{
		caption = "New folder";
		Icon = AppIcon.NewFolder;
	}

	/// <summary>
	/// Enabled only when a view model exists and it allows edits to the tree.
	/// </summary>
	public override async Task<bool> IsValidAsync() => menu.vm?.CanEditTree == true;

	public override async Task GoAsync()
	{
		var vm = menu.vm;
		// The new folder goes into the target folder, or the root when there is none.
		var folderId = menu.NewFolderAtRoot ? 0 : vm.TargetFolderId();
		// A folder id of zero or less means the root, so the project's own id becomes the parent.
		// For example, TargetFolderId 42 gives parent 42, while 0 gives projAE.id.
		var parentId = folderId > 0 ? folderId : GeneralContext.projAE.id;

		var dlg = new CreateNewObj();
		// The dialog is limited to folders of the ProjectControl_Attribute category.
		dlg.Init(new List<Tuple<ObjTypes, int>> { new(ObjTypes.Folder, (int)Folder.Category.ProjectControl_Attribute) });

		if (CustomChromeLibrary.ModalDialog.Show(dlg) != true || dlg.result_ids == null || dlg.result_ids.Count == 0) return;

		try
		{
			// Sequence numbers start at the parent's next value and rise by one per id, so the new
			// folders keep the dialog's order. With a next value of 5 and three ids, they get 5, 6
			// and 7.
			var seq = vm.FolderTree.NextSeq(parentId);
			foreach (var id in dlg.result_ids)
			{
				await Tools.AE.CreateRelAsync(parentId, id, Telbevex.Base.Rel.RelTypes.AttributeViewFolders, 0, 0, seq);
				seq++;
			}
		}
		catch (Exception ex)
		{
			// The folder exists but its place in the tree did not take. Say that
			// rather than leaving it quietly at the root.
			Display.Notify("New folder", "The folder was made but could not be put in the tree. " + ex.Message, Display2.Category.Error);
		}

		// Runs even after a failed link. The root needs no reopening.
		if (folderId > 0) vm.OpenFolderAfterRefresh(folderId);
		menu.attList.Refresh(false);
	}
}

public class RenameFolder : BaseFunction
{
	Menu menu => (Menu)cm;

	public RenameFolder(BaseMenu cm) : base(cm)
	{
		caption = "Rename";
		tooltip = "F2";
		Icon = AppIcon.Rename;
	}

	public override async Task<bool> IsValidAsync() => menu.vm?.CanEditTree == true && menu.SelectedFolder != null;

	public override async Task GoAsync()
	{
		// Run takes the control and the node as arguments, so it needs no Menu.
		Run(menu.attList, menu.SelectedFolder);
		await Task.CompletedTask;
	}

	public static void Run(AttributeListControl attList, AttributeTreeNode folder)
	{
		// A node whose row is not a folder item returns without showing a dialog.
		if (folder?.Row is not AttributeFolderListItem_VM item) return;

		var dlg = new RenameObject();
		dlg.Init(item.Folder);
		if (CustomChromeLibrary.ModalDialog.Show(dlg) == true) attList.Refresh(false);
	}
}

public class DeleteFolder : BaseFunction
{
	Menu menu => (Menu)cm;

	public DeleteFolder(BaseMenu cm) : base(cm)
	{
		caption = "Delete";
		tooltip = "empty folders only";
		Icon = AppIcon.Delete;
	}

	public override async Task<bool> IsValidAsync() => menu.vm?.CanEditTree == true && menu.SelectedFolder != null;

	public override async Task GoAsync()
	{
		var folder = menu.SelectedFolder;
		// Null when the selection is no longer a single folder.
		if (folder == null) return;

		// Only an empty folder can be deleted.
		if (folder.Kids.Count > 0 || !menu.vm.FolderTree.IsEmpty(folder.Id))
		{
			// The node's loaded kids and the FolderTree's IsEmpty check are both tested, and
			// either one alone blocks the delete.
			AttributeSetMessageWindow.Notice("Delete folder", AttributeTreeRules.DeleteFolderRefusal(folder.Name));
			return;
		}

		if (!AttributeSetMessageWindow.Confirm("Delete folder", AttributeTreeRules.DeleteFolderConfirm(folder.Name), "Delete")) return;

		// Reached only after the user confirms in the dialog.
		await Tools.AE.DeleteObjAsync(folder.Id);

		// Keep the parent folder open once the tree reloads.
		if (folder.Parent?.Kind == AttributeTreeNode.Kinds.Folder) menu.vm.OpenFolderAfterRefresh(folder.Parent.Id);

		menu.attList.Refresh(false);
	}
}
