/*
 * Holds the pass/fail/not-applicable user control plus a static helper of one attached wheel
 * behaviour and six binding converters for read-only text cells. Setting PassWheelAtEnd to true on
 * a TextBox hooks its preview wheel handler. That handler lets the box scroll itself while
 * SpreadsheetSheetRules.WheelScrollsCell says it still can. Otherwise it swallows the wheel and
 * re-raises it on the visual parent so the surrounding grid scrolls. The converters turn a cell's
 * single-line flag, its text and whether it fits into wrapping, line limit, tooltip and overlay
 * values.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Telbevex.Base.DataResults.SpreadsheetQuery;

namespace Telbevex.Desktop.Spreadsheet.Editors
{
	// Pass / fail / not-applicable display.
	public partial class PassFailNABox2 : UserControl
	{
		public PassFailNABox2()
		{
			InitializeComponent();
		}
	}

	// Wheel over a read-only cell is for scrolling the cell itself while text remains in that
	// direction.  Beyond the top or bottom the surrounding grid scrolls.
	public static class ReadOnlyCellScroll
	{
		/// <summary>
		/// Defaults to false; the change callback attaches or detaches the wheel handler, and only
		/// when the target is a TextBox.
		/// </summary>
		public static readonly DependencyProperty PassWheelAtEndProperty =
			DependencyProperty.RegisterAttached("PassWheelAtEnd", typeof(bool), typeof(ReadOnlyCellScroll),
				new PropertyMetadata(false, OnPassWheelAtEndChanged));

		public static bool GetPassWheelAtEnd(DependencyObject d) => (bool)d.GetValue(PassWheelAtEndProperty);
		public static void SetPassWheelAtEnd(DependencyObject d, bool value) => d.SetValue(PassWheelAtEndProperty, value);

		static void OnPassWheelAtEndChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is TextBox tb))
				return;
			// Unsubscribing first keeps at most one subscription when the property is set true
			// twice, and setting it false leaves none.
			tb.PreviewMouseWheel -= OnPreviewMouseWheel;
			if ((bool)e.NewValue)
				tb.PreviewMouseWheel += OnPreviewMouseWheel;
		}

		static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Handled || !(sender is TextBox tb))
				return;
			if (SpreadsheetSheetRules.WheelScrollsCell(e.Delta, tb.VerticalOffset, tb.ViewportHeight, tb.ExtentHeight))
				return;  // the cell still scrolls in this direction: keep it

			// Marking the event handled stops the TextBox from scrolling. A fresh MouseWheel event
			// with the same device, timestamp and delta is then raised on the parent so it bubbles
			// to the grid. If the parent is not a UIElement, the wheel is simply consumed.
			e.Handled = true;
			if (VisualTreeHelper.GetParent(tb) is UIElement parent)    // back to the cell, then the enclosing grid scrolls
			{
				var fwd = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
				{
					RoutedEvent = UIElement.MouseWheelEvent,
					Source = tb
				};
				parent.RaiseEvent(fwd);
			}
		}

		public static readonly IValueConverter MaxHeightOnScreen = new OnScreenToMaxHeightConverter();
		public static readonly IValueConverter FirstLine = new FirstLineConverter();
		public static readonly IValueConverter Wrapping = new WrappingConverter();
		public static readonly IValueConverter MaxLines = new MaxLinesConverter();
		public static readonly IMultiValueConverter SingleLineToolTip = new SingleLineToolTipConverter();
		public static readonly IMultiValueConverter SingleLineOverlay = new SingleLineOverlayConverter();

		class OnScreenToMaxHeightConverter : IValueConverter
		{
			public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
				=> (value is bool onScreen && !onScreen) ? double.PositiveInfinity : 120d;

			public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
				=> Binding.DoNothing;
		}

		class FirstLineConverter : IValueConverter
		{
			public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
				=> SpreadsheetSheetRules.SingleLineText(value as string);

			public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
				=> Binding.DoNothing;
		}

		class WrappingConverter : IValueConverter
		{
			public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
				=> (value is bool sl && sl) ? TextWrapping.NoWrap : TextWrapping.Wrap;

			public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
				=> Binding.DoNothing;
		}

		class MaxLinesConverter : IValueConverter
		{
			public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
				=> (value is bool sl && sl) ? 1 : int.MaxValue;

			public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
				=> Binding.DoNothing;
		}

		class SingleLineToolTipConverter : IMultiValueConverter
		{
			public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// A tooltip appears only for a single-line cell with non-blank text. UnsetValue
				// makes the binding fall back to its default, so wrapped cells show no tooltip.
				if (values.Length > 1 && values[0] is bool sl && sl && values[1] is string text && !string.IsNullOrWhiteSpace(text))
					return text;
				return DependencyProperty.UnsetValue;
			}

			/// <summary>
			/// These are one-way converters: every target gets Binding.DoNothing, so edits never
			/// write back.
			/// </summary>
			public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
				=> targetTypes.Select(_ => (object)Binding.DoNothing).ToArray();
		}

		class SingleLineOverlayConverter : IMultiValueConverter
		{
			public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				// The overlay shows for a single-line cell unless values[1] is exactly true. An
				// unknown fit state therefore counts as not fitting. For example, (true, false)
				// shows it and (true, true) hides it.
				bool show = values.Length > 1 && values[0] is bool sl && sl
					&& !(values[1] is bool fits && fits);
				// With the parameter "Opacity", a shown overlay yields 0 and a hidden one yields
				// 1. Any other parameter yields Visible or Collapsed.
				bool asOpacity = parameter as string == "Opacity";
				return show
					? (asOpacity ? (object)0d : Visibility.Visible)
					: (asOpacity ? (object)1d : Visibility.Collapsed);
			}

			public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
				=> targetTypes.Select(_ => (object)Binding.DoNothing).ToArray();
		}
	}
}
