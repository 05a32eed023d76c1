/*
 * Context-menu command that seeds a new hyperlink-block attribute with default text, opens it in a
 * modal edit window, and on confirmation appends the window's result to the owning section's
 * children. The command is always offered, and a cancelled dialog changes nothing.
 */
using System;
using System.Threading.Tasks;
using Telbevex.Base.Objects;


using Telbevex.Desktop.ContextFunctions;
using CustomChromeLibrary;

using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.Desktop.GeneralControls.ActivityTemplates;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates.ContextFunctions
{
    public class AddHyperlinkBlock : BaseFunction
    {
        Menu menu { get => (Menu)cm; }

        public AddHyperlinkBlock(BaseMenu cm)
            : base(cm)
        {
            this.caption = "Add Hyperlink Block";
            this.Icon = AppIcon.Hyperlink;
        }

        public async override Task<bool> IsValidAsync() { return true; }

        public async override Task GoAsync()
        {
            DataAtt da = new DataAtt();
            // Id 0 marks the block as new, so removal later matches it by UniqueRandomId instead
            // of by database id.
            da.id = 0;
            da.C = DataAtt.DataTypes.HyperlinkBlock;
            da.D = "This is a new Hyperlink Block";

            da.E = DataAtt.Category.ActivityTemplate;

            EditHyperlinkBlockWindow ehbw = new EditHyperlinkBlockWindow();
            ehbw.Init(da);
            if (ModalDialog.Show(ehbw) == true)
            {
                var ali = new AttributeListItem_VM(await ehbw.GetResult(), new CachedImages());
                menu.ts._vm.Children.Add(ali);
                menu.ts._vm.UpdateIfEmpty();
            }

        }
    }

}
