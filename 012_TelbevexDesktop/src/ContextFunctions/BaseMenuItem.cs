/*
 * Builds a desktop menu item from a context function and an image cache.
 */
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ContextFunctions
{
    public class BaseMenuItem : WpfInterop.BaseContextFunctions.BaseMenuItem
    {
        public BaseMenuItem(BaseFunction function, CachedImages ci) : base(function, ci)
        {
        }
    }
}
