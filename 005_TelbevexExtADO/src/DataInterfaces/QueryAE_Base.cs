/*
 * Keeps the column list of a query over a per-user global temp table, and leaves the actual SQL to
 * subclasses through abstract hooks. Callers go in order: Step1 seeds the Owner and Name columns
 * and builds the table, Step2 brings the columns in line with a requested attribute list, and
 * Step9 hands every column's attribute to the final load. Columns is shared state that stays null
 * until Step1, and Step2 reads it without a null check. GetDueDateSQLString addresses the same
 * table as ##tempTableRef.
 */
#nullable disable

using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.DataInterfaces
{
    public abstract class QueryAE_Base
    {
        protected int User_id;

        // abstract
        public abstract Task<List<DataAtt>> GetSystemDataRecs(Obj o);
        public abstract Task BuildTempTable(int teamAE_id, string sourceActivityTable);
        public abstract Task AddTemplateAttributeDataColumn(int da_id);
        public abstract Task AddGeneralDataColumn(int gd_id, int proj_id, int teamAE_id);
        public abstract Task AddPlannedColumn(int rs_id);
        public abstract Task RemoveColumn(int colType, int param1);
        public abstract Task<QueryResults> LoadFinalResultsAsync(List<QueryAttributeBase> qabs);
        public abstract Task<List<DataAtt>> FindAllAvailableDataAtts();
        public abstract Task<List<ActivityRuleset>> FindAllPertinentPlannedRulesets();

        /// <summary>
        /// Holds the temp table name without the ## prefix; subclasses may replace it.
        /// </summary>
        public string tempTableRef { get; protected set; }
        public List<QueryColumn> Columns { get; private set; }
        public int ColumnCount { get { return Columns == null ? 0 : Columns.Count; } }

        public QueryAE_Base(int user_id)
        {
            User_id = user_id;
            Random rand = new Random();
            // Random.Next excludes its upper bound, so the suffix is a seven-digit number from
            // 1000000 to 9999998. For user 12 this gives a name such as AE_Q_12_4830215.
            tempTableRef = $"AE_Q_{User_id}_{rand.Next(1000000, 9999999)}";
        }

        /// <summary>
        /// Takes the table name as given and leaves Columns null until Step1 runs.
        /// </summary>
        public QueryAE_Base(string tempTableRef, int user_id)
        {
            User_id = user_id;
            this.tempTableRef = tempTableRef;
        }

        /// <summary>
        /// Matches on both colType and UniqueId, and only for DataAtt, General, Planned and
        /// PlannedAdv. Owner and Name attributes, or any call before Step1, give null.
        /// </summary>
        public QueryColumn GetColumnFromQAB(QueryAttributeBase qab)
        {
            if (Columns == null)
                return null;

            switch (qab.colType)
            {
                case QueryColumn.ColTypes.DataAtt:
                case QueryColumn.ColTypes.General:
                case QueryColumn.ColTypes.Planned:
                case QueryColumn.ColTypes.PlannedAdv:
                    return Columns.FirstOrDefault(c => c.colType == qab.colType && c.qab.UniqueId == qab.UniqueId);
                default: 
                    break;
            }
            return null;
        }

        public List<QueryAttributeBase> GetSelectedAttribs()
        {
            List<QueryAttributeBase> qabs = new List<QueryAttributeBase>();
            if (Columns != null)
                foreach (QueryColumn qc in Columns)
                    qabs.Add(qc.qab);
            return qabs;
        }

        public async Task Step1_BuildInitialTempTableAsync(int teamAE_id, string sourceActivityTable)
        {
            // Replacing the list discards columns from any earlier run, so only Owner and Name
            // remain before the table is built.
            Columns = new List<QueryColumn>();
            Columns.Add(new QueryColumn(new QueryAttributeBasic(QueryColumn.ColTypes.Owner)));
            Columns.Add(new QueryColumn(new QueryAttributeBasic(QueryColumn.ColTypes.Name)));

            await BuildTempTable(teamAE_id, sourceActivityTable);
        }

        public async Task Step2_AddAndRemoveColumns(List<QueryAttributeBase> requested, int proj_id, int teamAE_id)
        {
            List<QueryAttributeBase> needToAdd = new List<QueryAttributeBase>();
            List<QueryAttributeBase> needToRemove = new List<QueryAttributeBase>();
            // Any requested attribute without a matching column is queued here. Types other than
            // DataAtt, General and Planned are skipped by the add switch below and yield no
            // column.
            foreach (QueryAttributeBase qab in requested)
                if (GetColumnFromQAB(qab) == null)
                    needToAdd.Add(qab);

            // Owner, Name and PlannedAdv columns are kept even when they are not requested.
            // Removals are only gathered here, because Columns cannot change while this loop
            // enumerates it.
            foreach (QueryColumn existing in Columns)
                switch (existing.colType)
                {
                    case QueryColumn.ColTypes.Owner:
                    case QueryColumn.ColTypes.Name:
                    case QueryColumn.ColTypes.PlannedAdv:
                        break;
                    default:
                        if (requested.FirstOrDefault(x => x.colType == existing.qab.colType && x.UniqueId == existing.qab.UniqueId) == null)
                            needToRemove.Add(existing.qab);
                        break;
                }

            // No enumeration of Columns is open at this point, so the private RemoveColumn may
            // delete entries from the list.
            foreach (QueryAttributeBase qab in needToRemove)
                await RemoveColumn(qab);

            foreach (QueryAttributeBase qab in needToAdd)
            {
                QueryColumn qc = null;
                switch (qab.colType)
                {
                    case QueryColumn.ColTypes.DataAtt:
                        qc = await Step2a_AddTemplateAttributeDataColumnAsync((QueryAttributeDataAtt)qab);
                        break;

                    case QueryColumn.ColTypes.General:
                        qc = await Step2b_AddGeneralDataColumnAsync((QueryAttributeGeneral)qab, proj_id, teamAE_id);
                        break;

                    case QueryColumn.ColTypes.Planned:
                        qc = await Step2c_AddPlannedColumnAsync((QueryAttributePlannedRuleset)qab);
                        break;

                }
                // Only columns that the subclass was asked to create are recorded, which keeps
                // Columns in step with the table.
                if (qc != null)
                    Columns.Add(qc);
            }
        }

        private async Task<QueryColumn> Step2a_AddTemplateAttributeDataColumnAsync(QueryAttributeDataAtt qab)
        {
            await AddTemplateAttributeDataColumn(qab.da.id);
            // When qab.da.C equals DataTypes.PickList, the attribute's SystemAtts are loaded after
            // its column has been added.
            if (qab.da.C == DataAtt.DataTypes.PickList)
                qab.da.SystemAtts = await GetSystemDataRecs(qab.da);
            return new QueryColumn(qab);
        }

        private async Task<QueryColumn> Step2b_AddGeneralDataColumnAsync(QueryAttributeGeneral qab, int proj_id, int teamAE_id)
        {
            await AddGeneralDataColumn((int)qab.gd, proj_id, teamAE_id);
            return new QueryColumn(qab);
        }

        private async Task<QueryColumn> Step2c_AddPlannedColumnAsync(QueryAttributePlannedRuleset qab)
        {
            await AddPlannedColumn(qab.rs.id);
            return new QueryColumn(qab);
        }

        /// <summary>
        /// Only returns the statement and does not run it. The statement fills gen_DateDue in the
        /// temp table from att_1441_v of the project plan linked through tblRel rows with rtA 34
        /// under parent_id, skipping null or empty values.
        /// </summary>
        protected string GetDueDateSQLString(int parent_id)
        {
            return $@"
update ai set gen_DateDue = att_1441_v 
from ##{tempTableRef} ai 
inner join tblRel team_ai on team_ai.idC = ai.id
inner join tblRelToObj r2o on r2o.Rel_id = team_ai.id
inner join vwProjectPlans pp on pp.id = r2o.Obj_id
where 
team_ai.idC = ai.id
and team_ai.rtA = 34
and team_ai.idP = {parent_id}
and pp.att_1441_v is not null
and pp.att_1441_v <> ''
";
        }

        /// <summary>
        /// For DataAtt, General and Planned attributes, asks the subclass to drop the column by
        /// integer type and UniqueId, then removes the matching column from the list. Null and all
        /// other types leave both the table and the list untouched.
        /// </summary>
        private async Task RemoveColumn(QueryAttributeBase qab)
        {
            if (qab == null)
                return;

            switch (qab.colType)
            {
                case QueryColumn.ColTypes.DataAtt:
                case QueryColumn.ColTypes.General:
                case QueryColumn.ColTypes.Planned:
                    await RemoveColumn((int)qab.colType, qab.UniqueId);
                    break;
                default: 
                    return;
            }

            QueryColumn qc = GetColumnFromQAB(qab);
            if (qc != null)
                Columns.Remove(qc);
        }

        public void DebugColumnOutput(string header)
        {
            foreach (QueryColumn qc in Columns)
            {
            }
        }

        /// <summary>
        /// Passes the attributes in column order, with Owner and Name first as Step1 seeded them;
        /// Columns must not be null.
        /// </summary>
        public async Task<QueryResults> Step9_LoadFinalResultsAsync()
        {
            List<QueryAttributeBase> qabs = new List<QueryAttributeBase>();
            foreach (QueryColumn qc in Columns)
                qabs.Add(qc.qab);
            return await LoadFinalResultsAsync(qabs);
        }
    }
}
