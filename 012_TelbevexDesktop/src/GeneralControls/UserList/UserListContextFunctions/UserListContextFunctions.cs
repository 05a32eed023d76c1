/*
 * Builds the context menu for a user ListView, with Edit, Categorise and Refresh entries. The menu
 * takes the list's UserList_VM from its DataContext. Each entry reaches the menu through its cm
 * reference to read the single selected Obj, the selection list and the view model.
 * PrepForPopupAsync has to run before the menu opens, because it stores the single selection that
 * Edit relies on and hands the list to the base menu.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.UserList.UserListContextFunctions
{
	/// <summary>
	/// This is the context menu for the user list.
	/// </summary>
	public class Menu : BaseMenu
	{
		#region Public Properties

		public Obj selected { get; private set; }
		public ListView lvw { get; private set; }
		public UserList_VM vm { get; private set; }


		#endregion Public Properties
		#region Constructor and Initialization 

		/// <summary>
		/// adds the menu items for the user list
		/// </summary>
		/// <param name="lvw"></param>
		public Menu(ListView lvw)
		{
			this.lvw = lvw;

			// vm stays null when the ListView's DataContext is not a UserList_VM. Refresh checks
			// for this before using it.
			vm = lvw.DataContext as UserList_VM;

			Items.Add(new BaseMenuItem(new Edit(this), ci));
			Items.Add(new BaseMenuItem(new Tag(this), ci));
			Items.Add(new BaseMenuItem(new Refresh(this), ci));
		}

		/// <summary>
		/// Returns the overlay grid only when the list sits inside an AttributeListWindow. Any
		/// other window, or no window, gives null.
		/// </summary>
		internal Grid? ParentWindows_GridOverlay()
		{
			Window? w = lvw.GetParentWindow();
			if (w == null)
			{
				return null;
			}
			if (w is Desktop.ProjectControl.Attributes.AttributeListWindow)
			{
				return ((Desktop.ProjectControl.Attributes.AttributeListWindow)w).grdOverlay;
			}
			return null;
		}

		#endregion Constructor and Initialization 

		#region Public Methods

		/// <summary>
		/// Stores the selected object before calling the base PrepForPopupAsync()
		/// </summary>
		/// <param name="selected"></param>
		/// <param name="selecteds"></param>
		/// <returns></returns>
		public async Task<bool> PrepForPopupAsync(Obj? selected, List<Obj>? selecteds)
		{
			this.selected = selected;
			return await base.PrepForPopupAsync(selecteds);
		}
		#endregion Public Methods
	}


	public class Edit : BaseFunction
	{
		private Menu menu => (Menu)cm;

		public Edit(BaseMenu cm) : base(cm)
		{
			caption = "Edit";
			Icon = AppIcon.Edit;
		}

		public override async Task<bool> IsValidAsync()
		{
			// Valid only for a single selected object whose A equals ObjTypes.User. The cast to
			// User in GoAsync relies on this check.
			if (menu.selected != null)
			{
				if (menu.selected.A == ObjTypes.User)
				{
					return true;
				}
				return false;
			}
			return false;
		}

		public override async Task GoAsync()
		{
			Users.EditUserStateAndRoleWindow w = new Users.EditUserStateAndRoleWindow();
			await w.InitAsync((User)menu.selected, menu.vm._parent);
			// The list reloads only when the dialog returns true. It passes false here, while the
			// other two entries pass true.
			if (ModalDialog.Show(w, null) == true)
			{
				await menu.vm.Refresh(false);
			}
		}
	}

	public class Refresh : BaseFunction
	{
		private Menu menu => (Menu)cm;

		public Refresh(BaseMenu cm) : base(cm)
		{
			caption = "Refresh";
			Icon = AppIcon.Refresh;
		}

		public override async Task<bool> IsValidAsync()
		{
			return true;
		}

		public override async Task GoAsync()
		{
			if (menu.vm != null)
			{
				menu.vm.Refresh(true);
			}
		}
	}

	public class Tag : BaseFunction
	{
		private Menu menu => (Menu)cm;

		public Tag(BaseMenu cm) : base(cm)
		{
			caption = "Categorise...";
			Icon = AppIcon.Flag;
		}

		public override async Task<bool> IsValidAsync()
		{
			List<Obj> objs = menu.Selected_Objs;
			if (objs == null || objs.Count == 0)
			{
				return false;
			}
			// Valid only when the selection is non-empty and AllOfA of it equals ObjTypes.User.
			if (objs.AllOfA() == (int)ObjTypes.User)
			{
				return true;
			}
			return false;
		}

		public override async Task GoAsync()
		{
			List<Obj> objs = menu.Selected_Objs;
			if (objs != null && objs.Count > 0)
			{
				List<User> users = new List<User>();
				// Only items that really are User instances are passed on. If there are none, no
				// window opens.
				foreach (Obj o in objs)
				{
					if (o is User)
					{
						users.Add((User)o);
					}
				}
				if (users.Count > 0)
				{
					GeneralControls.ListViewCategorise.CategoriseWindow w = new GeneralControls.ListViewCategorise.CategoriseWindow();
					GeneralControls.ListViewCategorise.Categorise_VM vm = new GeneralControls.ListViewCategorise.Categorise_VM();
					await vm.Init_ForUsers(users.ToList<Obj>(), menu.vm);
					w.DataContext = vm;
					w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					if (ModalDialog.Show(w, null) == true)
					{
						menu.vm.Refresh(true);
					}
				}
			}
		}
	}
}
