/*
 * Context-menu action that edits a single hyperlink block in a modal dialog and writes the result
 * back to the list item. IsValidAsync admits it only when exactly one item is selected and that
 * item's DataAtt has C equal to DataTypes.HyperlinkBlock. GoAsync relies on that check and reads
 * ListItems[0] directly.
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
    public class EditHyperlinkBlock : Telbevex.Desktop.ContextFunctions.BaseFunction
        {
        Menu menu { get { return (Menu)this.cm; } }


        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public EditHyperlinkBlock(Telbevex.Desktop.ContextFunctions.BaseMenu cm) : base(cm)
            {
            caption = "Edit Hyperlink Block";
            this.Icon = Telbevex.Base.Objects.AppIcon.Edit;
            }

        //----------------------------------------------------------------
        // IValidation
        //----------------------------------------------------------------
        public override Task<bool> IsValidAsync()
            {
            if (menu.ListItems != null && menu.ListItems.Count == 1)
                {
                // Two selected items, or one item of another type, give false.
                if (menu.ListItems[0].da.C == DataAtt.DataTypes.HyperlinkBlock)
                    {
                    return Task.FromResult(true);
                    }
                }

            return Task.FromResult(false);
            }

        //----------------------------------------------------------------
        // GoAsync
        //----------------------------------------------------------------
        public override async Task GoAsync()
            {
            // No selection check is repeated here; GoAsync expects IsValidAsync to have passed
            // first.
            var item = menu.ListItems[0];

            var dlg = new EditHyperlinkBlockWindow();
            dlg.Init(item.da);
            var out_flag = CustomChromeLibrary.ModalDialog.Show(dlg);
            // Anything other than true, including null if the result is nullable, leaves the item
            // unchanged.
            if (out_flag != true) return;

            var da2 = await dlg.GetResult();
            // The edited DataAtt replaces the item's data only after the dialog was confirmed and
            // GetResult completed.
            item.Update(da2);
            }
        }
    }
