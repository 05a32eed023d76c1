/*
 * Drives the sign-off sync for every activity of one ruleset. The preview pass reads the ruleset's
 * sign-off teams, groups the validity rows by activity into one SyncSignoffTeamsActivity_VM each,
 * and lets each work out its changes. It then sorts changed rows first and sets ChangingCount,
 * Summary and Explanation. The apply pass walks the same ActivityRows in order and writes each
 * row's queued changes, so it depends on a preview having run first.
 */
using Telbevex.Base.Business;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
   class SyncSignoffTeams_VM : Base_VM
   {
      private int rs_id { get; set; }

      public ObservableCollection<SyncSignoffTeamsActivity_VM> ActivityRows { get; set; } = new ObservableCollection<SyncSignoffTeamsActivity_VM>();

      private bool _HasZeroRows;
      public bool HasZeroRows
      {
         get { return this._HasZeroRows; }
         set
         {
            this._HasZeroRows = value;
            RaisePropertyChanged("HasZeroRows");
         }
      }

      private string _Explanation = Base.Business.SignoffSyncText.Explanation(null);
      public string Explanation
      {
         get { return this._Explanation; }
         private set { this._Explanation = value; RaisePropertyChanged("Explanation"); }
      }

      private string _Summary = "Reading the activities of this type...";
      public string Summary
      {
         get { return this._Summary; }
         private set { this._Summary = value; RaisePropertyChanged("Summary"); }
      }

      /// <summary>
      /// Set only by the preview. Its setter does not notify, so the preview raises ChangingCount
      /// and CanApply itself.
      /// </summary>
      public int ChangingCount { get; private set; }

      // Apply button enables once the preview pass found something to change
      public bool CanApply { get { return this.ChangingCount > 0; } }

      public SyncSignoffTeams_VM(int rs_id)
      {
         this.rs_id = rs_id;
         Update_Busy_Status(true, "Loading...");
      }

      // updateDB == false builds the view rows and the summary only;
      // updateDB == true applies the changes to the database
      public async System.Threading.Tasks.Task Go(bool updateDB)
      {
         if(!updateDB)
         {
            await Go_Preview();
            return;
         }

         // Each row returns either its newly recorded event id or the id it was given, so ude_id
         // carries the latest event id from row to row.
         int ude_id = 0;
         int row_num = 0;
         foreach(SyncSignoffTeamsActivity_VM vm in this.ActivityRows)
         {
            Update_Busy_Status(true, $"Processing {row_num + 1} of {this.ActivityRows.Count}...", row_num, this.ActivityRows.Count);
            ude_id = await vm.UpdateDb_Signoffs(ude_id);
            row_num++;
         }

         Update_Busy_Status(false, "");
      }

      private async System.Threading.Tasks.Task Go_Preview()
      {
         this.ActivityRows.Clear();

         Update_Busy_Status(true, "Quering activities...");

         try
         {
            Rel_ActivityRuleset_Teams rs_signoff_teas = new Rel_ActivityRuleset_Teams() { idP = this.rs_id };
            // A template rel with only the ruleset id set, used to fetch all of the ruleset's team
            // rels.
            List<Rel> rs_signoff_teams = await Tools.AE.GetRelMatchesAsync(rs_signoff_teas);

            List<Team> rs_signoff_teamAEs = new List<Team>();
            if(rs_signoff_teams != null)
            {
               foreach(Rel match in rs_signoff_teams)
               {
                  // Only ForChecking rels whose team is in the scope container become sign-off
                  // teams. They are kept in the fetched order, which sets their Seq from 2
                  // upwards, and ForCompletion rels are dropped here.
                  if(match.rtB == (int)Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion || match.rtB == (int)Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking)
                  {
                     Team teamAE = App.CurrentScopeContainer.allTeamAEs.FirstOrDefault(q => q.id == match.idC);

                     switch(match.rtB)
                     {
                        case (int)Rel_ActivityRuleset_Teams.enRequiredActions.ForCompletion:
                           break;
                        case (int)Rel_ActivityRuleset_Teams.enRequiredActions.ForChecking:
                           // A team missing from the scope container is skipped, so every later
                           // team shifts up one Seq.
                           if(teamAE != null)
                           {
                              rs_signoff_teamAEs.Add(teamAE);
                           }
                           break;
                        default:
                           break;
                     }
                  }
               }
            }

            // the one high-level sentence every row shares, built once for the whole type
            this.Explanation = Base.Business.SignoffSyncText.Explanation(rs_signoff_teamAEs.Select(t => t.D));

            spTeamsValidity_Row[] rows = (await Tools.AE.CheckSignoffTeamsValidityAsync(this.rs_id))?.ToArray();
            // Builds one view model per activity, each given only its own rows.
            foreach(var grp in rows.GroupBy(x => x.Activity_id).ToList())
            {
               ActivityRows.Add(new SyncSignoffTeamsActivity_VM(grp.Key, grp.ToList()));
            }

            // name lookup used by every row's messages
            Func<int, string> teamName = (team_id) =>
            {
               // When the team is not found, a null D is passed along with the id.
               Team team = App.CurrentScopeContainer.allTeamAEs?.FirstOrDefault(t => t.id == team_id);
               return Base.Business.SignoffSyncText.TeamName(team?.D, team_id);
            };

            // Process the sign-offs, manifesting the structure of the signoff teams that the type has
            // and comparing to whatever signoffs exist.
            foreach(SyncSignoffTeamsActivity_VM vm in this.ActivityRows)
            {
               await vm.ProcessSignOffs(rs_signoff_teamAEs, teamName);
            }

            // changes sort to the top
            List<SyncSignoffTeamsActivity_VM> sorted = this.ActivityRows.OrderByDescending(r => r.HasChanges).ToList();

            // The collection is rebuilt in place rather than replaced, so bindings to ActivityRows
            // keep the same collection.
            this.ActivityRows.Clear();
            foreach(var item in sorted)
            {
               ActivityRows.Add(item);
            }

            // how many rows would change - drives the Apply button
            this.ChangingCount = sorted.Count(r => r.HasChanges);

            // summary of the whole pass
            this.Summary = Base.Business.SignoffSyncText.Summary(sorted.Count, this.ChangingCount, sorted.Count(r => r.GoesBackToSignOff), sorted.Count(r => r.MovesOnToProjectControl));

            RaisePropertyChanged("ChangingCount");
            RaisePropertyChanged("CanApply");
            HasZeroRows = ActivityRows.Count == 0;
            RaisePropertyChanged("ActivityRows");
         }
         catch(Exception)
         {
            // Any failure while reading or processing shows an error. Rows added before the
            // failure stay in ActivityRows, but ChangingCount is not updated, so after a failed
            // first preview Apply stays disabled.
            this.Summary = "The activities of this type could not be read. Close this window and try again.";
            Display2.ErrorDialog("Error", "The activities of this type could not be read for their sign-off teams.");
         }
         finally
         {
            // Clears the busy status on success and failure alike.
            Update_Busy_Status(false, "");
         }
      }
   }
}
