/*
 * Immutable record pairing an index with a name and description.
 */
namespace Telbevex.Base.Business
{

    public sealed record ActivityStateName(int Index, string Name, string Description);
}
