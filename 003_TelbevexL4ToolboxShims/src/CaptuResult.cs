using Telbevex.Api.ActivityExchange.Client;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base;
using Telbevex.Base.Objects;


namespace Telbevex.L4.Toolbox.Shims;

/// <summary>
/// Plain-record projection of a <c>Telbevex_LoadCaptu(...)</c> response: the five
/// CAPTU objects (Client / Asset / Project / Team / User), each as a
/// <c>Telbevex.Base.Objects.Obj</c>, plus the two DB connection targets.
/// Built by <see cref="CaptuProjections.ToCaptuResult"/>.
/// </summary>
public sealed record CaptuResult(
    Obj Client,
    Obj Asset,
    Obj Project,
    Obj Team,
    Obj User,
    DbConnRef ActivityExchangeDb,
    DbConnRef WorldDb);
