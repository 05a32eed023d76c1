using System;

namespace Telbevex.Base.ViewModels.Dashboard;

/// <summary>
/// The display-relevant facts of one feed event, as the joining rules see it.
/// </summary>
public readonly record struct FeedEventFacts(string? Actor, string? Sentence, string? Comment, int ActivityCount, DateTime? When);
