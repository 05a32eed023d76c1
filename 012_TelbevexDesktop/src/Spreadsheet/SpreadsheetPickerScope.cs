using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Rel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.Spreadsheet
{
    // Whether the field picker offers execution-Team status, and whether its folders are left open.
    internal static class SpreadsheetPickerScope
    {
        /// <summary>
        /// Returns false when there is no current scope container; the Team lookup is only made
        /// when the role has Team access and a Team with a positive id is set.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> OffersExecutionTeamStatusAsync()
        {
            var c = App.CurrentScopeContainer;
            if (c == null) return false;

            bool team_slot = false;
            if (Telbevex.Base.TelbevexConstants.HasTeamAccess(c.role) && c.teamAE is { } team && team.id > 0)
                team_slot = await IsSignoffTeamAsync(team.id);

            return SpreadsheetStatusViews.OffersExecutionTeamStatus(c.role, team_slot);
        }

        // The answer per Team, asked of the backend once and then cached.
        static readonly System.Collections.Generic.Dictionary<int, bool> _signoffByTeam
            = new System.Collections.Generic.Dictionary<int, bool>();

        private static async System.Threading.Tasks.Task<bool> IsSignoffTeamAsync(int teamAE_id)
        {
            // A cached answer returns without a backend call. Two callers can miss at once and
            // both query; the later write simply overwrites with the same kind of value.
            lock (_signoffByTeam) if (_signoffByTeam.TryGetValue(teamAE_id, out var v)) return v;
            try
            {
                // A ruleset-team sign-off relationship that points back at this Team.
                bool v = (await ((Telbevex.UI.Core.Toolsets.DomainTools)Tools.AE).GetRelMatchesAsync((int)RelTypes.ActivityRuleset_Teams, (int)Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking, 0, teamAE_id))
                         .Any(r => r.rtB == (int)Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking && r.idC == teamAE_id);
                // Only a successful answer is cached, so a failed lookup is retried on the next
                // call.
                lock (_signoffByTeam) _signoffByTeam[teamAE_id] = v;
                return v;
            }
            catch (Exception)
            {
                // Errors are not cached, unlike real answers.
                return false;   // an error counts as no signoff Team
            }
        }

        // Whether a field-picker folder is left open, remembered between runs. Only open folders
        // are stored, so nothing is stored until the user opens something.
        public static bool IsFolderLeftOpen(string key)
        {
            // Reads the stored open-folder set on every call, so a change saved by RememberFolder
            // is seen at once.
            var open = SpreadsheetGeneralFolders.ParseOpen(Desktop.Properties.Settings.Default.SpreadsheetGeneralFoldersOpen);
            return open.Contains(key);
        }

        public static void RememberFolder(string key, bool isOpen)
        {
            try
            {
                var open = SpreadsheetGeneralFolders.ParseOpen(Desktop.Properties.Settings.Default.SpreadsheetGeneralFoldersOpen);
                // Add or Remove reports whether the set changed; an unchanged set skips the
                // settings write and Save.
                var changed = isOpen ? open.Add(key) : open.Remove(key);
                if (!changed) return;
                Desktop.Properties.Settings.Default.SpreadsheetGeneralFoldersOpen
                    = SpreadsheetGeneralFolders.SerialiseOpen(open);
                // Any failure while reading or saving settings is swallowed, so the folder state
                // just goes unremembered.
                Desktop.Properties.Settings.Default.Save();
            }
            catch (Exception) { }
        }
    }
}
