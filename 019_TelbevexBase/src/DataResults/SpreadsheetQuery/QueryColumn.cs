/*
 * Wraps one QueryAttributeBase as a spreadsheet column. From the attribute's column type it fixes
 * the header text, the count of data columns the column spans, whether cells can be edited and,
 * for picklist template attributes, the dropdown items. Equality and hashing go through the
 * attribute's colType and ColumnKey, so two QueryColumn objects built from separate attribute
 * objects with the same key compare equal. The nested enums are the integer codes written into
 * serialised columns. The static helpers classify general attributes for sorting and for deciding
 * which saved columns are still offered.
 */
using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    public class QueryColumn
    {
        #region member(s)
        /// <summary>
        /// Set per column type in the constructor; None and unlisted types leave it at 0.
        /// </summary>
        public int dataCols { get; private set; }
        public string header { get; private set; }
        public bool isEditable
        {
            get;
            private set;
        }
        /// <summary>
        /// The constructor never sets this, so it starts false until a caller sets it.
        /// </summary>
        public bool isVisible
        {
            get;
            set;
        }
        public QueryAttributeBase qab { get; private set; }

        /// <summary>
        /// Forwarded from the attribute, so the column type is fixed by whichever QueryAttribute
        /// subclass was passed in.
        /// </summary>
        public ColTypes colType => qab.colType;

        // for PICKLIST & other DropDowns etc
        public List<string> PicklistItems
        {
            // Stays null unless the column is a picklist template attribute that has picklist
            // data.
            get;
            private set;
        }
        #endregion
        ///----------------------------------------------------------------------
        ///
        #region constructor(s)

        public QueryColumn(QueryAttributeBase qab)
        {
            this.qab = qab;

            // Header, span and editability are set per type; only Description and
            // TemplateAttributeData columns become editable.
            switch (qab.colType)
            {
                case ColTypes.None:
                    header = "";
                    break;
                case ColTypes.Icon:
                    dataCols = 0;
                    header = "";
                    break;
                case ColTypes.Description:
                    dataCols = 7;
                    header = "Activity";
                    isEditable = true;
                    break;
                // Precondition: qab must be a QueryAttributeDataAtt, or the cast below throws
                // InvalidCastException.
                case ColTypes.TemplateAttributeData:
                    dataCols = 2;
                    header = qab.D;
                    isEditable = true;

                    // If it's a template attribute add any PickList items to the QC
                    var tadtma = (QueryAttributeDataAtt)qab;

                    // The picklist items live in SystemAtts[2], so a list with only one or two
                    // entries has no picklist.
                    if (tadtma.da.SystemAtts != null && tadtma.da.SystemAtts.Count > 2 &&
                        tadtma.da.C == DataAtt.DataTypes.PickList && tadtma.da.SystemAtts[2].DataRec != null)
                    {

                        var drPicklist = tadtma.da.SystemAtts[2].DataRec;
                        if (drPicklist != null)
                        {
                            // Items are separated by ';'. For example, "Low;Medium;High" gives
                            // three entries, and empty segments such as one after a trailing ';'
                            // are kept as empty strings.
                            var items = drPicklist.vString().Split(';');
                            this.PicklistItems = new List<string>(items);
                        }

                    }
                    break;
                case ColTypes.GeneralData:
                    dataCols = 1;
                    header = qab.D;
                    break;
                case ColTypes.WorldDataSource:
                    dataCols = 1;
                    header = qab.D;
                    break;
                case ColTypes.PlannedRuleset:
                    dataCols = 2;
                    header = qab.D;

                    var _qapr =
                        ((QueryAttributePlannedRuleset)qab).rs.SystemAtts[0].DataRec?.vString()
                        ;

                    break;
                // Types without a case, including any integer cast to ColTypes that has no member,
                // get the header "Undefined".
                default:
                    header = "Undefined";
                    break;
            }
        }

        #endregion
        ///----------------------------------------------------------------------
        ///
        #region override(s)

        public override bool Equals(object obj)
        {
            // Only a QueryColumn or a subclass of it gets past this test, so the cast below cannot
            // fail.
            if (null == obj || !(obj is QueryColumn))
                return false;
            QueryColumn other = (QueryColumn)obj;
            // The type is compared first, so equal ColumnKey strings from different column types
            // stay distinct.
            if (other.qab.colType != colType)
                return false;
            return other.qab.ColumnKey == qab.ColumnKey;
        }

        public override int GetHashCode()
        {
            // The hash uses ColumnKey alone. Equal columns always share a key, so they hash alike.
            return qab?.ColumnKey.GetHashCode() ?? 0;
        }
        public override string ToString()
        {
            return qab.ToString();
        }
        #endregion
        ///----------------------------------------------------------------------
        ///
        #region enums
        public enum ColTypes
        {
            /// <summary>
            /// These integers are the first field of every serialised column, so existing numbers
            /// must not change.
            /// </summary>
            None = 0,
            Icon = 1,
            Description = 2,
            TemplateAttributeData = 3,
            GeneralData = 4,
            WorldDataSource = 5,
            PlannedRuleset = 6
        }
        public enum GeneralDataAttributes
        {
            /// <summary>
            /// QueryAttributeGeneral.Serialise writes these as integers. Removing or renumbering a
            /// value makes saved columns parse to a different or undefined attribute, which
            /// IsOfferedGeneral then reports as not offered.
            /// </summary>
            None = 0,
            DateCreated = 1,
            DateModified = 2,
            DateDue = 3,
            ExecutionTeam = 4,
            Comments = 5,
            DaysOverdue = 6,
            DaysUntilDue = 7,
            ActivityId = 8,
            ActivityType = 9,
            Attachments = 10,
            AssignedTeamMembers = 11,
            DateLastActivityPDFUploaded = 12,
            ActivityRecurringFrequency = 13,
            Milestones = 14,
            PivotTag1 = 15,
            SignoffTeams = 16,
            ActivityLink = 17,
            CurrentlySittingWith = 18,
            AdhocCustomDescription = 19,
            ActivityStatus = 20,
            ExecutionTeamStatus = 21,
            ProjectControlStatus = 22,
            LatestMilestone = 23,
            StatusDate = 24,
            ChangeLog = 25,
        }

        public enum WorldDataAttributes
        {
            /// <summary>
            /// QueryResults treats a WorldDataSource column with a negative UniqueId as one of
            /// these built-ins. QueryRowRecord switches on these values to choose the sort field.
            /// </summary>
            id = -1,
            TagName = -2,
            LayerName = -3,
            LayerLinks = -4,
            HyperlinkObject = -5,
            HyperlinkDocument = -6,
            ConnectorFrom = -7,
            ConnectorTo = -8,
            KedgeThingType = -9,
        }

        #endregion
        ///----------------------------------------------------------------------
        /// Special attribute ids
        public const int Special_Xo_Attribute_id = -1;
        public const int Special_Kedge_Attribute_id = -2;
        public const int Special_Kedge_Hierarchy_id = -3;

        /// <summary>
        /// QueryResults gives these attributes no dataRecs index when counting columns, and
        /// QueryRowRecord never reads dataRecs for them.
        /// </summary>
        public static bool IsClientSide(GeneralDataAttributes gd)
        {
            switch (gd)
            {
                case GeneralDataAttributes.ActivityLink:
                case GeneralDataAttributes.ActivityStatus:
                case GeneralDataAttributes.ExecutionTeamStatus:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Both status views are also client side, so callers test this first to sort them by
        /// status rank.
        /// </summary>
        public static bool IsStatusView(GeneralDataAttributes gd)
        {
            return gd == GeneralDataAttributes.ActivityStatus
                   || gd == GeneralDataAttributes.ExecutionTeamStatus;
        }

        ///For caller to know whether to remove column
        public static bool IsOfferedGeneral(QueryColumn.GeneralDataAttributes gd)
        {
            // These two values are checked before IsDefined because both are defined yet no longer
            // wanted. Any other value, for example 99 read from an old saved column, is offered
            // only if the enum still has a member for it.
            switch (gd)
            {
                // No longer offered as query columns
                case GeneralDataAttributes.None:
                case GeneralDataAttributes.ProjectControlStatus:
                    return false;
            }

            var enumType = typeof(GeneralDataAttributes);
            return System.Enum.IsDefined(enumType, gd);

        }
        ///----------------------------------------------------------------------
    }
}
