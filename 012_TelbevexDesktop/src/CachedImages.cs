using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Icons;
using System.Windows.Media;

namespace Telbevex.Desktop {
    /// <summary>
    /// Activity state icons come from the current app scope (project/team), since their
    /// icon and colours can differ per scope; everything else falls back to the base cache.
    /// Notice the ObjTypes below is the enum in Telbevex.Base and NOT WPF.
    /// </summary>
    public class CachedImages : Telbevex.WpfInterop.CachedImages
    {
        /// <summary>
        /// Only activity states resolve per scope; c carries the state value and a and b are
        /// ignored for them.
        /// </summary>
        public override ImageSource GetIconFromObj(ObjTypes a, int b, int c) {
            if (a == ObjTypes.ActivityInstance) {
                var stateAttr = App.CurrentScopeContainer.GetActivityStateForAppScope((Telbevex.Base.Objects.ActivityInstance.State)c);
                // Unknown states give no image, unlike the style method below which falls back to
                // an accent alert icon.
                if (stateAttr is null) return null;
                return GetIcon(IconCatalog.ExportPngFor(stateAttr.Icon, stateAttr.colorR, stateAttr.colorG, stateAttr.colorB)).ImageSource;
            }

            return base.GetIconFromObj(a, b, c);
        }

        public override IconStyle GetIconStyleFromObj(ObjTypes a, int b, int c) {
            if (a == ObjTypes.ActivityInstance) {
                var stateAttr = App.CurrentScopeContainer.GetActivityStateForAppScope((Telbevex.Base.Objects.ActivityInstance.State)c);
                if (stateAttr is null) return IconStyle.Themed(Material.Icons.MaterialIconKind.AlertCircleOutline, "Accent");
                return stateAttr.IconStyle();
            }
            return base.GetIconStyleFromObj(a, b, c);
        }
    }
}
