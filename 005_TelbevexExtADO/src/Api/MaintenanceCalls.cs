using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Rel;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Ext.ADO.SP;
using Microsoft.Azure.NotificationHubs;

namespace Telbevex.Ext.ADO.Api
{
    /// <summary>
    /// The negative rtB values of a rel-62 link, naming which property of the linked dad object fills the
    /// attribute (the values that the populator's comments give).
    /// </summary>
    public enum SingleCoreTerminalProperty
    {
        ObjectId = -1,
        Description = -2,
        ConnectorComponentHead = -7,
        ConnectorComponentTail = -8,
    }

    /// <summary>
    /// Pre-population of dad-object-property attributes. Walks a template's linked special
    /// attributes (tblRel rtA = 62 with a negative rtB) and writes the resolved value onto every
    /// activity instance of that template, but only where the value is still empty, the activity
    /// is still open, and no user has ever edited it (tblChanges with SourceTable = 1 and
    /// UserId > 0 for that data row).
    ///
    /// Uses dbDAD (the DAD data database) for the values that live there: -2's Description and
    /// -7/-8's connector components. -1 is the raw object id.
    ///
    /// A failure here must never fail the surrounding call (run-ruleset etc.), so Populate
    /// swallows any exception and just logs it.
    /// </summary>
    public static class ExternalSpecialAttributePopulator
    {
        /// <summary>
        /// Declared but not read anywhere in the populator below.
        /// </summary>
        private const bool AppendSingleCoreTerminal = false;

        /// <summary>
        /// Called after a ruleset has run. Resolves the ruleset's template activity and populates
        /// every activity of that template.
        ///
        /// Returns silently when there is no dad database or the ruleset has no template activity.
        /// </summary>
        public static async Task PopulateForRuleset(DbConn dbAE, DbConn dbDAD, int proj_id, int user_id, int ruleset_id, Action<string> log = null)
        {
            if (dbDAD == null || ruleset_id <= 0) return;

            // tblRel with rtA = attMarker_rel_template links the ruleset (idP) to its template
            // activity (idC). "top 1" picks one row if several exist, and ReadInt turns no row
            // into 0.
            int template_id = ReadInt(dbAE, $@"select top 1 idC from tblRel where idP = {ruleset_id} and rtA = {(int)RelTypes.ActivityRuleset_ActivityTemplate}");
            if (template_id <= 0) return;

            await PopulateForTemplate(dbAE, dbDAD, proj_id, user_id, template_id, log);
        }

        /// <summary>
        /// Populates a single, newly created activity from its template's linked special attributes.
        /// A no-op when there is no dad database or the activity has no template.
        /// </summary>
        public static async Task PopulateForActivity(DbConn dbAE, DbConn dbDAD, int proj_id, int user_id, int ai_id, Action<string> log = null)
        {
            if (dbDAD == null || ai_id <= 0) return;
            var template = EActivityInstance.GetMyTemplate(dbAE, ai_id);
            if (template == null || template.id <= 0) return;
            await Populate(dbAE, dbDAD, proj_id, user_id, template.id, new List<int> { ai_id }, log);
        }

        public static async Task PopulateForTemplate(DbConn dbAE, DbConn dbDAD, int proj_id, int user_id, int template_id, Action<string> log = null)
        {
            if (dbDAD == null || template_id <= 0) return;

            // Finds activity instances in two hops. Any ruleset that links to this template
            // (ar_at) also has ruleset rows (ar_ai) pointing at activities. "distinct" removes an
            // activity that is reached through more than one ruleset.
            var activityIds = ReadIntList(dbAE, $@"
                select distinct ai.id
                from tblRel ar_at
                inner join tblRel ar_ai on ar_at.idP = ar_ai.idP and ar_at.rtA = {(int)RelTypes.ActivityRuleset_ActivityTemplate} and ar_ai.rtA = {(int)RelTypes.ActivityRuleset_ActivityInstance} and ar_at.idC = {template_id}
                inner join tblObj ai on ai.id = ar_ai.idC and ai.a = {(int)ObjTypes.ActivityInstance}");

            // An empty activity list is passed through, and Populate returns on it before any
            // query.
            await Populate(dbAE, dbDAD, proj_id, user_id, template_id, activityIds, log);
        }

        // Shared by the public entry points above. Never throws upward (logs instead).
        private static async Task Populate(DbConn dbAE, DbConn dbDAD, int proj_id, int user_id, int template_id, List<int> activityIds, Action<string> log)
        {
            // dbDAD is checked again because this is also reached from PopulateForActivity, which
            // builds its own list.
            if (dbDAD == null || activityIds == null || activityIds.Count == 0) return;
            try
            {
                // which of this template's attributes are linked to a dad-object property
                // (tblRel rtA=62 where rtB < 0). A template with no linked attributes pays
                // exactly this one read and returns.
                var specialLinks = new List<(int dataAtt_id, int specialId)>();
                // tat keeps only attributes that belong to this template. The 30 is the command
                // timeout in seconds, as in the other ExDt calls here.
                foreach (System.Data.DataRow row in dbAE.ExDt($@"
                select r62.idP as DataAtt_id, r62.rtB as SpecialId
                from tblRel r62
                inner join tblRel tat on tat.rtA = {(int)RelTypes.ActivityTemplate_Attribute} and tat.idP = {template_id} and tat.idC = r62.idP
                where r62.rtA = {(int)RelTypes.Attribute_WorldAttribute} and r62.rtB < 0", 30).Rows)
                {
                    // The casts assume idP and rtB are int columns. Any other type throws, and the
                    // catch below logs it.
                    specialLinks.Add(((int)row["DataAtt_id"], (int)row["SpecialId"]));
                }
                if (specialLinks.Count == 0) return;

                // map every activity in the set to its linked dad object (an activity without
                // one is skipped for the whole attribute set).
                var objByActivity = new Dictionary<int, int>();
                // Ids come from ints, so the joined list is digits and commas only, for example
                // "12,15,40". It is never empty here because of the Count check above.
                string activityIdList = string.Join(",", activityIds);
                foreach (System.Data.DataRow row in dbAE.ExDt($@"
                select idP, rtB from tblRel
                where rtA = {(int)RelTypes.ActivityInstance_WorldObj} and rtB > 0 and idP in ({activityIdList})", 30).Rows)
                {
                    // If an activity has several dad-object rows, the last row read wins.
                    objByActivity[(int)row["idP"]] = (int)row["rtB"];
                }
                if (objByActivity.Count == 0)
                {
                    log?.Invoke($"dad object-property pre-population: {specialLinks.Count} linked attribute(s) on this activity type, but none of its {activityIds.Count} activity(s) are linked to a dad object - nothing to write.");
                    return;
                }

                // Several activities can share one dad object, so fetching each object once keeps
                // the batched fetch small.
                var distinctObjectIds = objByActivity.Values.Distinct().ToList();

                bool needConnectors = specialLinks.Any(s => s.specialId == (int)SingleCoreTerminalProperty.ConnectorComponentHead || s.specialId == (int)SingleCoreTerminalProperty.ConnectorComponentTail);
                bool needDescription = specialLinks.Any(s => s.specialId == (int)SingleCoreTerminalProperty.Description);

                // one batched object fetch, reused for both the Description read (-2) and the
                // connector check — never a per-row query.
                var objById = new Dictionary<int, XObj>();
                if (needDescription || needConnectors)
                {
                    // Skipped when only ObjectId (-1) is linked, since that value needs no lookup.
                    var objs = await Telbevex.Ext.ADO.DADInterop.Obj.GetNewObjs(dbDAD, distinctObjectIds, proj_id);
                    if (objs != null)
                    {
                        foreach (var o in objs)
                        {
                            // Null entries and repeated ids are dropped. The first copy of an id
                            // is kept.
                            if (o != null && !objById.ContainsKey(o.id)) objById[o.id] = o;
                        }
                    }
                }

                var connByObj = new Dictionary<int, (string head, string tail)>();
                if (needConnectors)
                {
                    // Only objects whose B is Connector get head and tail lookups. A non-connector
                    // object yields null for those attributes, so nothing is written.
                    var connectorObjIds = distinctObjectIds.Where(id => objById.TryGetValue(id, out var o) && o.B == (int)DADInterop.DadIds.ObjectTypes.Connector).ToList();
                    if (connectorObjIds.Count > 0)
                    {
                        var blocks = Telbevex.Ext.ADO.DADInterop.Connections.GetBlock_Connectors(connectorObjIds, dbDAD, proj_id);
                        var blocksByConn = new Dictionary<int, List<XHighLevelConn>>();
                        foreach (var b in blocks)
                        {
                            // Blocks are grouped by connector, and each group keeps the order the
                            // blocks came back in. ResolveConnector relies on that order for head
                            // and tail.
                            if (!blocksByConn.TryGetValue(b.Connector_id, out var list))
                            {
                                list = new List<XHighLevelConn>();
                                blocksByConn[b.Connector_id] = list;
                            }
                            list.Add(b);
                        }

                        foreach (int connId in connectorObjIds)
                        {
                            connByObj[connId] = ResolveConnector(dbDAD, proj_id, connId, blocksByConn);
                        }
                    }
                }

                // every candidate (activity, attribute, value) triple, resolved in memory
                // from the maps above.
                var writes = new List<(int ai_id, int attValue_id, string resolvedValue)>();
                foreach (int aiId in activityIds)
                {
                    // An activity with no linked dad object gets no writes at all.
                    if (!objByActivity.TryGetValue(aiId, out var objId)) continue;

                    foreach (var link in specialLinks)
                    {
                        string resolved = ResolveValue(link.specialId, objId, objById, connByObj);
                        // Null or empty values are dropped, so the guarded update never sets a
                        // value to empty.
                        if (!string.IsNullOrEmpty(resolved))
                        {
                            writes.Add((aiId, link.dataAtt_id, resolved));
                        }
                    }
                }

                // The affected-row count can be lower than writes.Count because the SQL guards
                // filter rows out.
                int rows = WriteGuardedBatch(dbAE, writes);
                log?.Invoke($"dad object-property pre-population: {specialLinks.Count} linked attribute(s) over {activityIds.Count} activity(s) - {writes.Count} candidate value(s), {rows} row(s) written (the rest were already filled, edited by a user, or on a closed activity).");
            }
            catch (Exception ex)
            {
                // never fail the surrounding ruleset run; it is already committed by the time
                // we get here, so there is nothing to roll back.
                log?.Invoke($"dad object-property pre-population FAILED (skipped; the ruleset run itself is unaffected): {ex.Message}");
                System.Diagnostics.Trace.TraceError($"ExternalSpecialAttributePopulator.Populate failed (template pre-population skipped): {ex}");
            }
        }

        // A connector needs at least two blocks; the first gives the head component, the second the tail.
        private static (string head, string tail) ResolveConnector(DbConn dbDAD, int proj_id, int connectorId, Dictionary<int, List<XHighLevelConn>> blocksByConn)
        {
            // With fewer than two blocks, both head and tail are null, so neither is written.
            if (!blocksByConn.TryGetValue(connectorId, out var blocks) || blocks.Count < 2) return (null, null);
            string head = blocks[0].Component_Description;
            string tail = blocks[1].Component_Description;
            return (head, tail);
        }

        // The only place that knows which field to read for a given rel-62 target value.
        private static string ResolveValue(int specialId, int objId, Dictionary<int, XObj> objById, Dictionary<int, (string head, string tail)> connByObj)
        {
            // Unknown negative ids return null, which means no write happens for them.
            switch (specialId)
            {
                case (int)SingleCoreTerminalProperty.ObjectId:
                    return objId.ToString();
                case (int)SingleCoreTerminalProperty.Description:
                    // An object that did not come back from the fetch gives null, and no write.
                    return objById.TryGetValue(objId, out var o) ? o.D : null;
                case (int)SingleCoreTerminalProperty.ConnectorComponentHead:
                    return connByObj.TryGetValue(objId, out var htc) ? htc.head : null;
                case (int)SingleCoreTerminalProperty.ConnectorComponentTail:
                    return connByObj.TryGetValue(objId, out var ttc) ? ttc.tail : null;
                default:
                    return null;
            }
        }

        // Batched guarded write: a value is only set where it is still empty, the activity's
        // status (c) is one of 1, 2 or 10, and tblChanges holds no user edit (SourceTable = 1,
        // UserId > 0) for that data row.
        private static int WriteGuardedBatch(DbConn dbAE, List<(int ai_id, int attValue_id, string resolvedValue)> writes)
        {
            if (writes == null || writes.Count == 0) return 0;

            int rows = 0;
            // Each batch of up to 500 rows becomes one UPDATE with a VALUES list. For example,
            // 1,203 writes become three statements of 500, 500 and 203 rows.
            const int batchSize = 500;
            for (int start = 0; start < writes.Count; start += batchSize)
            {
                var batch = writes.Skip(start).Take(batchSize).ToList();
                // Only the string value is escaped. The ids are ints and are inlined directly.
                string values = string.Join(",\n                    ", batch.Select(w => $"({w.ai_id}, {w.attValue_id}, '{Module1.ReturnSQLString(w.resolvedValue, true)}')"));

                string sql = $@"
                update d set d.v = t.val
                from tblDat d
                inner join (values {values}) t(idO, idA, val) on d.idO = t.idO and d.idA = t.idA
                inner join tblObj a on a.id = d.idO and a.a = {(int)ObjTypes.ActivityInstance} and a.c in (1,2,10)
                where (d.v is null or d.v = '')
                  and not exists (select 1 from tblChanges ch where ch.SourceId = d.idD and ch.SourceTable = 1 and ch.UserId > 0)";

                // The row counts from each batch are summed. A failing batch throws after earlier
                // batches have already been applied.
                rows += dbAE.ExNq(sql, 30, true);
            }

            return rows;
        }

        // --- local scalar readers

        private static int ReadInt(DbConn dbAE, string sql)
        {
            var obj = dbAE.ExSc(sql, 30, true);
            // No row or a NULL result maps to 0, and callers treat 0 as "not found".
            if (obj == null || obj == DBNull.Value) return 0;
            return Convert.ToInt32(obj);
        }

        private static List<int> ReadIntList(DbConn dbAE, string sql)
        {
            var result = new List<int>();
            foreach (DataRow row in dbAE.ExDt(sql, 30).Rows)
            {
                // Takes the first column as an int and throws if it is any other type.
                result.Add((int)row[0]);
            }
            return result;
        }
    }

    public static class MaintenanceCalls
    {
        /// <summary>
        /// Runs a ruleset from the backend, then pre-populates the dad-object-property attributes of its template's activities.
        /// </summary>
        public static async Task RunRuleset_backendOnly(DbConn dbAE, int user_id, GenericParams dadParams, int project_id, ActivityRuleset ruleset, DbConn dbDAD = null, Action<string> log = null)
        {
            // 1. Type the ruleset and execute either one of these. This are the only types that may execute rulesets w right now.
            // 2. Log and throw errors upwards.
            try
            {
                // A category not listed here runs nothing, but the populator still runs
                // afterwards.
                switch (ruleset.B)
                {
                    case ActivityRuleset.Category.Planned:
                    case ActivityRuleset.Category.Recurring:
                    case ActivityRuleset.Category.DesignReview:

                        SP.spRunRuleset.Go(dbAE,
                                            ruleset.id,
                                            dadParams
                                           );
                        break;

                    case ActivityRuleset.Category.AdHoc:
                        SP.spRunRulesetForAdhoc.Go(dbAE,
                                                    ruleset.id,
                                                    dadParams
                                                  );
                        break;
                }
                // runs only on this happy path — a pre-population failure is logged-but-not-fatal
                // inside ExternalSpecialAttributePopulator.Populate and never reaches this catch.
                if (dbDAD != null)
                {
                    // Runs only after the ruleset ran without throwing. The populator logs its own
                    // failures instead of throwing.
                    await ExternalSpecialAttributePopulator.PopulateForRuleset(dbAE, dbDAD, project_id, user_id, ruleset.id, log);
                }
                Trace.TraceInformation($"RunRuleset_backendOnly - {project_id} - {ruleset.id} - {ruleset.D} - executed successfully.");
            }
            catch (Exception ex)
            {
                // The message names the rights the stored procedure may need on the server. The
                // caller receives it inside a new, generic Exception.
                var msgError = $"RunRuleset_backendOnly - {project_id} - {ruleset.id} - {ruleset.D} - ERROR - {ex.Message} " +
                $"{Environment.NewLine}" +
                $"Maybe an admin needs to check DDL access and run the following lines:{Environment.NewLine}" +
                $@"
    USE master;

    grant ALTER ANY LINKED SERVER to {dadParams.UserName}
    GO

    grant ALTER ANY login to {dadParams.UserName}
    GO
	
    exec sp_Change_Users_Login 'Auto_Fix','{dadParams.UserName}'
" +
                $"{Environment.NewLine}" +
                "\r\n";

                Trace.TraceError(msgError);

                throw new Exception(msgError);
            }

        }

        public static async Task UpdateActivityDates(DbConn dbAE)
        {
            var sql = $@"exec spUpdateActivityDateTable";
            // The longer 300-second timeout is given to this one procedure.
            dbAE.ExNq(sql, 300);
        }

        /// <summary>
        /// Ref: SimpleAdC01 Page-ID CWS-041
        /// </summary>
        /// <param name="dbAE">db handle for AE database</param>
        /// <param name="summary_parent_ids">summary parent activity ids</param>
        /// <returns></returns>
        public static async Task UpdateActivityStatusAsAt(DbConn dbAE, List<int> summary_parent_ids)
        {
            // update as at status table
            var sql = $@"exec spUpdateActivityStatusAsAtTable";
            // Must run before the summary stages, which build on the refreshed as-at table.
            dbAE.ExNq(sql);

            // Summarise board from bottom-up
            // First stage - call spUpdateActivityStatusSummaryAsAtTable for 0 - evaluate top level summary nodes
            sql = $@"exec spUpdateActivityStatusSummaryAsAtTable 0";
            // Stage 0 evaluates top-level summary nodes. The per-parent calls below follow it.
            dbAE.ExNq(sql);


            // Second stage - call spUpdateActivityStatusSummaryAsAtTable for each summary node
            if (summary_parent_ids != null)
            {
                foreach (var parent in summary_parent_ids)
                {
                    // Non-positive ids are skipped, so 0 is never run twice.
                    if (parent > 0)
                    {
                        sql = $@"exec spUpdateActivityStatusSummaryAsAtTable {parent}";
                        dbAE.ExNq(sql);
                    }
                }
            }
        }
    }
}
