namespace Telbevex.L4.Toolbox.Core;


/// <summary>
/// Service-locator surface for variable tool dependencies — dbs, repos, models, etc. — that aren't
/// fixed ctor args. Tools call <see cref="Get{T}"/> on entry for any they need. Mirrors the host
/// plugin's IAeToolServices so toolbox tools can pull services without a project reference back to host.
/// </summary>
public interface IToolServices
{
    T Get<T>() where T : class;
    /// <summary>
    /// Returns false and sets null when the type is not registered, instead of throwing like Get.
    /// </summary>
    bool TryGet<T>(out T? value) where T : class;
}
