/*
 * Input record naming the project whose resource roles are requested.
 */
using Telbevex.L4.Toolbox.Core;
namespace Telbevex.L4.Toolbox.AE.Tools.Wbs;
public sealed record GetProjectResourceRolesInput(int ProjectId);
