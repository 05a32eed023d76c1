/*
 * Uploads a change set: it builds a payload from the input record plus the scope's project, team,
 * user and role, writes the payload as JSON to the scope's temp directory, posts it to
 * ChangeSet.Receive on the V6 database target, and turns the returned call info into the base
 * TrafficRouterCallInfo. BuildPayload has to run first because it sets Log_filename, which names
 * both the payload file and the later result file. An exception flag from either item of the
 * returned tuple makes the tool result a failure.
 */
using System.Linq;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Changesets;

/// <summary>
/// Typed tool that uploads a ChangeSetPayload via the ChangeSetClient.
/// </summary>
/// <remarks>
/// The ChangeSet.Receive endpoint is called directly on the write database target; the payload and
/// the returned call info are both written to the scope's temp directory.
/// </remarks>
public sealed class UploadChangesetTool : IAETool<UploadChangesetInput, TrafficRouterCallInfo>
{
    /// <inheritdoc />
    public string ToolId => "ae.changesets.upload";

    /// <inheritdoc />
    public ToolKind Kind => ToolKind.Write;

    /// <inheritdoc />
    public bool IsIdempotent => false;

    /// <inheritdoc />
    public Type[] RequiresPipelines => [typeof(AeApiPipeline)];

    /// <inheritdoc />
    public bool InvalidatesPivotTable => true;

    /// <inheritdoc />
    public string[] Tags => ["composite", "app-state-dependent"];

    /// <inheritdoc />
    public string BusyLabel(UploadChangesetInput a) => "Saving changes...";

    /// <summary>Builds a ChangeSetPayload from the input and current runtime state.</summary>
    internal static ChangeSetPayload BuildPayload(UploadChangesetInput input, IScopeContext scope)
    {
        // A role with neither project nor team access sends 0. Project access is tested first, so
        // a role that has both kinds of access gets -1.
        int co_teamTelbevex_id = 0;
        if (TelbevexConstants.HasProjectAccess(scope.CurrentRole))
        {
            co_teamTelbevex_id = -1;
        }
        else if (TelbevexConstants.HasTeamAccess(scope.CurrentRole))
        {
            int? teamAeId = scope.TeamAE?.id;
            co_teamTelbevex_id = scope.TeamTelbevex?.id ?? 0;
        }

        var csp = new ChangeSetPayload
        {
            proj_id = scope.Project?.id ?? 0,
            teamTelbevex_id = co_teamTelbevex_id,
            untrusted_user_id = scope.CurrentUser?.id ?? 0,
            ChangeSets = input.Changes,
            Emails = input.Emails,
            EmailSubject = input.EmailSubject,
            SpecialCircumstances = input.SpecialCircumstances,
            ude_systemComments = input.UdeSystemComments,
            ude_userComments = input.UdeUserComments,
            ude_fileAdditions = input.UdeFileAdditions
        };

        // Ids are attached only for the listed role and circumstance pairs (the planning roles
        // assign; the server reads the team id in [0] or the user ids); any other combination
        // leaves SpecialCircumstances_ids unset on the payload.
        switch (input.SpecialCircumstances)
        {
            case ChangeSetPayload.enSpecialCircumstances.AssignToExecutionTeam:
                switch (scope.CurrentRole)
                {
                    case TelbevexConstants.TelbevexRoles.PC:
                    case TelbevexConstants.TelbevexRoles.PCA:
                    case TelbevexConstants.TelbevexRoles.TL:
                    case TelbevexConstants.TelbevexRoles.TLA:
                        // The list always has exactly one element; if TargetParentAE was omitted,
                        // it is [0].
                        csp.SpecialCircumstances_ids = [input.TargetParentAE];
                        break;
                }
                break;

            case ChangeSetPayload.enSpecialCircumstances.AssignToTeamMembers:
                switch (scope.CurrentRole)
                {
                    case TelbevexConstants.TelbevexRoles.TL:
                    case TelbevexConstants.TelbevexRoles.TLA:
                    case TelbevexConstants.TelbevexRoles.PC:
                    case TelbevexConstants.TelbevexRoles.PCA:
                        // The caller's list is assigned directly, so this stays null when
                        // TargetUserAeIds was not supplied.
                        csp.SpecialCircumstances_ids = input.TargetUserAeIds;
                        break;
                }
                break;

            case ChangeSetPayload.enSpecialCircumstances.AddTeamMembers:
            case ChangeSetPayload.enSpecialCircumstances.RemovingAssignmentToTeamMembers:
                if (TelbevexConstants.HasTeamAccess(scope.CurrentRole))
                {
                    csp.SpecialCircumstances_ids = input.TargetUserAeIds;
                }
                break;
        }

        // This runs after the switch, so a non-null category replaces any ids set above, including
        // [TargetParentAE], with TargetUserAeIds, whatever the role or circumstance.
        if (input.TargetUserCategory is not null)
        {
            csp.SpecialCircumstances_ids = input.TargetUserAeIds;
            csp.SpecialCircumstances_UserCategory = input.TargetUserCategory;
        }

        // An empty id is treated like null, so both produce a fresh random action id.
        csp.LocalClientUniqueActionId = string.IsNullOrEmpty(input.IdempotencyActionId)
            ? $"{Helpers.GetRandomNumber()}"
            : input.IdempotencyActionId;
        // SubmittedTicks is in UTC, while the file name below uses local-time ticks, so the two
        // values can differ by the UTC offset.
        csp.LocalClientSubmittedTicks = input.SubmittedTicks ?? DateTime.UtcNow.Ticks;

        // The action id makes names unique when two payloads share a tick. ExecuteAsync reuses
        // this name with a "_result" suffix so the two files pair up.
        csp.Log_filename = $"payload_{DateTime.Now.Ticks}_{csp.LocalClientUniqueActionId}";

        // The file is written before the upload, so a payload that failed on the server can still
        // be inspected.
        csp.SerializeToPath(Path.Combine(scope.TempDirectory, csp.Log_filename + ".json"));

        return csp;
    }

    /// <summary>Maps a Generated TrafficRouterCallInfo to the BT TrafficRouterCallInfo.</summary>
    internal static TrafficRouterCallInfo? ConvertCallInfo(Telbevex_Base_TrafficRouterCallInfo? src)
    {
        if (src is null) return null;
        // A null Caller falls back to the endpoint name. Messages are appended to the collection
        // the constructor made, and result_ints is replaced only when the source has values.
        var result = new TrafficRouterCallInfo(src.Caller ?? "ChangeSet.Receive")
        {
            exceptionEncountered = src.ExceptionEncountered,
            elapsed = src.Elapsed,
            result_int = src.Result_int,
        };
        if (src.Msgs is not null)
            foreach (var m in src.Msgs)
                result.msgs.Add(m);
        if (src.Result_ints is not null)
            result.result_ints = src.Result_ints.ToList();
        return result;
    }

    /// <inheritdoc />
    public async Task<AEToolResult<TrafficRouterCallInfo>> ExecuteAsync(
        UploadChangesetInput input,
        ToolContext ctx,
        CancellationToken ct)
    {
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var scope = ctx.Services.Get<IScopeContext>();

        var payload = BuildPayload(input, scope);

        var client = await pipe.ApiAsync();
        var payloadJson = payload.SerializeToJson();
        var tuple = await client.ChangeSet_Receive_POSTAsync(
            Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6,
            payloadJson);

        // If the tuple or its second item is null, the fallback info is labelled with ToolId and
        // flagged as an exception, so a missing response counts as a failure.
        var info = ConvertCallInfo(tuple?.Item2) ?? new TrafficRouterCallInfo(ToolId)
        {
            exceptionEncountered = true
        };

        if (tuple is not null)
        {
            // Only the first item's exception flag and messages are merged. For example, if Item2
            // reports success but Item1 has ExceptionEncountered true and two messages, info
            // becomes failed and gains those two messages.
            bool maybe = tuple.Item1?.ExceptionEncountered == true;
            if (maybe)
            {
                info.exceptionEncountered = true;
                var callInfoMsgs = tuple.Item1!.Msgs;
                if (callInfoMsgs is not null && callInfoMsgs.Count > 0)
                {
                    foreach (var m in callInfoMsgs)
                        info.msgs.Add(m);
                }
            }
        }

        // The result file sits next to the payload file, named
        // payload_<ticks>_<actionId>_result.json.
        if (info is not null)
        {
            info.SerializeToPath(Path.Combine(scope.TempDirectory, payload.Log_filename + "_result.json"));
        }

        // The outcome depends only on the merged flag, so a failure from either tuple item gives
        // Failure.
        return info.exceptionEncountered
            ? AEToolResult<TrafficRouterCallInfo>.Failure(info)
            : AEToolResult<TrafficRouterCallInfo>.Ok(info, info);
    }
}
