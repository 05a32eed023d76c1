/*
 * Adds a context-menu entry that exports the selected project's or team's activity rulesets
 * through ExportRulesetsToFile in Json format. It follows the clipboard copy entry step for step,
 * with only the caption, icon and output format changed.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.AE.Tools.Pivot;
using Telbevex.WpfInterop;
using static Telbevex.WpfInterop.Extensions;
using Material.Icons;
using Material.Icons.WPF;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shapes;
using Path = System.IO.Path;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView.ContextFunctions
{
    public class ExportActivityRulesetsToJson: Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        Menu menu => (Menu)cm;

        public ExportActivityRulesetsToJson( Telbevex.Desktop.ContextFunctions.BaseMenu cm ): base( cm )
        {
            caption = "Export To Json";
            Icon = Base.Objects.AppIcon.Save;
        }

        /// <summary>
        /// Shown only when the selection is a Project or Team object; a folder or ruleset selection
        /// hides it.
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
            // Id 0 falls back to GeneralContext.projAE.id, so such a selection exports the current
            // project's rulesets.
            if ( proj_id == 0 ) proj_id = GeneralContext.projAE.id;
            await ExportRulesetsToFile.Go( ExportRulesetsToFile.OutputFormats.Json, menu.vm, proj_id );
        }
    }
}
