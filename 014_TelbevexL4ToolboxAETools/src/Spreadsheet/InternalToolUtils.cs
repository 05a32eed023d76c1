/*
 * Converts spreadsheet query results from generated API DTOs into the legacy Base object model.
 * ToLegacyQueryResults is the only entry point outside this class. It copies the id list and the
 * attribute and ruleset lists, then maps each result row through ToLegacyQueryRowRecord, which in
 * turn maps its activity, XObj, data records and planned triples. A null result, nested object or
 * collection gives an empty result, null or an empty list. Activities and rulesets are created by
 * type code through Obj.ObjFromType and then get their data records merged by PopulateSystemAtts.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Spreadsheet;

using System;
using System.Collections.Generic;
using System.Linq;

using Telbevex;
using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Shims;

using CompositeObjects = Telbevex.Base.CompositeObjects;
using Objects = Telbevex.Base.Objects;
using SpreadsheetQuery = Telbevex.Base.DataResults.SpreadsheetQuery;

internal static class InternalToolUtils
{
    /// <summary>
    /// Returns a fresh QueryResults for a null source, never null, so callers need no null check.
    /// </summary>
    public static SpreadsheetQuery.QueryResults ToLegacyQueryResults(this Telbevex_Base_DataResults_SpreadsheetQuery_QueryResults? src)
    {
        var legacy = new SpreadsheetQuery.QueryResults();
        if (src is null)
        {
            return legacy;
        }

        legacy.xo_ids = src.Xo_ids?.ToList() ?? new List<int>();
        legacy.AvailableTemplateAtts = ApiShim.ToLegacyDataAttListFromTelbevexDto(src.AvailableTemplateAtts);
        legacy.AvailablePlannedTypes = ToLegacyActivityRulesetList(src.AvailablePlannedTypes);

        if (src.UnorderedResultList is not null)
        {
            // Rows are appended in source order to the result's UnorderedResultList.
            foreach (var rr in src.UnorderedResultList)
            {
                legacy.UnorderedResultList.Add(ToLegacyQueryRowRecord(rr));
            }
        }

        return legacy;
    }

    private static SpreadsheetQuery.QueryRowRecord ToLegacyQueryRowRecord(Telbevex_Base_DataResults_SpreadsheetQuery_QueryRowRecord src)
    {
        var ai = ToLegacyActivityInstance(src.Ai);
        var xo = ToLegacyXObj(src.Xo);
        var recs = ToLegacyDataRecList(src.DataRecs);
        var planned = ToLegacyTuple3List(src.Planned_records);

        return new SpreadsheetQuery.QueryRowRecord(ai, xo, recs, planned, src.Rs_id);
    }

    private static ActivityInstance? ToLegacyActivityInstance(Telbevex_Base_Objects_ActivityInstance? src)
    {
        if (src is null)
        {
            return null;
        }

        // The concrete type comes from src.A via ObjFromType; if that object is not an
        // ActivityInstance the cast throws InvalidCastException. The enum casts on B and C do not
        // range-check, so unknown numbers pass through unchanged.
        var ai = (ActivityInstance)Obj.ObjFromType((ObjTypes)src.A);
        ai.id = src.Id;
        ai.B = (ActivityRuleset.Category)src.B;
        ai.C = (ActivityInstance.State)src.C;
        ai.D = src.D ?? string.Empty;
        ai.E = src.E;

        PopulateSystemAtts(ai, src.SystemAtts);
        return ai;
    }

    private static XObj? ToLegacyXObj(Telbevex_Base_External_XObj? src)
    {
        if (src is null)
        {
            return null;
        }

        var xo = new XObj
        {
            id = src.Id,
            B = src.B,
            C = src.C,
            D = src.D ?? string.Empty,
            E = src.E,
        };

        // Attributes are appended to the new XObj's own collections, and only when the DTO
        // supplies them.
        if (src.SystemAtts is not null)
        {
            foreach (var a in ApiShim.ToLegacyDataAttListFromTelbevexDto(src.SystemAtts))
            {
                xo.SystemAtts.Add(a);
            }
        }

        if (src.SummaryAtts is not null)
        {
            foreach (var a in ApiShim.ToLegacyDataAttListFromTelbevexDto(src.SummaryAtts))
            {
                xo.SummaryAtts.Add(a);
            }
        }

        // UtcDateTime drops the offset and gives a DateTime of kind Utc; a null timestamp stays
        // null.
        xo.LastModified = src.LastModified?.UtcDateTime;
        xo.Project = src.Project;

        return xo;
    }

    private static List<Objects.DataRec> ToLegacyDataRecList(ICollection<Telbevex_Base_Objects_DataRec>? src)
    {
        var list = new List<Objects.DataRec>();
        if (src is null)
        {
            return list;
        }

        foreach (var r in src)
        {
            // Ids and value are copied as they are; the Dt enum cast is not range-checked.
            list.Add(new Objects.DataRec
            {
                idA = r.IdA,
                idD = r.IdD,
                idO = r.IdO,
                dt = (Objects.DataAtt.DataTypes)r.Dt,
                v = r.V,
            });
        }

        return list;
    }

    private static List<CompositeObjects.Tuples.Tuple3_IntIntInt> ToLegacyTuple3List(ICollection<Telbevex_Base_CompositeObjects_Tuples_Tuple3_IntIntInt>? src)
    {
        var list = new List<CompositeObjects.Tuples.Tuple3_IntIntInt>();
        if (src is null)
        {
            return list;
        }

        foreach (var t in src)
        {
            list.Add(new CompositeObjects.Tuples.Tuple3_IntIntInt(t.Item1, t.Item2, t.Item3));
        }

        return list;
    }

    private static List<ActivityRuleset> ToLegacyActivityRulesetList(ICollection<Telbevex_Base_Objects_ActivityRuleset>? src)
    {
        var list = new List<ActivityRuleset>();
        if (src is null)
        {
            return list;
        }

        // Null entries are skipped, so the returned list may be shorter than the source.
        foreach (var r in src)
        {
            var legacy = ToLegacyActivityRuleset(r);
            if (legacy is not null)
            {
                list.Add(legacy);
            }
        }

        return list;
    }

    private static ActivityRuleset? ToLegacyActivityRuleset(Telbevex_Base_Objects_ActivityRuleset? src)
    {
        if (src is null)
        {
            return null;
        }

        var rs = (ActivityRuleset)Obj.ObjFromType((ObjTypes)src.A);
        rs.id = src.Id;
        rs.B = (ActivityRuleset.Category)src.B;
        rs.C = src.C;
        rs.D = src.D ?? string.Empty;
        rs.E = src.E;

        PopulateSystemAtts(rs, src.SystemAtts);
        return rs;
    }

    /// <summary>
    /// Merges DTO data records into attributes the object already has, matched by attribute id; it
    /// never adds attributes. Example: with existing ids 5 and 7 and DTO ids 7 and 9, only
    /// attribute 7 gets a new DataRec. Id 9 is ignored, as is any DTO entry whose DataRec is null.
    /// </summary>
    private static void PopulateSystemAtts(Obj o, ICollection<Telbevex_Base_Objects_DataAtt>? src)
    {
        if (o is null || src is null)
        {
            return;
        }

        var dest = o.SystemAtts;
        if (dest is null)
        {
            return;
        }

        // If dest holds two attributes with the same id, the later one takes the slot and only it
        // is updated; a repeated id in src overwrites the earlier DataRec.
        var byId = new Dictionary<int, Objects.DataAtt>(dest.Count);
        foreach (var existing in dest)
        {
            byId[existing.id] = existing;
        }

        foreach (var a in src)
        {
            var dto = a.DataRec;
            if (dto is not null && byId.TryGetValue(a.Id, out var target))
            {
                target.DataRec = new Objects.DataRec
                {
                    idA = dto.IdA,
                    idD = dto.IdD,
                    idO = dto.IdO,
                    dt = (Objects.DataAtt.DataTypes)dto.Dt,
                    v = dto.V,
                };
            }
        }
    }
}

// Input for the remove-spreadsheet-column tool.
public sealed record RemoveSpreadsheetColumnInput(string TempTableRef, int ColType, int Param1);
