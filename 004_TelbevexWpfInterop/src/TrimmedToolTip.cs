using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telbevex.WpfInterop
{
  /// <summary>
  /// Attach to a panel (grid/list item/border): tooltip shows only when its
  /// <c>TextBlock</c> (located via <see cref="SourceProperty"/>) is trimmed,
  /// and echoes the full text. A suppressed tooltip is never shown.
  /// </summary>
  public static class TrimmedToolTip
  {
    public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached(
      "Source", typeof(TextBlock), typeof(TrimmedToolTip), new PropertyMetadata(null, OnSourceChanged));

    public static TextBlock GetSource(DependencyObject d) => (TextBlock)d.GetValue(SourceProperty);
    public static void SetSource(DependencyObject d, TextBlock value) => d.SetValue(SourceProperty, value);

    private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is not FrameworkElement host) return;
      // Always unhooked first so repeated Source changes never attach the handler twice.
      host.ToolTipOpening -= Host_ToolTipOpening;
      if (e.NewValue is TextBlock)
      {
        // A non-null ToolTip is needed or ToolTipOpening never fires; an existing tooltip is kept.
        host.ToolTip ??= "";
        host.ToolTipOpening += Host_ToolTipOpening;
      }
    }

    private static void Host_ToolTipOpening(object sender, ToolTipEventArgs e)
    {
      if (sender is not FrameworkElement host) return;
      TextBlock tb = GetSource(host);
      if (tb == null || !IsTrimmed(tb))
      {
        // Handling the opening event cancels the tooltip, so nothing shows when the text fits.
        e.Handled = true; // not truncated: suppress
        return;
      }
      host.ToolTip = tb.Text; // full, untruncated content
    }

    // True when the TextBlock's text is wider than its current width
    // (ActualWidth minus horizontal padding), measured with FormattedText.
    public static bool IsTrimmed(TextBlock tb)
    {
      // Empty text or an element not yet laid out (zero width) is never reported as trimmed.
      if (tb == null || string.IsNullOrEmpty(tb.Text) || tb.ActualWidth <= 0)
        return false;
      Typeface typeface = new(tb.FontFamily, tb.FontStyle, tb.FontWeight, tb.FontStretch);
      FormattedText formatted = new(
        tb.Text, CultureInfo.CurrentUICulture, tb.FlowDirection,
        typeface, tb.FontSize, tb.Foreground,
        VisualTreeHelper.GetDpi(tb).PixelsPerDip);
      double room = tb.ActualWidth - tb.Padding.Left - tb.Padding.Right;
      return IsCutOff(formatted.WidthIncludingTrailingWhitespace, room);
    }

    /// <summary>
    /// Tolerance so content that fits within half a device pixel of the
    /// available width is treated as untrimmed. Layout rounds widths, so text
    /// measured from an earlier ActualWidth can exceed the now-available width
    /// by a sub-pixel sliver, which would draw a spurious ellipsis.
    /// </summary>
    public static bool IsCutOff(double textWidth, double room)
    {
      // Example: text 100.4 wide in room 100 fits; 100.6 counts as cut off.
      return textWidth > room + 0.5;
    }
  }
}
