/*
 * Converts generated Activity Exchange client DTOs into the legacy Telbevex object model: objects,
 * relations, data attributes and their records, activity lists, pivot trees and call-info
 * envelopes. Objects and relations are built through SafeObjFromType and SafeRelFromType, so an
 * unknown server type id still yields an instance, and the later `as` casts in the activity and
 * pivot-tree paths depend on the typed instance those factories give. System-attribute population
 * fills the slots the object already holds, matched by attribute id. The fault helpers read a
 * call-info's exceptionEncountered flag and Msgs, and throw AeWireFaultException with a short
 * message and a full detail string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AeDto = Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;

namespace Telbevex.L4.Toolbox.Shims;

public static class ApiShim {
    // Server may report ObjectType ids absent from the local enum — fall back
    // to a plain Obj with the type preserved.
    private static Obj SafeObjFromType(int typeId) {
        // Enum.IsDefined guards the cast so the factory is only asked for known types. An
        // exception or a null result from it falls through to the plain Obj below, whose A still
        // holds the raw id.
        if (Enum.IsDefined(typeof(ObjTypes), typeId)) {
            try { var o = Obj.ObjFromType((ObjTypes)typeId); if (o != null) return o; } catch { }
        }
        return new Obj { A = (ObjTypes)typeId };
    }
    /// <summary>
    /// Mirrors SafeObjFromType for relations. A defined RelTypes value goes to Rel.RelFromType; an
    /// undefined id, a thrown exception or a null result gives a bare Rel whose rtA holds the raw
    /// id.
    /// </summary>
    private static Base.Rel.Rel SafeRelFromType(int rtA) {
        if (Enum.IsDefined(typeof(Base.Rel.RelTypes), rtA)) {
            try { var r = Base.Rel.Rel.RelFromType((Base.Rel.RelTypes)rtA); if (r != null) return r; } catch { }
        }
        return new Base.Rel.Rel { rtA = (Base.Rel.RelTypes)rtA };
    }

    /// <summary>
    /// The typed instance is built first and the scalar fields are copied over it, with a null D
    /// becoming an empty string. id is set before the atts are populated because
    /// PopulateSystemAttsFromGeneric stamps o.id into each record.
    /// </summary>
    public static Obj ToLegacyObjFromGeneric(AeDto.Telbevex_L1_Objects_GenericObj? src) {
        if (src == null) return null;
        Obj obj = SafeObjFromType(src.A);
        obj.id = src.Id;
        obj.B = src.B;
        obj.C = src.C;
        obj.D = src.D ?? string.Empty;
        obj.E = src.E;
        PopulateSystemAttsFromGeneric(obj, src.SystemAtts);
        return obj;
    }

    public static Obj ToLegacyObjFromTelbevex(AeDto.Telbevex_Base_Objects_Obj? src) {
        if (src == null) return null;
        Obj obj = SafeObjFromType((int)src.A);
        obj.id = src.Id;
        obj.B = src.B;
        obj.C = src.C;
        obj.D = src.D ?? string.Empty;
        obj.E = src.E;
        // Unlike the generic path, atts here are matched by position: the i-th incoming att fills
        // the i-th existing slot. i advances even when an att or its record is null, so such an
        // entry leaves its slot untouched instead of shifting later ones. Atts beyond the slot
        // count are dropped.
        if (src.SystemAtts != null) {
            int i = 0;
            foreach (var att in src.SystemAtts) {
                var rec = att?.DataRec;
                if (rec != null && obj.SystemAtts.Count > i) {
                    obj.SystemAtts[i].DataRec = new DataRec {
                        dt = (DataAtt.DataTypes)rec.Dt, idA = rec.IdA, idD = rec.IdD, idO = rec.IdO, v = rec.V,
                    };
                }
                i++;
            }
        }
        return obj;
    }

    // Activity-surface form (AE_SimpleObjRow).
    public static Obj ToLegacyObjFromSimple(AeDto.Telbevex_L3_Operations_AE_SimpleObjRow? src) {
        if (src == null) return null;
        Obj obj = SafeObjFromType(src.A);
        obj.id = src.Id;
        obj.B = src.B;
        obj.C = src.C;
        obj.D = src.D ?? string.Empty;
        obj.E = src.E;
        return obj;
    }

    // Activity records, each given its type path looked up by activity Id.
    public static List<ActivityInstance> ActivitiesFromMyForXObj(AeDto.Telbevex_L3_Operations_AE_ActivityMyForXObjOutput? output) {
        var list = new List<ActivityInstance>();
        if (output?.Activities == null) return list;
        // A later row with the same ActivityId overwrites an earlier one. Blank paths are skipped,
        // so those activities end up with a null TypePath.
        var pathById = new Dictionary<int, string>();
        if (output.TypePaths != null)
            foreach (var row in output.TypePaths)
                if (row != null && !string.IsNullOrWhiteSpace(row.Path))
                    pathById[row.ActivityId] = row.Path;
        foreach (var r in output.Activities) {
            // Rows whose converted object is not an ActivityInstance are dropped rather than
            // returned.
            var act = ToLegacyObjFromSimple(r) as ActivityInstance;
            if (act == null) continue;
            act.TypePath = pathById.TryGetValue(act.id, out var p) ? p : null;
            list.Add(act);
        }
        return list;
    }

    // Fills the object's pre-seeded DataAtt slots from the given
    // system atts, matching by att id (order-independent).
    public static void PopulateSystemAttsFromGeneric(Obj o, ICollection<AeDto.Telbevex_L1_Objects_SystemAtt>? src) {
        if (o == null || src == null) return;
        var slots = o.SystemAtts;
        if (slots == null) return;
        // Slots are indexed by id once, so each incoming att is a single lookup. If two slots
        // share an id, the later one wins and the earlier one is never filled.
        var byId = new Dictionary<int, DataAtt>(slots.Count);
        foreach (var s in slots) byId[s.id] = s;
        foreach (var att in src) {
            // Atts without a Definition, or whose id has no slot, are ignored. A matched att with
            // no DataRec still gets a record, with idD 0 and a null value.
            if (att.Definition == null) continue;
            if (!byId.TryGetValue(att.Definition.Id, out var slot)) continue;
            var rec = att.DataRec;
            // The data type comes from the slot's own C rather than from the server. idO is the
            // object's id, so o.id must be set before this call.
            slot.DataRec = new DataRec {
                idA = att.Definition.Id, idO = o.id, idD = rec?.RowId ?? 0,
                dt = slot.C, v = rec?.Value?.Raw,
            };
        }
    }

    public static void PopulateSystemAttsFromSimple(Obj o, ICollection<AeDto.Telbevex_L3_Operations_AE_SimpleObjAtt>? src) {
        if (o == null || src == null) return;
        var slots = o.SystemAtts;
        if (slots == null) return;
        var byId = new Dictionary<int, DataAtt>(slots.Count);
        foreach (var s in slots) byId[s.id] = s;
        foreach (var att in src) {
            // Same id matching as the generic version, but the ids, type and value all come from
            // the flat att row; only idO is taken from the object.
            if (!byId.TryGetValue(att.IdA, out var slot)) continue;
            slot.DataRec = new DataRec {
                idA = att.IdA, idD = att.IdD, idO = o.id,
                dt = (DataAtt.DataTypes)att.Dt, v = att.V,
            };
        }
    }

    public static List<DataAtt> PopulateSystemAtts(Obj o, IReadOnlyList<DataAtt>? loaded) {
        loaded ??= Array.Empty<DataAtt>();
        // Clearing SystemAtts and reading it back decides the path. If the object then exposes a
        // non-empty slot set, each slot is filled from loaded and that set is returned. Otherwise
        // the loaded list becomes the object's SystemAtts.
        o.SystemAtts = null;
        var slots = o.SystemAtts;
        if (slots != null && slots.Count > 0) {
            foreach (var slot in slots) {
                // Each slot takes the first loaded entry with its id and a non-null DataRec, or
                // null if there is none. A null loaded is treated as empty, so every slot's record
                // is cleared.
                slot.DataRec = loaded.FirstOrDefault(d => d != null && d.id == slot.id && d.DataRec != null)?.DataRec;
            }
            return slots;
        }
        // A List argument is stored by reference, not copied, so later changes to it show through
        // the object.
        var hydrated = loaded as List<DataAtt> ?? loaded.ToList();
        o.SystemAtts = hydrated;
        return hydrated;
    }

    public static Base.Rel.Rel ToLegacyRelFromGeneric(AeDto.Telbevex_L1_Objects_GenericRel? src) {
        if (src == null) return null;
        var rel = SafeRelFromType(src.RtA);
        rel.id = src.Id;
        rel.idP = src.ParentId;
        rel.idC = src.ChildId;
        rel.rtB = src.RtB;
        rel.rtC = src.RtC;
        rel.Seq = src.Seq;
        return rel;
    }

    /// <summary>
    /// A null source gives an empty list. Null entries convert to null and are skipped, so the
    /// result can be shorter than the input.
    /// </summary>
    public static List<Base.Rel.Rel> ToLegacyRels(ICollection<AeDto.Telbevex_L1_Objects_GenericRel>? src) {
        var list = new List<Base.Rel.Rel>();
        if (src == null) return list;
        foreach (var r in src) {
            var rel = ToLegacyRelFromGeneric(r);
            if (rel != null) list.Add(rel);
        }
        return list;
    }

    /// <summary>
    /// Twin of ToLegacyRelFromGeneric for the relation-row DTO. Both go through SafeRelFromType, so
    /// a mapping change must be made in both.
    /// </summary>
    public static Base.Rel.Rel ToLegacyRelFromTelbevexRow(AeDto.Telbevex_L3_Operations_Telbevex_TelbevexRelRow? src) {
        if (src == null) return null;
        var rel = SafeRelFromType(src.RtA);
        rel.id = src.Id;
        rel.idP = src.ParentId;
        rel.idC = src.ChildId;
        rel.rtB = src.RtB;
        rel.rtC = src.RtC;
        rel.Seq = src.Seq;
        return rel;
    }

    /// <summary>
    /// Same null handling as ToLegacyRels, applied to the row form.
    /// </summary>
    public static List<Base.Rel.Rel> ToLegacyRelsFromTelbevexRows(ICollection<AeDto.Telbevex_L3_Operations_Telbevex_TelbevexRelRow>? src) {
        var list = new List<Base.Rel.Rel>();
        if (src == null) return list;
        foreach (var r in src) {
            var rel = ToLegacyRelFromTelbevexRow(r);
            if (rel != null) list.Add(rel);
        }
        return list;
    }

    /// <summary>
    /// row itself is not null-checked. A null Rel or ChildObj gives a null rel0 or o1. hasChildren
    /// only records whether the count is positive, e.g. 3 gives true and 0 gives false.
    /// </summary>
    public static Base.CompositeObjects.Tier1 ToLegacyTier1(AeDto.Telbevex_L3_Operations_RelTier1Row row) =>
        new() {
            rel0 = ToLegacyRelFromGeneric(row.Rel),
            o1 = ToLegacyObjFromGeneric(row.ChildObj),
            hasChildren = row.HasChildrenCount > 0,
        };

    public static List<DataAtt> ToLegacyDataAttsFromSystemAtts(
        ICollection<AeDto.Telbevex_L1_Objects_SystemAtt>? src, int objTypeId) {
        var list = new List<DataAtt>();
        if (src == null) return list;
        foreach (var s in src) {
            // A missing Definition gives kind 0, id 0 and an empty name, and that kind is also
            // stamped on the record. B takes the caller's objTypeId and E is System for every att.
            var kind = (DataAtt.DataTypes)(s.Definition != null ? (int)s.Definition.DataKind : 0);
            var a = new DataAtt {
                id = s.Definition?.Id ?? 0,
                B = objTypeId,
                C = kind,
                D = s.Definition?.Name ?? string.Empty,
                E = DataAtt.Category.System,
            };
            if (s.DataRec != null)
                a.DataRec = new DataRec { idA = s.DataRec.AttId, idD = s.DataRec.RowId, idO = s.DataRec.ObjId, dt = kind, v = s.DataRec.Value?.Raw };
            list.Add(a);
        }
        return list;
    }

    // Telbevex_Base_Objects_DataAtt → legacy List<DataAtt>, field-for-field
    // (incl. DataRec and nested SystemAtts).
    public static List<DataAtt> ToLegacyDataAttListFromTelbevexDto(ICollection<AeDto.Telbevex_Base_Objects_DataAtt>? src) {
        var list = new List<DataAtt>();
        if (src == null) return list;
        foreach (var a in src) {
            var d = new DataAtt {
                id = a.Id,
                B = a.B,
                C = (DataAtt.DataTypes)a.C,
                D = a.D ?? string.Empty,
                E = (DataAtt.Category)a.E,
                SetId = a.SetId,
                SetName = a.SetName,
                Slot = a.Slot,
                ShadowOfId = a.ShadowOfId,
            };
            if (a.DataRec != null)
                d.DataRec = new DataRec {
                    idA = a.DataRec.IdA, idD = a.DataRec.IdD, idO = a.DataRec.IdO,
                    dt = (DataAtt.DataTypes)a.DataRec.Dt, v = a.DataRec.V,
                };
            // Carry populated SystemAtts through.
            if (a.SystemAtts is { Count: > 0 }) {
                // Nested atts are converted by recursing into this method, then handed to
                // PopulateSystemAtts. That call either fills the slots the new DataAtt exposes or
                // stores the converted list as its SystemAtts.
                PopulateSystemAtts(d, ToLegacyDataAttListFromTelbevexDto(a.SystemAtts));
            }
            list.Add(d);
        }
        return list;
    }

    /// <summary>PivotTree load output → legacy
    /// PivotTree.PivotTree + dimensions (Levels) + scopes (Scopes) + type filter
    /// picks. Null when the output or PivotTree root is missing.</summary>
    public static PivotTree? ToLegacyPivotTree(
        AeDto.Telbevex_L3_Operations_AE_PivotTreeLoadedOutput? output) {
        if (output?.PivotTree == null) return null;
        // A root whose type is not PivotTree makes the whole result null. Levels and scopes of the
        // wrong type are skipped instead, so the tree may hold fewer of them than the output.
        var tree = ToLegacyObjFromSimple(output.PivotTree) as PivotTree;
        if (tree == null) return null;
        PopulateSystemAttsFromSimple(tree, output.PivotTreeSystemAtts);
        // Levels, and each level's Scopes, start as new empty lists, so callers get empty lists
        // rather than null when the output has none.
        tree.Levels = new List<PivotTreeLevel>();
        if (output.Levels != null) {
            foreach (var lvl in output.Levels) {
                var level = ToLegacyObjFromSimple(lvl.Level) as PivotTreeLevel;
                if (level == null) continue;
                PopulateSystemAttsFromSimple(level, lvl.LevelSystemAtts);
                level.Scopes = new List<PivotTreeLevelScope>();
                if (lvl.Scopes != null) {
                    foreach (var sp in lvl.Scopes) {
                        var scope = ToLegacyObjFromSimple(sp.Scope) as PivotTreeLevelScope;
                        if (scope == null) continue;
                        PopulateSystemAttsFromSimple(scope, sp.ScopeSystemAtts);
                        // Params are copied into new lists, so editing them leaves the DTO
                        // collections unchanged. A null source gives an empty list.
                        scope.Params = sp.Params != null ? new List<int>(sp.Params) : new List<int>();
                        scope.ParamsThatAreDates = sp.ParamsThatAreDates != null
                            ? new List<int>(sp.ParamsThatAreDates) : new List<int>();
                        level.Scopes.Add(scope);
                    }
                }
                tree.Levels.Add(level);
            }
        }
        // Each pick's path falls back to its name, then to empty text. A null TypeFilterPicks
        // gives an empty list.
        tree.TypeFilterPicks = output.TypeFilterPicks?
            .Select(p => new PivotTreeTypeFilter.Pick(p.Id, p.Name ?? string.Empty,
                p.Path ?? p.Name ?? string.Empty, p.IsFolder, p.TypeCount))
            .ToList()
            ?? new List<PivotTreeTypeFilter.Pick>();
        return tree;
    }

    // ---- callinfo / wire-fault plumbing --------------------------------------
    /// <summary>Outcomes are reported IN the callinfo
    /// (callinfo.exceptionEncountered), so a call whose callinfo reports a fault
    /// must never be read as success. Throws <see cref="AeWireFaultException" />;
    /// returns normally for a healthy (or null/absent) callinfo.</summary>
    /// <param name="callinfo">Telbevex_Base_TrafficRouterCallInfo (envelope root).</param>
    /// <param name="operationLabel">Human-readable op name for the message,
    /// e.g. "Obj_CreateOrUpdate".</param>
    public static void ThrowIfFaulted(AeDto.Telbevex_Base_TrafficRouterCallInfo? callinfo, string operationLabel) {
        // For a null callinfo the null-conditional yields null, which is not true, so the call
        // returns; only an explicit true throws. The exception carries the short message, the full
        // joined Msgs and a legacy copy of the callinfo.
        if (callinfo?.ExceptionEncountered != true) return;
        throw new AeWireFaultException(
            $"{operationLabel} failed: {TopLevelFaultMessage(callinfo)}",
            $"{operationLabel} returned exceptionEncountered=true: {FaultDetail(callinfo)}",
            ToLegacyCallInfo(callinfo, operationLabel));
    }

    /// <summary>Human-readable fault detail from a callinfo's
    /// Msgs collection (all joined). Used by <see cref="ThrowIfFaulted" /> and by
    /// callers reporting a wire-level failure.</summary>
    public static string FaultDetail(AeDto.Telbevex_Base_TrafficRouterCallInfo? callinfo) {
        var msgs = callinfo?.Msgs;
        // Null entries in Msgs join as empty text. An empty or missing collection gives "no
        // detail".
        return msgs != null && msgs.Count > 0 ? string.Join(" | ", msgs) : "no detail";
    }

    /// <summary>The actionable server fault of a callinfo's Msgs: the plain
    /// messages that are neither "Error: " detail blocks nor stack lines, joined.
    /// Falls back to the last "Error: " block's first line, stripped of a leading
    /// exception-type prefix, else "no detail".</summary>
    public static string TopLevelFaultMessage(AeDto.Telbevex_Base_TrafficRouterCallInfo? callinfo) {
        var msgs = callinfo?.Msgs;
        if (msgs == null || msgs.Count <= 0) return "no detail";

        // Plain messages win: every entry that neither starts with "Error: " nor trims to a
        // leading "at " is kept in order, and all of them are joined.
        var actionable = msgs
            .Where(m => m != null && !m.StartsWith("Error: ", StringComparison.Ordinal)
                                  && !m.TrimStart().StartsWith("at ", StringComparison.Ordinal))
            .ToList();
        if (actionable.Count > 0) return string.Join(" | ", actionable);

        // Example: for Msgs ["Error: System.InvalidOperationException: Bad state\n   at X", "   at
        // Y"], no entry is actionable. The first line of the last error block is
        // "System.InvalidOperationException: Bad state", and the regex strips the type prefix to
        // give "Bad state".
        var errorBlock = msgs.LastOrDefault(m => m?.StartsWith("Error: ", StringComparison.Ordinal) == true);
        if (errorBlock == null) return "no detail";
        // A split count of 2 stops at the first \r or \n, so only the block's first line is kept.
        var firstLine = errorBlock["Error: ".Length..].Split(new[] { '\r', '\n' }, 2)[0];
        var message = System.Text.RegularExpressions.Regex.Replace(firstLine,
            @"^[\w.]+Exception:\s*", string.Empty);
        // If stripping leaves nothing, as for a line that is only "FooException:", the unstripped
        // line is returned instead.
        return message.Length > 0 ? message : firstLine;
    }

    /// <summary>Projects the generated callinfo DTO onto the legacy
    /// <see cref="TrafficRouterCallInfo" /> shape — exceptionEncountered,
    /// duplicatePayloadId, Msgs, elapsed, result_int/str/ints, timestamps.
    /// Returns a bare callinfo when the input is null.</summary>
    public static TrafficRouterCallInfo ToLegacyCallInfo(
        AeDto.Telbevex_Base_TrafficRouterCallInfo? callinfo, string caller) {
        // The caller label reaches the constructor even for a null input. Scalars are always
        // copied, while result_ints, msgs and timestamps are touched only when the source is
        // non-empty, so the constructor's values stay otherwise.
        var legacy = new TrafficRouterCallInfo(caller);
        if (callinfo == null) return legacy;
        legacy.exceptionEncountered = callinfo.ExceptionEncountered;
        legacy.duplicatePayloadId = callinfo.DuplicatePayloadId;
        legacy.elapsed = callinfo.Elapsed;
        legacy.result_int = callinfo.Result_int;
        legacy.result_str = callinfo.Result_str;
        if (callinfo.Result_ints is { Count: > 0 } ints)
            legacy.result_ints = new List<int>(ints);
        if (callinfo.Msgs is { Count: > 0 } msgs)
            legacy.msgs.AddRange(msgs);
        if (callinfo.Timestamps is { Count: > 0 } ts)
            foreach (var t in ts)
                if (t != null)
                    legacy.timestamps.Add(new Base.CompositeObjects.Tuples.Tuple2_DoubleString(t.Item1, t.Item2));
        return legacy;
    }
}
