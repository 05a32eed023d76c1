using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Desktop.Themes;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.Desktop.Model3D;

// Answers the 3D model page's data requests through the typed API client, for the project the tab
// was opened on. Before it asks, it checks that this project is still the open one and that a user
// is signed in.
public sealed class ModelDataFeed
{
    // The 3D feed always asks the AE database target.
    private const Telbevex_Api_ActivityExchange_Infrastructure_DbTarget AE = Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6;

    private readonly int _projectId;
    private readonly Func<PipelineActivityExchange?> _pipe;
    private readonly Func<string> _themeCss;

    public ModelDataFeed(int projectId, Func<PipelineActivityExchange?> pipe, Func<string> themeCss)
    {
        _projectId = projectId;
        _pipe = pipe;
        _themeCss = themeCss;
    }

    // Answers one request from the page. Every failure, a refusal, a server error or a cancelled
    // request, comes back as a reply the page renders.
    public async Task<ModelFeedReply> AnswerAsync(string method, string uri, CancellationToken ct)
    {
        // The route is worked out before the try so that LogFailure can name its kind for any
        // fault thrown inside the switch.
        var route = ModelFeedRules.Route(method, uri);
        try
        {
            switch (route.Kind)
            {
                case ModelFeedRouteKind.Models:
                {
                    var api = await ApiAsync();
                    var list = await api.Client.Model_List_GETAsync(
                        api.Pipe.currentUser.id, api.Pipe.proj_id, api.Pipe.teamTelbevex_id, AE, ct);
                    return ModelFeedRules.JsonReply(ToList(list));
                }
                case ModelFeedRouteKind.Overlay:
                {
                    var api = await ApiAsync();
                    var overlay = await api.Client.Model_Overlay_GETAsync(
                        api.Pipe.currentUser.id, api.Pipe.proj_id, api.Pipe.teamTelbevex_id,
                        route.BlobFileObjId, route.AsAtTicks, AE, ct);
                    return ModelFeedRules.JsonReply(ToOverlay(overlay));
                }
                case ModelFeedRouteKind.ModelFile:
                {
                    var api = await ApiAsync();
                    // The response is disposed only after its stream is copied out, so the whole
                    // file is read before the connection is released.
                    using var response = await api.Client.AEFile_Get_GETAsync(
                        route.BlobFileObjId, api.Pipe.currentUser.id, api.Pipe.proj_id, api.Pipe.teamTelbevex_id, AE, ct);
                    using var buffer = new System.IO.MemoryStream();
                    // The file is buffered in full because the reply carries a byte array, not a
                    // stream.
                    await response.Stream.CopyToAsync(buffer, ct);
                    return ModelFeedRules.FileReply(buffer.ToArray());
                }
                case ModelFeedRouteKind.Theme:
                    return ModelFeedRules.CssReply(_themeCss());
                default:
                    return ModelFeedRules.NotFound(route.Error);
            }
        }
        catch (Exception ex) when (LogFailure(route.Kind, ex))
        {
            throw;
        }
        catch (AeWireFaultException fault)
        {
            return ModelFeedRules.Failure(fault.Message);
        }
        catch (ApiException ex) when (ex.StatusCode == 403)
        {
            return ModelFeedRules.Failure("You don't have access to this model.");
        }
        catch (ApiException ex) when (ex.StatusCode == 404)
        {
            return ModelFeedRules.Failure("The model file was not found.");
        }
        catch (ApiException ex)
        {
            return ModelFeedRules.Failure($"The server answered with an error ({ex.StatusCode}).");
        }
        catch (ModelFeedRefusal refusal)
        {
            return ModelFeedRules.Failure(refusal.Message);
        }
        catch (OperationCanceledException)
        {
            return ModelFeedRules.Failure("The request was cancelled.");
        }
        catch (Exception)
        {
            return ModelFeedRules.Failure("The model data could not be read. Check the connection and open the 3D model tab again.");
        }
    }

    // The GUI's current theme brushes as CSS custom properties, so the page takes the window's colours.
    public static string LiveThemeCss()
    {
        // Theme brushes that are not solid colours, or are not found, are dropped, so their CSS
        // properties are left out rather than emitted empty.
        var colours = ModelFeedRules.ThemeTokens
            .Select(t => new { Name = t.CssName, Brush = ThemeManager.Brush(t.ThemeKey, null) as System.Windows.Media.SolidColorBrush })
            .Where(x => x.Brush != null)
            .Select(x => new ModelThemeColour(x.Name, ModelFeedRules.Alpha(x.Brush!.Color.A, x.Brush.Opacity),
                x.Brush.Color.R, x.Brush.Color.G, x.Brush.Color.B));
        return ModelFeedRules.ThemeCss(colours);
    }

    // Records every fault before the catches in AnswerAsync turn it into a reply. It returns false,
    // so the filter never matches and the exception goes on to those catches.
    private static bool LogFailure(ModelFeedRouteKind kind, Exception ex)
    {
        var text = $"feed {kind} failed: {ex.GetType().FullName}: {ex.Message}";
        if (ex.InnerException != null)
        {
            text += $" (inner {ex.InnerException.GetType().FullName}: {ex.InnerException.Message})";
        }
        ModelFeedLog.Write(text);
        return false;
    }

    // The open session and its API client, refused when another project is open or nobody is signed in.
    private async Task<(PipelineActivityExchange Pipe, ActivityExchangeApiClient Client)> ApiAsync()
    {
        // The session is read afresh on every request because the open project can change while
        // the tab stays open.
        var pipe = _pipe() ?? throw new ModelFeedRefusal("No project is open.");
        // Comparing with the project id held since construction keeps one project's tab from being
        // served another project's models.
        if (pipe.proj_id != _projectId)
        {
            throw new ModelFeedRefusal("A different project is open now. Open the 3D model tab again from the project.");
        }
        if (pipe.currentUser == null)
        {
            throw new ModelFeedRefusal("You are not signed in.");
        }
        // The client is fetched only after every check has passed, so a refused request never
        // reaches the API.
        var client = await pipe.ApiAsync();
        return (pipe, client);
    }

    // Copies the API's reply into the feed's own types, after checking the call info for a fault.
    public static ModelFeedList ToList(Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_ModelListResponse? tuple)
    {
        // A faulted call throws here, before the reply is read, so a fault is never returned as an
        // empty list.
        ApiShim.ThrowIfFaulted(tuple?.Item1, "AE/Model/List");
        var reply = tuple?.Item2;
        // A missing reply gives folder id 0 and no models, not a null.
        var list = new ModelFeedList { ModelsFolderId = reply?.ModelsFolderId ?? 0 };
        foreach (var model in reply?.Models ?? Enumerable.Empty<Telbevex_L3_Operations_AE_Model_ModelInfo>())
        {
            // Null entries in the reply are skipped, so the model count can be lower than the
            // number of entries sent.
            if (model != null)
            {
                list.Models.Add(new ModelFeedModel
                {
                    BlobFileObjId = model.BlobFileObjId,
                    FileName = model.FileName ?? "",
                    SizeBytes = model.SizeBytes,
                    ElementCount = model.ElementCount,
                    Source = model.Source ?? "",
                });
            }
        }
        return list;
    }

    /// <summary>
    /// Copies the overlay reply into the feed's types after checking the call info for a fault;
    /// null text becomes empty and a null state class becomes "none".
    /// </summary>
    public static ModelFeedOverlay ToOverlay(Telbevex_Api_ActivityExchange_Infrastructure_Tuples_Tuple2_TrafficRouterCallInfo_ModelOverlayResponse? tuple)
    {
        ApiShim.ThrowIfFaulted(tuple?.Item1, "AE/Model/Overlay");
        var reply = tuple?.Item2;
        var overlay = new ModelFeedOverlay { BlobFileObjId = reply?.BlobFileObjId ?? 0, AsAtTicks = reply?.AsAtTicks };
        foreach (var element in reply?.Elements ?? Enumerable.Empty<Telbevex_L3_Operations_AE_Model_ElementStatus>())
        {
            if (element != null)
            {
                overlay.Elements.Add(new ModelFeedElement
                {
                    GlobalId = element.GlobalId ?? "",
                    ModelElementId = element.ModelElementId,
                    ThingId = element.ThingId,
                    StateClass = element.StateClass ?? "none",
                    Percent = element.Percent,
                    ActivityCount = element.ActivityCount,
                    DoneCount = element.DoneCount,
                    ActivityIds = element.ActivityIds?.ToList() ?? new List<int>(),
                });
            }
        }
        // The server's summary is used when one is sent; otherwise it is counted from the elements
        // kept here, which leave out any null entries.
        overlay.Summary = reply?.Summary is { } summary
            ? new ModelFeedSummary
            {
                None = summary.None, NotStarted = summary.NotStarted, InProgress = summary.InProgress, Done = summary.Done,
            }
            : ModelFeedRules.Summarise(overlay.Elements);
        return overlay;
    }

    /// <summary>
    /// Private, so only ApiAsync can raise it and its message always reaches the page through its
    /// own catch.
    /// </summary>
    private sealed class ModelFeedRefusal : Exception
    {
        public ModelFeedRefusal(string message) : base(message) { }
    }
}

// Appends one line per feed fault to a log file in the temp folder. Best-effort: a failed write is
// silently lost, never a second fault.
public static class ModelFeedLog
{
    /// <summary>
    /// One lock for all writers, so lines from concurrent requests do not interleave in the file.
    /// </summary>
    private static readonly object Gate = new();

    public static string FilePath =>
        System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ae-model-feed.log");

    public static void Write(string text)
    {
        try
        {
            // Local time to the millisecond, so entries can be matched against what the user saw.
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {OneLine(text)}{Environment.NewLine}";
            lock (Gate)
            {
                System.IO.File.AppendAllText(FilePath, line);
            }
        }
        catch
        {
            // Diagnostic only: recording a fault must never itself fault.
        }
    }

    // One entry per line, and at most 2000 characters.
    private static string OneLine(string text)
    {
        // Line breaks become spaces so an entry with a multi-line message still takes one line.
        var flat = (text ?? "").Replace("\r", " ").Replace("\n", " ");
        // For example, a 2500-character text keeps its first 2000 characters plus an ellipsis.
        return flat.Length <= 2000 ? flat : flat[..2000] + "…";
    }
}
