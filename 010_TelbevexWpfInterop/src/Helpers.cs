using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace Telbevex.WpfInterop
{
    public static class Helpers
    {
        /// <summary>
        /// Measures the width and Height of a given string using a given Typeface and size
        /// </summary>
        /// <param name="Text">the string to measure</param>
        /// <param name="Font">the font used to measure the string</param>
        /// <param name="FontSize">size of the font used to the string with</param>
        /// <returns>Size of the string, with respect to the font type, font size and font style ( height and width)</returns>
        /// 
        public static Size MeasureString(string Text, Typeface Font, float FontSize)
        {
            return MeasureString(Text, Font, FontSize,FontWeights.Normal);
        }
        /// <summary>
        /// Measures one unconstrained line in the current culture; the brush colour does not affect
        /// the size.
        /// </summary>
        public static Size MeasureString(string Text, Typeface Font, float FontSize, FontWeight FontWeight)
        {
            var formattedText = new FormattedText(
                Text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                Font,
                FontSize,
                Brushes.Black);
            formattedText.SetFontWeight(FontWeight);
            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Measures the width and Height of a given string using a given Typeface and size
        /// </summary>
        /// <param name="Text">the string to measure</param>
        /// <param name="Font">the font used to measure the string</param>
        /// <param name="FontSize">size of the font used to the string with</param>
        /// <param name="MinimumWidth">minimum width the string can have</param>
        /// <param name="MinimumHeight">minimum height the string can have</param>
        /// <returns>Size of the string, with respect to the Minimum Width and Height, if text width or height is lower than the minimum specified for it</returns>
        public static Size MeasureString(string Text, Typeface Font, float FontSize, float MinimumWidth, float MinimumHeight)
        {
            // Zero maximums mean no width or height limit.
            return MeasureString(Text, Font, FontSize, MinimumWidth, MinimumHeight, 0f, 0f);
        }

        /// <summary>
        /// Measures the width and Height of a given string using a given Typeface and size
        /// </summary>
        /// <param name="Text">the string to measure</param>
        /// <param name="Font">the font used to measure the string</param>
        /// <param name="FontSize">size of the font used to the string with</param>
        /// <param name="MinimumWidth">minimum width the string can have</param>
        /// <param name="MinimumHeight">minimum height the string can have</param>
        /// <param name="MaxWidth">If greater than zero, the Maximum width to be returned, if the width of the text in greater, only the first characters up to this width are returned</param>
        /// <param name="MaxHeight">If greater than Zero, the maximum height to be returned , if the height of the text is greater than the Max, only the first characters are returned</param>
        /// <returns>the size of the string, subject to the given maximums and minimums </returns>
        public static Size MeasureString(string Text, Typeface Font, float FontSize, float MinimumWidth, float MinimumHeight, float MaxWidth, float MaxHeight)
        {
            FormattedText? formattedText = null;
            // Minimums are rounded to whole units first, so a MinimumWidth of 10.6 becomes 11
            // before comparison.
            double HeightD = Math.Round((double)MinimumHeight);
            double WidthD = Math.Round(MinimumWidth);
            // Null or empty text returns the rounded minimums unchanged.
            if (!string.IsNullOrEmpty(Text))
            {
                formattedText = new FormattedText(
                    Text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    Font,
                    FontSize,
                    Brushes.Black);

                // Limits are applied only when positive and not NaN, and they must be set before
                // Height and Width are read.
                if (MaxHeight > 0f && double.IsNaN(MaxHeight) == false)
                {
                    formattedText.MaxTextHeight = MaxHeight;
                }
                if (MaxWidth > 0f && double.IsNaN(MaxWidth) == false)
                {
                    formattedText.MaxTextWidth = MaxWidth;
                }

                // Initial values are based on minimum font height and width
                if (formattedText.Height > HeightD) HeightD = formattedText.Height;
                // Trailing spaces count toward width, so "ab " measures wider than "ab".
                if (formattedText.WidthIncludingTrailingWhitespace > WidthD) WidthD = formattedText.WidthIncludingTrailingWhitespace;
            }
            return new Size(WidthD, HeightD);
        }

        /// <summary>
        /// Sets DisplayIcon on the first uninstall entry under the current user whose DisplayName
        /// equals ProductName exactly. Any failure is ignored.
        /// </summary>
        public static void SetClickOnceAddRemoveProgramsIcon(string IconName, string StartupPath, string ProductName)
        {
            try
            {
                string fileName = System.IO.Path.Combine(StartupPath, IconName);

                if (System.IO.File.Exists(fileName))
                {
                    RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");

                    string[] subKeyNames = rk.GetSubKeyNames();

                    for (int i = 0; i < subKeyNames.Length; i++)
                    {
                        // Opened writable because DisplayIcon is written; a missing subkey gives
                        // null and is skipped by the null checks.
                        RegistryKey productKey = rk.OpenSubKey(subKeyNames[i], true);

                        //Set the registry for the path to the icon for Add/Remove Control Panel
                        using (productKey)
                        {
                            object name = productKey?.GetValue("DisplayName");

                            if (name != null && name.ToString() == ProductName)
                            {
                                productKey.SetValue("DisplayIcon", fileName);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }
    }
}
