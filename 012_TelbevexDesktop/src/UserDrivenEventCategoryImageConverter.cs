using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using Telbevex.Base;
using Telbevex.WpfInterop;
using Telbevex.TrafficRouter;
using Newtonsoft.Json;
using Telbevex.Base.STD.Cache2;
using Newtonsoft.Json.Linq;
using static Telbevex.Base.Objects.Obj;

namespace Telbevex.Desktop
{
    /// <summary>
    /// Resolves an event category to its icon name, then takes the image from the shared icon
    /// cache; the bound value must be a UserDrivenEvent.Category.
    /// </summary>
    public class UserDrivenEventCategoryImageConverter : IValueConverter
    {
        //---------------
        // IValueConvertor
        //---------------
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string iconName = Base.Objects.UserDrivenEvent.GetIconName((Base.Objects.UserDrivenEvent.Category)value);
            return App.CurrentScopeContainer.CachedImages.GetIcon(iconName).ImageSource;
        }
        /// <summary>
        /// One-way only; a TwoWay binding that writes back will throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
