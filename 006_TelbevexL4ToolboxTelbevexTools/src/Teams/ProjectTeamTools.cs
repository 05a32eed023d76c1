/*
 * Declares immutable records for the project-team tools: a team entry with its mapped team id, the
 * outcome of enabling a team on a project, and two input shapes keyed by project id.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.Telbevex.Tools.Teams;

public sealed record ProjectTeamObject(int Id, string Name, int MappedTeamTelbevexId);

public sealed record ProjectTeamEnableResult(int RelId, bool RelCreated, bool Enabled, int TeamAeId, bool TeamAeCreated);

public sealed record EnableTeamOnProjectInput(int ProjectId, int TeamTelbevexId, bool Enabled, int? TeamAeId);

public sealed record ProjectTeamObjectsInput(int ProjectId);
