/*
 * Turns an activity state bound from XAML into a Material icon kind, using the icon the current
 * app scope assigns to that state. The conversion works one way only.
 */
using Telbevex.WpfInterop.Icons;
using System.Windows.Data;
using Mic = Material.Icons;

namespace Telbevex.Desktop
{
    /// <summary>
    /// Converter for ActivityInstance.State -> Mic.MaterialIconKind
    /// usage - <material:MaterialIcon Shadow="None" FontFamily="Segoe UI" Kind="{Binding State_int, Converter={StaticResource sToIconCon}}" />
    /// </summary>
    public class ActivityStatusToKindConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var stateAttr = App.CurrentScopeContainer.GetActivityStateForAppScope((Telbevex.Base.Objects.ActivityInstance.State)value);
            // A state with no entry in the current scope shows an alert outline icon, not a blank
            // one.
            if (stateAttr is null) return Mic.MaterialIconKind.AlertCircleOutline;
            return IconCatalog.KindFor(stateAttr.Icon);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // No reverse mapping exists, so bindings using this converter must be one-way.
            throw new System.NotImplementedException();
        }
    }
}
