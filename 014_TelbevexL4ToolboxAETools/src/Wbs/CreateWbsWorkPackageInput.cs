/*
 * Holds a work package's name, parent folder id and owning project or team.
 */
using Telbevex.Base.Objects;

namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;

public sealed record CreateWbsWorkPackageInput(string Name, int ParentFolderId, Obj ProjectOrTeam);
