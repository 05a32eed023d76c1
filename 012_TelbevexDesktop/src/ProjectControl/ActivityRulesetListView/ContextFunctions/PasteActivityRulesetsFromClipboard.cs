/*
 * Adds a context-menu entry, offered for any selection, that imports activity rulesets from JSON
 * on the clipboard via ImportRulesetsFromClipboard and then refreshes the list.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.L4.Toolbox.AE;
using static Telbevex.WpfInterop.Extensions;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class PasteActivityRulesetsFromClipboard: Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        Menu menu => (Menu)cm;

        public PasteActivityRulesetsFromClipboard( Telbevex.Desktop.ContextFunctions.BaseMenu cm ): base( cm )
        {
            caption = "Paste From Clipboard (Json)";
            Icon = Base.Objects.AppIcon.FieldAttach;
        }

        public override async Task<bool> IsValidAsync ()
        {
            return true;
        }

        public override async Task GoAsync()
        {
            // With no selection the entry quietly does nothing, even though IsValidAsync offered
            // it.
            if ( menu.vm._selected == null ) return;
            var result = ImportRulesetsFromClipboard.Go( menu.vm );
            await result;
            menu.vm.RefreshClicked();
        }
    }
}
