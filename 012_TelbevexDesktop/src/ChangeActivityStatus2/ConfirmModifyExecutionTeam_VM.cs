using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ChangeActivityStatus2
{
    /// <summary>
    /// Sets or removes the execution team on the selected activities.
    /// </summary>
    public class ConfirmModifyExecutionTeam_VM : ConfirmBase_VM
    {
        private readonly Team? _execTeamAE;

        public ConfirmModifyExecutionTeam_VM(UserDrivenEvent.Category category, List<ChangeSet> changes, DestinationStatus_Base menuAction, Team? execTeamAE)
            : base(category, changes, menuAction)
        {
            _execTeamAE = execTeamAE;

            if (execTeamAE is null)
            {
                Title = "Remove Execution Team";
                StatusText = $"Set the execution team to 'none'.";
                SpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.RemovingAssignmentToExecutionTeam;
                EmailSubject = $"{GeneralContext.userTelbevex.D} has set the execution team to 'none' for {ActivityString}.";
            }
            else
            {
                Title = "Modify Execution Team";
                StatusText = $"Set the execution team to '{execTeamAE.D}'.";
                SpecialCircumstances = ChangeSetPayload.enSpecialCircumstances.AssignToExecutionTeam;
                EmailSubject = $"{GeneralContext.userTelbevex.D} has set the execution team to '{execTeamAE.D}' for {ActivityString}.";
            }
        }

        /// <summary>
        /// For Exec Team: warn if any selected activity is already in Execution Team assignment status with an existing execution team.
        /// </summary>
        protected override async Task OnInitAsync()
        {
            // Nothing to do if we're not actually assigning to a team, or nothing is selected.
            if (_execTeamAE is null || Changes is not { Count: > 0 })
                return;

            // OfType also drops changes whose loaded activity is null, so later counts can be
            // lower than Changes.Count.
            List<ActivityInstance> activities = Changes
                .Select(c => c.temp_ai_loaded)
                .OfType<ActivityInstance>()
                .ToList();

            // Retrieve execution team assignments to determine which activities already have an existing execution team.
            Dictionary<int, int> execById = new();
            List<int> ids = new();
            foreach (ActivityInstance ai in activities)
            {
                // The team is read from loaded assignments first; activities without one that are
                // pending the execution team are looked up on the server.
                if (ai.Assignments is { Count: > 0 } && Base.ViewModels.ActivityDetails.ActivitySummaryRules.ExecutionTeam(ai) is { } exec)
                    execById[ai.id] = exec.id;
                else if (ai.C == ActivityInstance.State.PC_AllocatedTo_TL)
                    ids.Add(ai.id);
            }

            if (ids.Count > 0)
            {
                // 34 selects the relation kind to fetch; a null result is treated as no matches.
                foreach (Tier1 t in await Tools.AE.GetRelParentMatchesAsync(ids, (int)RelTypes.Team_ActivityInstance) ?? new List<Tier1>())
                {
                    // Only ExecutionTeam relations count, keyed by the activity id (idC) and
                    // giving the team id (idP).
                    if (t.rel0 is Rel_Team_ActivityInstance { rtB: Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion } r)
                        execById[r.idC] = r.idP;
                }
            }

            // Activities with no known team pass null, so only those already tied to this team are
            // counted for the warning.
            int alreadyWithThisExecTeam = AssignToTeamRules.CountReset(activities.Select(ai => (ai.C, execById.TryGetValue(ai.id, out int tid) ? (int?)tid : null)), _execTeamAE.id);
            WarningText = AssignToTeamRules.WarningText(alreadyWithThisExecTeam, Changes.Count, _execTeamAE.D);
        }

        protected override Task<UploadArguments> UploadArgumentsAsync(string comments, List<FileAddition> fileAdditions, List<string> emails)
        {
            int execTeamAE_id = 0;

            // Store chosen team in here for when we go to save stuff
            if (_execTeamAE != null)
            {
                execTeamAE_id = _execTeamAE.id;

                // needs to be pending exec team assignment
                foreach (ChangeSet cs in Changes)
                {
                    // Setting a team always moves every selected activity to PendingExecutionTeam,
                    // without filtering by current state.
                    cs.NewState = ActivityInstance.State.PC_AllocatedTo_TL;
                }
            }
            else
            {
                // Removing explicitly needs to be going to 'new' state
                foreach (ChangeSet cs in Changes)
                {
                    // Removing the team sends every selected activity back to PC_Created; the team id
                    // passed stays 0.
                    cs.NewState = ActivityInstance.State.PC_Created;
                }
            }

            return Task.FromResult(new UploadArguments(EmailSubject, Changes, SystemComments, comments, fileAdditions, SpecialCircumstances, execTeamAE_id, null, null, emails));
        }
    }
}
