/*
 * Two WPF converters for activity visuals. FileBadgeConverter passes one or two bound strings to
 * ActivityHeaderRules.FileBadge. ActivityStatusToBrushConverter turns an activity state into a
 * frozen brush in the colour the current app scope gives that state, or grey when the scope has
 * none.
 */
using Telbevex.Base.ViewModels.ActivityDetails;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Telbevex.Desktop
{
    /// <summary>
    /// Converter for the File badge on SelectedActivityHeader_Scoper/_Worker. The
    /// decision lives in <see cref="ActivityHeaderRules.FileBadge"/> (Base, netstandard);
    /// this is just the WPF adapter.
    /// </summary>
    public class FileBadgeConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// A value that is not a string reaches FileBadge as null. The multi-binding overload does
        /// the same per slot and passes null for a missing second value.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => ActivityHeaderRules.FileBadge(value as string);

        // Two-binding form: (Ref_Doc, Ref_In); see FileBadge(refDoc, refIn).
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => ActivityHeaderRules.FileBadge(values.Length > 0 ? values[0] as string : null, values.Length > 1 ? values[1] as string : null);

        /// <summary>
        /// Both ConvertBack forms throw, so these bindings must be one-way.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => throw new NotImplementedException();

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            => throw new NotImplementedException();
    }

    /// <summary>
    /// Converter for ActivityInstance.State -> SolidColorBrush
    /// </summary>
    public class ActivityStatusToBrushConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is the same per-scope state lookup the icon converter uses, so the icon and the
            // colour agree.
            var stateAttr = App.CurrentScopeContainer.GetActivityStateForAppScope((Telbevex.Base.Objects.ActivityInstance.State)value);
            if (stateAttr is null) {
                // Mid grey (128, 128, 128) marks a state the current scope does not define.
                var brush = new SolidColorBrush(Color.FromRgb(128, 128, 128));
                // A frozen brush cannot change, and WPF can share it across threads without
                // tracking changes.
                brush.Freeze();
                return brush;
            }
            var b = new SolidColorBrush(Color.FromRgb(stateAttr.colorR, stateAttr.colorG, stateAttr.colorB));
            b.Freeze();
            return b;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // There is no brush-to-state mapping.
            throw new NotImplementedException();
        }
    }
}
