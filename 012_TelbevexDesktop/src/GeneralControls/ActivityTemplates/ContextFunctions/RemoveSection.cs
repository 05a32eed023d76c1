/*
 * Context-menu functions that act on the template section held by the owning menu (menu.ts):
 * remove it, exclude it from or include it in PDF output, or move it up or down. Each class casts
 * its base menu to Menu, sets its caption and icon in the constructor, and uses IsValidAsync to
 * decide from the section's flags or view model whether it applies. GoAsync then does the work.
 * Removal raises an event on the section. The PDF pair toggles ExcludeFromPdf on the section's
 * view model. The move functions find the enclosing TemplateDesigner in the visual tree and let it
 * reorder the sections.
 */
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.ProjectControl.ActivityRulesetDesign;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.GeneralControls.ActivityTemplates.ContextFunctions
{
    public class RemoveSection : BaseFunction
    {
        /// <summary>
        /// Casts the base class's cm on every access, so building this function with a BaseMenu
        /// that is not a Menu throws InvalidCastException when it is first used.
        /// </summary>
        private Menu menu
        {
            get
            {
                return (Menu)this.cm;
            }
        }

        public RemoveSection(BaseMenu cm) : base(cm)
        {
            this.caption = "Remove Section";
            this.icon_string = "ic_rubbish_blue.png";
        }

        /// <summary>
        /// Declared async without any await, so it completes synchronously; it returns false for
        /// the only section, so the last remaining section cannot be removed from this menu.
        /// </summary>
        public async override Task<bool> IsValidAsync()
        {
            return !menu.ts._isOnlySection;
        }

        public async override Task GoAsync()
        {
            // The section does not remove itself; whoever handles this event does the removal.
            menu.ts.RaiseRemoveThisSectionEvent();
        }
    }

    public class ExcludeFromPdf : BaseFunction
    {
        private Menu menu
        {
            get
            {
                return (Menu)this.cm;
            }
        }

        public ExcludeFromPdf(BaseMenu cm) : base(cm)
        {
            this.caption = "Exclude Section from PDF";
            this.icon_string = "ic_pdf_blue.png";
        }

        public async override Task<bool> IsValidAsync()
        {
            var vm = menu.ts._vm;
            // ExcludeFromPdf and IncludeInPdf test opposite values of the same flag, so the menu
            // offers whichever toggle fits the current state; GoAsync below uses _vm without a
            // null check and relies on this test having passed first.
            return vm != null && vm.ExcludeFromPdf == false;
        }

        public async override Task GoAsync()
        {
            menu.ts._vm.ExcludeFromPdf = true;
        }
    }

    public class IncludeInPdf : BaseFunction
    {
        private Menu menu
        {
            get
            {
                return (Menu)this.cm;
            }
        }

        public IncludeInPdf(BaseMenu cm) : base(cm)
        {
            this.caption = "Include Section in PDF";
            this.icon_string = "ic_pdf_blue.png";
        }

        public async override Task<bool> IsValidAsync()
        {
            var vm = menu.ts._vm;
            return vm != null && vm.ExcludeFromPdf == true;
        }

        public async override Task GoAsync()
        {
            menu.ts._vm.ExcludeFromPdf = false;
        }
    }

    public class MoveUp : BaseFunction
    {
        private Menu menu
        {
            get
            {
                return (Menu)this.cm;
            }
        }

        public MoveUp(BaseMenu cm) : base(cm)
        {
            this.caption = "Move Section Up";
            this.icon_string = "ic_arrowup_blue.png";
        }

        public async override Task<bool> IsValidAsync()
        {
            TemplateSection ts = menu.ts;
            // A lone section or the top section has nothing above it to swap with.
            if (ts._isOnlySection || ts._isFirstSection)
                return false;

            return true;
        }

        public async override Task GoAsync()
        {
            // Walks up the visual tree from the section to its TemplateDesigner; the cast assumes
            // the section is hosted inside one.
            TemplateDesigner parentTemplateDesigner = (TemplateDesigner)Telbevex.WpfInterop.VisualTreeHelpers.GetDependencyObjectFromVisualTree(menu.ts, typeof(TemplateDesigner));
            parentTemplateDesigner.MoveSectionUp(menu.ts);
        }
    }

    public class MoveDown : BaseFunction
    {
        private Menu menu
        {
            get
            {
                return (Menu)this.cm;
            }
        }

        public MoveDown(BaseMenu cm) : base(cm)
        {
            this.caption = "Move Section Down";
            this.icon_string = "ic_arrowdown_blue.png";
        }

        public async override Task<bool> IsValidAsync()
        {
            TemplateSection ts = menu.ts;
            // A lone section or the bottom section has nothing below it to swap with.
            if (ts._isOnlySection || ts._isLastSection)
                return false;

            return true;
        }

        public async override Task GoAsync()
        {
            TemplateDesigner parentTemplateDesigner = (TemplateDesigner)Telbevex.WpfInterop.VisualTreeHelpers.GetDependencyObjectFromVisualTree(menu.ts, typeof(TemplateDesigner));
            parentTemplateDesigner.MoveSectionDown(menu.ts);
        }
    }
}
