// Stand-in for the ColorPicker package (not served here): a small picker with a swatch and red, green and blue sliders.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ColorPicker.Models;

namespace ColorPicker
{
    /// <summary>
    /// This stub offers only a swatch and red, green and blue sliders, and alpha passes through
    /// unchanged; the ColorPicker package's StandardColorPicker also has a colour square, hue,
    /// alpha and HSV/HSL sliders and a hex field.
    /// </summary>
    public class StandardColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color), typeof(StandardColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((StandardColorPicker)d).ShowColor((Color)e.NewValue)));

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        readonly Border _swatch = new Border { Height = 80, Margin = new Thickness(0, 0, 0, 8), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
        readonly Slider[] _sliders = new Slider[3];
        readonly TextBlock[] _values = new TextBlock[3];
        bool _showing;

        public StandardColorPicker()
        {
            var panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(_swatch);
            for (int i = 0; i < 3; i++)
            {
                var channel = (ColorChannel)i;
                var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                var label = new TextBlock { Text = channel.ToString(), Width = 44, VerticalAlignment = VerticalAlignment.Center };
                _values[i] = new TextBlock { Width = 30, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
                _sliders[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1, VerticalAlignment = VerticalAlignment.Center };
                _sliders[i].ValueChanged += (_, e) =>
                {
                    if (!_showing)
                        SelectedColor = ColorChannels.With(SelectedColor, channel, (byte)e.NewValue);
                };
                DockPanel.SetDock(label, Dock.Left);
                DockPanel.SetDock(_values[i], Dock.Right);
                row.Children.Add(label);
                row.Children.Add(_values[i]);
                row.Children.Add(_sliders[i]);
                panel.Children.Add(row);
            }
            Content = panel;
            ShowColor(SelectedColor);
        }

        void ShowColor(Color color)
        {
            _showing = true;
            try
            {
                _swatch.Background = new SolidColorBrush(color);
                for (int i = 0; i < 3; i++)
                {
                    byte v = ColorChannels.Get(color, (ColorChannel)i);
                    _sliders[i].Value = v;
                    _values[i].Text = v.ToString();
                }
            }
            finally
            {
                _showing = false;
            }
        }
    }
}
