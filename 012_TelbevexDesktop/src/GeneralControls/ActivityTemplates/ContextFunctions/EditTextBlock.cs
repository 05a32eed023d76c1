/*
 * Context-menu action that opens a modal editor for one text block and applies the edited DataAtt
 * to the selected list item. It follows EditHyperlinkBlock step for step, except that IsValidAsync
 * requires C to be DataTypes.TextBlock.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.L4.Toolbox.AE;
using Telbevex.UI.Core;


namespace Telbevex.Desktop.GeneralControls.ActivityTemplates.ContextFunctions
    {
    public class EditTextBlock : Telbevex.Desktop.ContextFunctions.BaseFunction
        {
        Menu menu { get { return (Menu)this.cm; } }


        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public EditTextBlock(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
            {
            caption = "Edit Text Block";
            this.Icon = Telbevex.Base.Objects.AppIcon.Edit;
            }

        //----------------------------------------------------------------
        // IValidation
        //----------------------------------------------------------------
        public override async Task<bool> IsValidAsync()
            {
            // Null, empty or multi-item selections are rejected before the type check, so
            // ListItems[0] below is present.
            if (menu.ListItems == null || menu.ListItems.Count != 1) return false;

            // The method has no await, so the task it returns is already finished.
            if (menu.ListItems[0].da.C == DataAtt.DataTypes.TextBlock)
                {
                return true;
                }

            return false;
            }

        //----------------------------------------------------------------
        // GoAsync
        //----------------------------------------------------------------
        public override async Task GoAsync()
            {
            // GoAsync expects IsValidAsync to have passed; it does not check the selection again.
            var item = menu.ListItems[0];

            var dlg = new EditTextBlockWindow();
            dlg.Init(item.da);
            var out_flag = CustomChromeLibrary.ModalDialog.Show(dlg);
            // Cancelling or closing the dialog leaves the item as it was.
            if (out_flag != true) return;

            // GetResult is awaited before Update, so the item receives the finished DataAtt.
            var da2 = await dlg.GetResult();
            item.Update(da2);
            }
        }
    }
