using System;
using System.Collections.Generic;
using System.Linq;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;

namespace Telbevex.L4.Toolbox.Shims;

/// <summary>
/// Maps the L3 manifest output into the legacy ActivityFullyLoaded
/// shape, so existing L5 code paths continue to compile while we migrate them one page
/// at a time.
/// </summary>
public static class AflProjections
{
    /// <summary>
    /// Builds an ActivityFullyLoaded object from the L3 generated row buffer
    /// plus optional local extrinsic state (lastModifiedTicks and team-specific boolean flags).
    /// These flags mirror the legacy server-side logic so the page can compute
    /// button visibility without needing extra L1 calls.
    /// </summary>
    public static ActivityFullyLoaded BuildLegacyAfl(
        Telbevex_L3_Operations_AE_LoadActivityFullyOutput src,
        long?  lastModifiedTicks,
        int    teamAeId,
        Telbevex.Base.TelbevexConstants.TelbevexRoles role)
    {
        var afl = new ActivityFullyLoaded
        {
            Activity               = ToActivityInstance(
                                         src.Activity,
                                         src.ActivitySystemAtts,
                                         src.Assignments,
                                         src.InstanceData,
                                         src.TemplateAtts),
            ActivityRuleset        = ToActivityRuleset(src.Ruleset),
            rs_ai                  = ToTypedRel<Rel_ActivityRuleset_ActivityInstance>(src.RulesetRel),
            ActivityTemplate       = ToActivityTemplate(
                                         src.Template,
                                         src.TemplateAtts),
            AssignedTeamMembers    = ToUserList(src.AssignedTeamMembers),
            AssignedUserCategory   = src.AssignedUserCategory,
            WorldMatch             = ToTypedRel<Rel_ActivityInstance_WorldObj>(src.WorldMatch),
            DataRecHistory         = ToDataRecHistory(src.DataRecHistory),
            DataSignoffs           = ToDataSignoffs(src.DataSignoffs),
            LastModifiedTicks      = lastModifiedTicks
        };

        // Also mirror ActivityInstance.LastModifiedDateTicks so it doesn't show as 0
        if (afl.Activity is { } ai)
        {
            // The same ticks go on the instance so code that reads LastModifiedDateTicks there
            // agrees with the AFL value.
            ai.LastModifiedDateTicks = lastModifiedTicks;
        }

        // Apply server-calculated boolean flags (mirrors legacy server logic)
        ApplyRuntimeFlags(afl, teamAeId, role);

        return afl;
    }

    // -------- L1 -> typed model converters ---------------------------------

    private static ActivityInstance? ToActivityInstance(
        Telbevex_L1_Objects_GenericObj?                      src,
        ICollection<Telbevex_L1_Objects_SystemAtt>?          sysAtts,
        ICollection<Telbevex_L3_Operations_AE_ActivityAssignmentRow>? assignments,
        ICollection<Telbevex_L1_Objects_DataRec>?            instanceData,
        ICollection<Telbevex_L3_Operations_AE_TemplateAttRow>? templateAtts)
    {
        // A missing activity yields a null Activity; ApplyRuntimeFlags then leaves the
        // activity-based flags unset.
        if (src is null) return null;

        var ai = new ActivityInstance
        {
            id = src.Id,
            B  = (ActivityRuleset.Category)src.B,
            C  = (ActivityInstance.State)src.C,
            D  = src.D ?? string.Empty,
            E  = src.E
        };
        // This runs before InstanceAtts is built, so system attributes and instance attributes are
        // filled independently.
        PopulateSystemAtts(ai, sysAtts);

        // Materialize instance attributes from template + runtime data
        ai.InstanceAtts = BuildInstanceAtts(templateAtts, instanceData, ai.id);

        // The list is always created, empty when there are no assignments, so callers can check
        // Count without a null check.
        ai.Assignments = new List<ActivityAssignmentAndPlan>(
            assignments?.Count ?? 0);
        if (assignments is not null)
        {
            foreach (var m in assignments)
                ai.Assignments.Add(ToAssignmentAndPlan(m));
        }
        return ai;
    }

    /// <summary>
    /// Plan is always null because the rows carry no plan data.
    /// </summary>
    private static ActivityAssignmentAndPlan ToAssignmentAndPlan(
        Telbevex_L3_Operations_AE_ActivityAssignmentRow row) => new ActivityAssignmentAndPlan
        {
            Parent     = ToTypedObj(row.Team),
            Assignment = ToTypedRel<Rel_Team_ActivityInstance>(row.TeamActivityRel),
            Plan       = null
        };

    private static ActivityRuleset? ToActivityRuleset(
        Telbevex_L1_Objects_GenericObj? src)
    {
        if (src is null) return null;

        var r = new ActivityRuleset
        {
            id = src.Id,
            B  = (ActivityRuleset.Category) src.B,
            C  = src.C
        };
        r.D = src.D ?? string.Empty;
        r.E = src.E;
        PopulateSystemAtts(r, src.SystemAtts);
        return r;
    }

    private static ActivityTemplate? ToActivityTemplate(
        Telbevex_L1_Objects_GenericObj? src,
        ICollection<Telbevex_L3_Operations_AE_TemplateAttRow>? templateAtts)
    {
        if (src is null) return null;

        var t = new ActivityTemplate
        {
            id = src.Id,
            B  = src.B,
            C  = src.C,
            D  = src.D ?? string.Empty,
            E  = src.E
        };
        PopulateSystemAtts(t, src.SystemAtts);

        // Populate TemplateAtts with template metadata (SetId, SetName, Slot, ShadowOfId)
        t.TemplateAtts = new List<DataAtt>(templateAtts?.Count ?? 0);
        if (templateAtts is not null)
        {
            foreach (var row in templateAtts)
            {
                // Rows with no attribute object are dropped, so TemplateAtts can be shorter than
                // the incoming rows.
                if (row.Att is null) continue;
                var att          = ToDataAttFromGeneric(row.Att);
                if (att is null) continue;

                att.SetId      = row.SetId;
                att.SetName    = row.SetName;
                att.Slot       = row.Slot;
                att.ShadowOfId = row.ShadowOfId;
                t.TemplateAtts.Add(att);
            }
        }
        return t;
    }

    private static List<User> ToUserList(
        ICollection<Telbevex_L1_Objects_GenericObj>? src)
    {
        var list = new List<User>();
        if (src is null) return list;
        foreach (var m in src)
        {
            var u = new User
            {
                id = m.Id,
                B  = (User.AuthContexts) m.B,
                C  = m.C,
                D  = m.D ?? string.Empty,
                E  = m.E
            };
            PopulateSystemAtts(u, m.SystemAtts);
            list.Add(u);
        }
        return list;
    }

    /// <summary>Converts Telbevex_L0_Storage_MSSQL_Model_DataSignoffRow rows into legacy DataSignoff_VM list.</summary>
    private static List<DataSignoff_VM> ToDataSignoffs(
        ICollection<Telbevex_L0_Storage_MSSQL_Model_DataSignoffRow>? src)
    {
        var list = new List<DataSignoff_VM>();
        if (src is null) return list;

        foreach (var row in src)
        {
            list.Add(new DataSignoff_VM(
                row.DataRecId,
                row.TeamAeId,
                row.IsApproved));
        }
        return list;
    }

    /// <summary>Converts Telbevex_L3_Operations_AE_DataRecHistoryRow rows into legacy ActivityDataRecHistory list.</summary>
    private static List<ActivityDataRecHistory> ToDataRecHistory(
        ICollection<Telbevex_L3_Operations_AE_DataRecHistoryRow>? src)
    {
        var list = new List<ActivityDataRecHistory>();
        if (src is null) return list;

        foreach (var row in src)
        {
            list.Add(new ActivityDataRecHistory
            {
                IdD           = row.DataRecId,
                LastModified_Date = row.LastModified?.DateTime,
                LastModified_UserId  = row.UserTelbevexId,
                LastModified_User = row.UserName
            });
        }
        return list;
    }

    /// <summary>
    /// Builds a typed L1 rel object from generated raw row values and assigns
    /// raw columns so downstream typed helpers can reconstruct Rel-derived models.
    /// </summary>
    private static T? ToTypedRel<T>(Telbevex_L1_Objects_GenericRel? src) where T : Rel
    {
        if (src is null) return null;

        // The concrete subclass is picked from RtA; if it is not T, the "as" cast returns null
        // instead of throwing.
        var t = Rel.RelFromType((RelTypes) src.RtA)!;
        t.id    = src.Id;
        t.idP   = src.ParentId;
        t.idC   = src.ChildId;
        t.rtB   = src.RtB;
        t.rtC   = src.RtC;
        t.Seq   = src.Seq;
        return t as T;
    }

    private static Obj? ToTypedObj(Telbevex_L1_Objects_GenericObj? src)
    {
        if (src is null) return null;

        // The concrete Obj subclass comes from the A type code, so the Parent takes its team type
        // from the data itself.
        var o = Obj.ObjFromType((ObjTypes) src.A)!;
        o.id    = src.Id;
        o.B     = src.B;
        o.C     = src.C;
        o.D     = src.D ?? string.Empty;
        o.E     = src.E;
        PopulateSystemAtts(o, src.SystemAtts);
        return o;
    }

    // -------- InstanceAtts materialization ------------------------------------

    /// <summary>
    /// Build a list of DataAtt instances combining template metadata with runtime DataRec values.
    /// Each DataAtt has SetId, SetName, Slot, and ShadowOfId populated from the template row,
    /// and the DataRec value populated from the instanceData if available.
    /// </summary>
    private static List<DataAtt> BuildInstanceAtts(
        ICollection<Telbevex_L3_Operations_AE_TemplateAttRow>? templateAtts,
        ICollection<Telbevex_L1_Objects_DataRec>? instanceData,
        int ownerObjId)
    {
        var instanceAtts = new List<DataAtt>();
        if (templateAtts is null)
            return instanceAtts;

        // Build a lookup of DataRec values by AttId
        var dataRecByAttId = new System.Collections.Generic.Dictionary<int,
            Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L1_Objects_DataRec>();
        if (instanceData is not null)
        {
            foreach (var dataRec in instanceData)
            {
                // Later records overwrite earlier ones, so for duplicate AttIds the last DataRec
                // wins.
                dataRecByAttId[dataRec.AttId] = dataRec;
            }
        }

        // For each template attribute, create a DataAtt with metadata from template row
        foreach (var templateRow in templateAtts)
        {
            // Template rows without an attribute are skipped, so the output has one entry per
            // usable template row, not one per row.
            if (templateRow.Att is null)
                continue;

            var dataAtt = ToDataAttFromGeneric(templateRow.Att);
            if (dataAtt is null)
                continue;

            // Populate template metadata
            dataAtt.SetId      = templateRow.SetId;
            dataAtt.SetName    = templateRow.SetName;
            dataAtt.Slot       = templateRow.Slot;
            dataAtt.ShadowOfId = templateRow.ShadowOfId;

            // Populate SystemAtts for the DataAtt by traversing template's SystemAtts
            PopulateSystemAtts(dataAtt, templateRow.Att.SystemAtts);

            // If there's runtime data for this attribute, populate DataRec
            if (dataRecByAttId.TryGetValue(dataAtt.id, out var instanceRow))
            {
                dataAtt.DataRec = new DataRec
                {
                    idA = instanceRow.AttId,
                    idO = instanceRow.ObjId,
                    idD = instanceRow.RowId,
                    dt  = dataAtt.C,
                    v   = instanceRow.Value?.Raw
                };
            }

            instanceAtts.Add(dataAtt);
        }

        return instanceAtts;
    }

    // -------- Generic helpers below ------------------------------------------

    private static DataAtt? ToDataAttFromGeneric(Telbevex_L1_Objects_GenericObj src)
    {
        return new DataAtt
        {
            id = src.Id,
            B  = src.B,
            C  = (Telbevex.Base.Objects.DataAtt.DataTypes)src.C,
            D  = src.D ?? string.Empty,
            E  = (Telbevex.Base.Objects.DataAtt.Category)src.E
        };
    }

    /// <summary>
    /// Populate an Obj's SystemAtts from the L1 GenericObj shape.
    /// Traverses SystemAtts:
    ///   - Extract DataRec values and populate DataAtt instances matching by attribute ID
    ///
    /// Matching semantics: SystemAtts is a list of DataAtt objects where id is the
    /// attribute ID.
    /// </summary>
    private static void PopulateSystemAtts(Obj o,
        ICollection<Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L1_Objects_SystemAtt>? src)
    {
        // Only attributes already present on the object get filled; incoming IDs with no match are
        // ignored and nothing new is added.
        if (o is null || src is null) return;

        var systemAtts = o.SystemAtts;
        if (systemAtts is null) return;

        // Build an index of existing system attribute objects by ID
        var attsByAttId = new System.Collections.Generic.Dictionary<int, Telbevex.Base.Objects.DataAtt>(systemAtts.Count);
        foreach (var att in systemAtts)
        {
            // With duplicate IDs in the list, only the last one is indexed, so earlier duplicates
            // never get a DataRec.
            attsByAttId[att.id] = att;
        }

        // Now populate each system att with DataRec from each SystemAtt
        foreach (var sysAtt in src)
        {
            if (sysAtt.Definition is null) continue;

            // Match by attribute ID
            if (attsByAttId.TryGetValue(sysAtt.Definition.Id, out var dataAtt))
            {
                var dataRec = sysAtt.DataRec;
                // A matched definition without a DataRec still gets a record, with row id 0 and a
                // null value.
                dataAtt.DataRec = new DataRec
                {
                    idA = sysAtt.Definition.Id,
                    idO = o.id,
                    idD = dataRec?.RowId ?? 0,
                    dt  = dataAtt.C,
                    v   = dataRec?.Value?.Raw
                };
            }
        }
    }

    /// <summary>
    /// Populate an Obj's SystemAtts from a collection of Telbevex_Base_Objects_DataAtt,
    /// copying the DataRec value of each attribute that matches by ID.
    /// </summary>
    private static void PopulateSystemAtts(Obj o,
        ICollection<Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Base_Objects_DataAtt>? src)
    {
        if (o is null || src is null) return;

        var systemAtts = o.SystemAtts;
        if (systemAtts is null) return;

        // Build an index of existing system attribute objects by ID
        var attsByAttId = new System.Collections.Generic.Dictionary<int, Telbevex.Base.Objects.DataAtt>(systemAtts.Count);
        foreach (var att in systemAtts)
        {
            attsByAttId[att.id] = att;
        }

        // Populate each system att with its DataRec value
        foreach (var baseAtt in src)
        {
            if (attsByAttId.TryGetValue(baseAtt.Id, out var dataAtt))
            {
                var dataRec = baseAtt.DataRec;
                // Unlike the overload above, a missing DataRec leaves the existing value on the
                // attribute untouched.
                if (dataRec is not null)
                {
                    // All fields are copied from the source record, including its owner id, rather
                    // than being tied to o.id.
                    dataAtt.DataRec = new DataRec
                    {
                        idA = dataRec.IdA,
                        idO = dataRec.IdO,
                        idD = dataRec.IdD,
                        dt  = (Telbevex.Base.Objects.DataAtt.DataTypes)dataRec.Dt,
                        v   = dataRec.V
                    };
                }
            }
        }
    }

    /// <summary>
    /// Apply server-calculated runtime boolean flags to mirror legacy logic.
    /// These fields are normally computed server-side but are critical for
    /// button visibility in the page and must be set locally.
    /// </summary>
    private static void ApplyRuntimeFlags(
        ActivityFullyLoaded afl,
        int teamAeId,
        Telbevex.Base.TelbevexConstants.TelbevexRoles role)
    {
        // Sign-offs are enabled when the ruleset's third system attribute is set
        // and the activity has at least one assignment.
        var systemAtts = afl.ActivityRuleset?.SystemAtts;
        // Index 2 is read positionally, so the rule depends on the order of the ruleset's
        // SystemAtts list; the count guard keeps a shorter list from throwing.
        if (systemAtts != null && systemAtts.Count > 2
            && (systemAtts[2].DataRec?.vBoolean() ?? false))
        {
            var assignments = afl.Activity?.Assignments;
            if (assignments != null && assignments.Count > 0)
            {
                // The flag is only ever set to true here, never cleared, so it keeps whatever
                // value the new object started with unless both conditions hold.
                afl.isDataSignoffsEnabled = true;
            }
        }

        // Compute per-role button permission flags
        switch (role)
        {
            // Team members (TM, and TLA which includes TM) execute the activity and may enter data.
            case Telbevex.Base.TelbevexConstants.TelbevexRoles.TM:
            case Telbevex.Base.TelbevexConstants.TelbevexRoles.TLA:
                afl.isActivityDataEntryEnabled = true;
                break;
            // Reviewing roles: TL reviews after team completion, PE posts and reviews, PC and PCA
            // control and approve the project's activities.
            case Telbevex.Base.TelbevexConstants.TelbevexRoles.TL:
            case Telbevex.Base.TelbevexConstants.TelbevexRoles.PE:
            case Telbevex.Base.TelbevexConstants.TelbevexRoles.PC:
            case Telbevex.Base.TelbevexConstants.TelbevexRoles.PCA:
                // With no activity loaded, checker-type roles leave data entry at its default.
                if (afl.Activity is { } activityForChecker)
                {
                    // This call runs before IsThisMyExecutionTeam, so the ownership check sees the
                    // state it has just adjusted for this team.
                    activityForChecker.UpdateStateToAccomodateCheckingStatus(teamAeId);
                    afl.isActivityDataEntryEnabled = activityForChecker.IsThisMyExecutionTeam(teamAeId);
                }
                break;
            // Any other role (None, the viewers TV and PV) gets neither a state update nor data-entry
            // permission.
            default:
                break;
        }
    }
}
