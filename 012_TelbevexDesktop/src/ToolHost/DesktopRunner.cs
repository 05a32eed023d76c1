/*
 * Gives the desktop host's versions of the toolbox service interfaces, each reading live state
 * from GeneralContext and App instead of keeping its own copy. Tools reach them through
 * DesktopToolServices, which wraps the current pipelines on each request and hands out shared
 * instances of the scope context, saved-scope populator and AE user cache. The other classes route
 * tool side effects into the desktop: failure messages to debug output, notifications to Display,
 * confirmations to a UI-thread dialog, and pivot invalidation to a refresh tool run.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.L4.Toolbox.AE.Tools.Pivot;
using Telbevex.L4.Toolbox.AE.Tools.Scopes;
using Telbevex.L4.Toolbox.Core;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Telbevex.Desktop.ToolHost
{
    internal sealed class DebugToolDiagnostics : IToolDiagnostics
    {
        public void LogStart(string toolId, string correlationId)
        {
        }

        /// <summary>
        /// Only calls that recorded an exception and carry messages are written, joined with "; ".
        /// For example, msgs ["a", "b"] from tool x gives "Tool x reported: a; b". Successful calls
        /// and timings are dropped.
        /// </summary>
        public void LogResult(string toolId, string correlationId, TimeSpan elapsed, TrafficRouterCallInfo callinfo)
        {
            if (callinfo == null) return;
            if (callinfo.exceptionEncountered && callinfo.msgs != null)
            {
                var messages = string.Join("; ", callinfo.msgs);
                Debug.WriteLine("Tool " + toolId + " reported: " + messages);
            }
        }

        public void LogException(string toolId, string correlationId, TimeSpan elapsed, Exception ex)
        {
        }
    }

    internal sealed class DesktopToolServices : IToolServices
    {
        /// <summary>
        /// These are static, so every DesktopToolServices instance hands out the same three
        /// objects.
        /// </summary>
        static readonly DesktopScopeContext _scope = new DesktopScopeContext();
        static readonly DesktopSavedScopePopulator _populator = new DesktopSavedScopePopulator();
        static readonly DesktopAeUserCache _userCache = new DesktopAeUserCache();

        /// <summary>
        /// A lookup that succeeds but yields null also counts as missing, so Get never returns
        /// null.
        /// </summary>
        public T Get<T>() where T : class
        {
            if (TryGet<T>(out var v) && v != null) return v;
            throw new InvalidOperationException(
                "Tool service '" + typeof(T).Name + "' not available. Ensure a project has been selected and the " +
                "required pipeline is initialised before the tool runs.");
        }

        /// <summary>
        /// Matching is by exact type, so asking for a base type of a wrapper returns false. Each
        /// pipeline request wraps whatever GeneralContext holds at that moment. It gives false, or
        /// an exception from Get, while that pipeline is null.
        /// </summary>
        public bool TryGet<T>(out T value) where T : class
        {
            if (typeof(T) == typeof(AeApiPipeline))
            {
                var pipe = GeneralContext.pipeAENew;
                value = pipe == null ? null : new AeApiPipeline(pipe) as T;
                return value != null;
            }

            if (typeof(T) == typeof(PipelineActivityExchange))
            {
                value = GeneralContext.pipeTelbevexNew as T;
                return value != null;
            }

            if (typeof(T) == typeof(DadApiPipeline))
            {
                var pipeW = GeneralContext.pipeWorld;
                value = pipeW == null ? null : new DadApiPipeline(pipeW) as T;
                return value != null;
            }

            // These three always succeed, even with no scope container loaded. Their
            // container-based members then return null, or do nothing.
            if (typeof(T) == typeof(IScopeContext)) { value = _scope as T; return true; }
            if (typeof(T) == typeof(ISavedScopePopulator)) { value = _populator as T; return true; }
            if (typeof(T) == typeof(IAEUserCache)) { value = _userCache as T; return true; }

            value = null;
            return false;
        }
    }

    internal sealed class DesktopScopeContext : IScopeContext
    {
        public Project Project => GeneralContext.proj;
        public Team TeamAE => App.CurrentScopeContainer?.teamAE;
        public Team TeamTelbevex => App.CurrentScopeContainer?.teamTelbevex;
        public User CurrentUser => GeneralContext.userTelbevex;
        public TelbevexConstants.TelbevexRoles CurrentRole => App.CurrentRole;

        public PivotTree ScopedToPivotTree => App.CurrentScopeContainer?.gcw?.ScopedToPivotTree;
        public PivotTreeFilter CurrentPivotTreeFilter => App.CurrentScopeContainer?.CurrentPivotTreeFilter;
        public List<PivotNode_VM> ScopedToPivotTreeNodes => App.CurrentScopeContainer?.gcw?.ScopedToPivotTreeNodes;

        public Base.CompositeObjects.ClientAssetProjectTeamUser Captu => App.CurrentScopeContainer?.captu;
        public Project ProjectAE => App.CurrentScopeContainer?.projAE;
        public string TempDirectory => App.MyDocumentsTemp();
        public GenericParams DadParams => null;
    }

    internal sealed class DesktopAeUserCache : IAEUserCache
    {
        /// <summary>
        /// With no scope container, the cache reads as empty and Add drops the user. In that state,
        /// Exists after Add is still false.
        /// </summary>
        public bool Exists(Func<User, bool> predicate)
        {
            var container = App.CurrentScopeContainer;
            if (container == null) return false;
            foreach (var user in container.CachedAEUsers)
            {
                if (predicate(user)) return true;
            }
            return false;
        }

        public void Add(User user)
        {
            App.CurrentScopeContainer?.CachedAEUsers.Add(user);
        }
    }

    internal sealed class DesktopNotificationSink : INotificationSink
    {
        public void Notify(string caption, string content, NotificationCategory category)
            => Display.Notify(caption, content, Map(category));

        /// <summary>
        /// Only Info and Error have counterparts, so any other category is shown as Info.
        /// </summary>
        static Display2.Category Map(NotificationCategory c) => c switch
        {
            NotificationCategory.Info => Display2.Category.Info,
            NotificationCategory.Error => Display2.Category.Error,
            _ => Display2.Category.Info
        };
    }

    /// <summary>
    /// Asks the user to confirm a destructive tool action, always on the UI thread.
    /// </summary>
    internal sealed class DesktopDestructiveConfirm : IDestructiveActionConfirm
    {
        public Task<bool> AskAsync(string toolId, string prompt)
        {
            // Dialogs must run on the UI thread.
            Dispatcher d = System.Windows.Application.Current?.Dispatcher;
            // With no dispatcher, or when already on the UI thread, the dialog is shown
            // synchronously and the task returns already completed. Otherwise the dialog is queued
            // with BeginInvoke, and the task completes once the user answers. An exception thrown
            // by the dialog is passed into the task. Only Yes confirms; any other result gives
            // false.
            if (d == null || d.CheckAccess())
            {
                return Task.FromResult(Display2.QuestionDialog("Confirm", prompt) == MessageBoxResult.Yes);
            }

            var tcs = new TaskCompletionSource<bool>();
            d.BeginInvoke(new Action(() =>
            {
                try
                {
                    bool ok = Display2.QuestionDialog("Confirm", prompt) == MessageBoxResult.Yes;
                    tcs.TrySetResult(ok);
                }
                catch (Exception ex) { tcs.TrySetException(ex); }
            }));
            return tcs.Task;
        }
    }

    /// <summary>
    /// Refreshes the pivot table after a tool has invalidated it.
    /// </summary>
    internal sealed class DesktopPostInvalidationHandler : IPostInvalidationHandler
    {
        public Task OnPivotTableInvalidatedAsync(string sourceToolId)
        {
            // The returned task is the refresh tool's own run, so awaiting it waits for that
            // refresh to finish.
            return GeneralContext.Tools.Execute(new RefreshPivotTableTool(), new RefreshPivotTableInput(), null, false, true, true);
        }
    }

    /// <summary>
    /// Fills a SavedScope from the application's current pivot state.
    /// </summary>
    internal sealed class DesktopSavedScopePopulator : ISavedScopePopulator
    {
        public void PopulateFromCurrentState(SavedScope target)
            => SavedScopeChanges.Populate_PivotTree_FromCurrentApp(target);
    }
}
