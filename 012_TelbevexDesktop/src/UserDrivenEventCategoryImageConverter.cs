/*
 * Maps a user-driven event category to its icon image. UserDrivenEvent.IconFor picks the icon for
 * the category, IconCatalog.ExportPngFor builds the PNG name in one fixed color, and the image
 * comes from the current app scope's cache.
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
    public class UserDrivenEventCategoryImageConverter : IValueConverter
    {
        //---------------
        // IValueConvertor
        //---------------
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The icon in the accent blue of the activity-state palette.
            string iconName = Telbevex.WpfInterop.Icons.IconCatalog.ExportPngFor(Base.Objects.UserDrivenEvent.IconFor((Base.Objects.UserDrivenEvent.Category)value), 0x00, 0x6B, 0xBB);
            return App.CurrentScopeContainer.CachedImages.GetIcon(iconName).ImageSource;
        }
        /// <summary>
        /// Only Convert is supported; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
