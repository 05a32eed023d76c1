/*
 * Holds a converter that hides an element when a bound flag is true, plus the code-behind for the
 * layer-and-view popup window and its user control, each of which only builds its XAML-defined
 * content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using CustomChromeLibrary;

namespace Telbevex.Desktop.WorldUiInterop.SelectLayerAndView
{
    public sealed class InverseBoolToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed true collapses; false, null or any non-bool value leaves the element
            // visible.
            return (value is bool && (bool)value) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Inverse of Convert: Collapsed maps back to true, while Visible, Hidden or a
            // non-Visibility value gives false.
            return (value is Visibility && (Visibility)value == Visibility.Collapsed);
        }
    }

    /// <summary>
    /// Interaction logic for SelectLayerAndViewContextPopup.xaml
    /// </summary>
    public partial class SelectLayerAndViewContextPopup : CustomChromeWindow
    {
        public SelectLayerAndViewContextPopup()
        {
            InitializeComponent();
        }
    }
    
    /// <summary>
    /// Interaction logic for SelectLayerAndViewControl.xaml
    /// </summary>
    public partial class SelectLayerAndViewControl : UserControl
    {
        public SelectLayerAndViewControl()
        {
            InitializeComponent();
        }
    }
}
