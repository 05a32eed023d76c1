/*
 * Carries the settings of one pivot tree activity filter and turns them into display text.
 * Category decides how GetCaption reads the untyped param1 to param3 strings. GetCaptionWithStates
 * adds a count of shown activity state groups using the two static set helpers, and
 * PopulateFromSavedScope fills the fields from fixed positions in a SavedScope's SystemAtts. Clone
 * copies every property and gives the copy its own VisibleActivityStates list.
 */
namespace Telbevex.Base.Objects.PivotTree
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PivotTreeFilter
    {
        public enum Categories
        {
            All = 0,
            NotInWBS = 1,
            HasAlerts = 2,
            DueInDays = 3,
            OverdueByDays = 4,
            ShowActionInDate = 5
        }

        /// <summary>
        /// Read from param1 when Category is ShowActionInDate; the parsed integer is cast straight
        /// to this enum, so the numbers must stay as listed.
        /// </summary>
        public enum ShowActionInDateCategories
        {
            None = 0,
            Created = 1,
            Assigned_to_Team = 2,
            Submitted_by_Team_Member = 3,
            Approved_by_Team_Leader = 4,
            Accepted_by_Project_Control = 5,
            Flagged_to_Team = 6,
            Flagged_to_Project_Control = 7,
            Due_Between_Date = 8,
            Modified = 9,
            // the date kinds the desktop's "action within dates" filter offers besides Modified
            Start_Date = 10,
            Planned_Finish_Date = 11,
            Promise_Date = 12,
            Actual_Start_Date = 13,
            Actual_Finish_Date = 14,
            Forecast_Start_Date = 15,
            Forecast_Finish_Date = 16,
            Last_Working_Date = 17
        }

        public Categories Category { get; set; }
        public int includeAttValue { get; set; }
        public int includeRulesetInfo { get; set; }
        public int limitToTeamAE_id { get; set; }
        public int limitToTeamTelbevex_id { get; set; }
        public int limitToUserAE_id { get; set; }
        public string group_results_on_attribute { get; set; }
        public string parentWhere { get; set; }
        public List<int> VisibleActivityStates { get; set; }
        public string param1 { get; set; }
        public string param2 { get; set; }
        public string param3 { get; set; }
        public int Proj_or_Team_AE_id { get; set; }
        ///AE_id of the pivot tree
        public int PivotTreeId { get; set; }

        public PivotTreeFilter()
        {
        }
        /// <summary>
        /// The state list is copied into a new List, so changing the clone's states leaves this
        /// filter's untouched; the other properties are assigned directly. VisibleActivityStates
        /// must be non-null here, because the List&lt;int&gt; copy constructor throws
        /// ArgumentNullException on null.
        /// </summary>
        public PivotTreeFilter Clone()
        {
            return new PivotTreeFilter
            {
                Category = this.Category,
                includeAttValue = this.includeAttValue,
                includeRulesetInfo = this.includeRulesetInfo,
                limitToTeamAE_id = this.limitToTeamAE_id,
                limitToTeamTelbevex_id = this.limitToTeamTelbevex_id,
                limitToUserAE_id = this.limitToUserAE_id,
                group_results_on_attribute = this.group_results_on_attribute,
                parentWhere = this.parentWhere,
                VisibleActivityStates = new List<int>(this.VisibleActivityStates),
                param1 = this.param1,
                param2 = this.param2,
                param3 = this.param3,
                Proj_or_Team_AE_id = this.Proj_or_Team_AE_id,
                PivotTreeId = this.PivotTreeId
            };
        }
        /// <summary>
        /// Builds one sentence per Category. DueInDays and ShowActionInDate parse their params with
        /// int.Parse and long.Parse, which throw on text that is not a number.
        /// </summary>
        public string GetCaption()
        {
            string res;

            switch (Category)
            {
                case Categories.All:
                    res = "All";
                    break;
                case Categories.NotInWBS:
                    res = "Activities that have not been assigned to the WBS";
                    break;
                case Categories.HasAlerts:
                    res = "Activities with an active alert";
                    break;
                case Categories.DueInDays:
                    // The sign of param1 is dropped: "-7" and "7" both give "Activities due within
                    // the next 7 days".
                    res = "Activities due within the next " + Math.Abs(int.Parse(this.param1)).ToString() + " days";
                    break;
                case Categories.OverdueByDays:
                    // A non-empty param2 makes a range: param1 "3" with param2 "10" gives "overdue
                    // by 3 to 10 days", and a null or empty param2 gives "at least 3 days". These
                    // params are shown as stored, without parsing.
                    if (!string.IsNullOrEmpty(this.param2))
                    {
                        res = $"Activities overdue by {this.param1} to {this.param2} days";
                    }
                    else
                    {
                        res = "Activities overdue by at least " + this.param1 + " days";
                    }
                    break;
                case Categories.ShowActionInDate:
                    // param1 holds the enum number, and param2 and param3 hold DateTime tick
                    // counts; the dates print as day, short month name and four-digit year in the
                    // invariant culture, whatever the current culture is.
                    ShowActionInDateCategories intercat = (ShowActionInDateCategories)int.Parse(param1);
                    DateTime dt1 = new DateTime(long.Parse(param2)); 
                    DateTime dt2 = new DateTime(long.Parse(param3));
                    string d1 = dt1.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    string d2 = dt2.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    res = $"Activities {ActionInDateWords(intercat)} between {d1} and {d2}";
                    break;

                default:
                    res = "Unrecognised filter settings";
                    break;
            }
            return res;
        }

        /// <summary>
        /// The caption from <see cref="GetCaption"/>, with a ", m of n states shown"
        /// suffix appended when groups are supplied and the visible states differ from
        /// the defaults. Total = groups.Count and Shown = groups with at least one
        /// included state in VisibleActivityStates.
        /// </summary>
        public string GetCaptionWithStates(IReadOnlyCollection<ActivityStateForAppScope> groups)
        {
            // A null or empty groups collection gives total 0, so the plain caption is returned.
            // Example: five groups whose defaults are states {1,2,3}, with visible states [1,2]
            // matching two groups, give the caption plus ", 2 of 5 states shown".
            string caption = GetCaption();
            int total = groups?.Count ?? 0;
            if (total > 0 && !StatesAreDefault(groups, VisibleActivityStates))
                caption += $", {CountShownGroups(groups, VisibleActivityStates)} of {total} states shown";
            return caption;
        }

        /// <summary>
        /// Counts the groups that have at least one included state in the visible set
        /// (non-positive visible states are ignored).
        /// </summary>
        public static int CountShownGroups(IEnumerable<ActivityStateForAppScope> groups, IEnumerable<int> visibleStates)
        {
            if (groups == null || visibleStates == null)
                return 0;
            // Only positive states are kept, so 0 or negative entries never count a group as
            // shown; a group whose included_states is null is treated as empty.
            var visible = new HashSet<int>(visibleStates.Where(s => s > 0));
            return groups.Count(g => (g.included_states ?? new List<int>()).Any(visible.Contains));
        }

        /// <summary>
        /// Equality between a caller-supplied visible set and the union of
        /// included_states of the isDefaultVisible-flagged entries.
        ///
        /// True when the caller has not supplied the groups.
        /// </summary>
        public static bool StatesAreDefault(IEnumerable<ActivityStateForAppScope> groups, IEnumerable<int> visibleStates)
        {
            // Compared as sets, so order and duplicates do not matter: visible [3,2,2] equals
            // defaults {2,3}. A null visibleStates is an empty set and matches only when the
            // default groups hold no states.
            if (groups == null) return true;
            var defaults = groups
                .Where(g => g.isDefaultVisible)
                .SelectMany(g => g.included_states ?? new List<int>());
            return new HashSet<int>(visibleStates ?? Enumerable.Empty<int>())
                .SetEquals(defaults);
        }

        /// <summary>
        /// Gives the verb phrase that GetCaption puts before "between"; values with no case here,
        /// including None and Start_Date through Last_Working_Date, give "with an action".
        /// </summary>
        private static string ActionInDateWords(ShowActionInDateCategories cat)
        {
            string cattxt;

            switch (cat)
            {
                case ShowActionInDateCategories.Created:
                    cattxt = "created";
                    break;
                case ShowActionInDateCategories.Assigned_to_Team:
                    cattxt = "assigned to a team";
                    break;
                case ShowActionInDateCategories.Submitted_by_Team_Member:
                    cattxt = "submitted by a team member";
                    break;
                case ShowActionInDateCategories.Approved_by_Team_Leader:
                    cattxt = "approved by a team leader";
                    break;
                case ShowActionInDateCategories.Accepted_by_Project_Control:
                    cattxt = "accepted by project control";
                    break;
                case ShowActionInDateCategories.Flagged_to_Team:
                    cattxt = "flagged to a team";
                    break;
                case ShowActionInDateCategories.Flagged_to_Project_Control:
                    cattxt = "flagged to project control";
                    break;
                case ShowActionInDateCategories.Due_Between_Date:
                    cattxt = "due";
                    break;
                case ShowActionInDateCategories.Modified:
                    cattxt = "modified";
                    break;
                default:
                    cattxt = "with an action";
                    break;
            }
            return cattxt;
        }
        /// <summary>
        /// Reads fixed SystemAtts positions of the SavedScope: 0 into parentWhere, 1 into the
        /// group-on attribute, 6 to 8 into param1 to param3 and 11 into PivotTreeId. Positions 0, 1
        /// and 6 to 8 are dereferenced directly, so they need a DataRec; position 11 may lack one
        /// and then gives 0.
        /// </summary>
        public void PopulateFromSavedScope(SavedScope s)
        {
            Category = s.B;
            group_results_on_attribute = s.SystemAtts[1].DataRec.vString();
            parentWhere = s.SystemAtts[0].DataRec.vString();
            VisibleActivityStates = s.GetSavedScopeVisibleActivityStatesAsList();
            param1 = s.SystemAtts[6].DataRec.vString();
            param2 = s.SystemAtts[7].DataRec.vString();
            param3 = s.SystemAtts[8].DataRec.vString();
            double pivotTreeId = s.SystemAtts[11].DataRec?.vDouble() ?? 0;
            // Zero or negative values become 0, and a positive double is truncated by the cast, so
            // 42.0 gives 42.
            PivotTreeId = pivotTreeId > 0 ? (int)pivotTreeId : 0;
        }

        public string ToDebugString()
        {
            // A verbatim interpolated string, so its line breaks and leading spaces are part of
            // the result; VisibleActivityStates is joined with commas.
            return $@" Pivot Tree Filter: 
            f_projOrTeam  = {Proj_or_Team_AE_id}
            f_pivotTree  = {PivotTreeId}
            f_teamAE_id  = {limitToTeamAE_id}
            f_userAE_id  = {limitToUserAE_id}
            f_category  = {(int)Category}
            f_VisibleActivityStates  = {string.Join(",", VisibleActivityStates)}
            f_includeAttValue  = {includeAttValue}
            f_includeRulesetInfo  = {includeRulesetInfo}
            f_param1  = {param1}
            f_param2  = {param2}
            f_param3  = {param3}
            f_parentWhere  = {parentWhere}
            f_groupOn  = {group_results_on_attribute}
            ";
        }
    }

}
