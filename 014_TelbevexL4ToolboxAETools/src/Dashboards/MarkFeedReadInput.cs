using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Dashboards;

/// <summary>
/// Input for marking feed events as read.
/// </summary>
/// <param name="UdeIds">UDE event ids to mark as read.</param>
public sealed record MarkFeedReadInput(IReadOnlyList<long> UdeIds);
