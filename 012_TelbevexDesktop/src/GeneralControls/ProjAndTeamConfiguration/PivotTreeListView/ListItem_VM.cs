/*
 * Wraps one pivot tree for display in a list, exposing its name and id as text along with an
 * optional alert marker. The alert stays collapsed until SetConfigAlert finds a problem in the
 * tree's E flags. It then supplies a brush color, a tooltip built from the flags and the given
 * findings, and visibility.
 */
#nullable disable

using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;
using Telbevex.WpfInterop;
using System.Windows;
using System.Windows.Media;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView
{
    public class ListItem_VM
    {
        public Telbevex.Base.Objects.PivotTree.PivotTree _pivot { get; set; }

        #region Record forwarders

        public string Name { get { return _pivot.D; } }
        public string id { get { return _pivot.id.ToString(); } }

        public Visibility AlertVisibility { get;  private set; } = Visibility.Collapsed;


        #region Constructor / Loader

        public ListItem_VM(Base.Objects.PivotTree.PivotTree pivot)
        {
            _pivot = pivot;
        }

        #endregion

        #endregion
        public Brush AlertBrush { get; private set; }
        public string AlertToolTip { get; private set; }

        public void SetConfigAlert(string findings)
        {
            // When the flags show no problem, the method returns early and the brush, tooltip and
            // visibility keep their defaults.
            int flags = _pivot.E;
            if (!ConfigAlert.HasProblem(flags))
                return;

            // Only the computed bits of the flags choose the alert color.
            ConfigAlert ca = new ConfigAlert(ConfigAlert.FromE(flags) & ConfigAlert.ComputedMask);
            var b = new SolidColorBrush(Color.FromRgb(ca.colorR, ca.colorG, ca.colorB));
            b.Freeze();  // safe to freeze it, my friend 
            AlertBrush = b;

            AlertToolTip = ConfigAlert.ToolTip((int)Base.Objects.ObjTypes.PivotTree, flags, findings);

            AlertVisibility = Visibility.Visible;
        }
    }
}
