namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

/// <summary>
/// Input for <c>ae.activities.set-due-date</c>. <see cref="ActivityIds"/> are the
/// activity IDs to stamp. <see cref="Yy"/>/<see cref="Mm"/>/<see cref="Dd"/> are
/// the absolute target date. <see cref="ProjOrTeamAeId"/> is the project's or
/// team's Ae id.
/// </summary>
public sealed record SetActivityDueDateInput(
    List<int>  ActivityIds,
    int        ProjOrTeamAeId,
    int        Yy,
    int        Mm,
    int        Dd);
