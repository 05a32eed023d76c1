/*
 * Exposes app-wide shortcuts to the current client, asset, project, team and user. Most of them
 * are read live from App.CurrentScopeContainer, and some fall back to the static pipelines. It
 * also creates the shared ToolDispatcher on first use. It keeps one cached logo load per project,
 * which the ruleset logo lookup builds on by adding parent-folder links when a ruleset is not yet
 * known.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Objects;
using Telbevex.Desktop.Exporting.Logos;
using Telbevex.Desktop.ToolHost;
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core.Toolsets;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop
{
    /// <summary>
    /// Application-wide shortcuts to the current pipelines, project, team and user,
    /// plus the shared tool dispatcher and the cached project logos.
    /// </summary>
    public static class GeneralContext
    {
        public static Telbevex.Desktop.Clipboard.Payload Clipboard;
        public static PipelineActivityExchange pipeAENew;
        public static PipelineActivityExchange pipeTelbevexNew;
        public static string MinDesktopVersion;
        public static PipelineActivityExchange pipeWorld;

        private static ToolDispatcher _tools;
        /// <summary>
        /// Holds the proj id the cached load belongs to. Storing the Task rather than its result
        /// lets callers that arrive during a load await the same load.
        /// </summary>
        private static int _logoSetForProject;
        private static Task<ProjectLogoSet> _logoSet;

        public static bool SupportsDadOperations
        {
            get
            {
                // A project with no world connection info reports false, as does a missing
                // project.
                if (proj?.dbInfoWorld == null) return false;
                var category = proj.dbInfoWorld.B;
                return category == DbConnInfo.Category.DAD_v13 || category == DbConnInfo.Category.DAD_v14;
            }
        }

        public static bool SupportsKedgeOperations
        {
            get
            {
                if (proj?.dbInfoWorld == null) return false;
                return proj.dbInfoWorld.B == DbConnInfo.Category.Kedge;
            }
        }

        public static string WorldSourceLabel => SupportsDadOperations ? "dad" : "Linked";

        public static string WorldObjectNoun => SupportsDadOperations ? "dad Object" : "Linked Item";

        public static string WorldObjectNounLower => SupportsDadOperations ? "dad object" : "linked item";

        public static ToolDispatcher Tools
        {
            get
            {
                // Built lazily on the first read of Tools, then reused for every later call.
                return _tools ?? (_tools = new ToolDispatcher(
                    new DesktopNotificationSink(),
                    new DebugToolDiagnostics(),
                    new DesktopToolServices(),
                    new DesktopDestructiveConfirm(),
                    new DesktopPostInvalidationHandler()));
            }
        }

        public static Client client => App.CurrentScopeContainer?.captu?.client;

        public static Asset asset => App.CurrentScopeContainer?.captu?.asset;

        public static Project proj => App.CurrentScopeContainer?.captu?.project;

        /// <summary>
        /// When the scope container has no projAE, this returns the same project as proj.
        /// </summary>
        public static Project projAE => App.CurrentScopeContainer?.projAE ?? proj;

        public static string dbAE_tempDir => App.MyDocumentsTemp();

        public static Team teamAE => App.CurrentScopeContainer.teamAE;

        /// <summary>
        /// Gives 0 when no team is set, so callers can test the id without a null check.
        /// </summary>
        public static int teamAE_id => App.CurrentScopeContainer.teamAE == null ? 0 : App.CurrentScopeContainer.teamAE.id;

        public static Team teamTelbevex => App.CurrentScopeContainer.teamTelbevex;

        public static User userTelbevex => pipeTelbevexNew?.currentUser;

        public static User userAE
        {
            get
            {
                // Prefers the scope container's user, then the AE pipeline's current user, and
                // returns null when both are missing.
                var user = App.CurrentScopeContainer?.CurrentUserAE;
                if (user == null)
                {
                    if (pipeAENew == null) return null;
                    user = pipeAENew.currentUser;
                }
                return user;
            }
        }

        public static Task ClearProjectLogo()
        {
            _logoSetForProject = 0;
            _logoSet = null;
            return Task.CompletedTask;
        }

        public static async Task<ProjectLogoSet> GetLogoSetAsync()
        {
            int projectId = proj?.id ?? 0;
            int projectAeId = projAE?.id ?? 0;
            // When either id is 0, an empty set is returned and nothing is cached, so a later call
            // with a real project still loads.
            if (projectId == 0 || projectAeId == 0)
                return ProjectLogoSet.Empty(projectAeId);

            // Starts a new load when nothing is cached or the project changed. For example, moving
            // from proj id 5 to 8 replaces the cached task. The cache is keyed on proj.id, but the
            // load itself uses projAE's id.
            if (_logoSet == null || _logoSetForProject != projectId)
            {
                _logoSetForProject = projectId;
                _logoSet = ProjectLogoSet.LoadAsync(projectAeId);
            }

            // A local copy lets the catch tell whether the failed task is still the cached one.
            var loading = _logoSet;
            try
            {
                return await loading;
            }
            catch (Exception)
            {
                // only forget the cached load if nobody has replaced it in the meantime
                if (_logoSet == loading)
                {
                    // Clearing the cache lets the next call retry instead of rethrowing the same
                    // failed task.
                    await ClearProjectLogo();
                }
                return ProjectLogoSet.Empty(projectAeId);
            }
        }

        public static async Task<BlobFile> GetProjectLogo()
        {
            var logos = await GetLogoSetAsync();
            return logos.Blob(logos.Default?.BlobFileId);
        }

        public static async Task<BlobFile> GetLogoForRulesetAsync(int rulesetId)
        {
            var logos = await GetLogoSetAsync();
            // With no positive ruleset id, or no logos at all, only the default logo's blob is
            // returned.
            if (rulesetId <= 0 || logos.Logos.Count == 0)
            {
                return logos.Blob(logos.Default?.BlobFileId);
            }

            // A parent folder is looked up only for a ruleset the set doesn't know, and only when
            // the set has folder picks. The first rel with idP > 0 is taken as the parent.
            if (!logos.Knows(rulesetId) && logos.HasFolderPicks)
            {
                try
                {
                    var rels = await Telbevex.Desktop.Tools.AE.GetRelMatchesAsync((int)Telbevex.Base.Rel.RelTypes.RulesetViewFolders, 0, 0, rulesetId);
                    var parentRel = rels?.FirstOrDefault(r => r.idP > 0);
                    if (parentRel != null)
                    {
                        logos.AddParent(rulesetId, parentRel.idP);
                    }
                }
                catch (Exception)
                {
                    // without the parent link we fall back to whatever the set resolves on its own
                }
            }

            // The id resolved for the ruleset, including any parent just added, picks the blob.
            return logos.Blob(logos.ResolveBlobId(rulesetId));
        }
    }
}
