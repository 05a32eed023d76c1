using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Telbevex.Desktop.Themes
{
    /// <summary>
    /// Switches the application between the light and dark palettes, remembers the choice,
    /// and resolves theme brushes for code that cannot use <c>{DynamicResource}</c>.
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// Pack URIs of the palette dictionaries, one per scheme.
        /// </summary>
        const string LightSource = "pack://application:,,,/Themes/Palette.Light.xaml";
        const string DarkSource = "pack://application:,,,/Themes/Palette.Dark.xaml";

        public static AppTheme Current { get; private set; }

        public static event EventHandler ThemeChanged;

        /// <summary>
        /// Applies the saved theme preference without saving it again.
        /// </summary>
        public static void Initialize()
        {
            var stored = Properties.Settings.Default.AppTheme;
            // Anything other than "Dark", in any case, including an unset value, means Light.
            Apply(string.Equals(stored, "Dark", StringComparison.OrdinalIgnoreCase)
                ? AppTheme.Dark
                : AppTheme.Light, persist: false);
        }

        /// <summary>
        /// Replaces the merged palette dictionary with the one for the theme, or inserts it
        /// first when none is loaded, then optionally persists the choice and raises
        /// <see cref="ThemeChanged"/>.
        /// </summary>
        public static void Apply(AppTheme theme, bool persist = true)
        {
            var app = Application.Current;
            if (app != null)
            {
                var merged    = app.Resources.MergedDictionaries;
                // Finds the current palette by the "Palette." substring in its source, so no other
                // merged dictionary's source may contain that text.
                var previous  = merged.FirstOrDefault(d => d.Source != null &&
                                    d.Source.OriginalString.IndexOf("Palette.", StringComparison.OrdinalIgnoreCase) >= 0);
                var schemeName = theme == AppTheme.Dark ? "Palette.Dark" : "Palette.Light";

                // When the requested palette is already loaded, nothing is reloaded, but Current,
                // persistence and ThemeChanged still happen.
                if (previous == null || previous.Source.OriginalString.IndexOf(schemeName, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    var scheme     = theme == AppTheme.Dark ? DarkSource : LightSource;
                    var dictionary = new ResourceDictionary { Source = new Uri(scheme, UriKind.Absolute) };

                    // Swapping at the same index keeps the palette's position relative to later
                    // dictionaries, which can override its keys.
                    if (previous != null) merged[merged.IndexOf(previous)] = dictionary;
                    else merged.Insert(0, dictionary);
                }
            }

            // Current is set even with no Application, for example in tests, so Toggle still
            // alternates.
            Current = theme;

            if (persist)
            {
                Properties.Settings.Default.AppTheme = theme.ToString();
                Properties.Settings.Default.Save();
            }

            // Handlers receive a null sender because the class is static.
            ThemeChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void Toggle()
            => Apply(Current == AppTheme.Dark ? AppTheme.Light : AppTheme.Dark);

        /// <summary>
        /// Falls back to the given brush, then gray, when the key is missing in the current theme.
        /// </summary>
        public static Brush Brush(string key, Brush fallback = null)
            => Application.Current?.TryFindResource(key) as Brush
               ?? fallback
               ?? Brushes.Gray;
    }

    /// <summary>
    /// Converts a resource key to the brush the current theme defines for it; an empty or
    /// missing key gives a transparent brush.
    /// </summary>
    public class ThemeBrushKeyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Resolves once per conversion, so a bound brush keeps its old theme until the binding
            // updates again.
            if (value is string key && key.Length > 0)
                return ThemeManager.Brush(key);

            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// Attached properties that set a <c>Shape</c>'s <c>Fill</c> from a theme resource key,
    /// or from a fixed colour.
    /// </summary>
    public static class ShapeFill
    {
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.RegisterAttached("Key", typeof(string), typeof(ShapeFill),
                new PropertyMetadata(null, (d, _) => Apply(d)));

        public static readonly DependencyProperty ColourProperty =
            DependencyProperty.RegisterAttached("Colour", typeof(Color?), typeof(ShapeFill),
                new PropertyMetadata(null, (d, _) => Apply(d)));

        public static string GetKey(DependencyObject d) => (string)d.GetValue(KeyProperty);
        public static void   SetKey(DependencyObject d, string value) => d.SetValue(KeyProperty, value);

        public static Color? GetColour(DependencyObject d) => (Color?)d.GetValue(ColourProperty);
        public static void   SetColour(DependencyObject d, Color? value) => d.SetValue(ColourProperty, value);

        /// <summary>
        /// Key wins and re-resolves on every theme switch via a resource reference; the
        /// colour is applied as a frozen brush and is ignored once a key is set.
        /// </summary>
        static void Apply(DependencyObject d)
        {
            // Set on a non-Shape, both properties are stored but have no effect.
            if (d is not Shape shape) return;

            var key = GetKey(shape);
            if (string.IsNullOrEmpty(key) == false)
            {
                // A resource reference re-resolves when the palette dictionary is swapped; a key
                // that isn't found leaves Fill unset.
                shape.SetResourceReference(Shape.FillProperty, key);
                return;
            }

            if (GetColour(shape) is Color colour)
            {
                var brush = new SolidColorBrush(colour);
                // Freezing allows the fixed brush to be shared across threads and saves change
                // tracking.
                brush.Freeze();
                shape.Fill = brush;
            }
            else
            {
                // Clearing both properties removes a Fill set here, including one set directly in
                // local code.
                shape.ClearValue(Shape.FillProperty);
            }
        }
    }
}
