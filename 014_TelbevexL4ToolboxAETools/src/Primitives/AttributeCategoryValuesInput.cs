using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.CompositeObjects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives
{
    /// <summary>
    /// Input for the attribute category values read: which DB target to load against.
    /// </summary>
    public sealed record AttributeCategoryValuesInput(
        ToolDbTarget Target = default
    );
}
