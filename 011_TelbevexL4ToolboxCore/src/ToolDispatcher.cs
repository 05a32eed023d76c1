using Telbevex.Base;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Telbevex.L4.Toolbox.Core;

/// <summary>
/// Wiring seam for AE tools. Wraps every Execute with:
/// - guid correlation
/// - bubble busy-state start/stop
/// - dispatcher start/result/exception log entries
/// - error toast on failure
/// - prompt-to-confirm for <see cref="ToolKind.Destructive"/> tools
/// - post-invalidation hook fires automatically for tools with InvalidatesPivotTable = true
///
/// Tools stay free of UI and logging boilerplate and only own their actual work.
/// </summary>
public sealed class ToolDispatcher
{
	private readonly INotificationSink _notify;
	private readonly IToolDiagnostics _diag;
	private readonly IToolServices _services;
	private readonly IDestructiveActionConfirm? _confirm;
	private readonly IPostInvalidationHandler? _invalidation;

	/// <summary>
	/// notify, diag and services are mandatory. Without confirm, destructive tools run unprompted,
	/// and without invalidation no refresh fires.
	/// </summary>
	public ToolDispatcher(
		INotificationSink notify,
		IToolDiagnostics diag,
		IToolServices services,
		IDestructiveActionConfirm? confirm = null,
		IPostInvalidationHandler? invalidation = null)
	{
		_notify        = notify       ?? throw new ArgumentNullException(nameof(notify));
		_diag          = diag         ?? throw new ArgumentNullException(nameof(diag));
		_services      = services     ?? throw new ArgumentNullException(nameof(services));
		_confirm       = confirm;
		_invalidation  = invalidation;
	}

	/// <param name="silent">
	/// When true, suppresses every transient notification the dispatcher would otherwise toast
	/// (missing-pipeline error, generic Failure error, exception error). Diagnostics still logged,
	/// busy state still updated. Caller routes failures to its own persistent surface (count
	/// display, status strip, etc.) instead of bubble notifications.
	/// </param>
	public async Task<AEToolResult<TOut?>> Execute<TIn, TOut>(
		IAETool<TIn, TOut> tool,
		TIn input,
		IBusyHost? busy = null,
		bool skipConfirm = false,
		bool silent = false,
		bool skipInvalidation = false,
		CancellationToken ct = default)
	{
		if (tool == null) throw new ArgumentNullException(nameof(tool));

		// Format "N" gives 32 hex digits without dashes.
		var correlationId = Guid.NewGuid().ToString("N");
		var sw = Stopwatch.StartNew();

		_diag.LogStart(tool.ToolId, correlationId);

		// Pipeline presence check
		foreach (var pipelineType in tool.RequiresPipelines)
		{
			// IToolServices.TryGet<T>() takes the static type; reflection is used because
			// Type is a runtime value here.
			if (!(bool)typeof(IToolServices).GetMethod(nameof(IToolServices.TryGet))!
				.MakeGenericMethod(pipelineType)
				.Invoke(_services, new object?[] { null })!)
			{
				// A missing pipeline stops the run before the confirm prompt and before the busy
				// state is set.
				var pipelineCallinfo = new TrafficRouterCallInfo(tool.ToolId);
				var pipelineMessage = $"Required pipeline '{pipelineType.Name}' is not available. Ensure a project is selected before invoking this tool.";
				pipelineCallinfo.SetException(new InvalidOperationException(pipelineMessage));
				_diag.LogResult(tool.ToolId, correlationId, sw.Elapsed, pipelineCallinfo);
				if (!silent)
					_notify.Notify("Error", pipelineMessage, NotificationCategory.Error);
				return AEToolResult<TOut?>.Failure(pipelineCallinfo, pipelineMessage);
			}
		}

		// Destructive confirm
		if (tool.Kind == ToolKind.Destructive && !skipConfirm && _confirm != null)
		{
			// A null prompt skips asking, so a destructive tool with no prompt runs directly.
			var prompt = tool.ConfirmPrompt(input);
			if (prompt != null && !await _confirm.AskAsync(tool.ToolId, prompt))
			{
				// A cancel is logged with a fresh, exception-free CallInfo and is never toasted,
				// even when silent is false.
				_diag.LogResult(tool.ToolId, correlationId, sw.Elapsed, new TrafficRouterCallInfo(tool.ToolId));
				return AEToolResult<TOut?>.Failure(new TrafficRouterCallInfo(tool.ToolId), "User cancelled.");
			}
		}

		// busy! suppresses the nullable warning only. Services is the dispatcher's shared
		// registry, not a per-call copy.
		var toolCtx = new ToolContext
		{
			Busy            = busy!,
			CorrelationId   = correlationId,
			Services        = _services,
		};

		try
		{
			// Inside try so the finally always clears busy, even if BusyLabel throws.
			busy?.Update_Busy_Status(true, tool.BusyLabel(input));

			var result = await tool.ExecuteAsync(input, toolCtx, ct);

			_diag.LogResult(tool.ToolId, correlationId, sw.Elapsed, result.Callinfo);

			if (!result.Success && !silent)
			{
				// The fallback order is the tool's message, then CallInfo text, then a generic
				// line.
				var msg = result.UserMessage ?? result.Callinfo?.ToString() ?? "The operation failed.";
				_notify.Notify("Error", msg, NotificationCategory.Error);
			}

			// Post-invalidation hook
			if (result.Success && !skipInvalidation && tool.InvalidatesPivotTable && _invalidation != null)
			{
				try
				{
					await _invalidation.OnPivotTableInvalidatedAsync(tool.ToolId);
				}
				catch (Exception invEx)
				{
					// Refresh failure shouldn't mask the success of the write itself.
					_diag.LogException(tool.ToolId + "#invalidation", correlationId, sw.Elapsed, invEx);
				}
			}

			// A failed result still reaches here and is returned as-is, without rethrowing.
			return result;
		}
		catch (Exception ex)
		{
			_diag.LogException(tool.ToolId, correlationId, sw.Elapsed, ex);

			if (!silent)
				_notify.Notify("Error", ex.Message, NotificationCategory.Error);

			// A wire fault keeps its own CallInfo so the server-side detail survives. Other
			// exceptions get a fresh one.
			var exCallinfo = ((ex as AeWireFaultException)?.CallInfo) ?? new TrafficRouterCallInfo(tool.ToolId);
			exCallinfo.SetException(ex);
			var detail = (ex as AeWireFaultException)?.Detail ?? ex.Message;
			return AEToolResult<TOut?>.Failure(exCallinfo, detail);
		}
		finally
		{
			// Runs on every path after the try starts. Earlier returns never set busy, so they
			// need no reset.
			busy?.Update_Busy_Status(false, "");
		}
	}
}
