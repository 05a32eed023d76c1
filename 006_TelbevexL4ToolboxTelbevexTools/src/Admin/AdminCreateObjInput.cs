namespace Telbevex.L4.Toolbox.Telbevex.Tools.Admin;

/// <summary>
/// Input record for the admin create-object op: ints A, B, C, string D, int E.
/// </summary>
public sealed record AdminCreateObjInput(
  int A,
  int B,
  int C,
  string D,
  int E);
