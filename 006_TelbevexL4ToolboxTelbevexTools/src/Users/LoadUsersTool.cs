/*
 * Loads users by id through the activity exchange pipeline as a read-only, idempotent tool. The
 * ids go out as one request scoped to the current user, project and team. A faulted response
 * throws, and each returned item that converts to a legacy User is kept.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obj = Telbevex.Base.Objects.Obj;
using User = Telbevex.Base.Objects.User;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Users;

public sealed record LoadUsersInput(IReadOnlyList<int> Ids);

/// <summary>
/// Loads <see cref="User"/> objects for a list of ids. Returns empty list on empty input.
/// </summary>
public sealed class LoadUsersTool : IAETool<LoadUsersInput, List<User>>
{
    public string ToolId => "telbevex.users.load";
    public ToolKind Kind => ToolKind.Read;
    public bool IsIdempotent => true;
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    public string[] Tags => ["telbevex", "users", "composite"];

    public string BusyLabel(LoadUsersInput a) => "Loading users...";

    public async Task<AEToolResult<List<User>>> ExecuteAsync(LoadUsersInput input, ToolContext ctx, CancellationToken ct)
    {
        var hint = new global::Telbevex.Base.TrafficRouterCallInfo(ToolId);
        var result = new List<User>();
        // Null or empty ids return an empty list at once, so no request is sent.
        if (input.Ids is null || input.Ids.Count == 0) return AEToolResult<List<User>>.Ok(result, hint);

        var ae = ctx.Services.Get<PipelineActivityExchange>();
        var api = await ae.ApiAsync();
        // The ids are sent as one string, so [3, 7, 12] becomes "3,7,12"; duplicates pass through
        // unchanged.
        var resp = await api.Users_Load_GETAsync(
            ((Obj)ae.currentUser).id, ae.proj_id, ae.teamTelbevex_id,
            string.Join(",", input.Ids), Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
        ApiShim.ThrowIfFaulted(resp?.Item1, "Users/Load");
        // A missing response or user list gives an empty result rather than an error, and items
        // that do not convert to User are dropped.
        var users = resp?.Item2?.Users;
        if (users is not null)
            foreach (var u in users)
                if (ApiShim.ToLegacyObjFromGeneric(u) is User user) result.Add(user);

        return AEToolResult<List<User>>.Ok(result, hint);
    }
}
