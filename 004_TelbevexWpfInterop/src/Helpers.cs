/*
 * The four MeasureString overloads lead into two bodies: one measures unconstrained text at a
 * chosen weight, the other applies rounded minimums and optional maxima. Both lay out
 * FormattedText with the current culture, left-to-right flow and a black brush; the brush has no
 * effect on the size. SetClickOnceAddRemoveProgramsIcon points the current user's uninstall entry
 * whose DisplayName equals the product name at an icon file beside the startup path.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace Telbevex.WpfInterop
{

    /// <summary>
    /// WPF-specific text measurement helpers and installer icon registration.
    /// </summary>
    public static class Helpers
    {
        /// <summary>Bounding box of <paramref name="Text"/> rendered in
        ///  <paramref name="Font"/> at <paramref name="FontSize"/>, normal weight.</summary>
        public static Size MeasureString(string Text, Typeface Font, float FontSize)
        {
            return MeasureString(Text, Font, FontSize, FontWeights.Normal);
        }

        /// <summary>Same as the simpler overload but with an explicit
        ///  <see cref="FontWeight"/> value.</summary>
        public static Size MeasureString(string Text, Typeface Font, float FontSize, FontWeight FontWeight)
        {
            // Width here leaves out trailing whitespace, unlike the constrained overload, so "ab "
            // measures the same as "ab".
            var formattedText = new FormattedText(Text,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                Font,
                FontSize,
                System.Windows.Media.Brushes.Black);
            // Applies to the whole text and replaces the weight the Typeface carries.
            formattedText.SetFontWeight(FontWeight);
            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>Bounding box with explicit minimum (.Width/.Height are
        ///  the result floors when the natural text is smaller).</summary>
        public static Size MeasureString(string Text, Typeface Font, float FontSize, float MinimumWidth, float MinimumHeight)
        {
            // Maxima of 0 fail the > 0 checks, so no limit is applied.
            return MeasureString(Text, Font, FontSize, MinimumWidth, MinimumHeight, 0.0F, 0.0F);
        }

        /// <summary>Full counterpart that also constrains by
        ///  <paramref name="MaxWidth"/> / <paramref name="MaxHeight"/>;
        ///  a maximum is only applied when it is &gt; 0 and not
        ///  <see cref="float.NaN"/>.</summary>
        public static Size MeasureString(string Text, Typeface Font, float FontSize, float MinimumWidth, float MinimumHeight, float MaxWidth, float MaxHeight)
        {
            FormattedText formattedText;
            // Math.Round rounds halves to even, so a MinimumHeight of 10.5 becomes 10 and 11.5
            // becomes 12.
            double _height = Math.Round((double)MinimumHeight);
            double _width = Math.Round((double)MinimumWidth);
            // For null or empty text the rounded minimums are returned without any measuring.
            if (Text != null && Text.Length > 0)
            {
                formattedText = new FormattedText(Text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    Font,
                    FontSize,
                    System.Windows.Media.Brushes.Black);
                if (MaxHeight > 0F && !float.IsNaN(MaxHeight))
                    formattedText.MaxTextHeight = MaxHeight;
                // A maximum width makes the text wrap, so its height can grow past the single-line
                // height.
                if (MaxWidth > 0F && !float.IsNaN(MaxWidth))
                    formattedText.MaxTextWidth = MaxWidth;
                // Each dimension is taken on its own: minimums 20×16 with text measuring 35×14
                // give 35×16.
                if (formattedText.Height > _height)
                    _height = formattedText.Height;
                if (formattedText.WidthIncludingTrailingWhitespace > _width)
                    _width = formattedText.WidthIncludingTrailingWhitespace;
            }
            return new Size(_width, _height);
        }

        /// <summary>
        /// Does nothing when the icon file is missing; otherwise it writes the full icon path as
        /// DisplayIcon.
        /// </summary>
        public static void SetClickOnceAddRemoveProgramsIcon(string IconName, string StartupPath, string ProductName)
        {
            // Any exception, such as a missing uninstall key or no write access, is swallowed, so
            // the caller gets no sign of failure.
            try
            {
                string _fulliconpath = Path.Combine(StartupPath, IconName);
                if (File.Exists(_fulliconpath))
                {
                    // The parent key is opened read-only; only the subkeys are opened writable.
                    RegistryKey _mykey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
                    string[] _subkeys = _mykey.GetSubKeyNames();
                    for (int i = 0; i < _subkeys.Length; i++)
                    {
                        // A subkey that can't be opened gives null, which the ?. below skips; each
                        // opened subkey is disposed at the end of its block.
                        using (RegistryKey _subkey = _mykey.OpenSubKey(_subkeys[i], true))
                        {
                            object _dn = _subkey?.GetValue("DisplayName");
                            if (_dn != null)
                            {
                                if (_dn.ToString() == ProductName)
                                {
                                    _subkey.SetValue("DisplayIcon", _fulliconpath);
                                    // Only the first entry whose name matches is updated.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
