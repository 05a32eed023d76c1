/*
 * Works out, for one activity, how its sign-off team rels must change to match a ruleset's ordered
 * sign-off teams, and then writes those changes. The constructor splits the activity's validity
 * rows into the execution row and the sign-off rows. ProcessSignOffs walks the ruleset teams and
 * pairs each with a sign-off row, removing every matched row, so the rows left over are the
 * obsolete ones. Every decision is queued in the Requires lists and flags, which drive the
 * messages, HasChanges and the state properties, and UpdateDb_Signoffs later writes them, so
 * ProcessSignOffs must run first.
 */
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Progress;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
   public class SyncSignoffTeamsActivity_VM : Base_VM
   {
      public string Activity_D { get; set; }

      public int Activity_id { get; private set; }

      /// <summary>
      /// Read from the first row. DetermineNewActivityState compares its result against this value
      /// to decide whether the activity's state gets written.
      /// </summary>
      public ActivityInstance.State CurrState { get; set; }

      /// <summary>
      /// Read from the first row. It seeds needsActiveSignoff in ProcessSignOffs, so while it is
      /// false no sign-off team is made active.
      /// </summary>
      public bool ExecPassed { get; set; }

      public spTeamsValidity_Row ExecRow { get; private set; }

      /// <summary>
      /// Holds the sign-off rows that are still unmatched. MatchSignoffsToRuleset removes each
      /// matched row, so after matching it holds only rows that no ruleset team claims. It is null
      /// when the constructor got no rows.
      /// </summary>
      public List<spTeamsValidity_Row> SignoffRows { get; private set; }

      public CommunicateProgressItem_VM Communication { get; private set; }

      // true if there are any changes, including a state change
      public bool HasChanges { get; private set; }

      // true if the activity goes back from the Project Controller to the sign-off teams
      public bool GoesBackToSignOff
      {
         get
         {
            // True only when CurrState is PC_NeedsFinalApproval and some team now needs action,
            // since that is the one path where DetermineNewActivityState returns the
            // checking-teams state while CurrState differs. It reads the queued lists, so it means
            // something only after ProcessSignOffs.
            return DetermineNewActivityState() == ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams && CurrState != ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams;
         }
      }

      // true if no sign-off team is left to act and the activity moves on to the Project Controller
      public bool MovesOnToProjectControl
      {
         get
         {
            return RequiresStateChangeTo_PCNeedsToApprove;
         }
      }

      /// <summary>
      /// Each Requires list collects rels during ProcessSignOffs and is written by
      /// SaveAllRelChanges. None is ever cleared, so a second ProcessSignOffs call adds to what the
      /// first one queued.
      /// </summary>
      public List<Rel> RequiresSignoffCreation { get; set; }

      public List<Rel> RequiresSignoffDeletion { get; set; }

      public List<Rel> RequiresSignoffSeqUpdate { get; set; }

      public List<Rel> RequiresSignoffStateChangeToBypassedByPC { get; set; }

      /// <summary>
      /// Besides existing rels, holds any newly created rel that takes the active slot, so such a
      /// rel is also in RequiresSignoffCreation.
      /// </summary>
      public List<Rel> RequiresSignoffStateChangeToNeedsAction { get; set; }

      public List<Rel> RequiresSignoffStateChangeToNeedsToBeDoneInFuture { get; set; }

      /// <summary>
      /// Set by EnsureActiveSignoff when the activity awaits final approval yet a team is still
      /// active or in ProjectControl status. It makes DetermineNewActivityState send the activity
      /// back to the checking teams.
      /// </summary>
      public bool RequiresStateChangeTo_TeamsNeedToSignoff { get; set; }

      /// <summary>
      /// Set by CheckForProgressionToPC only while CurrState is
      /// TL_ExecutionTeamApprovedNeedsCheckingTeams, so it never coincides with the
      /// PC_NeedsFinalApproval branch of DetermineNewActivityState.
      /// </summary>
      public bool RequiresStateChangeTo_PCNeedsToApprove { get; set; }

      // human-readable description of what needs updated
      // this is a derivative that overlaps with the data above, but is more user friendly
      public List<string> ChangeLines
      {
         // Filled by BuildCommunicationMessages. When HasChanges is true, these same lines become
         // the warning messages and so become the summary of the recorded user-driven event.
         get;
      } = new List<string>();

      public SyncSignoffTeamsActivity_VM(int activity_id, List<spTeamsValidity_Row> rows)
      {
         Activity_id = activity_id;
         // With null or empty rows, the row-derived members keep their defaults: Activity_D,
         // ExecRow and SignoffRows stay null and ExecPassed is false. The matching and
         // obsolete-row steps both tolerate a null SignoffRows.
         if(rows != null && rows.Count > 0)
         {
            Activity_D = rows[0].Activity_D;
            CurrState = (ActivityInstance.State)rows[0].CurrState;
            ExecPassed = rows[0].ExecPassed;
            // The null-conditional skips rows that have no team rel. The first ForCompletion rel
            // becomes the execution row, and every ForChecking rel becomes a sign-off row.
            this.ExecRow = rows.FirstOrDefault(e => e.team_ai?.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion);
            this.SignoffRows = rows.Where(e => e.team_ai?.rtB == Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking).ToList();
         }

         Communication = new CommunicateProgressItem_VM("");

         RequiresSignoffCreation = new List<Rel>();
         RequiresSignoffDeletion = new List<Rel>();
         RequiresSignoffSeqUpdate = new List<Rel>();
         RequiresSignoffStateChangeToBypassedByPC = new List<Rel>();
         RequiresSignoffStateChangeToNeedsAction = new List<Rel>();
         RequiresSignoffStateChangeToNeedsToBeDoneInFuture = new List<Rel>();
      }

      /// <summary>
      /// needsActiveSignoff marks the single active slot: it starts as ExecPassed, the first team
      /// to take the slot clears it, and if it is still true at the end the activity may move on to
      /// the Project Controller. Example: ExecPassed is true, the ruleset has teams A then B, A's
      /// rel is in future status and B has no rel. A is queued for NeedsAction and clears the flag,
      /// B is created with future status, and nothing moves on.
      /// </summary>
      public async Task ProcessSignOffs(List<Team> rs_signoff_teamAEs, Func<int, string> teamName)
      {
         // ensure sign-off results are current
         // needsActiveSignoff means 'at least one needs to be signed off right now'
         bool needsActiveSignoff = ExecPassed;
         int actionCount = 0;

         if(rs_signoff_teamAEs != null && rs_signoff_teamAEs.Count > 0)
         {
            // Skipped when the ruleset has no sign-off teams. In that case every sign-off row is
            // deleted later and needsActiveSignoff stays equal to ExecPassed.
            actionCount += MatchSignoffsToRuleset(rs_signoff_teamAEs, ref needsActiveSignoff);
         }

         // Must come after matching, because only then does SignoffRows hold just the unmatched
         // rows.
         actionCount += RemoveObsoleteSignoffs();
         actionCount += CheckForProgressionToPC(needsActiveSignoff);

         // Runs last, because the messages read every list and flag filled above.
         BuildCommunicationMessages(actionCount, teamName);

         return;
      }

      // Pairs each ruleset signoff team with its existing validity row. A missing row means a
      // new sign-off is created; a present row is synchronized. Sign-off sequence numbers start at 2.
      private int MatchSignoffsToRuleset(List<Team> rs_signoff_teamAEs, ref bool needsActiveSignoff)
      {
         int actionCount = 0;
         int sortOrder = 2;
         foreach(Team signoff_teamAE in rs_signoff_teamAEs)
         {
            // Matched by team id. If the activity has two rows for one team, only the first is
            // paired and the other is later deleted as obsolete. If a team is listed twice in the
            // ruleset, its row is already gone on the second pass, so it gets a new rel.
            spTeamsValidity_Row existing = this.SignoffRows?.FirstOrDefault(t => t.team_ai?.idP == signoff_teamAE.id);
            // Removing the row leaves SignoffRows holding only obsolete rows; when nothing
            // matched, the removal does nothing.
            this.SignoffRows?.Remove(existing);

            if(existing == null)
            {
               actionCount += CreateNewSignoff(signoff_teamAE.id, sortOrder, ref needsActiveSignoff);
            }
            else
            {
               actionCount += SyncExistingSignoff(existing, sortOrder, ref needsActiveSignoff);
            }

            sortOrder++;
         }

         return actionCount;
      }

      private int CreateNewSignoff(int teamAEId, int seq, ref bool needsActiveSignoff)
      {
         Rel_Team_ActivityInstance new_team_ai = new Rel_Team_ActivityInstance() { idP = teamAEId, idC = this.Activity_id, rtB = Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking, Seq = seq };

         // PC_Accepted takes precedence over the active slot: the rel is created already bypassed
         // and is queued only for creation.
         if(CurrState == ActivityInstance.State.PC_Accepted)
         {
            new_team_ai.rtC = Rel_Team_ActivityInstance.enStatus.Inactive_bypassed_by_PC;
         }
         else if(needsActiveSignoff)
         {
            new_team_ai.rtC = Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team;
            // Also queued for NeedsAction, so it counts towards DetermineNewActivityState and the
            // NowNeedsToSignOff message. On save the rel is created and then written again with
            // the same status.
            RequiresSignoffStateChangeToNeedsAction.Add(new_team_ai);
            needsActiveSignoff = false;
         }
         else
         {
            new_team_ai.rtC = Rel_Team_ActivityInstance.enStatus.Inactive_needs_to_be_done_in_future_by_this_team;
         }

         RequiresSignoffCreation.Add(new_team_ai);
         return 1;
      }

      private int SyncExistingSignoff(spTeamsValidity_Row existing, int seq, ref bool needsActiveSignoff)
      {
         int changes = 0;

         // The in-memory rel's Seq is updated before queuing, so UpdateRelSeqAsync later reads the
         // new value.
         if(existing.team_ai.Seq != seq)
         {
            existing.team_ai.Seq = seq;
            RequiresSignoffSeqUpdate.Add(existing.team_ai);
            changes++;
         }

         // Makes the same three-way choice as CreateNewSignoff, applied to the existing status.
         if(CurrState == ActivityInstance.State.PC_Accepted)
         {
            changes += EnsureBypassedByPC(existing);
         }
         else if(needsActiveSignoff)
         {
            changes += EnsureActiveSignoff(existing, ref needsActiveSignoff);
         }
         else
         {
            changes += EnsureFutureStatus(existing);
         }

         return changes;
      }

      private int EnsureBypassedByPC(spTeamsValidity_Row existing)
      {
         // Statuses None, future and active become bypassed. Any other status is left as it is and
         // counts as no change.
         switch(existing.team_ai.rtC)
         {
            case Rel_Team_ActivityInstance.enStatus.None:
            case Rel_Team_ActivityInstance.enStatus.Inactive_needs_to_be_done_in_future_by_this_team:
            case Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team:
               RequiresSignoffStateChangeToBypassedByPC.Add(existing.team_ai);
               return 1;
         }

         return 0;
      }

      private int EnsureActiveSignoff(spTeamsValidity_Row existing, ref bool needsActiveSignoff)
      {
         // For ProjectControl and active statuses while awaiting final approval, it flags a return
         // to the teams and returns without clearing needsActiveSignoff, so the next team is still
         // offered the slot. Otherwise an active rel keeps the slot, and a ProjectControl status
         // leaves the slot for a later team.
         switch(existing.team_ai.rtC)
         {
            case Rel_Team_ActivityInstance.enStatus.ProjectControl:
            case Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team:
               if(CurrState == ActivityInstance.State.PC_NeedsFinalApproval)
               {
                  RequiresStateChangeTo_TeamsNeedToSignoff = true;
                  return 1;
               }
               else
               {
                  // this is the first one needing sign-off
                  if(existing.team_ai.rtC == Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team)
                  {
                     needsActiveSignoff = false;
                  }
               }
               break;
            case Rel_Team_ActivityInstance.enStatus.None:
            case Rel_Team_ActivityInstance.enStatus.Inactive_needs_to_be_done_in_future_by_this_team:
            case Rel_Team_ActivityInstance.enStatus.Inactive_no_longer_assigned_to_this_team:
               // A status that is not yet done is reset to NeedsAction and takes the active slot;
               // a sign-off already passed or bypassed by the PC is left alone.
               RequiresSignoffStateChangeToNeedsAction.Add(existing.team_ai);
               needsActiveSignoff = false;
               return 1;
         }

         // Statuses outside the cases above count as no change and leave needsActiveSignoff set,
         // so the next team in order is offered the active slot.
         return 0;
      }

      private int EnsureFutureStatus(spTeamsValidity_Row existing)
      {
         // Every status other than future, including active ones, is queued to move to future.
         if(existing.team_ai.rtC == Rel_Team_ActivityInstance.enStatus.Inactive_needs_to_be_done_in_future_by_this_team)
         {
            return 0;
         }

         RequiresSignoffStateChangeToNeedsToBeDoneInFuture.Add(existing.team_ai);
         return 1;
      }

      /// <summary>
      /// Queues every leftover sign-off rel for deletion but counts only those in ProjectControl
      /// status. The others still make HasChanges true through the removal message.
      /// </summary>
      private int RemoveObsoleteSignoffs()
      {
         if(this.SignoffRows == null || this.SignoffRows.Count == 0)
         {
            return 0;
         }

         // signoffs the ruleset no longer includes
         int actionCount = 0;
         foreach(spTeamsValidity_Row obsolete in this.SignoffRows)
         {
            if(obsolete.team_ai.rtC == Rel_Team_ActivityInstance.enStatus.ProjectControl)
            {
               actionCount++;
            }

            RequiresSignoffDeletion.Add(obsolete.team_ai);
         }

         return actionCount;
      }

      private int CheckForProgressionToPC(bool needsActiveSignoff)
      {
         // Moves on only when no team took the active slot and the activity is waiting on its
         // checking teams. For example, with ExecPassed true and every team's status outside the
         // cases EnsureActiveSignoff acts on, the flag survives and this returns 1.
         if(needsActiveSignoff && CurrState == ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams)
         {
            RequiresStateChangeTo_PCNeedsToApprove = true;
            return 1;
         }

         return 0;
      }

      /// <summary>
      /// Adds one line per non-empty list in a fixed order, then the state lines. HasChanges is
      /// true if there is any counted action or any line; otherwise a single "already matches" line
      /// is added. Lines go to the warnings when there are changes and to the successes otherwise.
      /// </summary>
      private void BuildCommunicationMessages(int actionCount, Func<int, string> teamName)
      {
         if(RequiresSignoffCreation.Count > 0)
         {
            ChangeLines.Add(Base.Business.SignoffSyncText.Adds(RequiresSignoffCreation.Select(r => teamName(r.idP))));
         }

         if(RequiresSignoffDeletion.Count > 0)
         {
            ChangeLines.Add(Base.Business.SignoffSyncText.Removes(RequiresSignoffDeletion.Select(r => teamName(r.idP))));
         }

         if(RequiresSignoffSeqUpdate.Count > 0)
         {
            ChangeLines.Add("Puts the sign-off teams in the type's order.");
         }

         if(RequiresSignoffStateChangeToBypassedByPC.Count > 0)
         {
            ChangeLines.Add(Base.Business.SignoffSyncText.Bypassed(RequiresSignoffStateChangeToBypassedByPC.Select(r => teamName(r.idP))));
         }

         if(RequiresSignoffStateChangeToNeedsAction.Count > 0)
         {
            ChangeLines.Add(Base.Business.SignoffSyncText.NowNeedsToSignOff(RequiresSignoffStateChangeToNeedsAction.Select(r => teamName(r.idP))));
         }

         if(RequiresSignoffStateChangeToNeedsToBeDoneInFuture.Count > 0)
         {
            ChangeLines.Add(Base.Business.SignoffSyncText.SignsOffLater(RequiresSignoffStateChangeToNeedsToBeDoneInFuture.Select(r => teamName(r.idP))));
         }

         if(GoesBackToSignOff)
         {
            ChangeLines.Add("Goes back from the Project Controller to the sign-off teams.");
         }

         if(MovesOnToProjectControl)
         {
            ChangeLines.Add("No sign-off team is left to act, so it moves to the Project Controller for final approval.");
         }

         HasChanges = actionCount > 0 || ChangeLines.Count > 0;

         if(!HasChanges)
         {
            ChangeLines.Add("Already matches; nothing changes.");
         }

         foreach(string line in ChangeLines)
         {
            if(HasChanges)
               Communication.WarningMessages.Add(line);
            else
               Communication.SuccessMessages.Add(line);
         }

         // HasChanges and ChangeLines are set without notification, so the bindings are told about
         // them here.
         RaisePropertyChanged("ChangeLines");
         RaisePropertyChanged("HasChanges");
      }

      // Writes the changes: creates missing sign-off rels, removes obsolete ones,
      // updates sequences and statuses and the activity state, then records one user-driven event.
      public async Task<int> UpdateDb_Signoffs(int ude_id)
      {
         // Rels are written before the activity's state.
         bool someAction = await SaveAllRelChanges();

         // Recomputed from the queued lists and flags, so it matches what GoesBackToSignOff and
         // MovesOnToProjectControl showed in the preview.
         ActivityInstance.State newState = DetermineNewActivityState();

         if(newState != CurrState)
         {
            someAction = true;
            await Tools.AE.UpdateObjXAsync("C", Activity_id, (int)newState);
         }

         if(someAction)
         {
            // An event is recorded only when something was written. Otherwise the incoming ude_id
            // is returned unchanged, which lets the caller carry the last event id across rows.
            ude_id = await RecordUserDrivenEvent(newState);
         }

         return ude_id;
      }

      /// <summary>
      /// Writes creations, deletions and sequence updates, then the three status lists. Returns
      /// true if any list was non-empty.
      /// </summary>
      private async Task<bool> SaveAllRelChanges()
      {
         bool someAction = false;

         foreach(Rel rel in RequiresSignoffCreation)
         {
            someAction = true;
            await Tools.AE.CreateRelAsync(rel);
         }

         foreach(Rel rel in RequiresSignoffDeletion)
         {
            someAction = true;
            // Deletion uses the id of the existing rel together with the current user's id.
            await Tools.AE.DeleteRelAsync(GeneralContext.userTelbevex.id, rel.id);
         }

         foreach(Rel rel in RequiresSignoffSeqUpdate)
         {
            someAction = true;
            await Tools.AE.UpdateRelSeqAsync((int)rel.rtA, rel.idP, rel.idC, rel.Seq);
         }

         // The |= operator always evaluates its right side, so each status list is written even
         // when someAction is already true.
         someAction |= await SaveStatusChanges(RequiresSignoffStateChangeToBypassedByPC, Rel_Team_ActivityInstance.enStatus.Inactive_bypassed_by_PC);
         someAction |= await SaveStatusChanges(RequiresSignoffStateChangeToNeedsAction, Rel_Team_ActivityInstance.enStatus.Active_needs_action_from_this_team);
         someAction |= await SaveStatusChanges(RequiresSignoffStateChangeToNeedsToBeDoneInFuture, Rel_Team_ActivityInstance.enStatus.Inactive_needs_to_be_done_in_future_by_this_team);

         return someAction;
      }

      private async Task<bool> SaveStatusChanges(List<Rel> rels, Rel_Team_ActivityInstance.enStatus newStatus)
      {
         if(rels.Count == 0)
         {
            return false;
         }

         foreach(Rel rel in rels)
         {
            // The status is set on the queued rel itself before the upsert, so the in-memory rel
            // ends up with the written status.
            rel.rtC = (int)newStatus;
            await Tools.AE.CreateOrUpdateRelAsync(rel);
         }

         return true;
      }

      /// <summary>
      /// An activity awaiting final approval goes back to the checking teams if any team newly
      /// needs action or it is flagged to return. Otherwise the PC flag moves it to final approval,
      /// and if neither applies the state stays. Example: CurrState is PC_NeedsFinalApproval,
      /// ExecPassed is true, and a team in future status is queued for NeedsAction, so the result
      /// is TL_ExecutionTeamApprovedNeedsCheckingTeams.
      /// </summary>
      private ActivityInstance.State DetermineNewActivityState()
      {
         if(CurrState == ActivityInstance.State.PC_NeedsFinalApproval)
         {
            if(RequiresSignoffStateChangeToNeedsAction.Count > 0 || RequiresStateChangeTo_TeamsNeedToSignoff)
            {
               return ActivityInstance.State.TL_ExecutionTeamApprovedNeedsCheckingTeams;
            }
         }

         // move on to project control
         if(RequiresStateChangeTo_PCNeedsToApprove)
         {
            return ActivityInstance.State.PC_NeedsFinalApproval;
         }

         return CurrState;
      }

      private async Task<int> RecordUserDrivenEvent(ActivityInstance.State newState)
      {
         // The summary is this activity's warning lines, which are its ChangeLines whenever
         // HasChanges is true.
         string summary = string.Join(Environment.NewLine, Communication.WarningMessages);

         UserDrivenEvent ude = await Tools.AE.CreateUserDrivenEventInstanceAsync(
            22,
            0,
            (int)this.CurrState,
            (int)newState,
            summary,
            "");

         // Links the new event to this activity. The event's id is returned so it can be carried
         // through the apply pass.
         Rel_ActivityInstance_UserDrivenEvent new_rel_ai_ude = new Rel_ActivityInstance_UserDrivenEvent() { idP = this.Activity_id, idC = ude.id };
         await Tools.AE.CreateRelAsync(new_rel_ai_ude);

         return ude.id;
      }
   }
}
