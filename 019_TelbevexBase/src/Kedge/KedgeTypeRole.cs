using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbevex.Base.Kedge;

/// <summary>
/// The roles a type can carry.
///
/// <para>Declared as CONSTANTS (exactly as <see cref="KedgeAnchors"/> holds the anchor ids), so a role
/// answers from the <i>model</i>, without depending on anything built later.</para>
///
/// <para>Three roles, deliberately <b>no fourth "IsFlow"</b>: a flow descriptor is <i>a Process
/// sub-type</i>.</para>
/// </summary>
public static class KedgeTypeRole
{
    /// <summary>Members live inside an owner.</summary>
    public const string Container = "Container";

    /// <summary>Emits events but carries no design standard.</summary>
    public const string Process = "Process";

    /// <summary>A Process drawn as a styled line.</summary>
    public const string Flow = "Flow";

    /// <summary>The three known roles.</summary>
    public static readonly IReadOnlyList<string> All = [Container, Process, Flow];

    /// <summary>True when <paramref name="role"/> is non-null and one of the three known roles.</summary>
    public static bool IsKnown (string role) =>
        !string.IsNullOrWhiteSpace (role)
        && All.Any (r => string.Equals (r, role.Trim (), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Canonicalises <paramref name="role"/> to the declared constant's casing, or returns null when it
    /// names no known role — so cached type descriptors compare by plain ordinal thereafter.
    /// </summary>
    public static string Normalise (string role) =>
        string.IsNullOrWhiteSpace (role)
            ? null
            : All.FirstOrDefault (r => string.Equals (r, role.Trim (), StringComparison.OrdinalIgnoreCase));
}
