/*
 * Menu function that opens a spreadsheet of work history for the XObjs selected in its menu. It is
 * valid only when at least one XObj is selected. GoAsync checks this again before sending the ids
 * to OpenSpreadsheet.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using System.Windows;
using Telbevex.Base.External;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using System.Threading.Tasks;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.GeneralControls.BrowseByHierarchy;

namespace Telbevex.Desktop.GeneralControls.BrowseByHierarchy.ContextFunctions
{
    public class ShowActivitiesInSpreadsheet : Telbevex.Desktop.ContextFunctions.BaseFunction
    {
        private BaseMenu menu {get{return (BaseMenu)base.cm;}}

        public ShowActivitiesInSpreadsheet(BaseMenu cm):base(cm)
        {
            caption = "Show activities in a spreadsheet";
            this.Icon=Telbevex.Base.Objects.AppIcon.ReportSpreadsheet;

        }

        public override Task<bool> IsValidAsync()
        {
            return Task.FromResult(menu.Selected_XObjs!=null&&menu.Selected_XObjs.Count>0);
        }

        public async override Task GoAsync()
        {
            if (menu.Selected_XObjs == null || menu.Selected_XObjs.Count == 0) return;

            // Duplicate ids are dropped, so a selection with ids 5, 5 and 7 passes only 5 and 7.
            var act_ids = menu.Selected_XObjs.Select(x => x.id).Distinct().ToList();

            await OpenSpreadsheet.Go_FromWorkHistory(act_ids, null);
        }
    }
}
