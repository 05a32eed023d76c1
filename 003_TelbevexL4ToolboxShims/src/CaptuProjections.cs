using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;

using System.ComponentModel;

namespace Telbevex.L4.Toolbox.Shims;

/// <summary>
/// Projections from the wire shape
/// <see cref="Telbevex_L3_Operations_Telbevex_LoadCaptuOutput"/> (i.e. <c>Telbevex_LoadCaptu(...)</c>) into the
/// neutral <see cref="CaptuResult"/> record and into the legacy
/// <see cref="ClientAssetProjectTeamUser"/> composite.
/// </summary>
public static class CaptuProjections
{
    /// <summary>
    /// Projects the generated <see cref="Telbevex_L3_Operations_Telbevex_LoadCaptuOutput"/> record into the
    /// neutral <see cref="CaptuResult"/> record. Returns <c>null</c> when
    /// <paramref name="src"/> is <c>null</c>. The five <see cref="Obj"/>s come from
    /// <c>ApiShim.ToLegacyObjFromGeneric</c>, with the project and team system atts populated;
    /// the DB connection targets from
    /// <see cref="ToDbConnRef(Telbevex_L3_Operations_Telbevex_DbConnInfoRef)"/>.
    /// </summary>
    public static CaptuResult? ToCaptuResult(Telbevex_L3_Operations_Telbevex_LoadCaptuOutput? src)
    {
        // A null response gives a null record rather than one with five null objects.
        if (src == null) return null;

        // Project and team are built first and kept in locals because their system atts must be
        // filled in before the record is created.
        var project = ApiShim.ToLegacyObjFromGeneric(src.Project);
        var team = ApiShim.ToLegacyObjFromGeneric(src.Team);
        // A null project or team skips the system atts and stays null in the record.
        if (project is not null)
            ApiShim.PopulateSystemAttsFromGeneric(project, src.ProjectSystemAtts);
        if (team is not null)
            ApiShim.PopulateSystemAttsFromGeneric(team, src.TeamSystemAtts);

        return new CaptuResult(
            Client: ApiShim.ToLegacyObjFromGeneric(src.Client),
            Asset: ApiShim.ToLegacyObjFromGeneric(src.Asset),
            Project: project,
            Team: team,
            User: ApiShim.ToLegacyObjFromGeneric(src.User),
            ActivityExchangeDb: ToDbConnRef(src.ActivityExchangeDb),
            WorldDb: ToDbConnRef(src.WorldDb));
    }

    /// <summary>
    /// Projects the wire shape's <see cref="Telbevex_L3_Operations_Telbevex_LoadCaptuOutput"/> into a
    /// legacy <see cref="ClientAssetProjectTeamUser"/> composite via
    /// <see cref="ToCaptuResult(Telbevex_L3_Operations_Telbevex_LoadCaptuOutput)"/>.
    /// The two DB connection targets are populated onto <c>Project.dbInfoActivityExchange</c> /
    /// <c>Project.dbInfoWorld</c>.
    /// Returns <c>null</c> when <paramref name="src"/> or its project is <c>null</c>.
    /// </summary>
    public static ClientAssetProjectTeamUser? ToLegacyCaptu(Telbevex_L3_Operations_Telbevex_LoadCaptuOutput? src)
        => ToLegacyCaptu(ToCaptuResult(src));

    /// <summary>
    /// Builds a legacy <see cref="ClientAssetProjectTeamUser"/> composite from an
    /// already-projected <see cref="CaptuResult"/>, so a caller that already has the result
    /// record re-derives the composite without round-tripping through the generated wire shape.
    /// Returns <c>null</c> when <paramref name="src"/> or its project is <c>null</c>.
    /// </summary>
    public static ClientAssetProjectTeamUser? ToLegacyCaptu(CaptuResult? src)
    {
        // A missing project makes the whole composite null, even when the other four objects and
        // both DB targets are present.
        if (src?.Project == null) return null;

        // Each tier slot is set through its own cast, so Client, Asset, Project, Team and User
        // land in o1 to o5 in that order.
        var c5 = new ClientAssetProjectTeamUser { o1 = src.Client };
        ((Tier2)c5).o2 = src.Asset;
        ((Tier3)c5).o3 = src.Project;
        ((Tier4)c5).o4 = src.Team;
        ((Tier5)c5).o5 = src.User;

        // The DB targets hang off the project, so they can be attached only when the composite
        // exposes a project.
        if (c5.project is not null)
        {
            // A null DbConnRef yields a null DbConnInfo here, clearing any connection info the
            // project object carried.
            c5.project.dbInfoActivityExchange = ToLegacyDbConnInfo(src.ActivityExchangeDb);
            c5.project.dbInfoWorld = ToLegacyDbConnInfo(src.WorldDb);
        }
        return c5;
    }

    /// <summary>
    /// Projects a <see cref="DbConnRef"/> into a legacy <see cref="DbConnInfo"/>.
    /// The category is taken from <see cref="DbConnRef"/>; the server (attid 1262) and
    /// database (attid 1263) system atts already present on the new object get their
    /// values from the reference.
    /// </summary>
    public static DbConnInfo? ToLegacyDbConnInfo(DbConnRef? src)
    {
        if (src is null) return null;

        // The category id is cast straight to the legacy enum, so an id with no matching member
        // still passes through as its raw number.
        var legacy = new DbConnInfo { B = (DbConnInfo.Category)src.CategoryId };

        // Only the server and database atts that the new object already holds get values; no att
        // is added, so if either id is absent that value is silently dropped.
        foreach (DataAtt att in ((Obj)legacy).SystemAtts)
        {
            if (((Obj)att).id == 1262)
            {
                // A null server becomes an empty string, so the legacy att always holds a string
                // value and never null.
                att.DataRec = new DataRec { idA = 1262, dt = DataAtt.DataTypes.String, v = src.Server ?? string.Empty };
            }
            else if (((Obj)att).id == 1263)
            {
                att.DataRec = new DataRec { idA = 1263, dt = DataAtt.DataTypes.String, v = src.Database ?? string.Empty };
            }
        }

        return legacy;
    }

    /// <summary>
    /// Projects the wire shape's <see cref="Telbevex_L3_Operations_Telbevex_DbConnInfoRef"/> into the
    /// neutral <see cref="DbConnRef"/>. Returns <c>null</c> when
    /// <paramref name="dbConnInfoRef"/> is <c>null</c>.
    /// </summary>
    public static DbConnRef? ToDbConnRef(Telbevex_L3_Operations_Telbevex_DbConnInfoRef? dbConnInfoRef)
        => dbConnInfoRef is null
            ? null
            : new DbConnRef(
                Server: dbConnInfoRef.Server ?? string.Empty,
                Database: dbConnInfoRef.Database ?? string.Empty,
                CategoryId: dbConnInfoRef.CategoryId);
}
