/*
 * Context-menu item for the attribute list that opens the categorise window for the selected
 * objects. It applies only when every selected object reports the data-attribute type through
 * AllOfA. GoAsync keeps the selected items that really are DataAtt instances, hands them to a
 * Categorise_VM bound to a modal window owned by the main window, and refreshes the list with
 * Refresh(true) when the dialog is confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ProjectControl.Attributes.AttributeListContextFunctions
{
    public class Tag : BaseFunction
    {
        private Menu menu 
        { 
            get
            {
                return (Menu)this.cm;
            }
        }

        public Tag(BaseMenu cm) : base(cm)
        {
            this.caption = "Categorise...";
            this.icon_string = "ic_attribute_blue.png";
        }

        public async override Task<bool> IsValidAsync()
        {
            List<Base.Objects.Obj> srcObjs = menu.Selected_Objs;
            // An empty or null selection disables the item.
            if (srcObjs == null || srcObjs.Count == 0)
                return false;

            // AllOfA's result must equal the DataAtt type code, so mixed or other selections
            // disable the item.
            if (srcObjs.AllOfA() != (int)Base.Objects.ObjTypes.DataAtt)
                return false;

            return true;
        }

        public async override Task GoAsync()
        {
            List<Base.Objects.Obj> objList = menu.Selected_Objs;

            // Categorise?
            if (objList != null && objList.Count > 0)
            {
                List<Base.Objects.DataAtt> attributes = new List<Base.Objects.DataAtt>();
                // Filters by runtime type, so objects that are not DataAtt instances are dropped
                // even after validation.
                foreach (Telbevex.Base.Objects.Obj obj in objList)
                    if (obj is Telbevex.Base.Objects.DataAtt)
                        attributes.Add((Telbevex.Base.Objects.DataAtt)obj);

                if (attributes.Count > 0)
                {
                    Desktop.GeneralControls.ListViewCategorise.CategoriseWindow window = new Desktop.GeneralControls.ListViewCategorise.CategoriseWindow();
                    Desktop.GeneralControls.ListViewCategorise.Categorise_VM vm = new Desktop.GeneralControls.ListViewCategorise.Categorise_VM();
                    // The view model takes a list of the base Obj type, so the attributes are
                    // copied into a new list of that type.
                    vm.Init_ForAttributes(attributes.ToList<Base.Objects.Obj>()); 
                    window.DataContext = vm;
                    window.Owner = App.Current.MainWindow;
                    window.ShowInTaskbar = false;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    Nullable<bool> _notNulReturn = window.ShowDialog();
                    // GetValueOrDefault makes a null result, from a dialog closed without a
                    // result, count as cancel.
                    if (_notNulReturn.GetValueOrDefault())
                    {
                        // Refresh
                        menu.attList.Refresh(true);
                    }
                }
            }
        }

    }
}
