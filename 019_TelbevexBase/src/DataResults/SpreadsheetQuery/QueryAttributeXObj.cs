/*
 * Describes a query column backed by an external XObj, typed as WorldDataSource. It mirrors the
 * planned-ruleset column: UniqueId and label come from xo.id and xo.D, and Serialise and the
 * string[] constructor share a fixed field order.
 */
using Telbevex.Base.External;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
	public class QueryAttributeXObj : QueryAttributeBase
    {
        #region member(s)
        public XObj xo { get; private set; }
        #endregion
        ///----------------------------------------------------------------------
        ///
        #region constructor(s)

        public QueryAttributeXObj(XObj xo) : base(QueryColumn.ColTypes.WorldDataSource)
        {
            this.xo = xo;
            CommonConstructor();
        }
        public QueryAttributeXObj(string[] ss) : base(QueryColumn.ColTypes.WorldDataSource)
        {
            // ss[1..5] rebuild id, B, C, D and E; ss[0] holds the column type and is not read.
            xo = new XObj
            {
                id = int.Parse(ss[1]),
                B = int.Parse(ss[2]),
                C = int.Parse(ss[3]),
                D = ss[4],
                E = int.Parse(ss[5]),
            };
            CommonConstructor();
            // Layout is read in place here (not via ExtractLayoutOf) to stay compatible with older serialised columns
            if (ss.Length > 6)
            {
                // Layout sits after the five object fields, at ss[6..8].
                Sort_dir = int.Parse(ss[6]);
                Sort_index = int.Parse(ss[7]);
                Width = double.Parse(ss[8]);
            }
        }
        private void CommonConstructor()
        {
            // A negative id marks a built-in WorldDataAttributes column. QueryResults uses this
            // id, together with xo.B for LayerName, to decide whether the column takes a pe.data
            // slot. QueryRowRecord uses the id to pick the sort field.
            UniqueId = xo.id;
            D = xo.D;
        }
        #endregion
        ///----------------------------------------------------------------------
        ///
        #region implements abstracts from base class(es)
        public override string Serialise()
        {
            return $"{(int)colType}{TelbevexConstants.Delim1}{xo.id}{TelbevexConstants.Delim1}{xo.B}{TelbevexConstants.Delim1}{xo.C}{TelbevexConstants.Delim1}{xo.D}{TelbevexConstants.Delim1}{xo.E}{TelbevexConstants.Delim1}{Sort_dir}{TelbevexConstants.Delim1}{Sort_index}{TelbevexConstants.Delim1}{Width}";
        }
        #endregion
    }
}
