/*
 * Holds one integer project id as an immutable input record.
 */
namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

public sealed record AdminProjTeamUserReportInput(int ProjId);
