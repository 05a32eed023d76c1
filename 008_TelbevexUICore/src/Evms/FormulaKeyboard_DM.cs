using Telbevex.UI.Core.ActivityDetails.Data;

namespace Telbevex.UI.Core.Evms
{
    /// <summary>
    /// One entry on the formula keyboard's variables column. <see cref="AttId"/> is the
    /// data attribute's id.
    /// </summary>
    public interface IFormulaVariable
    {
        int AttId { get; }
        string Name { get; }
    }
}
