/*
 * Maps generated pending-access-request rows into the PendingAccessRequest notification shape,
 * replacing missing text with empty strings or defaults; the list method calls the single-row
 * mapping once per non-null row.
 */
using System;
using System.Collections.Generic;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base.Notifications;

namespace Telbevex.L4.Toolbox.Shims;

public static class AccessRequestProjections
{
    public static PendingAccessRequest ToLegacyPendingAccessRequest(
        Telbevex_L3_Operations_Telbevex_PendingAccessRequestRow r)
    {
        var legacy = new PendingAccessRequest
        {
            RelId = r.RelId,
            RequestingUserId = r.RequestingUserId,
        };

        legacy.RequestingUserName = r.RequestingUserName ?? string.Empty;
        legacy.RequestingUserEmail = r.RequestingUserEmail ?? string.Empty;
        legacy.ParentId = r.ParentId;
        legacy.ParentName = r.ParentName ?? string.Empty;
        legacy.ParentType = r.ParentType ?? "Team";
        // TeamName falls back to ParentName only when ParentType, read as "Team" if null, equals
        // "Team" ignoring case; for example, ParentType "Project" with an empty TeamName yields
        // "".
        legacy.TeamName = string.IsNullOrEmpty(r.TeamName)
            ? (string.Equals(r.ParentType ?? "Team", "Team", StringComparison.OrdinalIgnoreCase)
                ? r.ParentName ?? string.Empty
                : string.Empty)
            : r.TeamName;
        legacy.CurrentStatus = r.CurrentStatus;
        legacy.CurrentRole = r.CurrentRole;
        legacy.ClientName = r.ClientName ?? string.Empty;
        legacy.AssetName = r.AssetName ?? string.Empty;
        legacy.ProjectName = r.ProjectName ?? string.Empty;
        // Unlike the other text fields, a blank or whitespace-only message becomes null rather
        // than empty, and any other message is trimmed.
        legacy.Message = string.IsNullOrWhiteSpace(r.Message) ? null : r.Message.Trim();

        return legacy;
    }

    public static List<PendingAccessRequest> ToLegacyPendingAccessRequests(
        ICollection<Telbevex_L3_Operations_Telbevex_PendingAccessRequestRow>? rows)
    {
        var list = new List<PendingAccessRequest>();
        // A null collection yields an empty list, never null.
        if (rows is null) return list;
        foreach (var row in rows)
        {
            if (row is null) continue;
            list.Add(ToLegacyPendingAccessRequest(row));
        }
        return list;
    }
}
