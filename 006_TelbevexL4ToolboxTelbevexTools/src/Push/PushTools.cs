/*
 * Registers and unregisters a device for push notifications through the ActivityExchange pipeline.
 * Both tools follow the same path: resolve the pipeline from the context, get its API client,
 * build a request stamped with the pipeline's current user id, post it against the
 * ActivityExchange database target, check the returned call info, then map the response into a
 * DeviceRegistrationResult. A server-side refusal is not turned into a tool failure; it only shows
 * up in the result's Success and ErrorMessage fields.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Push;

/// <summary>Register the device with the hub.</summary>
public sealed class RegisterDeviceTool : IAETool<RegisterDeviceInput, DeviceRegistrationResult>
{
    /// <inheritdoc/>
    public string ToolId => "telbevex.push.register";
    /// <inheritdoc/>
    public ToolKind Kind => ToolKind.Write;
    /// <inheritdoc/>
    public bool IsIdempotent => true;
    /// <inheritdoc/>
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    /// <inheritdoc/>
    public string[] Tags => ["telbevex", "push"];
    /// <inheritdoc/>
    public string BusyLabel(RegisterDeviceInput _) => "Registering for notifications...";

    /// <inheritdoc/>
    public async Task<AEToolResult<DeviceRegistrationResult>> ExecuteAsync(
        RegisterDeviceInput input, ToolContext ctx, CancellationToken ct)
    {
        // The pipeline is the source of both the API client and the current user whose id goes
        // into the request.
        var ap = ctx.Services.Get<PipelineActivityExchange>();
        var api = await ap.ApiAsync();
        // The user id comes from the pipeline's current user, not from the input; Platform is cast
        // to the generated nullable enum type.
        var req = new Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_PushController_RegisterRequest
        {
            Untrusted_user_id = ap.currentUser.id,
            DeviceToken = input.DeviceToken,
            Platform = (Telbevex_Base_Notifications_DevicePlatform?)input.Platform,
            DeviceId = input.DeviceId,
            DeviceName = input.DeviceName
        };

        // Result comes back as (callInfo, response) — take the response half.
        var t = await api.Push_Register_POSTAsync(Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange, req);
        // Call info is checked before the response half is read.
        ApiShim.ThrowIfFaulted(t?.Item1, "Push/Register");
        var resp = t?.Item2;
        // A missing response maps to Success false, an empty registration id and a null
        // ErrorMessage; for example, a null t yields (false, "", null).
        var dto = new DeviceRegistrationResult(
            Success: resp?.Success ?? false,
            NotificationHubRegistrationId: resp?.NotificationHubRegistrationId ?? string.Empty,
            ErrorMessage: resp?.ErrorMessage);
        // Ok is returned whatever Success holds, so callers must read dto.Success to learn whether
        // registration took effect.
        return AEToolResult<DeviceRegistrationResult>.Ok(dto, new TrafficRouterCallInfo(ToolId));
    }
}

/// <summary>Input carrying the identifier of the device to unregister.</summary>
/// <param name="DeviceId">The identifier of the device to unregister.</param>
public sealed record UnregisterDeviceInput(string DeviceId);

/// <summary>Unregister a device. Mutation, but idempotent.</summary>
public sealed class UnregisterDeviceTool : IAETool<UnregisterDeviceInput, DeviceRegistrationResult>
{
    /// <inheritdoc/>
    public string ToolId => "telbevex.push.unregister";
    /// <inheritdoc/>
    public ToolKind Kind => ToolKind.Write;
    /// <inheritdoc/>
    public bool IsIdempotent => true;
    /// <inheritdoc/>
    public Type[] RequiresPipelines => [typeof(PipelineActivityExchange)];
    /// <inheritdoc/>
    public string[] Tags => ["telbevex", "push"];
    /// <inheritdoc/>
    public string BusyLabel(UnregisterDeviceInput _) => "Unregistering notifications...";

    /// <inheritdoc/>
    public async Task<AEToolResult<DeviceRegistrationResult>> ExecuteAsync(
        UnregisterDeviceInput input, ToolContext ctx, CancellationToken ct)
    {
        var ap = ctx.Services.Get<PipelineActivityExchange>();
        var api = await ap.ApiAsync();
        // The user id again comes from the pipeline's current user; only DeviceId comes from the
        // input.
        var req = new Telbevex_Api_ActivityExchange_Controllers_TelbevexMaster_PushController_UnregisterRequest
        {
            Untrusted_user_id = ap.currentUser.id,
            DeviceId = input.DeviceId
        };

        var t = await api.Push_Unregister_POSTAsync(Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange, req);
        ApiShim.ThrowIfFaulted(t?.Item1, "Push/Unregister");
        var resp = t?.Item2;
        // The registration result type is reused here, so its registration id is the empty string
        // when the response omits it.
        var dto = new DeviceRegistrationResult(
            Success: resp?.Success ?? false,
            NotificationHubRegistrationId: resp?.NotificationHubRegistrationId ?? string.Empty,
            ErrorMessage: resp?.ErrorMessage);
        // As with registration, a refused unregister still comes back as Ok with Success false.
        return AEToolResult<DeviceRegistrationResult>.Ok(dto, new TrafficRouterCallInfo(ToolId));
    }
}
