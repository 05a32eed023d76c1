/*
 * Turns an activity-instance state value bound from XAML into an icon image. It uses the icon and
 * RGB color defined for that state in the current app scope, and takes the image from the scope's
 * image cache.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using Telbevex.Base;
using Telbevex.WpfInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Telbevex.Base.Objects.Obj;

namespace Telbevex.Desktop
{
    public class ActivityStatusImageConverter : IValueConverter
    {
        //---------------
        // IValueConvertor
        //---------------
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ActivityStateForAppScope asTemp = App.CurrentScopeContainer.GetActivityStateForAppScope((Base.Objects.ActivityInstance.State)value);
            // A state with no definition in the current scope returns UnsetValue, which makes WPF
            // fall back to the binding's FallbackValue or the property default.
            if (asTemp == null)
                return System.Windows.DependencyProperty.UnsetValue;
            return App.CurrentScopeContainer.CachedImages.GetIcon(Telbevex.WpfInterop.Icons.IconCatalog.ExportPngFor(asTemp.Icon, asTemp.colorR, asTemp.colorG, asTemp.colorB)).ImageSource;
        }
        public object ConvertBack(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way only; a two-way binding would reach this throw.
            throw new NotImplementedException();
        }
    }
}
