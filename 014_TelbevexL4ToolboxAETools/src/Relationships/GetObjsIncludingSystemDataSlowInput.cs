/*
 * Input record that carries a list of integer ids.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Relationships;

public sealed record GetObjsIncludingSystemDataSlowInput(List<int> Ids);
