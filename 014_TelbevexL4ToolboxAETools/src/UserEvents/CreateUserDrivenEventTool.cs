/*
 * Builds a create request for a user-driven event from the tool input and the pipeline's current
 * user, posts it through the AE API client, and converts the reply into a legacy UserDrivenEvent.
 * The event gets its system attributes and linked activity count filled in. Faults in the reply's
 * first item are raised through ApiShim before any conversion. Messages with a "user-notice: "
 * prefix lose the prefix and come back as the user message.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.UserEvents;

/// <summary>Composite-write: <c>Ude_Create_POST</c>. Creates a user-driven event
/// instance and returns it with its linked activity count.</summary>
public sealed record CreateUserDrivenEventInstanceInput(
    int Category,
    int TeamAEId,
    int StateBefore,
    int StateAfter,
    string SystemComment,
    string UserComment);

public sealed class CreateUserDrivenEventInstanceTool
    : IAETool<CreateUserDrivenEventInstanceInput, Telbevex.Base.Objects.UserDrivenEvent>
{
    public string ToolId => "ae.user-events.create-instance";
    public ToolKind Kind => ToolKind.Write;
    /// <summary>
    /// Not idempotent: every run posts a fresh create request, so repeating a call is not a no-op.
    /// </summary>
    public bool IsIdempotent => false;
    public Type[] RequiresPipelines => new[] { typeof(AeApiPipeline) };
    public string[]? Tags => new[] { "composite" };

    public string BusyLabel(CreateUserDrivenEventInstanceInput a)
        => "Creating event...";

    public async Task<AEToolResult<Telbevex.Base.Objects.UserDrivenEvent>> ExecuteAsync(
        CreateUserDrivenEventInstanceInput input, ToolContext ctx, CancellationToken ct)
    {
        // One pipe supplies both the client and the user, project and team ids below, so all of
        // them come from the same session.
        var pipe = ctx.Services.Get<AeApiPipeline>().Pipe;
        var client = await pipe.ApiAsync();
        // The user id is taken from the pipeline, not from the input, and a null comment is sent
        // as an empty string.
        var dto = new Telbevex_L3_Operations_AE_CreateUserDrivenEventInput
        {
            Category = input.Category,
            UserTelbevexId = pipe.currentUser.id,
            TeamAeId = input.TeamAEId,
            StateBefore = input.StateBefore,
            StateAfter = input.StateAfter,
            SystemComment = input.SystemComment ?? string.Empty,
            UserComment = input.UserComment ?? string.Empty,
        };
        var output = await client.Ude_Create_POSTAsync(
            untrusted_user_id: pipe.currentUser.id,
            proj_id: pipe.proj_id,
            teamTelbevex_id: pipe.teamTelbevex_id,
            target: DbTarget.V6,
            dto: dto);
        // Runs before Item2 is read, so a faulted reply throws here instead of yielding a null
        // event.
        ApiShim.ThrowIfFaulted(output?.Item1, "AE/Ude/Create");
        var legacyUde = ApiShim.ToLegacyObjFromGeneric(output?.Item2?.Ude);
        if (legacyUde != null)
            ApiShim.PopulateSystemAttsFromGeneric(legacyUde, output?.Item2?.Ude?.SystemAtts);
        // If conversion returns null or another type, ude stays null and the result still reports
        // Success with a null Value.
        var ude = legacyUde as Telbevex.Base.Objects.UserDrivenEvent;
        // A missing count is recorded as 0.
        if (ude != null) ude.ActivityCount = output?.Item2?.LinkedActivityCount ?? 0;

        // Forward "user-notice: " prefixed messages.
        var notices = (output?.Item1?.Msgs ?? new List<string>())
            .Where(m => m != null && m.StartsWith("user-notice: ", StringComparison.Ordinal))
            .Select(m => m.Substring("user-notice: ".Length))
            .ToList();

        // Two notices "user-notice: Saved" and "user-notice: Synced" become "Saved", a blank line,
        // then "Synced". With no notices, UserMessage is null.
        return new AEToolResult<Telbevex.Base.Objects.UserDrivenEvent>(
            Success: true,
            Value: ude,
            Callinfo: new Telbevex.Base.TrafficRouterCallInfo(ToolId),
            UserMessage: notices.Count == 0 ? null : string.Join(Environment.NewLine + Environment.NewLine, notices));
    }
}
