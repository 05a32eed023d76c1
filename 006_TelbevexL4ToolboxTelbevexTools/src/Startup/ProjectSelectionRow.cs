/*
 * One selectable startup row: client, asset, project and team objects with team membership
 * numbers.
 */
using Telbevex.Base.Objects;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Startup;

public sealed record ProjectSelectionRow(
    Obj Client, Obj Asset, Obj Project, Obj Team,
    int ParentUserRelId, int TeamStatus, int TeamRole, int PendingAccessRequests);
