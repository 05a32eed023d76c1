/*
 * Describes a spreadsheet query column that shows one of the fixed general activity attributes,
 * chosen by a GeneralDataAttributes value. Both constructors set gd and then run
 * CommonConstructor, which derives the column's UniqueId, display label D and data type dt from
 * that value. Serialise writes the column type, gd and the sort and width layout as one delimited
 * string. The string[] constructor reads the same positions back, so the two must change together.
 */
using System;
using Telbevex.Base.Objects;
using static Telbevex.Base.DataResults.SpreadsheetQuery.QueryColumn;


namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    public class QueryAttributeGeneral : QueryAttributeBase
    {
        #region member(s)
        /// <summary>
        /// Value type of the column, derived from gd: Date, Numeric or String. Any attribute not
        /// listed as date or numeric falls to String.
        /// </summary>
        public DataAtt.DataTypes dt { get; private set; }
        public GeneralDataAttributes gd { get; private set; }

        #endregion
        ///----------------------------------------------------------------------
        ///
        #region constructor(s)

        public QueryAttributeGeneral(GeneralDataAttributes gd) : base(ColTypes.GeneralData)
        {
            this.gd = gd;
            CommonConstructor();
        }
        public QueryAttributeGeneral(string[] ss) : base(ColTypes.GeneralData)
        {
            // ss is the split form of Serialise: ss[0] holds the column type and is not read here,
            // and ss[1] holds the integer value of gd. A number that parses but has no enum member
            // is still accepted; it gets String type and CommonConstructor sets no D for it.
            gd = (GeneralDataAttributes)int.Parse(ss[1]);
            // Must run after gd is assigned, because everything it sets is derived from gd.
            CommonConstructor();
            // Layout is read in place here (not via ExtractLayoutOf) to stay compatible with older serialised columns
            if (ss.Length > 2)
            {
                // Layout fields sit at ss[2..4]. A string holding only the column type and gd
                // leaves Sort_dir, Sort_index and Width untouched. If any layout field is present,
                // all three must be, or reading ss[4] throws IndexOutOfRangeException.
                Sort_dir = int.Parse(ss[2]);
                Sort_index = int.Parse(ss[3]);
                Width = double.Parse(ss[4]);
            }
        }

        /// <summary>
        /// Shared tail of both constructors; it must run after gd is set.
        /// </summary>
        private void CommonConstructor()
        {
            // The enum value doubles as the column id, so two general columns for the same
            // attribute share a UniqueId.
            UniqueId = (int)gd;

            // Sets the display label. Values with no case here, such as ProjectControlStatus and
            // None, get no D from this method.
            switch (gd)
            {
                case GeneralDataAttributes.ActivityId:
                    D = "Activity id";
                    break;
                case GeneralDataAttributes.ActivityType:
                    D = "Activity Type";
                    break;
                case GeneralDataAttributes.ActivityLink:
                    D = "Activity Link";
                    break;
                case GeneralDataAttributes.ActivityRecurringFrequency:
                    D = "Activity Recurring Frequency";
                    break;
                case GeneralDataAttributes.DateCreated:
                    D = "Date Created";
                    break;
                case GeneralDataAttributes.DateModified:
                    D = "Date Last Modified";
                    break;
                case GeneralDataAttributes.DateDue:
                    D = "Due Date";
                    break;
                case GeneralDataAttributes.DaysOverdue:
                    D = "Days Overdue";
                    break;
                case GeneralDataAttributes.DaysUntilDue:
                    D = "Days Until Due";
                    break;
                case GeneralDataAttributes.ExecutionTeam:
                    D = "Execution Team";
                    break;
                case GeneralDataAttributes.SignoffTeams:
                    D = "Sign-off Team(s)";
                    break;
                case GeneralDataAttributes.AssignedTeamMembers:
                    D = "Assigned Team Member(s)";
                    break;
                case GeneralDataAttributes.Milestones:
                    D = "Milestones";
                    break;
                case GeneralDataAttributes.CurrentlySittingWith:
                    D = "Currently Sitting With";
                    break;
                case GeneralDataAttributes.Comments:
                    D = "Comments";
                    break;
                case GeneralDataAttributes.Attachments:
                    D = "Attachments";
                    break;
                case GeneralDataAttributes.PivotTag1:
                    D = "Pivot Tag";
                    break;
                case GeneralDataAttributes.DateLastActivityPDFUploaded:
                    D = "Date Last PDF Uploaded";
                    break;
                case GeneralDataAttributes.AdhocCustomDescription:
                    D = "Custom Description";
                    break;
                case GeneralDataAttributes.ActivityStatus:
                    D = "Status";
                    break;
                case GeneralDataAttributes.ExecutionTeamStatus:
                    D = "Execution Team Status";
                    break;
                case GeneralDataAttributes.LatestMilestone:
                    D = "Latest Milestone";
                    break;
                case GeneralDataAttributes.StatusDate:
                    D = "Status Date";
                    break;
                case GeneralDataAttributes.ChangeLog:
                    D = "Change Log";
                    break;
                default:
                    break;
            }

            // Picks the value type for the column. For example, DateDue gives Date, ActivityId
            // gives Numeric, and Milestones reaches default and gives String.
            switch (gd)
            {
                #region date
                case GeneralDataAttributes.DateCreated:
                case GeneralDataAttributes.DateModified:
                case GeneralDataAttributes.DateDue:
                case GeneralDataAttributes.DateLastActivityPDFUploaded:
                case GeneralDataAttributes.StatusDate:
                    dt = DataAtt.DataTypes.Date;
                    break;
                #endregion

                #region numeric
                case GeneralDataAttributes.DaysOverdue:
                case GeneralDataAttributes.DaysUntilDue:
                case GeneralDataAttributes.ActivityId:
                    dt = DataAtt.DataTypes.Numeric;
                    break;
                #endregion

                #region string
                case GeneralDataAttributes.ExecutionTeam:
                case GeneralDataAttributes.Comments:
                case GeneralDataAttributes.ActivityType:
                case GeneralDataAttributes.Attachments:
                case GeneralDataAttributes.AssignedTeamMembers:
                // The string cases listed above default are for reading only; default already
                // makes them String.
                default:
                    dt = DataAtt.DataTypes.String;
                    break;
                #endregion
            }


        }

        #endregion
        ///----------------------------------------------------------------------
        ///
        #region implements abstracts from base class(es)
        public override string Serialise()
        {
            // Writes colType, gd, Sort_dir, Sort_index and Width joined by Delim1, matching the
            // indexes the string[] constructor reads. Enums are written as integers, so
            // renumbering GeneralDataAttributes changes what saved columns mean.
            return $"{(int)colType}{TelbevexConstants.Delim1}{(int)gd}{TelbevexConstants.Delim1}{Sort_dir}{TelbevexConstants.Delim1}{Sort_index}{TelbevexConstants.Delim1}{Width}";
        }
        #endregion
    }
}
