/*
 * Describes a query column for one planned activity ruleset, held in rs. The column takes its
 * UniqueId from rs.id and its label from rs.D. Serialise writes the ruleset's five fields and then
 * the layout, so the string[] constructor can rebuild the column by position.
 */
using Telbevex.Base.Objects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
	public class QueryAttributePlannedRuleset : QueryAttributeBase
    {
        #region member(s)
        public ActivityRuleset rs { get; private set; }
        #endregion
        ///----------------------------------------------------------------------
        ///
        #region constructor(s)

        public QueryAttributePlannedRuleset(ActivityRuleset rs) : base(QueryColumn.ColTypes.PlannedRuleset)
        {
            this.rs = rs;
            CommonConstructor();
        }
        public QueryAttributePlannedRuleset(string[] ss) : base(QueryColumn.ColTypes.PlannedRuleset)
        {
            // ss[0] holds the column type and is skipped. ss[1..5] rebuild the ruleset's id, B, C,
            // D and E in the order Serialise writes them.
            rs = new ActivityRuleset
            {
                id = int.Parse(ss[1]),
                B = (ActivityRuleset.Category)int.Parse(ss[2]),
                C = int.Parse(ss[3]),
                D = ss[4],
                E = int.Parse(ss[5]),
            };
            CommonConstructor();
            // Layout is read in place here (not via ExtractLayoutOf) to stay compatible with older serialised columns
            if (ss.Length > 6)
            {
                // Layout follows the five ruleset fields, at ss[6..8].
                Sort_dir = int.Parse(ss[6]);
                Sort_index = int.Parse(ss[7]);
                Width = double.Parse(ss[8]);
            }
        }

        private void CommonConstructor()
        {
            // QueryRowRecord matches planned records to this column by comparing their Item1 with
            // this id.
            UniqueId = rs.id;
            D = rs.D;
        }
        #endregion
        ///----------------------------------------------------------------------
        ///
        #region implements abstracts from base class(es)
        public override string Serialise()
        {
            return $"{(int)colType}{TelbevexConstants.Delim1}{rs.id}{TelbevexConstants.Delim1}{(int)rs.B}{TelbevexConstants.Delim1}{rs.C}{TelbevexConstants.Delim1}{rs.D}{TelbevexConstants.Delim1}{rs.E}{TelbevexConstants.Delim1}{Sort_dir}{TelbevexConstants.Delim1}{Sort_index}{TelbevexConstants.Delim1}{Width}";
        }
        #endregion
    }
}
