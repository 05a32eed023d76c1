/*
 * Creates project plans in the AE database and rebuilds them from data rows. Add stores the new
 * plan with its system data first, so that its id exists before the link row is inserted into
 * tblRelToObj.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using System.Data;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EProjectPlan
    {
        public static Base.Objects.ProjectPlan Add(DbConn dbAE, Rel_Team_ActivityInstance team_ai)
        {
            Base.Objects.ProjectPlan ret = new Base.Objects.ProjectPlan();

            var adds = EObj.AddAndReturnIdAndSystemData_backendOnly(ret, dbAE);

            ret.id = adds.Item1;
            ret.SystemAtts = adds.Item2;

            string sql = $"insert into tblRelToObj ([Obj_id], [Rel_id]) values ({ret.id}, {team_ai.id})";
            dbAE.ExNq(sql, 30, true);

            return ret;
        }

        public static Base.Objects.ProjectPlan GetNewObj(DataRow dr)
        {

            Base.Objects.ProjectPlan ret = (Base.Objects.ProjectPlan)Telbevex.Ext.ADO.Extensions.EObj.GetNewObjFromDataRow(null, dr);
            // Fills the plan's system attribute values from the same row.
            EObj.PopulateSystemDataRecs_with_idD(ret, dr);

            return ret;

        }

    }
}
