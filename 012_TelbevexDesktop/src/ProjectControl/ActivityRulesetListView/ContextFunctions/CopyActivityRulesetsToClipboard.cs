/*
 * Adds a context-menu entry that copies the selected project's or team's activity rulesets to the
 * clipboard as JSON by calling ExportRulesetsToFile with the Clipboard format.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.L4.Toolbox.AE;
using static Telbevex.WpfInterop.Extensions;
using Material.Icons;
using Material.Icons.WPF;
using Newtonsoft.Json;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class CopyActivityRulesetsToClipboard: Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        Menu menu => (Menu)cm;

        public CopyActivityRulesetsToClipboard( Telbevex.Desktop.ContextFunctions.BaseMenu cm ): base( cm )
        {
            caption = "Copy To Clipboard (Json)";
            Icon = Base.Objects.AppIcon.Copy;
        }

        /// <summary>
        /// Offered only when the view model's selection is a Project or Team object; any other
        /// type, or no selection, hides it.
        /// </summary>
        public override async Task<bool> IsValidAsync ()
        {
            if ( menu.vm._selected == null ) return false;

            if ( menu.vm._selected.A != Base.Objects.ObjTypes.Project && menu.vm._selected.A != Base.Objects.ObjTypes.Team ) return false;

            return true;
        }

        public override async Task GoAsync()
        {
            if ( menu.vm._selected == null ) return;
            int proj_id = menu.vm._selected.id;
            // A selection with id 0 falls back to the current project's id from GeneralContext, so
            // rulesets are still read from a real project.
            if ( proj_id == 0 ) proj_id = GeneralContext.projAE.id;
            await ExportRulesetsToFile.Go( ExportRulesetsToFile.OutputFormats.Clipboard, menu.vm, proj_id );
        }
    }
}
