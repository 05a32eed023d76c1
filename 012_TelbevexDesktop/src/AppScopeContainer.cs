using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.External;
using Telbevex.Base.Kedge;
using Telbevex.Base.Objects;
using Rel = Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.Desktop.ChangeActivityStatus2;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.ScopesAndReports.ScopesTree;
using Telbevex.L4.Toolbox.AE.Schema;
using Telbevex.L4.Toolbox.AE.Tools.Templates;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Layers;
using Telbevex.L4.Toolbox.Dad.Tools.Version;
using Telbevex.UI.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop
{
	/// <summary>
	/// Per-scope session state for one open project or team: AE records, cached users, names,
	/// layers, e-mail subscribers, ad hoc templates and the scope and report trees.
	/// SwitchToThisContainer makes it current.
	/// </summary>
	public class AppScopeContainer : AppScopeCore, IDisposable
	{
		public List<Team> allTeamAEs { get; private set; }

		public List<Tuple2_IntString> pUsernames; // used to report names instead 1, 2 or 3, when validating a project/team change
		//this list is overkill, it was just easier to do it this way than load a dic with key=id and value=name

		public PivotCoreWPF_VM CurrentPivotCore { get; set; }

		public List<User> CachedAEUsers { get; } = new();

		/// <summary>
		/// Every layer on the active project's DAD database. Loaded in Init_UI().
		/// </summary>
		public List<XObj> CachedLayers { get; private set; } = new();

		/// <summary>
		/// The qualification types an activity type may require (Teams panel), read from the master
		/// database in Init_UI_Core; if that read fails it stays empty and the panel says none are
		/// configured.
		/// </summary>
		public List<UserQualificationType> validQualifications { get; } = new();

		/// <summary>
		/// Expands a layer into its views on this container's project DAD database,
		/// asking for the listed view subtypes. Empty on failure.
		/// </summary>
		public async Task<List<XObj>> GetDADViewsForLayer(int layer_id, bool allViews) {
			// The list holds the view subtypes asked for: all five with allViews, only 1843
			// without it.
			var excluded = new List<int>() { 1295, 1342, 1399, 1278, 1843 };

			if (!allViews) {
				excluded = new List<int>() { 1843 };
			}
			var finput = new GetViewsForLayerInput(layer_id, excluded);
			var tres = await GeneralContext.Tools.Execute(new GetViewsForLayerTool(), finput);
			// A failed tool call or a null value both give an empty list, so callers never get
			// null.
			return tres.Success ? tres.Value ?? new List<XObj>() : new List<XObj>();
		}

		private List<ActivityTemplate> _cachedAdhocRaiseTemplates;

		/// <summary>
		/// True once LoadAdhocRaiseTemplates has loaded the templates for the
		/// current scope. A failed load leaves it false, so raise stays offered
		/// and the picker loads the templates itself.
		/// </summary>
		public bool AdhocRaiseTemplatesLoaded { get; private set; }

		/// <summary>
		/// Null and empty both count as no templates, so callers need not tell apart "none allowed"
		/// from "none found".
		/// </summary>
		public bool HasAdhocRaiseTemplates => _cachedAdhocRaiseTemplates != null && _cachedAdhocRaiseTemplates.Count > 0;

		public AppScopeContainer(Rel.Rel_Parent_User parent_user, ClientAssetProjectTeamUser captu) : base(parent_user, captu) {
			pUsernames = new List<Tuple2_IntString>();
			this.CachedImages = new CachedImages();
		}

		public ScopesTree_VM ReportsTree_VM { get; private set; }
		public ScopesTree_VM ScopesTree_VM { get; private set; }

		public GenericContextWindow gcw { get; private set; }

		public CachedImages CachedImages { get; private set; }
		public KedgeSchema CurrentKedgeSchema { get; private set; } = KedgeSchema.Empty;
		public Tuple<int, string, string> DAD_VersionServerDatabase { get; set; }

		#region Emails
		public List<ParentEmailSubscriberRow> CachedEmailSubs_RaisingAnActivity { get; private set; } = new();
		public List<ParentEmailSubscriberRow> CachedEmailSubs_UpdatingActivities { get; private set; } = new();
		#endregion


		#region IDisposable Support
		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing) {
			if (!disposedValue) {

				disposedValue = true;
			}
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose() {
			// Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		/// <summary>
		/// The container currently inside Init_UI() (set to this for the body,
		/// null afterwards).
		/// </summary>
		public static AppScopeContainer Opening { get; private set; }

		public async Task Init_UI() {
			// Set before any await so code reached during the load can find this container while
			// App.CurrentScopeContainer still points elsewhere.
			Opening = this;
			try {
				await Init_UI_Core();
			} finally {
				// Cleared only if still this, so a second container that started opening meanwhile
				// keeps its own mark.
				if (ReferenceEquals(Opening, this)) {
					Opening = null;
				}
			}
		}

		private async Task Init_UI_Core() {
			projAE = await Tools.AE.GetProjAEAsync();
			// A missing project AE stops the whole open; nothing after this line runs.
			if (projAE == null)
				throw new Exception("Invalid project. AE project not configured correctly, contact your system administrator. Issue: insert project record.");

			//Load a list of team aes to provide with count if possible
			if (teamTelbevex == null) {
				// No team selected: zeros and an empty string ask for the team AEs without a team
				// filter.
				allTeamAEs = await Tools.AE.GetTeamAEsFromTeamTelbevexAsync(0, 0, "");
				await LoadTeamAE();
			} else {
				allTeamAEs = await Tools.AE.GetTeamAEsFromTeamTelbevexAsync(teamTelbevex.id, (int)teamTelbevex.B, teamTelbevex.D);

				// LoadTeamAE reads teamTelbevex, so it must run after teamTelbevex is set and
				// before the list lookup below.
				await LoadTeamAE(); //be careful needs teamTelbevex loaded

				//use teamAE instance, that exists in list also, to avoid references to different instances
				if (allTeamAEs is not null && teamTelbevex is not null) {
					// Keeps teamAE as the same instance that sits in allTeamAEs; falls back to the
					// loaded one if the list has no match.
					teamAE = allTeamAEs.FirstOrDefault(q => q.TeamTelbevexId == teamTelbevex.id) ?? teamAE;
				}
			}

			CurrentPivotTreeFilter = GetNewPivotTreeFilter();

			if (await MainInterface.EditUserQualification_VM.ReadQualificationTypesAsync() is { } qtypes)
				validQualifications.AddRange(qtypes);

			if (TelbevexConstants.HasProjectAccess(role) || TelbevexConstants.HasTeamAccess(role)) {
				// Layers and DAD version are read only for dad world databases (the v13/v14 kinds a world pipe signs in to);
				// otherwise CachedLayers stays empty and the version stays unset.
				if (captu.project.dbInfoWorld?.B is DbConnInfo.Category.DAD_v13
					or DbConnInfo.Category.DAD_v14) {
					var tres = await GeneralContext.Tools.Execute(
						new GetLayersTool(),
						new GetLayersInput());

					CachedLayers = tres.Success ? tres.Value ?? new List<XObj>() : new List<XObj>();

					var ver = await GeneralContext.Tools.Execute(
						new GetVersionServerDatabaseTool(),
						new GetVersionServerDatabaseInput());

					// On failure the version becomes (0, "", "") instead of null.
					if (!ver.Success)
						DAD_VersionServerDatabase = new Tuple3_IntStringString(0, string.Empty, string.Empty);
					else
						DAD_VersionServerDatabase = ver.Value;
				}
				gcw = new GenericContextWindow();
				gcw.Init();
			}
		}

		public async Task LoadAdhocRaiseTemplates() {
			try {
				// A role that cannot raise activities counts as loaded with no templates, so the
				// page stops waiting.
				if (!CanRaiseActivity) {
					_cachedAdhocRaiseTemplates = null;
					AdhocRaiseTemplatesLoaded = true;
					return;
				}

				// Pick by role + presence of the companion team table.
				// Team_Document_Templates needs both a team-aware role AND
				// a non-null teamTelbevex (otherwise we have no team to filter
				// by yet — fall back to the project-level table until a
				// team is selected).
				var scope = AdhocTemplateScopes.Resolve(role, teamTelbevex?.id ?? 0);
				switch (scope) {
					case AdhocTemplateScope.Project: {
						var tres = await GeneralContext.Tools.Execute(
							new GetAvailableAdhocTemplatesForProjectTool(),
							new GetAvailableAdhocTemplatesForProjectInput());
						// A failed tool call leaves Loaded false and keeps the previous cache.
						if (!tres.Success) { AdhocRaiseTemplatesLoaded = false; return; }
						_cachedAdhocRaiseTemplates = tres.Value;
						break;
					}
					case AdhocTemplateScope.Team: {
						var tres = await GeneralContext.Tools.Execute(
							new GetAvailableAdhocTemplatesForTeamTool(),
							new GetAvailableAdhocTemplatesForTeamInput(teamTelbevex.id));
						if (!tres.Success) { AdhocRaiseTemplatesLoaded = false; return; }
						_cachedAdhocRaiseTemplates = tres.Value;
						break;
					}
					default:
						// None / UnknownRole — treat as no templates available.
						_cachedAdhocRaiseTemplates = null;
						break;
				}
				AdhocRaiseTemplatesLoaded = true;
			} catch {
				_cachedAdhocRaiseTemplates = null;
				AdhocRaiseTemplatesLoaded = false;
			}
		}


		public async Task ReloadAllTeamAEsAsync() {
			// With no team, zeros and an empty string are passed, as in Init_UI_Core.
			allTeamAEs = await Tools.AE.GetTeamAEsFromTeamTelbevexAsync(this.teamTelbevex?.id ?? 0, (int?)this.teamTelbevex?.B ?? 0, this.teamTelbevex?.D ?? "");
		}

		public async Task LoadTeamAE() {
			if (teamTelbevex == null)
				teamAE = null;
			else {
				teamAE = await Tools.AE.GetTeamAEFromTeamTelbevexAsync(teamTelbevex.id, (int)teamTelbevex.B, teamTelbevex.D);
			}
		}

		public async Task LoadProjAE() {
			var v = await Tools.AE.GetProjAEAsync();
			// A null result keeps the previous projAE.
			if (v != null)
				projAE = v;
		}

		public async Task LogAccess() {
			var version = Assembly.GetEntryAssembly().GetName().Version;

			var source = "Name: " + Environment.MachineName + ";  OSVersion: " + Environment.OSVersion.ToString() + "; ";
			var app = "App: " + GeneralContext.pipeAENew?.MSALAppContext + ", Version: " + version.ToString() +
				"; ConnMethods: " + GeneralContext.pipeTelbevexNew?.ConnMethod + ", " + GeneralContext.pipeAENew?.ConnMethod;

			// Access is logged only for these roles and only when the Telbevex pipe exists.
			switch (role) {
				case TelbevexConstants.TelbevexRoles.PC:
				case TelbevexConstants.TelbevexRoles.PCA:
				case TelbevexConstants.TelbevexRoles.PE:
				case TelbevexConstants.TelbevexRoles.TM:
				case TelbevexConstants.TelbevexRoles.TLA:
				case TelbevexConstants.TelbevexRoles.TL:
					if (GeneralContext.pipeTelbevexNew != null) {
						await Tools.Telbevex.LogAccessAsync(source, app, string.Empty);
					}
					break;
			}
		}

		/// <summary>
		/// Builds a pivot tree core for the given pivot tree, loading its levels first
		/// when they are missing.
		/// </summary>
		public async Task<PivotCoreWPF_VM> GetNewPivotTreeCore(Telbevex.Base.Objects.PivotTree.PivotTree pt, bool keepTempTableForThisNode, bool AlsoLoadChildren, bool showFolderCounts = false) {
			var core = new PivotCoreWPF_VM(GeneralContext.userTelbevex.id, GroupedActivityStates) { ShowFolderCounts = showFolderCounts };

			// Trees without levels are reloaded in full by id, so the passed instance may be
			// replaced.
			if (pt.Levels == null || pt.Levels.Count == 0)
				pt = await Tools.AE.GetEntireLoadedPivotTreeAsync(pt.id);

			core.Filter = CurrentPivotTreeFilter;
			core.proj_id = cap.project.id;
			core.pt = pt;
			if (core.Filter != null)
				core.Filter.PivotTreeId = pt.id;

			PivotNodeWPF_VM root = new PivotNodeWPF_VM { HasChildren = true, KeepTempTable = keepTempTableForThisNode };

			await root.InitFromObj(core, cap.project);  // just so we can set up some colours for the root, PrepareContextMenu requires a colorToInherit colour right now

			core.TreeRoot_DataNode = root;
			if (AlsoLoadChildren)
				await root.LoadChildren(core, Application.Current.Dispatcher);

			return core;
		}

		/// <summary>
		/// Reads App.CurrentScopeContainer, not this instance. Project access wins over team
		/// access; returns null for any other role.
		/// </summary>
		public Obj GetProj_or_teamAE() {
			if (TelbevexConstants.HasProjectAccess(App.CurrentRole))
				return App.CurrentScopeContainer.projAE;
			else if (TelbevexConstants.HasTeamAccess(App.CurrentRole))
				return App.CurrentScopeContainer.teamAE;
			return null;
		}

		public Obj GetProj_or_teamTelbevex() {
			if (TelbevexConstants.HasProjectAccess(App.CurrentRole))
				return App.CurrentScopeContainer.cap.project;
			else if (TelbevexConstants.HasTeamAccess(App.CurrentRole))
				return App.CurrentScopeContainer.teamTelbevex;
			return null;
		}

		public async Task<UIElement> SwitchToThisContainer() {
			// Set first so everything below, including LoadEmailSubs and CachedImages, reads this
			// container as current.
			App.CurrentScopeContainer_set = this;
			// Roles without project or team access get no window and none of the loading below.
			if (!TelbevexConstants.HasProjectAccess(App.CurrentRole) && !TelbevexConstants.HasTeamAccess(App.CurrentRole))
				return null;

			//If not cached, load the AE_user for this Telbevex_user
			await Tools.AE.UpdateCachedAEUsersAsync(new List<int>() { captu.user.id });

			//set up a user AE instance for this user 
			CurrentUserAE = CachedAEUsers.FirstOrDefault(u => u.C == captu.user.id) ?? captu.user;

			// Reset first so a schema from a previously-opened project never
			// lingers; resolved only for projects that are not DAD enabled.
			CurrentKedgeSchema = KedgeSchema.Empty;
			try {
				if (GeneralContext.proj != null && !GeneralContext.proj.IsDadEnabled())
					CurrentKedgeSchema = await new KedgeSchemaResolver(GeneralContext.Tools).ResolveAsync(ToolDbTarget.AE, CancellationToken.None);
			} catch (Exception) {
				// Any resolve failure leaves the empty schema, so the open goes on.
				CurrentKedgeSchema = KedgeSchema.Empty;
			}

			ResetFilter();

			//Load/reload email notifications
			// Project.SpecialProjectFlags declares no IsWD flag (the skip this was guarded by), so
			// every project loads its e-mail subscribers.
			LoadEmailSubs_All(role);

			// Not awaited: templates load in the background and AdhocRaiseTemplatesLoaded tells
			// when done.
			LoadAdhocRaiseTemplates(); //this gets cached

			//get the trees up to speed
			ScopesTree_VM = new(Contexts.Scopes);
			await ScopesTree_VM.Refresh_CAP_Has_Changed();

			ReportsTree_VM = new(Contexts.Reports);
			await ReportsTree_VM.Refresh_CAP_Has_Changed();

			// Not awaited; the window is returned without waiting for change set jobs.
			App.ChangeSetJobs.ProjectOpenedAsync(cap.project.id);

			return gcw;
		}

		public string UsernameForId(int id) {
			// Linear scan; the first match wins if an id was added twice.
			foreach (Tuple2_IntString username in pUsernames) {
				if (username.Item1 == id)
					return username.Item2;
			}
			return "No user found";
		}

		public async Task LoadUserAndTeamNames(List<int> ids) {
			// Duplicate ids in the input stay duplicated in the request, since Remove drops only
			// one copy.
			List<int> notCached = new List<int>(ids);
			foreach (Tuple2_IntString username in pUsernames) {
				if (ids.Contains(username.Item1))
					notCached.Remove(username.Item1);
			}
			if (notCached.Count == 0)
				return;

			var results = await Tools.Telbevex.GetUserAndTeamNamesAsync(notCached);
			// Null or empty results add nothing; missing ids stay unresolved and show "No user
			// found".
			if (results != null && results.Count > 0) {
				pUsernames.AddRange(results);
			}
		}

		/// <summary>
		/// Fire and forget from SwitchToThisContainer; OnRaise is loaded before OnChange.
		/// </summary>
		async Task LoadEmailSubs_All(TelbevexConstants.TelbevexRoles role) {
			await LoadEmailSubs_forAlertType(Rel.Rel_Email_Parent_User.enAlertType.RaisingAnActivity, role);
			await LoadEmailSubs_forAlertType(Rel.Rel_Email_Parent_User.enAlertType.UpdatingActivities, role);
		}

		async Task LoadEmailSubs_forAlertType(Rel.Rel_Email_Parent_User.enAlertType alertType, TelbevexConstants.TelbevexRoles role) {
			try {
				List<ParentEmailSubscriberRow> results = null;

				if (TelbevexConstants.HasProjectAccess(role)) {
					results = await ChangeSetFunctions.GetValidSubRows(alertType, App.CurrentScopeContainer.cap.project.id, App.CurrentScopeContainer.projAE.id, true, true);
				} else if (TelbevexConstants.HasTeamAccess(role)) {
					results = await ChangeSetFunctions.GetValidSubRows(alertType, App.CurrentScopeContainer.teamTelbevex.id, App.CurrentScopeContainer.teamAE.id, false, true);
				} else {
					return;
				}

				// No rows keeps the previous cached list instead of clearing it.
				if (results == null || results.Count == 0)
					return;

				// Sorted by subscriber user D for display.
				results = results.OrderBy(e => e.telbevexUser.D).ToList();

				switch (alertType) {
					case Rel.Rel_Email_Parent_User.enAlertType.RaisingAnActivity:
						CachedEmailSubs_RaisingAnActivity = results;
						break;
					case Rel.Rel_Email_Parent_User.enAlertType.UpdatingActivities:
						CachedEmailSubs_UpdatingActivities = results;
						break;
				}
			} catch {
			}
		}
	}
}
