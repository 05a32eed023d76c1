/*
 * Builds the per-role lists of activity state groupings shown in the AE app. Each
 * ActivityStateForAppScope bundles a set of numeric activity states with a label, a description, a
 * colour and an icon. GetStatesForRole_AE picks the project, team-leader or team-member builder
 * from the user's role. The project and team-leader builders then overwrite labels from the parent
 * object's SystemAtts through UpdateWithCustomisedDescriptions, keyed by each scope's index.
 * MobileListStates flattens any set of scopes back into one list of distinct state numbers,
 * leaving out 16.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;

namespace Telbevex.Base
{
    public class ActivityStateForAppScope
    {
        /// <summary>
        /// RGB triples used as scope colours; the main constructor casts each component to a byte,
        /// and every value here lies within 0 to 255.
        /// </summary>
        public static Tuple<int, int, int> dark_orange = new Tuple<int, int, int>(255, 110, 0);
        public static Tuple<int, int, int> black  = new Tuple<int, int, int>(000, 000, 000);
        public static Tuple<int, int, int> dark_green = new Tuple<int, int, int>(000, 077, 028);
        public static Tuple<int, int, int> dodger_blue = new Tuple<int, int, int>(000, 107, 187);
        public static Tuple<int, int, int> lime = new Tuple<int, int, int>(139, 195, 074);
        public static Tuple<int, int, int> gold = new Tuple<int, int, int>(255, 215, 000);
        public static Tuple<int, int, int> gray = new Tuple<int, int, int>(128, 128, 128);
        public static Tuple<int, int, int> red  = new Tuple<int, int, int>(255, 000, 000);
        public static Tuple<int, int, int> slate = new Tuple<int, int, int>(96, 125, 139);       // Waiting in TL eyes

        /// <summary>
        /// Scope identity taken from PC_Index, TL_Index or TM_Index;
        /// UpdateWithCustomisedDescriptions also derives this scope's SystemAtts offset from it.
        /// </summary>
        public int index { get; set; }
        public byte colorR { get; set; }
        public byte colorG { get; set; }
        public byte colorB { get; set; }
        /// <summary>
        /// short_name and long_description may be replaced by customisations, while the _default
        /// pair keeps the text first passed to the main constructor.
        /// </summary>
        public string short_name { get; set; }
        public string short_name_default { get; set; }
        public string long_description { get; set; }
        public string long_description_default { get; set; }
        public AppIcon Icon { get; set; }
        /// <summary>
        /// Activity state numbers grouped under this scope; MobileListStates treats null as an
        /// empty list.
        /// </summary>
        public List<int> included_states { get; set; }
        /// <summary>
        /// Set true by the main constructor; the parameterless and copy constructors leave it false
        /// unless a caller sets it.
        /// </summary>
        public bool isDefaultVisible { get; set; }
        public int itemCount { get; set; }

        public ActivityStateForAppScope() { }

        /// <summary>
        /// Copies only the index, the current texts, the state list, the colour and the icon, so
        /// short_name_default, long_description_default, isDefaultVisible and itemCount keep their
        /// default values. included_states is the same List instance, so changing its contents
        /// through either object affects both.
        /// </summary>
        public ActivityStateForAppScope(ActivityStateForAppScope clone)
        {
            index = clone.index;
            short_name = clone.short_name;
            long_description = clone.long_description;
            included_states = clone.included_states;
            colorR = clone.colorR;
            colorG = clone.colorG;
            colorB = clone.colorB;
            Icon = clone.Icon;
        }

        /// <summary>
        /// Seeds both the current and the default texts from the same arguments and makes the scope
        /// visible; builders override isDefaultVisible with an object initializer where a group
        /// starts hidden.
        /// </summary>
        public ActivityStateForAppScope(int index, string shortName, string longDescription, List<int> states, Tuple<int,int,int> rgb, AppIcon icon)
        {
            this.index = index;
            this.short_name = shortName;
            this.short_name_default = shortName;
            this.long_description = longDescription;
            this.long_description_default = longDescription;
            this.included_states = states;
            this.colorR = (byte)rgb.Item1;
            this.colorG = (byte)rgb.Item2;
            this.colorB = (byte)rgb.Item3;
            this.Icon = icon;
            this.isDefaultVisible = true;
        }

        public string ToDebugString()
        {
            return $"{index} - {short_name} - {long_description}";
        }


        /// <summary>
        /// For a set of activity scopes, get all aggregate State indexes across all scopes, excluding: Marked For Deletion (16).
        /// </summary>
        /// <param name="scopes">List of ActivityScopes</param>
        /// <returns></returns>
        public static List<int> MobileListStates(IEnumerable<ActivityStateForAppScope> scopes)
        {
            List<int> activeIndexes = new List<int>();

            // A null scopes argument, or a scope whose included_states is null, contributes
            // nothing instead of throwing. For the seven project scopes this collects 1, 10, 8, 2,
            // 9, 3, 4, 15, 5, 11, 6 and 7, and drops 16.
            foreach (var state in from s in (scopes ?? Enumerable.Empty<ActivityStateForAppScope>())
                                  from state in (s.included_states ?? new List<int>())
                                  where state != 16
                                  select state)
            {
                activeIndexes.Add(state);
            }
    
            // A state listed under more than one scope appears only once in the result.
            return activeIndexes.Distinct().ToList();
        }


        /// <summary>
        /// Returns null for any role not listed, such as None. The explicit casts throw
        /// InvalidCastException if parentAE is not the Project or Team the role expects, while a
        /// null parentAE just skips customisation.
        /// </summary>
        public static List<ActivityStateForAppScope> GetStatesForRole_AE(
            TelbevexConstants.TelbevexRoles userRole,
            Obj parentAE,
            Project projTelbevex)
        {
            List<ActivityStateForAppScope> scopes = null;

            switch (userRole)
            {
                // Only PCA starts with the Marked For Deletion scope visible; the other project
                // roles get it hidden.
                case TelbevexConstants.TelbevexRoles.PC:
                case TelbevexConstants.TelbevexRoles.PCA:
                case TelbevexConstants.TelbevexRoles.PE:
                case TelbevexConstants.TelbevexRoles.PV:
                    // We pass down any project SA customisations in case user wants a customised AE app structure
                    scopes = GetStates_PC_AE((Project)parentAE, userRole == TelbevexConstants.TelbevexRoles.PCA);
                    break;


                // The team-leader roles always start with Not Ready For Sign-off hidden, because
                // false is passed here.
                case TelbevexConstants.TelbevexRoles.TL:
                case TelbevexConstants.TelbevexRoles.TLA:
                case TelbevexConstants.TelbevexRoles.TV:
                    // projTelbevex must not be null, because GetStates_TL_AE reads its
                    // SpecialFlags.
                    scopes = GetStates_TL_AE((Team)parentAE, projTelbevex, false);
                    break;

                // TM uses only the team; projTelbevex is not read on this path.
                case TelbevexConstants.TelbevexRoles.TM:
                    scopes = GetStates_TM_AE((Team)parentAE);
                    break;
            }

            return scopes;
        }



        /// <summary>
        /// Builds seven scopes in PC_Index order 1 to 7, then customises them with firstIndex 9, so
        /// Planned reads SystemAtts 9 and 10 and Marked For Deletion reads 21 and 22. A null projAE
        /// leaves every default text in place.
        /// </summary>
        public static List<ActivityStateForAppScope> GetStates_PC_AE(Project projAE, bool includeDeletedByDefault)
        {

            List<ActivityStateForAppScope> results = new List<ActivityStateForAppScope>();
            string shortname, longdesc;

            shortname = "Planned";
            longdesc = "awaiting assignment to a Team";
            List<int> states = new List<int>() { 1 };
            results.Add(new ActivityStateForAppScope((int)PC_Index.Planned, shortname, longdesc, states, gray, AppIcon.Activity));

            shortname = "In Progress";
            longdesc = "assigned to Teams and awaiting completion";
            states = new List<int>() { 10, 8, 2, 9, 3, 4, 15 };
            results.Add(new ActivityStateForAppScope((int)PC_Index.InProgress, shortname, longdesc, states, dodger_blue, AppIcon.Activity));

            shortname = "Escalated";
            longdesc = "activities escalated by teams and requiring your attention";
            states = new List<int>() { 5 };
            results.Add(new ActivityStateForAppScope((int)PC_Index.Flagged, shortname, longdesc, states, red, AppIcon.Activity));

            shortname = "Awaiting Sign-Off";
            longdesc = "completed by Execution Team and awaiting sign-off";
            states = new List<int>() { 11 };
            results.Add(new ActivityStateForAppScope((int)PC_Index.AwaitingSignOff, shortname, longdesc, states, gold, AppIcon.Activity));

            shortname = "Awaiting Final Approval";
            longdesc = "completed by Teams and awaiting your final approval";
            states = new List<int>() { 6 };
            results.Add(new ActivityStateForAppScope((int)PC_Index.AwaitingFinalApproval, shortname, longdesc, states, lime, AppIcon.Activity));

            shortname = "Approved";
            longdesc = "completed and has received final approval";
            states = new List<int> { 7 };
            results.Add(new ActivityStateForAppScope((int)PC_Index.Approved, shortname, longdesc, states, dark_green, AppIcon.Activity));


            shortname = "Marked For Deletion";
            longdesc = "pending final deletion";
            states = new List<int> { 16 };
            // Hidden by default unless includeDeletedByDefault is true.
            results.Add(new ActivityStateForAppScope((int)PC_Index.ToBeDeleted, shortname, longdesc, states, black, AppIcon.Activity) { isDefaultVisible = includeDeletedByDefault });

            // Update from project customisations
            UpdateWithCustomisedDescriptions(results, projAE, 9);

            return results;
        }

        /// <summary>
        /// For TL's.
        /// </summary>
        /// <param name="teamAE"></param>
        /// <returns></returns>
        public static List<ActivityStateForAppScope> GetStates_TL_AE(Team teamAE, Project projTelbevex, bool includeFutureSignoffByDefault)
        {
            // Reads projTelbevex.C as SpecialProjectFlags; when IsOpsAndMaintenanceProject is set,
            // the Accepted scope starts hidden.
            Project.SpecialProjectFlags flags = (Project.SpecialProjectFlags)projTelbevex.C;
            bool IsOpsAndMaintenanceProject = flags.HasFlag(Project.SpecialProjectFlags.IsOpsAndMaintenanceProject);

            // Nine scopes are added in TL_Index order 1 to 9, and customisation uses firstIndex 7,
            // so Unassigned reads SystemAtts 7 and 8 and Marked For Deletion reads 23 and 24.
            List<ActivityStateForAppScope> results = new List<ActivityStateForAppScope>();
            string shortname, longdesc;


            shortname = "Unassigned";
            longdesc = "awaiting assignment to Team Members";
            List<int> states = new List<int>() { 1, 10 }; 
            results.Add(new ActivityStateForAppScope((int)TL_Index.Unassigned, shortname, longdesc, states, gray, AppIcon.Activity));

            shortname = "Not Ready For Sign-off";
            longdesc = "awaiting completion before you can sign-off";
            states = new List<int>() { 12 };
            // Visibility follows includeFutureSignoffByDefault, which GetStatesForRole_AE always
            // passes as false.
            results.Add(new ActivityStateForAppScope((int)TL_Index.FutureSignoff, shortname, longdesc, states, slate, AppIcon.Activity){ isDefaultVisible = includeFutureSignoffByDefault });

            shortname = "In Progress";
            longdesc = "assigned to Team Members and awaiting submission";
            states = new List<int>() { 2, 9 };
            results.Add(new ActivityStateForAppScope((int)TL_Index.InProgress, shortname, longdesc, states, dodger_blue, AppIcon.Activity));

            /// COMBINED 'TO THE TEAM' and 'TO THE LEADER'
            shortname = "Flagged To Team";
            longdesc = "flagged for your attention";
            states = new List<int>() { 4, 8 };
            results.Add(new ActivityStateForAppScope((int)TL_Index.FlaggedToTL, shortname, longdesc, states, red, AppIcon.Activity));

            shortname = "Escalated To Project";
            longdesc = "activities escalated to Project Control";
            states = new List<int>() { 5 };
            results.Add(new ActivityStateForAppScope((int)TL_Index.FlaggedToPC, shortname, longdesc, states, dark_orange, AppIcon.Activity));
         
            shortname = "Requires Checking";
            longdesc = "submitted activities that require checking by you";
            states = new List<int> { 13, 3 };
            results.Add(new ActivityStateForAppScope((int)TL_Index.RequiresChecking, shortname, longdesc, states, gold, AppIcon.Activity));

            shortname = "Awaiting Sign-Off";
            longdesc = "approved by your team and with the checking teams for sign-off, then Project Control once every checking team has passed";
            states = new List<int>() { 6, 11 };
            results.Add(new ActivityStateForAppScope((int)TL_Index.CompletedAwaitingFinalApproval, shortname, longdesc, states, lime, AppIcon.Activity));
          
            shortname = "Accepted";
            longdesc = "completed and accepted by Project Control";
            states = new List<int> { 7 };
            // Hidden by default when the IsOpsAndMaintenanceProject flag is set, and shown
            // otherwise.
            results.Add(new ActivityStateForAppScope((int)TL_Index.CompletedCheckedAndFinalApproved, shortname, longdesc, states, dark_green, AppIcon.Activity) { isDefaultVisible = !IsOpsAndMaintenanceProject });
         
            shortname = "Marked For Deletion";
            longdesc = "pending final deletion";
            states = new List<int> { 16 };
            // Always starts hidden for team-leader roles, unlike the project list, where PCA shows
            // it.
            results.Add(new ActivityStateForAppScope((int)TL_Index.ToBeDeleted, shortname, longdesc, states, black, AppIcon.Activity) { isDefaultVisible = false });
            

            UpdateWithCustomisedDescriptions(results, teamAE, 7);

            return results;
        }

        /// <summary>
        /// Overwrites short_name and long_description from consecutive SystemAtts pairs: a scope
        /// with index n reads entries firstIndex + 2(n - 1) and the one after it, so firstIndex 9
        /// and index 3 give 13 and 14. A null attribute, a null DataRec or an empty value keeps the
        /// current text, and the two texts are judged separately.
        /// </summary>
        private static void UpdateWithCustomisedDescriptions(List<ActivityStateForAppScope> results, Obj parentAE, int firstIndex)
        {
            if (parentAE == null)
                return;

            // Each pair is index, and first index is 0 so go up by twos from x. S/b maintaining id value, but keep it robust
            foreach (var x in results)
            {
                var idx = x.index-1;
                var idxCust = firstIndex + (2 * idx);
                // Ends the whole loop, not just this scope, once the pair would run past the end
                // of SystemAtts, and the builders add scopes in ascending index order. With 20
                // entries and firstIndex 9, index 6 needs 19 and 20, so PC scopes 6 and 7 keep
                // their defaults.
                if (idxCust + 1 > parentAE.SystemAtts.Count - 1)
                    return;

                var attShort = parentAE.SystemAtts[idxCust];
                var attLong = parentAE.SystemAtts[idxCust + 1];

                if (attShort != null && attShort.DataRec != null && attShort.DataRec.vString() != "")
                    x.short_name = attShort.DataRec.vString();

                if (attLong != null && attLong.DataRec != null && attLong.DataRec.vString() != "")
                    x.long_description = attLong.DataRec.vString();
            }
        }




        /// <summary>
        /// Builds six scopes in TM_Index order with no customisation pass, so every scope keeps its
        /// built-in text and starts visible.
        /// </summary>
        public static List<ActivityStateForAppScope> GetStates_TM_AE(Team teamAE)
        {

            List<ActivityStateForAppScope> results = new List<ActivityStateForAppScope>();
            string shortname, longdesc;

            shortname = "Assigned";
            longdesc = "assigned to you";
            List<int> states = new List<int>() { 2 };
            results.Add(new ActivityStateForAppScope((int)TM_Index.Assigned, shortname, longdesc, states, dodger_blue, AppIcon.Activity));
        
            shortname = "Returned";
            longdesc = "activities returned to you by your Team Leader";
            states = new List<int>() { 9 };
            // Shares the Assigned colour and is told apart by the ActivityReturn icon.
            results.Add(new ActivityStateForAppScope((int)TM_Index.Returned, shortname, longdesc, states, dodger_blue, AppIcon.ActivityReturn));
            
            shortname = "Awaiting Checking";
            longdesc = "activities completed by you and awaiting checking";
            states = new List<int>() { 3 };
            results.Add(new ActivityStateForAppScope((int)TM_Index.AwitingChecking, shortname, longdesc, states, gold, AppIcon.Activity));
            
            shortname = "Approved";
            longdesc = "activities completed by you and approved";
            states = new List<int>() { 11, 6, 7 };
            results.Add(new ActivityStateForAppScope((int)TM_Index.Approved, shortname, longdesc, states, dark_green, AppIcon.Activity));

            /// COMBINED ESCALATED TO PC
            shortname = "Flagged";
            longdesc = "flagged activities";
            states = new List<int>() { 4, 5, 8 };
            results.Add(new ActivityStateForAppScope((int)TM_Index.Flagged, shortname, longdesc, states, red, AppIcon.Activity));

            shortname = "Other";
            longdesc = "other activities";
            states = new List<int>() { 1, 10, 15 };
            // Uses red, the same colour as Flagged.
            results.Add(new ActivityStateForAppScope((int)TM_Index.Other, shortname, longdesc, states, red, AppIcon.Activity));

            return results;
        }



        /// <summary>
        /// Each value is the index stored in a scope; changing one shifts which SystemAtts pair
        /// UpdateWithCustomisedDescriptions reads for that scope.
        /// </summary>
        public enum PC_Index
        {
            Planned = 1,
            InProgress = 2,
            Flagged = 3,
            AwaitingSignOff = 4,
            AwaitingFinalApproval = 5,
            Approved = 6,
            ToBeDeleted = 7
        }

        public enum TL_Index
        {
            Unassigned = 1,
            FutureSignoff = 2,
            InProgress = 3,
            FlaggedToTL = 4,
            FlaggedToPC = 5,
            RequiresChecking = 6,
            CompletedAwaitingFinalApproval= 7,
            CompletedCheckedAndFinalApproved = 8,
            ToBeDeleted = 9
        }

        /// <summary>
        /// None is not given to any scope built here, and the TM list is never customised, so these
        /// values only identify scopes.
        /// </summary>
        public enum TM_Index
        {
            None = 0,
            Assigned =  1,
            Returned = 2,
            AwitingChecking = 3,
            Approved = 4,
            Flagged = 5,
            Other = 6
        }
    }
}
