/*
 * Binds a string icon name from XAML to an image source from the current app scope's image cache.
 * The bound value is cast straight to string, so it has to be one.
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
    public class StringToImageConverter : IValueConverter
    {
        //---------------
        // IValueConvertor
        //---------------
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return App.CurrentScopeContainer.CachedImages.GetIcon((string)value).ImageSource;
        }
        /// <summary>
        /// Conversion is one-way only; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
