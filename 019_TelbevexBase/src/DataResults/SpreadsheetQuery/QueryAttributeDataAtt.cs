using System.Collections.Generic;
using System.Text.Json.Serialization;
using Telbevex.Base.Objects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    // The neutral, serverside-ready reference for a TEMPLATE-ATTRIBUTE data column (a data attribute of a
    // template ruleset). The client-side wrapper columns (with a radio button etc.) are very distinct from this.
    public class QueryAttributeDataAtt : QueryAttributeBase
    {
        public DataAtt da { get; private set; }

        // A ruleset can take multiple placements in the activity; placementId identifies the one this qab is for.
        // 'TempTableKey' doesn't use this, because that key is only for the values in the temptable.
        // PlacementUniqueId - client-only.
        [JsonIgnore]
        public int PlacementId { get; set; }
        // PlacementRulesetId - client-only; the column applies only where this ruleset is placed.
        [JsonIgnore]
        public int PlacementRulesetId { get; set; }
        // PlacementLabel - client-only; the unique column header ("ID101 > Equity: Comment").
        [JsonIgnore]
        public string PlacementLabel { get; set; }
        // PlacementSetName - client-only; the set the column's ruleset is placed within.
        [JsonIgnore]
        public string SetName { get; set; }
        // PlacementSectionKey - client-only; which section the column displays under. Null is the ROOT.
        [JsonIgnore]
        public string SectionKey { get; set; }
        // SavedPlacementIds - the placement ids where the user saved this attribute. Null when none were saved.
        [JsonIgnore]
        public List<int> SavedPlacementIds { get; set; }

        // A placed attribute is its own column, even where another version of the same attribute is loaded.
        // PlacementColumnKey - the column key with the placement id as its suffix. Equal to ColumnKey
        // when PlacementId is 0.
        public override string ColumnKey => PlacementId > 0 ? $"{base.ColumnKey}:{PlacementId}" : base.ColumnKey;

        // AppliesToRuleset - whether a record of the given ruleset can carry this attribute.
        // Applicable unless placed for another ruleset.
        public bool AppliesTo(int rulesetId) => !(PlacementRulesetId > 0 && PlacementRulesetId != rulesetId);

        public QueryAttributeDataAtt(DataAtt da) : base(QueryColumn.ColTypes.TemplateAttributeData)
        {
            this.da = da;
            UniqueId = da.id;
            D = da.D;
        }

        // uses Delim1 only
        public QueryAttributeDataAtt(string[] ss) : base(QueryColumn.ColTypes.TemplateAttributeData)
        {
            // Fields 1 to 5 are required; a shorter string or non-numeric id throws rather than
            // returning null.
            da = new DataAtt
            {
                id = int.Parse(ss[1]),  
                B = int.Parse(ss[2]), 
                C = (DataAtt.DataTypes)int.Parse(ss[3]),
                D = ss[4], 
                E = (DataAtt.Category)int.Parse(ss[5]),
            };

            UniqueId = da.id;
            D = da.D;

            // Sort and width are optional but come as a group: seven or eight fields throw.
            if (ss.Length > 6)
            {
                Sort_dir = int.Parse(ss[6]);
                Sort_index = int.Parse(ss[7]);
                Width = double.Parse(ss[8]);
            }

            // the placements the user saved this attribute at
            if (ss.Length > 9 && !string.IsNullOrWhiteSpace(ss[9]))
            {
                List<int> ids = [];
                foreach (string raw in ss[9].Split(','))
                {
                    // Negative, unparsable and repeated ids are skipped; if none is left
                    // SavedPlacementIds stays null.
                    if (int.TryParse(raw, out var id) && id >= 0 && !ids.Contains(id)) ids.Add(id);
                }
                if (ids.Count > 0) SavedPlacementIds = ids;
            }
        }

        /// <summary>The version of this attribute for one ruleset placement - distinguished by PlacementId in ColumnKey,
        /// so a column of it can sit alongside the un-placed version, and its placements, without clobbering either.</summary>
        public QueryAttributeDataAtt ForPlacement(int placementId, int rulesetId, string label, string setName, string sectionKey = null) => new QueryAttributeDataAtt(da)
        {
            PlacementId = placementId,
            PlacementRulesetId = rulesetId,
            PlacementLabel = label,
            SetName = setName,
            SectionKey = sectionKey,
        };

        // The shared 9-field layout: type, the attribute's fields, then sort and width.
        public override string Serialise()
        {
            // Display name D goes in unescaped; a Delim1 inside it shifts every later field when
            // read back.
            string serialised = $"{(int)colType}{TelbevexConstants.Delim1}{da.id}{TelbevexConstants.Delim1}{da.B}{TelbevexConstants.Delim1}{(int)da.C}"
                            + $"{TelbevexConstants.Delim1}{da.D}{TelbevexConstants.Delim1}{(int)da.E}"
                            + $"{TelbevexConstants.Delim1}{Sort_dir}{TelbevexConstants.Delim1}{Sort_index}{TelbevexConstants.Delim1}{Width}";
            // where the user saved the attribute
            List<int> saved = SavedPlacementIds ?? (PlacementId > 0 ? new List<int> { PlacementId } : null);
            if (saved != null && saved.Count > 0) serialised += $"{TelbevexConstants.Delim1}{string.Join(",", saved)}";
            return serialised;
        }
    }
}
