using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.NamedPipesComms;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.ActivityDetails.Drafts;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Features;
using Telbevex.Desktop.Interop;
using Telbevex.Desktop.MainInterface;
using Telbevex.Desktop.Properties;
using Telbevex.Desktop.Themes;
using Telbevex.WpfInterop;
using FlashCap;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Telbevex.Desktop
{
	public partial class App : Application
	{
		public const bool IsBetaBuild = false;

		const string ProductName = "ActivityExchange";

		public static AppScopeContainer CurrentScopeContainer { get; private set; }
		/// <summary>
		/// Write-only companion to CurrentScopeContainer. Assigning null here also clears the
		/// change-set job monitor, while the private auto-setter alone leaves the jobs in place.
		/// </summary>
		public static AppScopeContainer CurrentScopeContainer_set
		{
			set
			{

				CurrentScopeContainer = value;

				if(value == null)
					ChangeSetJobs.Clear();
			}
		}

		public static ChangeSetJobMonitor ChangeSetJobs { get; } = new ChangeSetJobMonitor();

		public static List<CaptureDeviceDescriptor> FlashCapAvailableDevices = null;

		public static int									FlashCapCurrentDeviceIndex = 0;

		public App()
		{
			this.Startup += App_Startup;
			this.Exit += App_Exit;
			this.DispatcherUnhandledException += App_DispatcherUnhandledException;

			// Bind the Session API's UI-thread invoker to the WPF dispatcher.
			Api.ActivityExchange.Session.TempTableDescriptors.UiThreadInvoker = action =>
			{
				var dispatcher = System.Windows.Application.Current?.Dispatcher;
				// With no application dispatcher, or when already on the UI thread, the action
				// runs inline. Otherwise Invoke blocks the caller until the UI thread has run it.
				if (dispatcher == null || dispatcher.CheckAccess())
				{
					action();
					return;
				}

				dispatcher.Invoke(action);
			};
		}

		private async void App_Startup(object sender, StartupEventArgs e)
		{
			ThemeManager.Initialize();

			Interop.CoreServices.InitialiseFeatureFlags();

			DesktopDrafts.SweepExpiredInBackground();

			Interop.CoreServices.InitialiseCellRuntime();

			ApiWarmup.Begin();

			// Demo mode is only switched on here, never off.
			if (DemoMode.RequestedBy(e.Args))
				DemoMode.IsActive = true;

			// Register the ae:// URL protocol
			RegistryStuff.EnsureRegisteredAtStartup(Environment.ProcessPath);

			#region ae:// launch link
			// Forward a launch link to an already-running instance.
			if (e.Args != null)
			{
				foreach (string arg in e.Args)
				{
					if (arg.StartsWith("ae://", StringComparison.OrdinalIgnoreCase)
						&& !AELink.TryParse(arg, out _))
					{
						Display2.MessageDialog("Error Opening Link", $"This is not a valid ActivityExchange link: {arg}");
						break;
					}

					if (AELink.TryParse(arg, out var link))
					{
						try
						{
							// The link is stored before sending, so if no running instance accepts
							// it, this process keeps it as its own startup link.
							startupByThisLink = link;
							if (BaseLinkSender.Send("net.pipe://localhost/activityexchange", link.ToUrl()))
								System.Windows.Application.Current.Shutdown(1);
						}
						catch (Exception ex)
						{
							Display2.MessageDialog("Error Opening Link", $"Perhaps a malformed link? Error: {ex.Message}");
						}

						break;
					}
				}
			}

			// Start the link listener in the background
			Task.Run(ListenInBackground);

			#endregion

			#region Prior App Initialisation Tasks

			string custom_directory = Telbevex.Desktop.Properties.Settings.Default.CustomWorkingDir;

			// A null or empty setting leaves the default app root unchanged.
			if (custom_directory != null && custom_directory.Length > 0)
				Telbevex.Base.AppPaths.AppRootDirectory_set(custom_directory);

			// register app for click once
			WpfInterop.Helpers.SetClickOnceAddRemoveProgramsIcon("Icon_512.ico", AppDomain.CurrentDomain.BaseDirectory, ProductName);

			#endregion
		}

		private async Task ListenInBackground()
		{
			// The listener is kept in a static field so that App_Exit can unsubscribe and close
			// it. This method has no awaits, so it runs synchronously on the thread-pool thread.
			linkListener = new BaseLinkListener();
			linkListener.MessageReceived += LinkListener_MessageReceived;
			linkListener.Listen();
		}

		public static BaseLinkListener linkListener;
		public static AELink startupByThisLink;
		private async void LinkListener_MessageReceived(object sender, EventArgs e)
		{
			try
			{
				// The listener's latest message is parsed. A parse failure falls to the generic
				// invalid-link dialog at the bottom.
				if (AELink.TryParse(App.linkListener.LatestMessage, out var startup_link))
				{
					// The link is rejected when its project id is 0, when no scope, cap or project
					// is loaded, or when the ids differ. startupByThisLink is cleared so a stale
					// link is not reused.
					if (startup_link.proj_id == 0 || App.CurrentScopeContainer == null || App.CurrentScopeContainer.cap == null ||
						App.CurrentScopeContainer.cap.project == null || App.CurrentScopeContainer.cap.project.id != startup_link.proj_id)
					{
						Display2.MessageDialog("Invalid Project", "Please authenticate/log in to the correct project before opening its link.");
						App.startupByThisLink = null;
						return;
					}

					App.startupByThisLink = null;

					// An id of 0 only restores and activates the main window. Dispatcher access is
					// needed because this handler may run off the UI thread.
					if (startup_link.id == 0)
					{
						// A link without an object id just brings up the main window.
						await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
						{
							var mainwindow = System.Windows.Application.Current.MainWindow;
							if (mainwindow != null)
							{
								if (mainwindow.WindowState == System.Windows.WindowState.Minimized)
									mainwindow.WindowState = System.Windows.WindowState.Normal;

								mainwindow.Activate();
							}
						});
						return;
					}

					Obj? obj = await Tools.AE.GetObjAsync(startup_link.id);
					if (obj == null)
					{
						Display2.MessageDialog("Invalid Access/Link", "The link is invalid or you do not have access to this resource.");
						return;
					}

					// The object's A value, cast to int, selects the target kind that picks the
					// branch below.
					AELink.Targets targetObject = Telbevex.Base.AELink.TargetForObjType((int)obj.A);
					if (targetObject == Telbevex.Base.AELink.Targets.Activity)
					{
						OpenActivityDetails.Go(startup_link.id);
					}
					else if (targetObject == Telbevex.Base.AELink.Targets.File)
					{
						await FileOperations.LoadFileContents_AE_TryCache((BlobFile)obj, true);
					}
					else if (targetObject == Telbevex.Base.AELink.Targets.SavedScope && obj is Telbevex.Base.Objects.PivotTree.SavedScope scope)
					{
						// InvokeAsync with an async lambda yields a DispatcherOperation<Task>.
						// Unwrap makes the await wait for SwitchToSavedScope to finish, not just
						// for the lambda to reach its first await.
						await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
						{
							var mainwindow = System.Windows.Application.Current.MainWindow;
							if (mainwindow != null)
							{
								if (mainwindow.WindowState == System.Windows.WindowState.Minimized)
									mainwindow.WindowState = System.Windows.WindowState.Normal;

								mainwindow.Activate();
							}

							await Telbevex.Desktop.AppWorkflows.SavedScopeChanges.SwitchToSavedScope(scope);
						}).Task.Unwrap();
					}
					else
					{
						Display2.MessageDialog("Invalid Access/Link", "The link is invalid or you do not have access to this resource.");
					}

					startup_link = null;
				}
				else
				{
					Display2.MessageDialog("Invalid Access/Link", "The link is invalid or you do not have access to this resource.");
				}
			}
			catch (Exception)
			{
				// Any exception during lookup or routing shows the same generic message rather
				// than crashing.
				Display2.MessageDialog("Invalid Access/Link", "The link is invalid or you do not have access to this resource.");
			}

		}

		private static void SetDisplayIcon()
		{
		}

		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			try
			{
				var rnd = new Random();
				// A five-digit random suffix next to the tick count keeps two logs written in the
				// same tick from sharing a file name.
				int fileRandom = rnd.Next(10000, 99999);

				string path = $"{MyDocumentsTemp()}\\ae_crashlog_{DateTime.Now.Ticks}_{fileRandom}.log";

				var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

				string text = $"\r\nActivityExchange Crash Log\r\n{DateTime.Now.ToLongDateString()} - {DateTime.Now.ToLongTimeString()}\r\nBuild {version.Build}\r\n";

				if (e.Exception is not null)
				{
					text += e.Exception.Message;
					text += Environment.NewLine;
					text += e.Exception.StackTrace.ToString();
				}

				File.WriteAllText(path, text);

				// Only show crash window on main thread
				if (!Thread.CurrentThread.IsBackground)
				{
					var dlg = new Telbevex.Desktop.MainInterface.CrashWindow();
					dlg.Init(text);
					dlg.ShowDialog();
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// The finally block requests Shutdown(1) even if writing the log or showing the
				// dialog throws, because the empty catch swallows those errors. e.Handled is then
				// set so WPF's default unhandled-exception handling does not also run.
				Application.Current.Shutdown(1);
			}

			e.Handled = true;
		}

		private void App_Exit(object sender, ExitEventArgs e)
		{
			// The handler is detached before Close, so no message arriving during teardown reaches
			// LinkListener_MessageReceived.
			if (linkListener is not null)
			{
				linkListener.MessageReceived -= LinkListener_MessageReceived;
				linkListener.Close();
				linkListener = null;
			}

			Application.Current.Shutdown(0);
		}

		public static TelbevexConstants.TelbevexRoles CurrentRole
		{
			get
			{
				// With no scope container loaded, the role is None.
				if (CurrentScopeContainer == null) return TelbevexConstants.TelbevexRoles.None;
				return CurrentScopeContainer.role;
			}
		}

		/// <summary>
		/// Active AE when at project or team
		/// </summary>
		public static Obj? Proj_or_TeamAE()
		{
			// Project access is checked first, so a role that has both project and team access
			// returns the project AE.
			if (TelbevexConstants.HasProjectAccess(CurrentRole)) return GeneralContext.projAE;
			if (TelbevexConstants.HasTeamAccess(CurrentRole)) return GeneralContext.teamAE;

			return null;
		}

		public static string MyDocumentsTemp() => AppPaths.MyDocumentsTemp();
	}
}
