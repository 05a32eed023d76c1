/*
 * Runs a ruleset through RunRulesetTool while the main window's status reads "Running...", with
 * the main window's view model passed as the busy indicator. Go keeps only the call info, and
 * GoWithSummary also returns the response summary.
 */
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.RaiseActivityWizard;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base.Objects;
using static Telbevex.Base.Extensions;
using Telbevex.Base;
using Telbevex.L4.Toolbox.AE.Tools.Activities;
using Telbevex.L4.Toolbox.Core;
using Telbevex.Base.CompositeObjects;
using Telbevex.Desktop.MainInterface;

namespace Telbevex.Desktop.AppWorkflows
{
    public static class RunRuleset
    {
        public static async Task<TrafficRouterCallInfo> Go(int ruleset_id, string ruleset_d)
        {
            var (callinfo, _) = await GoWithSummary(ruleset_id, ruleset_d);
            return callinfo;
        }

        /// <summary>
        /// Run a ruleset and return the call info together with the response summary,
        /// when the server returned one (null otherwise).
        /// </summary>
        public static async Task<(TrafficRouterCallInfo? Callinfo, string? Summary)> GoWithSummary(int ruleset_id, string ruleset_d)
        {
            //mark status bar..
            var w = (MainDesktopWindow)Application.Current.MainWindow;
            // The casts expect the main window to be a MainDesktopWindow with a MainWindow_VM data
            // context; otherwise an InvalidCastException reaches the caller, since nothing catches
            // it here.
            MainWindow_VM vm = (MainWindow_VM)w.DataContext;
            vm.ProgressHeader = "Running...";

            var r = await GeneralContext.Tools.Execute<RunRulesetInput, RunRulesetResult>(new RunRulesetTool(), new RunRulesetInput(ruleset_id, ruleset_d), busy: vm);
            // When the result has no Value, the summary comes back null.
            return (r.Callinfo, r.Value?.Summary);
        }
    }
}
