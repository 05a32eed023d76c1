/*
 * Converts a generated AE TeamOptions DTO into the legacy TeamOptions, building the team,
 * pivot-tree pairs and email subscriptions. The work goes through the private helpers
 * ToLegacyTeam, ToLegacyUser and ToLegacyEmailSubRel. Each helper returns null for null input, and
 * ToLegacyTeamOptions relies on that to drop incomplete subscription pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AeRelEmailParentUser     = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Base_Rel_Rel_Email_Parent_User;
using AeTeamDto               = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Base_Objects_Team;
using AeUserDto               = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Base_Objects_User;

namespace Telbevex.L4.Toolbox.Shims;

/// <summary>
/// Projection helpers for the canonical <c>Telbevex.Base.Business.TeamOptions</c>
/// shape.
/// </summary>
public static class TeamProjections
{
    /// <summary>
    /// Returns the canonical <c>Telbevex.Base.Business.TeamOptions</c>.
    /// </summary>
    public static Telbevex.Base.Business.TeamOptions? ToLegacyTeamOptions(
        Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Base_Business_TeamOptions? src)
    {
        if (src == null) return null;

        // TeamTelbevexId is copied onto the team object as well as onto the options. When the team
        // cannot be projected, only the options get it.
        var legacyTeam = ToLegacyTeam(src.TeamAE);
        if (legacyTeam != null) legacyTeam.TeamTelbevexId = src.TeamTelbevexId;

        // A null PivotTrees stays null, whereas a null EmailSubs becomes an empty list.
        // Subscription pairs where the user or the relation projects to null are dropped; for
        // example, a pair with a null Item2 is removed.
        return new Telbevex.Base.Business.TeamOptions
        {
            teamAE      = legacyTeam,
            TeamTelbevexId   = src.TeamTelbevexId,
            PivotTrees  = src.PivotTrees?
                .Select(p => new Telbevex.Base.CompositeObjects.Tuples.Tuple2_IntString(
                    p.Item1, p.Item2 ?? string.Empty))
                .ToList(),
            EmailSubs   = src.EmailSubs?
                .Select(t => new Telbevex.Base.CompositeObjects.Tuples.Tuple2_UserRel_Email_Parent_User(
                    ToLegacyUser(t?.Item1), ToLegacyEmailSubRel(t?.Item2)))
                .Where(t => t.Item1 != null && t.Item2 != null)
                .ToList() ?? new System.Collections.Generic.List<Telbevex.Base.CompositeObjects.Tuples.Tuple2_UserRel_Email_Parent_User>(),
        };
    }

    /// <summary>
    /// Build a legacy <c>Telbevex.Base.Objects.User</c> from the AE-side
    /// value: the standard Obj fields, plus Email written to
    /// SystemAtts[4] as a String.
    /// </summary>
    private static Telbevex.Base.Objects.User? ToLegacyUser(AeUserDto? src)
    {
        if (src == null) return null;
        var u = new Telbevex.Base.Objects.User
        {
            id = src.Id,
            B  = (Telbevex.Base.Objects.User.AuthContexts)src.B,
            C  = src.C,
            D  = src.D ?? string.Empty,
            E  = src.E,
        };

        // Email goes into SystemAtts[4], which a new User is expected to provide. Only dt and v
        // are set, and an empty email leaves that slot unchanged.
        if (!string.IsNullOrEmpty(src.Email))
        {
            u.SystemAtts[4].DataRec = new Telbevex.Base.Objects.DataRec
            {
                dt = Telbevex.Base.Objects.DataAtt.DataTypes.String,
                v  = src.Email,
            };
        }
        return u;
    }

    private static Telbevex.Base.Rel.Rel_Email_Parent_User? ToLegacyEmailSubRel(AeRelEmailParentUser? src)
    {
        if (src == null) return null;
        return new Telbevex.Base.Rel.Rel_Email_Parent_User
        {
            id  = src.Id,
            idP = src.IdP,
            idC = src.IdC,
            Seq = src.Seq,
            rtB = (Telbevex.Base.Rel.Rel_Email_Parent_User.enAlertType)src.RtB,
            rtC = (Telbevex.Base.Rel.Rel_Email_Parent_User.enSubscriptionType)src.RtC,
        };
    }

    /// <summary>
    /// Project a generated AE-Team into the legacy shape by creating the
    /// object for its type and copying the standard fields.
    /// </summary>
    private static Telbevex.Base.Objects.Team? ToLegacyTeam(AeTeamDto? src)
    {
        if (src == null) return null;
        // ObjFromType picks the concrete object from the A field, and the final as-cast returns
        // null when that object is not a Team, so a non-team A value gives null.
        Telbevex.Base.Objects.Obj target = Telbevex.Base.Objects.Obj.ObjFromType((Telbevex.Base.Objects.ObjTypes)src.A);
        target.id = src.Id;
        target.B  = (int)src.B;
        target.C  = src.C;
        target.D  = src.D;
        target.E  = src.E;
        return target as Telbevex.Base.Objects.Team;
    }
}
