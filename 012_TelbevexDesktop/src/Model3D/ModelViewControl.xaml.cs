using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Themes;
using Telbevex.UI.Core.Features;
using Microsoft.Web.WebView2.Core;

namespace Telbevex.Desktop.Model3D
{
    public partial class ModelViewControl : UserControl, IDisposable
    {
        //#################### how long the page may load before it shows an error ############

        /// <summary>
        /// How long a loaded page may go without its final marker before the view gives up.
        /// </summary>
        private static readonly TimeSpan GiveUpAfter = TimeSpan.FromMinutes(3);

        //#################### attributes #####################################################

        private ModelDataFeed _feed;
        private CoreWebView2Environment _env;
        private Task<bool> _starting;
        private string _hostFailure;
        private DispatcherTimer _giveUp;
        private bool _disposed;

        /// <summary>
        /// Cancels requests that are still being answered when the control is disposed.
        /// </summary>
        private readonly CancellationTokenSource _disposing = new CancellationTokenSource();

        /// <summary>
        /// Always bound to something, so the view needs no null check. A view that cannot show a
        /// project yet shows that state.
        /// </summary>
        private ModelView_VM _vm = ModelView_VM.NoProject();

        //#################### constructor ####################################################

        public ModelViewControl()
        {
            InitializeComponent();
            DataContext = _vm;
        }

        //#################### showing ########################################################

        /// <summary>
        /// Shows the current project. The browser environment is created once, when the first
        /// project is shown; a different project reloads the page against a new feed.
        /// </summary>
        public async void Show()
        {
            try
            {
                if (_disposed || FeatureGate.IsDisabled(AppFeature.ModelWindow)) return;

                Project proj = GeneralContext.proj;
                if (proj == null || proj.id <= 0) return;

                // The same project with a feed already in place is left alone, so coming back to
                // the tab does not reload the page.
                if (_feed != null && _vm.MasterProjectId == proj.id)
                {
                    return; // already showing this project
                }

                _vm = new ModelView_VM(proj.id, proj.D);
                // The pipe is passed as a function and not a value, so each request reads
                // whichever pipe is current when it is answered.
                _feed = new ModelDataFeed(proj.id, () => GeneralContext.pipeAENew, ModelDataFeed.LiveThemeCss);
                DataContext = _vm;

                // A countdown left over from the previous project must not pass judgement on the
                // new one.
                StopGiveUpTimer();

                // All callers share one start task, so the environment is created only once even
                // when Show runs again before the first start finishes. A start that failed is
                // never retried; later projects report the same failure.
                if (!await (_starting ?? (_starting = StartWebAsync())))
                {
                    if (_hostFailure != null) _vm.OnHostFailed(_hostFailure);
                    return;
                }

                // The control may have been disposed while the start was being awaited.
                if (_disposed || web.CoreWebView2 == null) return;
                ModelFeedLog.Write("showing project " + proj.id);
                web.CoreWebView2.Navigate("https://model.activityexchange.local/model.html");
            }
            catch (Exception ex)
            {
                //#### never let the main window's switch of tabs crash ###
                ModelFeedLog.Write("show failed: " + ex.GetType().FullName + ": " + ex.Message);
                // This is an async void handler, so any exception that escaped here would end up
                // on the dispatcher. It is shown as a host failure.
                _vm.OnHostFailed("The page viewer could not start: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the WebView2 runtime and wires the feed, once.
        /// </summary>
        /// <returns>
        /// True when the viewer is ready to navigate; false when it could not start, explaining
        /// why in _hostFailure.
        /// </returns>
        private async Task<bool> StartWebAsync()
        {
            //#### a missing viewer is not a missing runtime, so say which thing is broken ###

            if (!File.Exists(Path.Combine(ModelView_VM.WebFolder, "model.html")))
            {
                // This is checked before the runtime is started, so a broken install is not
                // reported as a missing WebView2 Runtime.
                _hostFailure = "The 3D viewer's files are missing from this install (" + ModelView_VM.WebFolder
                             + "). Reinstall ActivityExchange, then open the project again.";
                return false;
            }

            try
            {
                Directory.CreateDirectory(ModelView_VM.UserDataFolder);
                _env = await CoreWebView2Environment.CreateAsync(null, ModelView_VM.UserDataFolder);
                await web.EnsureCoreWebView2Async(_env);
            }
            catch (WebView2RuntimeNotFoundException)
            {
                _hostFailure = "This PC does not have the Microsoft Edge WebView2 Runtime, which shows web pages inside"
                             + " ActivityExchange. Install it from Microsoft (search \"WebView2 Runtime\"), then open the"
                             + " project again.";
                return false;
            }
            catch (Exception ex)
            {
                _hostFailure = "The page viewer could not start: " + ex.Message;
                return false;
            }

            // Disposal may have happened during the awaits, and events must not be wired on a
            // browser that has already been disposed.
            if (_disposed) return false;

            CoreWebView2 core = web.CoreWebView2;

            //#### page and resources from one place, and every request for data decided by the feed ###

            core.SetVirtualHostNameToFolderMapping("model.activityexchange.local", ModelView_VM.WebFolder, CoreWebView2HostResourceAccessKind.Allow);
            // Only requests to the data host come through the handler. Page files are served
            // straight from the mapped folder.
            core.AddWebResourceRequestedFilter("https://data.activityexchange.local/*", CoreWebView2WebResourceContext.All);
            core.WebResourceRequested += OnWebResourceRequested;

            ModelFeedLog.Write($"wired: filter {"https://data.activityexchange.local/*"}, page {"https://model.activityexchange.local/model.html"}, folder {ModelView_VM.WebFolder}, " +
                               $"WebView2 runtime {SafeBrowserVersion(_env)}, project {_vm.MasterProjectId}");

            core.WebMessageReceived += OnWebMessageReceived;

            //#### the page does not leave its own host, and pop-ups do not open from it ###
            core.NavigationStarting += (_, a) =>
                                           {
                                               // Every navigation away from the page's own host is
                                               // cancelled, including link clicks and scripted
                                               // redirects.
                                               if (!ModelFeedRules.IsOwnPage(a.Uri)) a.Cancel = true;
                                           };
            // Marking the request handled without giving a window means no pop-up is opened.
            core.NewWindowRequested += (_, a) => a.Handled = true;

            core.NavigationCompleted += (_, a) =>
                                            {
                                                if (!a.IsSuccess)
                                                {
                                                    ModelFeedLog.Write($"navigation failed: {a.WebErrorStatus} ({web.CoreWebView2?.Source})");
                                                }
                                                _vm.OnNavigated(a.IsSuccess, a.WebErrorStatus.ToString());
                                                // The countdown starts on every successful
                                                // navigation and ends when a final marker arrives or
                                                // the navigation fails.
                                                if (a.IsSuccess) StartGiveUpTimer(); else StopGiveUpTimer();
                                            };

            ThemeManager.ThemeChanged += OnThemeChanged;
            return true;
        }

        /// <summary>
        /// Answers one data request from the page. The request is held open until the feed has
        /// answered.
        /// </summary>
        private async void OnWebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs args)
        {
            //#### a deferral that is never completed leaves the request held open forever. ###
            //####  Every path out of the try below completes it.                            ###
            CoreWebView2Deferral deferral = null;
            string method = "?", url = "?";
            // The feed is captured once, so a project switch during the await does not mix two
            // feeds in one answer.
            ModelDataFeed feed = _feed;
            try
            {
                deferral = args.GetDeferral();
                method = args.Request.Method;
                url = args.Request.Uri;
                ModelFeedLog.Write($"request {method} {url} ({args.ResourceContext})");

                if (feed == null)
                {
                    ModelFeedLog.Write("answer dropped, no project shown: " + method + " " + url);
                    return;
                }

                ModelFeedReply reply = await feed.AnswerAsync(method, url, _disposing.Token);
                // The control may be disposed while the answer is being awaited, and its
                // environment can no longer build a response.
                if (_disposed || _env == null)
                {
                    ModelFeedLog.Write("answer dropped, tab closed: " + method + " " + url);
                    return;
                }
                // The stream wraps the reply body read-only and creates no copy of it.
                args.Response = _env.CreateWebResourceResponse(new MemoryStream(reply.Body, false),
                                                               reply.Status, reply.Reason, reply.Headers);
                ModelFeedLog.Write($"answer {reply.Status} {reply.Reason}, {reply.Body.Length} bytes, {reply.ContentType}: {method} {url}");
            }
            catch (Exception ex)
            {
                ModelFeedLog.Write($"handler failed: {ex.GetType().FullName}: {ex.Message} for {method} {url}");
            }
            finally
            {
                // Completing can throw once the browser is gone; that throw is swallowed so the
                // handler itself never faults.
                try { deferral?.Complete(); } catch { /* tab disposed while the request was open */ }
            }
        }

        /// <summary>
        /// Receives the page's markers and its error reports. A message from any other page is
        /// ignored.
        /// </summary>
        private void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            // Source is checked again here even though navigation is limited, because messages
            // from any other page must not drive the view.
            if (!ModelFeedRules.IsOwnPage(args.Source)) return;

            ModelPageMessage msg = ModelPageMessage.Parse(args.WebMessageAsJson);
            switch (msg.Type)
            {
                case "status":
                    if (_vm.OnPageMarker(msg.Marker, false))
                        StopGiveUpTimer();
                    break;

                case "open-activity":
                    //#### a 0 means the selected object resolves to no activity, and the main window ###
                    //####  is not moved.                                                              ###
                    if (msg.ActivityId > 0) OpenActivityDetails.Go(msg.ActivityId);
                    break;

                case "log":
                    ModelFeedLog.Write("page: " + msg.Text);
                    break;
            }
        }

        /// <summary>The version, or a message naming what could not be read — the log explains either way.</summary>
        private static string SafeBrowserVersion(CoreWebView2Environment env)
        {
            // Reading the version can throw, and it is only used for logging.
            try { return env?.BrowserVersionString ?? "?"; }
            catch (Exception ex) { return "? (" + ex.GetType().Name + ")"; }
        }

        //#################### giving up ######################################################

        private void StartGiveUpTimer()
        {
            // Restarting always replaces the old timer and never stacks a second one.
            StopGiveUpTimer();
            _giveUp = new DispatcherTimer { Interval = GiveUpAfter };
            _giveUp.Tick += OnGiveUp;
            _giveUp.Start();
        }

        private void StopGiveUpTimer()
        {
            if (_giveUp == null) return;
            _giveUp.Stop();
            // The handler is detached so that a stopped timer holds no reference back to this
            // control.
            _giveUp.Tick -= OnGiveUp;
            _giveUp = null;
        }

        private void OnGiveUp(object sender, EventArgs e)
        {
            StopGiveUpTimer();
            _vm.GiveUp();
        }

        private async void OnThemeChanged(object sender, EventArgs e)
        {
            try
            {
                if (_disposed || web.CoreWebView2 == null) return;
                await web.CoreWebView2.ExecuteScriptAsync("window.aeModel && window.aeModel.retheme()");
            }
            catch
            {
                //#### the page may not be attached yet ###
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            // The static event would otherwise keep this control alive after disposal.
            ThemeManager.ThemeChanged -= OnThemeChanged;
            StopGiveUpTimer();
            // Cancelling ends requests still in flight; their handlers then log the drop and
            // complete their deferrals.
            _disposing.Cancel();
            web.Dispose();
        }
    }
}
