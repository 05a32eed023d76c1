/*
 * Adds a context-menu entry, offered for any selection, that imports activity rulesets from a file
 * via ImportRulesetsFromFile and then refreshes the list.
 */
using Telbevex.Base.Objects;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.L4.Toolbox.AE;
using Telbevex.WpfInterop;
using static Telbevex.WpfInterop.Extensions;
using Material.Icons;
using Material.Icons.WPF;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class ImportActivityRulesetsFromJson: Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        Menu menu => (Menu)cm;

        public ImportActivityRulesetsFromJson( Telbevex.Desktop.ContextFunctions.BaseMenu cm ): base( cm )
        {
            caption = "Import From Json";
            Icon = Base.Objects.AppIcon.FieldAttach;
        }

        public override async Task<bool> IsValidAsync ()
        {
            return true;
        }

        public override async Task GoAsync()
        {
            // IsValidAsync always returns true, yet running with no selection does nothing, not
            // even a refresh.
            if ( menu.vm._selected == null ) return;
            var result = ImportRulesetsFromFile.Go( menu.vm );
            await result;
            // The refresh waits for the import task to finish, so the list shows the import's
            // result.
            menu.vm.RefreshClicked();
        }
    }
}
