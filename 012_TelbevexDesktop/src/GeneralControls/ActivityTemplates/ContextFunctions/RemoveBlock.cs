/*
 * Context-menu action that removes every selected block from the template's view model and then
 * signals that the design changed. IsValidAsync requires at least one selected list item. GoAsync
 * removes each item by its DataAtt and UniqueRandomId, calls UpdateIfEmpty once, and raises the
 * design-changed notification last.
 */
using System.Threading.Tasks;
using System.Windows;

using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.ProjectControl.ActivityRulesetDesign;
using Telbevex.L4.Toolbox.AE;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;


namespace Telbevex.Desktop.GeneralControls.ActivityTemplates.ContextFunctions
    {
    public class RemoveBlock : Telbevex.Desktop.ContextFunctions.BaseFunction
        {
        Menu menu { get { return (Menu)this.cm; } }


        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public RemoveBlock(Telbevex.Desktop.ContextFunctions.BaseMenu cm)
            : base(cm)
            {
            caption = "Remove";
            this.Icon = Telbevex.Base.Objects.AppIcon.Delete;
            }

        //----------------------------------------------------------------
        // IValidation
        //----------------------------------------------------------------
        public override async Task<bool> IsValidAsync()
            {
            await Task.CompletedTask;
            if (menu.ListItems != null && menu.ListItems.Count > 0) return true;
            return false;
            }

        //----------------------------------------------------------------
        // GoAsync
        //----------------------------------------------------------------
        public override async Task GoAsync()
            {
            // Looks up a TemplateDesigner through the visual tree starting at menu.ts; the same
            // result is passed to every RemoveAttribute call.
            var td = ((TemplateDesigner)VisualTreeHelpers.GetDependencyObjectFromVisualTree(menu.ts, typeof(TemplateDesigner)));
            var ts = menu.ts._vm;

            foreach (var x in menu.ListItems)
                {
                // Items are removed one at a time in selection order, each identified by its
                // DataAtt together with its UniqueRandomId.
                ts.RemoveAttribute(td, x.da, x.UniqueRandomId);
                }

            ts.UpdateIfEmpty();

            // Raised once after all removals and the empty-state update, not per item.
            menu.ts.RaiseDesignChanged();
            }
        }
    }
