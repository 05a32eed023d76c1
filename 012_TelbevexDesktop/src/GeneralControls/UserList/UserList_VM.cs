/*
 * Supplies a generic list control with the users linked to a parent object, and opens the user
 * context menu for it. The parent's A value picks the relation type that GetCategories and
 * GetItems pass to the Tools lookups. GetItems loads the matching relations, their users and
 * extended details, and packs each into a tuple. GetNewListItem later unpacks that tuple into a
 * UserListItem_VM. The menu button and a right-click both start OpenNewMenu without waiting for
 * it.
 */
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.List;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.UserList
{
	public class UserList_VM : GenericList_VM
	{
		private ListView parentControl;
		private bool ApprovedOnly { get; set; }
		public bool ShowMenuButton { get; private set; }

		public RelTypes source_rtA { get; set; }

		public UserList_VM(ListView lvw, Obj parent, bool approvedOnly, bool showMenuButton) : base(parent)
		{
			parentControl = lvw; 
			ApprovedOnly = approvedOnly;
			ShowMenuButton = showMenuButton;
			// For any other parent A, source_rtA keeps its default value.
			switch (_parent.A)
			{
				case ObjTypes.Project:
					source_rtA = RelTypes.Project_User;
					break;
				case ObjTypes.Team:
					source_rtA = RelTypes.Team_User;
					break;
				case ObjTypes.Root:
					source_rtA = RelTypes.Root_User;
					break;
				default:
					break;
			}
		}

		protected override async Task<List<string>> GetCategories()
		{
			return await Tools.AE.GetDistinctUserCategoryValuesAsync(source_rtA, _parent.id);
		}
		
		protected override async Task<List<Tuple5_ObjObjIntIntInt>> GetItems()
		{
			List<Tuple5_ObjObjIntIntInt> items = new List<Tuple5_ObjObjIntIntInt>();

			// The relation type is chosen again here. Any other parent A returns an empty list
			// without querying.
			switch (_parent.A)
			{
				case ObjTypes.Project:
					source_rtA = RelTypes.Project_User;
					break;
				case ObjTypes.Team:
					source_rtA = RelTypes.Team_User;
					break;
				case ObjTypes.Root:
					source_rtA = RelTypes.Root_User;
					break;
				default:
					return items;
			}
			
			List<Rel> rows = await Tools.Telbevex.GetMatchesAsync(source_rtA, 0, _parent.id, 0);

			if (rows != null && rows.Count > 0)
			{
				List<int> user_ids = new List<int>();
				foreach (Rel row in rows)
				{
					user_ids.Add(row.idC);
				}
				// Users are loaded in one batch from every row's idC and then matched back by id,
				// so a row whose user did not load is skipped.
				List<User> loaded_users = await Tools.Telbevex.LoadUsersAsync(user_ids);

				List<Tuple3_IntIntInt> tuples_relid = new List<Tuple3_IntIntInt>();
				foreach (Rel row in rows)
				{
					tuples_relid.Add(new Tuple3_IntIntInt(row.idP, row.idC, row.id));
				}
				List<RelParentUserExtended> extendeds = await Tools.AE.FindExtendedObjectsForTelbevexRelationsAsync(tuples_relid);

				foreach (Rel row in rows)
				{
					// With ApprovedOnly set, only rows whose rtB equals Approved are kept. The
					// cast expects each row to be a Rel_Parent_User.
					if (!ApprovedOnly || ((Rel_Parent_User)row).rtB == Rel_Parent_User.enStatus.Approved)
					{
						try
						{
							User u = loaded_users.FirstOrDefault(x => x.id == row.idC);
							if (u != null)
							{
								RelParentUserExtended rp_e = extendeds.FirstOrDefault(x => x.B == row.idP && x.C == row.idC && x.E == row.id);
								// When no extended record matches the row's idP, idC and id, a
								// blank one holding just those three keys is used, so every item
								// has details.
								if (rp_e == null)
								{
									rp_e = new RelParentUserExtended
									{
										B = row.idP,
										C = row.idC,
										E = row.id
									};
								}
								items.Add(new Tuple5_ObjObjIntIntInt(u, rp_e, row.id, row.rtB, row.rtC));
							}
						}
						catch (System.Exception)
						{
							throw;
						}
					}
				}

				// Sorted by the user's D value.
				return items.OrderBy(s => s.Item1.D).ToList();
			}

			// null here means no relation rows came back, which differs from the empty list
			// returned for an unhandled parent type.
			return null;
		}

		protected override GenericListItem_VM GetNewListItem(Tuple5_ObjObjIntIntInt t, Telbevex.WpfInterop.CachedImages ci)
		{
			RelParentUserExtended parent_relationship_details = (RelParentUserExtended)t.Item2;
			// Rebuilds the relation from the tuple: Item3 is the id, Item4 the status and Item5
			// the role, in the order GetItems packed them.
			Rel_Parent_User rel = (Rel_Parent_User)Rel.RelFromType(source_rtA);
			rel.id = t.Item3;
			rel.rtB = (Rel_Parent_User.enStatus)t.Item4;
			rel.rtC = (Rel_Parent_User.enRole)t.Item5;

			UserListItem_VM i = new UserListItem_VM((User)t.Item1, rel, parent_relationship_details);
			if (i.User != null)
			{
				i.desc1 = i.User.D;
				i.desc2 = i.User.GetEmail();

				// Without an email, desc2 joins two system attributes with a backslash, index 1
				// first. For example, X at index 1 and Y at index 0 give X\Y.
				if (i.desc2 == null || i.desc2.Length == 0)
				{
					i.desc2 = i.User.SystemAtts[1].DataRec.vString() + @"\" + i.User.SystemAtts[0].DataRec.vString();
				}
			}
			else
			{
				i.desc1 = $"User Not Loaded: {rel?.id}";
			}
			return i;
		} 

		private async Task OpenNewMenu()
		{
			UserListContextFunctions.Menu _menu = new UserListContextFunctions.Menu(parentControl);

			Obj to_be_selected = null;
			if (_selected != null)
			{
				// Both the single selection and the list are unwrapped to their User objects
				// before the menu receives them.
				to_be_selected = (_selected as UserListItem_VM).User;
			}
			List<Obj> to_be_selecteds = null;
			if (_selecteds != null)
			{
				to_be_selecteds = new List<Obj>();
				foreach (UserListItem_VM o in _selecteds)
				{
					to_be_selecteds.Add(o.User);
				}
			}

			if (await _menu.PrepForPopupAsync(to_be_selected, to_be_selecteds))
			{
				_menu.IsOpen = true;
			}
		}

		#region Public Methods

		public override void MenuButtonClicked()
		{
			_ = OpenNewMenu();
		}

		public override void RightMouseButtonDown()
		{
			_ = OpenNewMenu();
		}

		#endregion Public Methods
	}
}
