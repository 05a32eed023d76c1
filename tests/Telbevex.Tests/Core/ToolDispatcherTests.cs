/*
 * Runs ToolDispatcher.Execute on TestTool, whose kind, prompt, required pipelines, invalidation
 * flag and body each test sets. One Recorder stands in for every hook and logs each call as a
 * line, and the assertions read that log. A successful run logs start, busy on, result,
 * invalidate, then busy off. A missing pipeline stops the run before any confirm or busy step, and
 * a refused confirm stops it before the tool runs. The Execute flags busy, skipConfirm, silent and
 * skipInvalidation decide which of these steps happen.
 */
using Telbevex.Base;
using Telbevex.L4.Toolbox.Core;
using Xunit;

namespace Telbevex.Tests.Core;

/// <summary>
/// The dispatcher's rules, with a small tool in the test (no tool lives in 011 or 003) and the
/// real ToolServices registry.
/// </summary>
public class ToolDispatcherTests
{
    /// <summary>
    /// An empty marker type; only its Type is registered or required.
    /// </summary>
    sealed class ProjectPipe { }

    /// <summary>
    /// Every setting is init-only, so each test builds a fresh tool. Runs counts the calls to
    /// ExecuteAsync. Body runs synchronously inside that method, so a throwing Body throws from
    /// ExecuteAsync itself rather than from the task it returns.
    /// </summary>
    sealed class TestTool : IAETool<int, int>
    {
        public ToolKind Kind { get; init; } = ToolKind.Write;
        public string? Prompt { get; init; }
        public Type[] Pipelines { get; init; } = Array.Empty<Type>();
        public bool Invalidates { get; init; }
        /// <summary>
        /// The default body succeeds with twice the input, so 21 gives 42.
        /// </summary>
        public Func<int, AEToolResult<int>> Body { get; init; } = v => AEToolResult<int>.Ok(v * 2, new TrafficRouterCallInfo("test.tool"));
        public int Runs;

        public string ToolId => "test.tool";
        public bool IsIdempotent => true;
        public string BusyLabel(int input) => "Working " + input;
        public Type[] RequiresPipelines => Pipelines;
        public bool InvalidatesPivotTable => Invalidates;
        public string? ConfirmPrompt(int input) => Prompt;

        public Task<AEToolResult<int>> ExecuteAsync(int input, ToolContext ctx, CancellationToken ct)
        {
            Runs++;
            return Task.FromResult(Body(input));
        }
    }

    /// <summary>
    /// Answer is what the confirm prompt returns, and it stays false unless a test sets it. A
    /// non-null InvalidationFault makes the invalidation hook return a faulted task.
    /// </summary>
    sealed class Recorder : INotificationSink, IToolDiagnostics, IDestructiveActionConfirm, IPostInvalidationHandler, IBusyHost
    {
        public readonly List<string> Log = new();
        public bool Answer;
        public Exception? InvalidationFault;

        public void Notify(string caption, string content, NotificationCategory category) => Log.Add($"toast {caption}|{content}|{category}");
        public void LogStart(string toolId, string correlationId) => Log.Add($"start {toolId} {correlationId}");
        public void LogResult(string toolId, string correlationId, TimeSpan elapsed, TrafficRouterCallInfo callinfo) => Log.Add($"result {toolId} {correlationId}");
        public void LogException(string toolId, string correlationId, TimeSpan elapsed, Exception ex) => Log.Add($"exception {toolId} {correlationId} {ex.Message}");
        public Task<bool> AskAsync(string toolId, string prompt) { Log.Add($"ask {toolId} {prompt}"); return Task.FromResult(Answer); }
        public Task OnPivotTableInvalidatedAsync(string sourceToolId)
        {
            Log.Add($"invalidate {sourceToolId}");
            return InvalidationFault == null ? Task.CompletedTask : Task.FromException(InvalidationFault);
        }
        public void Update_Busy_Status(bool isBusy, string caption = "") => Log.Add($"busy {isBusy} {caption}");
        public void Update_Busy_Status(bool isBusy, string caption, int value, int max) => Log.Add($"busy {isBusy} {caption}");
    }

    static (ToolDispatcher, Recorder, ToolServices) Make()
    {
        var r = new Recorder();
        var services = new ToolServices();
        // One recorder fills each hook argument, so a single log shows the order of calls across
        // all of them. ToolServices is the real registry.
        return (new ToolDispatcher(r, r, services, r, r), r, services);
    }

    [Fact]
    public async Task Run_is_correlated_logged_busy_and_invalidates_on_success()
    {
        var (d, r, services) = Make();
        // Registering the pipe meets the tool's requirement; the last test shows that the run is
        // refused without it.
        services.Register(new ProjectPipe());
        var tool = new TestTool { Invalidates = true, Pipelines = new[] { typeof(ProjectPipe) } };

        var res = await d.Execute(tool, 21, busy: r);

        Assert.True(res.Success);
        Assert.Equal(42, res.Value);
        // The correlation id is the third word of the first log line. It must be 32 lowercase hex
        // digits, and the same id must appear in the result line.
        var id = r.Log[0].Split(' ')[2];
        Assert.Matches("^[0-9a-f]{32}$", id);
        Assert.Equal(new[]
        {
            $"start test.tool {id}", "busy True Working 21", $"result test.tool {id}",
            "invalidate test.tool", "busy False ",
        }, r.Log);
    }

    [Fact]
    public async Task Refused_confirm_returns_user_cancelled_without_running()
    {
        var (d, r, _) = Make();
        var tool = new TestTool { Kind = ToolKind.Destructive, Prompt = "Delete it?", Invalidates = true };

        var res = await d.Execute(tool, 1);

        Assert.False(res.Success);
        Assert.Equal("User cancelled.", res.UserMessage);
        Assert.Equal(0, tool.Runs);
        Assert.Contains("ask test.tool Delete it?", r.Log);
        // A cancel is not treated as an error, so it brings no toast and no invalidation.
        Assert.DoesNotContain(r.Log, l => l.StartsWith("toast") || l.StartsWith("invalidate"));

        r.Answer = true;
        Assert.True((await d.Execute(tool, 1)).Success);
        Assert.Equal(1, tool.Runs);
    }

    [Fact]
    public async Task Confirm_is_asked_only_for_destructive_tools_with_a_prompt()
    {
        var (d, r, _) = Make();

        await d.Execute(new TestTool { Kind = ToolKind.Write, Prompt = "Sure?" }, 1);
        await d.Execute(new TestTool { Kind = ToolKind.Destructive, Prompt = null }, 1);
        // A Write kind, a null prompt, or skipConfirm each keep the question from being asked.
        await d.Execute(new TestTool { Kind = ToolKind.Destructive, Prompt = "Sure?" }, 1, skipConfirm: true);

        Assert.DoesNotContain(r.Log, l => l.StartsWith("ask"));
    }

    [Fact]
    public async Task Exception_becomes_a_failure_with_the_toast_and_no_invalidation()
    {
        var (d, r, _) = Make();
        var tool = new TestTool { Invalidates = true, Body = _ => throw new InvalidOperationException("boom") };

        var res = await d.Execute(tool, 1, busy: r);

        Assert.False(res.Success);
        Assert.Equal("boom", res.UserMessage);
        // The exception's message becomes the user message, and the call info is marked as having
        // met an exception.
        Assert.True(res.Callinfo.exceptionEncountered);
        Assert.Contains("toast Error|boom|Error", r.Log);
        Assert.Contains(r.Log, l => l.StartsWith("exception test.tool") && l.EndsWith("boom"));
        Assert.DoesNotContain(r.Log, l => l.StartsWith("invalidate"));
        // Busy is cleared last, even after the throw.
        Assert.Equal("busy False ", r.Log[^1]);
    }

    [Fact]
    public async Task Wire_fault_keeps_its_callinfo_and_detail()
    {
        var (d, r, _) = Make();
        var wireInfo = new TrafficRouterCallInfo("Obj_Get");
        var tool = new TestTool { Body = _ => throw new AeWireFaultException("Obj_Get failed: Bad id", "detail text", wireInfo) };

        var res = await d.Execute(tool, 1, silent: true);

        // The wire fault's own call info is passed through unchanged. Its Detail, not its Message,
        // becomes the user message, and silent stops the toast.
        Assert.Same(wireInfo, res.Callinfo);
        Assert.Equal("detail text", res.UserMessage);
        Assert.DoesNotContain(r.Log, l => l.StartsWith("toast"));
    }

    [Fact]
    public async Task Failed_result_is_toasted_and_not_invalidated()
    {
        var (d, r, _) = Make();
        var tool = new TestTool { Invalidates = true, Body = _ => AEToolResult<int>.Failure(new TrafficRouterCallInfo("test.tool"), "Name required") };

        var res = await d.Execute(tool, 1);

        Assert.False(res.Success);
        Assert.Contains("toast Error|Name required|Error", r.Log);
        Assert.DoesNotContain(r.Log, l => l.StartsWith("invalidate"));
    }

    [Fact]
    public async Task Invalidation_fault_is_logged_and_skipInvalidation_skips_the_hook()
    {
        var (d, r, _) = Make();
        r.InvalidationFault = new Exception("refresh down");

        var res = await d.Execute(new TestTool { Invalidates = true }, 1);

        Assert.True(res.Success);
        // The hook's fault is logged under the tool id with #invalidation added, and the run still
        // counts as a success.
        Assert.Contains(r.Log, l => l.StartsWith("exception test.tool#invalidation") && l.EndsWith("refresh down"));
        await d.Execute(new TestTool { Invalidates = true }, 1, skipInvalidation: true);
        // Only the first of the two runs reached the hook.
        Assert.Single(r.Log, l => l.StartsWith("invalidate"));
    }

    [Fact]
    public async Task Missing_pipeline_is_refused_with_a_message_before_confirm_and_run()
    {
        var (d, r, _) = Make();
        // Answer is true here, so the missing ask proves that the refusal came before the confirm
        // step.
        r.Answer = true;
        var tool = new TestTool { Kind = ToolKind.Destructive, Prompt = "Sure?", Pipelines = new[] { typeof(ProjectPipe) } };

        var res = await d.Execute(tool, 1, busy: r);

        Assert.False(res.Success);
        Assert.Equal(0, tool.Runs);
        Assert.Contains("'ProjectPipe' is not available", res.UserMessage);
        Assert.True(res.Callinfo.exceptionEncountered);
        Assert.Contains(r.Log, l => l.StartsWith("toast Error|Required pipeline 'ProjectPipe'"));
        Assert.DoesNotContain(r.Log, l => l.StartsWith("ask") || l.StartsWith("busy"));
    }
}
