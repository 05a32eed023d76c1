/*
 * Two toolsets created once; their delegates read the current GeneralContext tools and project id,
 * or 0 when there is no project, each time they are invoked.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core.Toolsets;

namespace Telbevex.Desktop
{
    public static class Tools
    {
        public static AeToolset AE { get; } = new AeToolset(() => GeneralContext.Tools, () => GeneralContext.proj?.id ?? 0);

        public static TelbevexToolset Telbevex { get; } = new TelbevexToolset(() => GeneralContext.Tools);
    }
}
