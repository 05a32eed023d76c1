namespace Telbevex.L4.Toolbox.AE.Tools.Changesets;

/// <summary>
/// Input for listing the change-set save jobs of the project. Takes no input -- the project
/// travels with the call.
/// </summary>
public sealed record ListChangesetJobsInput;
