/*
 * Adds a context-menu Resequence for a Team, Project or Folder selection. It runs the shared
 * resequence workflow over RulesetViewFolders relations. Only when that reports success does it
 * resync the rulesets pivot table and refresh the list.
 */
using System;
using System.Threading.Tasks;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.L4.Toolbox.Core;
using static Telbevex.WpfInterop.Extensions;
using Telbevex.WpfInterop.Tree;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class Resequence: BaseFunction
    {
        Menu menu => (Menu)cm;

        public Resequence ( BaseMenu cm ): base( cm )
        {
            caption = "Resequence";
            Icon = Base.Objects.AppIcon.Resequence;
        }

        public override async Task<bool> IsValidAsync ()
        {
            if ( menu.selected is null ) return false;
            switch ( menu.selected.A )
            {
                case Base.Objects.ObjTypes.Team:
                case Base.Objects.ObjTypes.Project:
                case Base.Objects.ObjTypes.Folder:
                    return true;
                default:
                    return false;
            }
        }

        public override async Task GoAsync ()
        {
            // The menu's Dispatcher goes to the workflow; a false result skips both the pivot
            // resync and the list refresh.
            var success = await AppWorkflows.Resequence.Go( menu.vm, cm.Dispatcher, Base.Rel.RelTypes.RulesetViewFolders );
            if ( !success ) return;

            await Tools.AE.ResyncRulesetsPivotTableAsync();
            menu.vm.RefreshClicked();
        }
    }
}
