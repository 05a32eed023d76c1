/*
 * A context menu for one object in a user list, offering Edit and Refresh. PrepForPopupAsync must
 * be called with the clicked object first, because Edit decides its validity from menu.selected.
 * Both functions reach the list through pp, which casts vm to UserList_VM. If vm is some other
 * Base_VM type, reading pp throws an InvalidCastException. After a successful edit, the list is
 * refreshed in place.
 */
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.BaseContextFunctions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telbevex.Desktop.GeneralControls.Users.ContextFunctions
{
    public class Menu : BaseMenu
    {
        public Base.Objects.Obj                                     parentObj;
        public Base.Objects.Obj                                     selected { get; private set; }
        /// <summary>
        /// A null vm gives null here, which both functions check for before refreshing.
        /// </summary>
        public GeneralControls.UserList.UserList_VM                 pp => (GeneralControls.UserList.UserList_VM)vm;
        public WpfInterop.Base_VM                                   vm;

        public Menu(Base.Objects.Obj parentObj, Base_VM vm)
        {
            this.parentObj = parentObj;
            this.vm = vm;

            Items.Add(new BaseMenuItem(new Edit(this), ci));
            Items.Add(new BaseMenuItem(new Refresh(this), ci));
        }

        public async Task<bool> PrepForPopupAsync(Base.Objects.Obj selected)
        {
            // Selected is stored before the base preparation runs, so item validity checks can
            // already see it.
            this.selected = selected;
            List<Base.Objects.Obj> tmp = new();
            tmp.Add(selected);
            return await base.PrepForPopupAsync(tmp);
        }
    }

    public class Edit : BaseFunction
    {
        private Menu menu => (Menu)cm;

        public Edit(BaseMenu cm) : base(cm)
        {
            caption = "Edit";
            Icon    = AppIcon.Edit;
        }

        public override async Task<bool> IsValidAsync()
        {
            // Edit is valid only for a non-null selection of type User. That guarantees the cast
            // to User in GoAsync succeeds.
            if (menu.selected != null)
            {
                if (menu.selected.A == Base.Objects.ObjTypes.User)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public override async Task GoAsync()
        {
            var w    = new GeneralControls.Users.EditUserStateAndRoleWindow();
            await w.InitAsync((Base.Objects.User)menu.selected,menu.parentObj);
            var ret = CustomChromeLibrary.ModalDialog.Show(w, null);

            // The list is reloaded only when the edit dialog returned true, and it is reloaded
            // with Refresh(false).
            if (ret == true && menu.pp != null)
            {
                await menu.pp.Refresh(false);
            }
        }
    }

    public class Refresh : BaseFunction
    {
        private Menu menu => (Menu)cm;

        public Refresh(BaseMenu cm) : base(cm)
        {
            caption = "Refresh";
            Icon    = AppIcon.Refresh;
        }

        public override async Task<bool> IsValidAsync()
        {
            return true;
        }

        public override async Task GoAsync()
        {
            if (menu.pp != null)
            {
                // Unlike Edit, this passes true and does not await the refresh.
                menu.pp.Refresh(true);
            }
        }
    }

}
