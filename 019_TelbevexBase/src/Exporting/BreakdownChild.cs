using System.Collections.Generic;

namespace Telbevex.Base.Exporting;

/// <summary>
/// Counts is a list of numbers for one named child, kept in the order given.
/// </summary>
public sealed record BreakdownChild(string Name, IReadOnlyList<int> Counts);
