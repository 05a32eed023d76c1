/*
 * Gathers the email attributes stored under a project or team, and reads the footer data record
 * from an already loaded team or project. GetEmailAttributes finds the child matches of the parent
 * id for the relation type carried by Rel_Email_Parent_Attrib. It casts each match to a DataAtt,
 * loads that attribute's system data records, and returns the list; with no matches the list is
 * empty. Each footer overload reads one fixed SystemAtts slot and returns that slot's DataRec, or
 * null when the slot is empty. None of these methods awaits anything, so each finishes
 * synchronously.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EParentEmailSettings
    {
        //***********************************
        public static async Task<List<DataAtt>> GetEmailAttributes(ADO.Connectivity.DbConn dbAE, int proj_or_teamAE_id)
        {
            List<DataAtt> return_attribs = new List<DataAtt>();
            // The relation object only supplies the parent id and its relation type (rtA) to the
            // match query.
            Rel_Email_Parent_Attrib r = new Rel_Email_Parent_Attrib() { idP = proj_or_teamAE_id };
            List<Tier1> child_matches = ERel.GetChildMatches(dbAE, new List<int> { r.idP }, new List<int> { (int)r.rtA }, null, null, null, null);
            if (child_matches == null || child_matches.Count == 0) 
                return return_attribs;

            foreach (Tier1 child_match in child_matches)
            {
                // The cast assumes every matched child is a DataAtt; any other object type throws
                // InvalidCastException.
                DataAtt att = (DataAtt)child_match.o1;
                // System data records are loaded before the attribute is added, so callers get
                // attributes that are ready to read.
                EObj.LoadAndPopulateSystemDataRecs_backendOnly(att, dbAE);
                return_attribs.Add(att);
            }
            return return_attribs;
        }

        //***********************************
        public static async Task<DataRec> GetFooter(Telbevex.Base.Objects.Team loaded_teamAE)
        {
            // Teams keep the footer in slot 2, while projects use slot 8 (below). The slot may be
            // null, in which case null is returned.
            var footer_attrib = loaded_teamAE.SystemAtts[2];
            return footer_attrib != null ? footer_attrib.DataRec : null;
        }

        //***********************************
        public static async Task<DataRec> GetFooter(Telbevex.Base.Objects.Project loaded_projectAE)
        {
            var footer_attrib = loaded_projectAE.SystemAtts[8];
            return footer_attrib != null ? footer_attrib.DataRec : null;
        }
    }
}
