/*
 * Starts the raise-new-activity workflow for the selected world objects. The function is offered
 * only when world objects are selected and the current scope allows raising. It is also hidden
 * once the ad-hoc raise templates are loaded and none exist.
 */
using Telbevex.Base.Objects;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ContextFunctions
{
    public class RaiseNewActivity : BaseFunction
    {
        private BaseMenu menu => (BaseMenu)cm;

        public RaiseNewActivity(BaseMenu cm) : base(cm) { caption = "Raise New Activity"; Icon = AppIcon.Raise; }

        /// <summary>
        /// Not async; each outcome is wrapped with Task.FromResult.
        /// </summary>
        public override Task<bool> IsValidAsync()
        {
            if (menu.Selected_XObjs == null || menu.Selected_XObjs.Count <= 0)
                return Task.FromResult(false);
            var scope = App.CurrentScopeContainer;
            // A null scope makes this comparison false, so the function is hidden.
            if (scope?.CanRaiseActivity != true)
                return Task.FromResult(false);
            // While templates are still unloaded the function stays available; it is hidden only
            // once loading shows there are none.
            if (scope.AdhocRaiseTemplatesLoaded && !scope.HasAdhocRaiseTemplates)
                return Task.FromResult(false);
            return Task.FromResult(true);
        }

        public override async Task GoAsync()
        {
            if (menu.Selected_XObjs == null || menu.Selected_XObjs.Count == 0)
                return;

            // All selected XObjs are passed to the workflow together.
            await AppWorkflows.RaiseNewActivity.Go(menu.Selected_XObjs);
        }
    }
}
