using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.ViewModels.Data
{
    /// <summary>
    /// Result of seeding a Picklist DataAtt's value against its options.
    /// </summary>
    public sealed record PicklistSeeding(string Value, bool Seeded, List<string> Items);
}
