using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.L4.Toolbox.AE.Tools.Activities;
using Telbevex.L4.Toolbox.Core;
using Xunit;

namespace Telbevex.Tests.Core;

/// <summary>
/// The confirm and pipeline rules through a real destructive tool (014 PrepareForDeleteTool). The
/// tool never reaches its HTTP call on these paths, so no server is needed.
/// </summary>
public class DispatcherRealToolTests
{
    sealed class Host : INotificationSink, IToolDiagnostics, IDestructiveActionConfirm
    {
        public readonly List<string> Log = new();
        public void Notify(string caption, string content, NotificationCategory category) => Log.Add("toast " + content);
        public void LogStart(string toolId, string correlationId) { }
        public void LogResult(string toolId, string correlationId, TimeSpan elapsed, TrafficRouterCallInfo callinfo) { }
        public void LogException(string toolId, string correlationId, TimeSpan elapsed, Exception ex) => Log.Add("exception " + ex.Message);
        public Task<bool> AskAsync(string toolId, string prompt) { Log.Add("ask " + prompt); return Task.FromResult(false); }
    }

    [Fact]
    public async Task Prepare_for_delete_asks_first_and_is_refused_without_a_project_pipe()
    {
        var host = new Host();
        var services = new ToolServices();
        var d = new ToolDispatcher(host, host, services, host);

        var noPipe = await d.Execute(new PrepareForDeleteTool(), new PrepareForDeleteInput(5, 0));
        Assert.False(noPipe.Success);
        Assert.Contains("'AeApiPipeline' is not available", noPipe.UserMessage);
        Assert.DoesNotContain(host.Log, l => l.StartsWith("ask"));

        // A pipe wrapper is present but holds no session: the tool would fail at once if it ran.
        services.Register(new AeApiPipeline(null!));
        var cancelled = await d.Execute(new PrepareForDeleteTool(), new PrepareForDeleteInput(5, 0));
        Assert.Equal("User cancelled.", cancelled.UserMessage);
        Assert.Contains("ask Are you sure you wish to delete?", host.Log);
        Assert.DoesNotContain(host.Log, l => l.StartsWith("exception"));
    }
}
