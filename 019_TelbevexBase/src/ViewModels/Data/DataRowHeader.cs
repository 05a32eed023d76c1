using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Data
{
    /// <summary>
    /// Header and verbose text of a data row, plus whether it is required.
    /// </summary>
    public sealed record DataRowHeader(string? Header, string? Verbose)
    {
        /// <summary>
        /// Set through an initializer; it defaults to false and is not part of the constructor.
        /// </summary>
        public bool Required { get; init; }
    }
}
