/*
 * Adds a context-menu Delete that removes the selected activity rulesets and folders after the
 * user confirms a cascade-delete preview, then refreshes the pivot table and the list view.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.GeneralControls.Deletions;
using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.AE.Tools.Pivot;
using Telbevex.L4.Toolbox.Core;
using static Telbevex.WpfInterop.Extensions;
using System.Linq;
using System.Threading.Tasks;
using static Telbevex.Desktop.GeneralControls.Deletions.CascadeDeletePreview;
using ObjType = Telbevex.Base.Objects.ObjTypes;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class Delete: BaseFunction
    {
        Menu menu => (Menu)cm;

        public Delete ( BaseMenu cm ): base( cm )
        {
            caption = "Delete";
            Icon = Base.Objects.AppIcon.Delete;
        }

        /// <summary>
        /// Valid only when every selected item has a positive id and is an ActivityRuleset or
        /// Folder; one project, team or unsaved item disables the entry for the whole selection. An
        /// empty list passes the loop, but GoAsync then does nothing.
        /// </summary>
        public override async Task<bool> IsValidAsync ()
        {
            if ( menu.selecteds is null ) return false;
            foreach ( Obj selected in menu.selecteds )
            {
                if ( selected.id <= 0 ) return false;
                switch ( selected.A )
                {
                    case ObjType.ActivityRuleset:
                    case ObjType.Folder:
                        continue;
                    default:
                        return false;
                }
            }
            return true;
        }

        public override async Task GoAsync()
        {
            if ( menu.selecteds is null || menu.selecteds.Count == 0 ) return;
            // Each selection becomes a preview target holding its id, the current role as an int,
            // its type name and its D value. A false result returns before any refresh happens.
            if ( !await CascadeDeletePreview.ConfirmAndDeleteAsync(
                menu.selecteds.Select( o => new CascadeDeletePreview.Target( o.id, (int)App.CurrentRole, o.A.ToString(), o.D ) ).ToList() ) ) return;
            // The tool's bool result is discarded, so the list refresh below runs whatever it
            // returns.
            _ = await GeneralContext.Tools.Execute<RefreshPivotTableInput, bool>( new RefreshPivotTableTool(), new RefreshPivotTableInput(), null, false, true, false );
            menu.vm.RefreshClicked();
        }
    }
}
