using Telbevex.Base;
using Telbevex.Base.DataResults;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Pivot;

#region GetPivotTreeUserEvents

/// <summary>Input for the pivot-tree user-events fetch — the pivot tree id.</summary>
public sealed record GetPivotTreeUserEventsInput(int PivotTreeId);

#endregion
