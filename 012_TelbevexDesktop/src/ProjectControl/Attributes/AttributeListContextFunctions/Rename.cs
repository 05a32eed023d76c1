/*
 * Context-menu item for the attribute list. It applies only when the menu's selected object is a
 * data attribute. It opens the RenameObject dialog for that object, and on confirmation refreshes
 * the list with Refresh(false).
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.ProjectControl.Attributes.AttributeListContextFunctions
{
    public class Rename : BaseFunction
    {
        private Menu menu 
        { 
            get
            {
                return (Menu)this.cm;
            }
        }

        public Rename(BaseMenu cm) : base(cm)
        {
            this.caption = "Rename";
            this.icon_string = "ic_rename_blue.png";
        }

        public async override Task<bool> IsValidAsync()
        {
            // No selection means nothing to rename.
            if (menu.selected == null)
                return false;

            Telbevex.Base.Objects.ObjTypes atype = menu.selected.A;
            if (atype == ObjTypes.DataAtt)
                return true;

            return false;
        }

        public async override Task GoAsync()
        {
            RenameObject w = new RenameObject();
            w.Init(menu.selected);

            // A cancelled or closed dialog returns false or null, and either skips the refresh.
            if (w.ShowDialog() == true)
            {
                // Refresh
                menu.attList.Refresh(false);
            }
        }

    }
}
