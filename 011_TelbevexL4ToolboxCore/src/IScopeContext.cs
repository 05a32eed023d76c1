using System.Collections.Generic;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.ViewModels.Pivot;

namespace Telbevex.L4.Toolbox.Core;

/// <summary>
/// Current query/action scope across the click contexts — what the user is acting on.
/// Host (AE) implements natively off MainWindow state; headless runners (HawkEye) implement
/// over single-row VRI tables.
/// </summary>
public interface IScopeContext
{
    Project      Project           { get; }
    /// <summary>
    /// Nullable, unlike TeamTelbevex, so tools must handle the case where no AE team is present.
    /// </summary>
    Team?        TeamAE            { get; }
    Team         TeamTelbevex           { get; }
    User         CurrentUser       { get; }
    TelbevexConstants.TelbevexRoles CurrentRole { get; }

    /// <summary>Second-level scope: chosen pivot-tree node.</summary>
    PivotTree?   ScopedToPivotTree { get; }

    /// <summary>Filter applied for scoped query enumeration.</summary>
    PivotTreeFilter? CurrentPivotTreeFilter { get; }

    /// <summary>Cached nodes for ScopedToPivotTree (populated on selection).</summary>
    List<PivotNode_VM> ScopedToPivotTreeNodes { get; }

    /// <summary>
    /// Nullable like ProjectAE, so tools should check it before use.
    /// </summary>
    ClientAssetProjectTeamUser? Captu { get; }
    Project? ProjectAE   { get; }

    /// <summary>
    /// Supplied by the host. Tools write scratch files here.
    /// </summary>
    string TempDirectory { get; }

    /// <summary>
    /// Host-managed parameter dictionary — populated by plugins from current state; tools read it.
    /// Treat as a read-only snapshot; do not write into it from inside a tool.
    /// </summary>
    GenericParams DadParams { get; }
}
