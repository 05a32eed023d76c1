using Telbevex.Base.Objects;
using System;
using System.Text.Json.Serialization;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    // The serverside-ready reference for one column - the data needed to load it, with no UI in it.
    public abstract class QueryAttributeBase
    {
        /// <summary>
        /// Virtual: a data attribute adds its placement id, so several columns can share one
        /// TempTableKey.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public virtual string ColumnKey => $"{(int)colType}:{UniqueId}";

        // Unlike the ColumnKey, the TempTableKey (the key used to look up values from the temp table)
        // is not affected by PlacementId, as the temptable only has one copy of each relevant attribute.
        [System.Text.Json.Serialization.JsonIgnore]
        public string TempTableKey => $"{(int)colType}:{UniqueId}";
        public QueryColumn.ColTypes colType { get; private set; }
        public string D { get; protected set; }                      // user-facing display name

        // The sort applied to this column in the spreadsheet grid.
        public int Sort_dir { get; set; }

        // The column's place in the grid.
        public int Sort_index { get; set; }

        // The width of this column.
        public double Width { get; set; }

        // Transient - true when the Width was read as a positive value, i.e. a width someone chose.
        [System.Text.Json.Serialization.JsonIgnore]
        public bool WidthIsChosen { get; set; }

        // Transient flag - true if the serialised attribute carried the single-line field.
        [System.Text.Json.Serialization.JsonIgnore]
        public bool SingleLine { get; set; }

        // Process object's id if data attribute, else 0.
        [JsonIgnore]
        public int UniqueId { get; protected set; }

        public QueryAttributeBase(QueryColumn.ColTypes colType)
        {
            this.colType = colType;
        }

        public abstract string Serialise();




        // Reads one serialised attribute back; a positive width counts as chosen, and the single-line field is picked up.
        public virtual QueryAttributeBase Deserialise(string input)
        {
            // The reading instance's own type plays no part; the string's first field picks the
            // class.
            QueryAttributeBase qab = DeserialiseEntry(input);
            if (qab != null)
            {
                // A width of zero or less is treated as not chosen.
                qab.WidthIsChosen = qab.Width > 0;
                qab.SingleLine = SpreadsheetSheetRules.HasSingleLineField(input);
            }

            return qab;
        }

        private static QueryAttributeBase DeserialiseEntry(string input)
        {
            if (input == null) return null;

            string[] delimited = input.Split(TelbevexConstants.Delim1);
            if (delimited == null || delimited.Length == 0 || delimited[0] == null || delimited[0].Length == 0) return null;

            // int.TryParse leaves 0 in place when the string doesn't parse.
            int.TryParse(delimited[0], out var colTypeResult);
            QueryColumn.ColTypes ct = (QueryColumn.ColTypes)colTypeResult;

            switch (ct)
            {
                case QueryColumn.ColTypes.None:
                case QueryColumn.ColTypes.Icon:
                case QueryColumn.ColTypes.Description: return new QueryAttributeBasic(ct, delimited);
                case QueryColumn.ColTypes.TemplateAttributeData: return new QueryAttributeDataAtt(delimited);

                case QueryColumn.ColTypes.GeneralData:
                    // General data is refused unless its code parses and is one that is offered,
                    // so unknown codes drop out of a saved set.
                    if (delimited.Length < 2 || !int.TryParse(delimited[1], out var gd_int) || !QueryColumn.IsOfferedGeneral((QueryColumn.GeneralDataAttributes)gd_int))
                        return null;
                    return new QueryAttributeGeneral(delimited);

                case QueryColumn.ColTypes.WorldDataSource: return new QueryAttributeXObj(delimited);
                case QueryColumn.ColTypes.PlannedRuleset: return new QueryAttributePlannedRuleset(delimited);
                default: return null;
            }
        }

        public override string ToString() => $"{D} ({UniqueId}) {colType}";
    }

    // The simple case - an attribute column with nothing in it but a sort direction, a sort place, and a width.
    public class QueryAttributeBasic : QueryAttributeBase
    {
        public QueryAttributeBasic(QueryColumn.ColTypes colType) : base(colType) { }

        public QueryAttributeBasic(QueryColumn.ColTypes colType, string[] ss) : base(colType)
        {
            if (ss != null && ss.Length > 1)
            {
                // Length over 1 is the only check, so a string with two or three fields throws
                // here; parsing uses the current culture.
                Sort_dir = int.Parse(ss[1]);
                Sort_index = int.Parse(ss[2]);
                Width = double.Parse(ss[3]);
            }
        }

        public override string Serialise()
        {
            // Four fields: type, sort direction, sort place, width, all joined by Delim1.
            return $"{(int)colType}{TelbevexConstants.Delim1}{Sort_dir}{TelbevexConstants.Delim1}{Sort_index}{TelbevexConstants.Delim1}{Width}";
        }
    }
}
