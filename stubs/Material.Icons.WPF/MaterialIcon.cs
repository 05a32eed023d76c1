// Stand-in for Material.Icons.WPF (not served here): a control that draws the served Material.Icons path data.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Material.Icons.WPF
{
    /// <summary>
    /// Draws the icon of <see cref="Kind"/> in <see cref="Control.Foreground"/>, scaled uniformly into
    /// the space inside <see cref="Control.Padding"/> and centred. The icons are drawn on a 24 by 24 grid,
    /// which is also the size the control asks for when nothing constrains it.
    /// </summary>
    public class MaterialIcon : Control
    {
        const double IconGrid = 24;

        static readonly Dictionary<MaterialIconKind, Geometry> Geometries = new();

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(MaterialIconKind), typeof(MaterialIcon),
            new FrameworkPropertyMetadata(default(MaterialIconKind), FrameworkPropertyMetadataOptions.AffectsRender));

        public MaterialIconKind Kind
        {
            get => (MaterialIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        /// <summary>The parsed geometry of a kind, or null for a number that names no icon.</summary>
        static Geometry GeometryOf(MaterialIconKind kind)
        {
            lock (Geometries)
            {
                if (!Geometries.TryGetValue(kind, out Geometry geometry))
                {
                    string data = null;
                    try { data = MaterialIconDataProvider.GetData(kind); }
                    catch (Exception) { }
                    if (!string.IsNullOrEmpty(data))
                    {
                        geometry = Geometry.Parse(data);
                        geometry.Freeze();
                    }
                    Geometries[kind] = geometry;
                }
                return geometry;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ForegroundProperty || e.Property == PaddingProperty)
                InvalidateVisual();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            double side = Math.Min(constraint.Width, constraint.Height);
            if (double.IsInfinity(side))
                side = IconGrid;
            return new Size(side, side);
        }

        protected override Size ArrangeOverride(Size arrangeBounds) => arrangeBounds;

        protected override void OnRender(DrawingContext dc)
        {
            Geometry geometry = GeometryOf(Kind);
            if (geometry == null || Foreground == null)
                return;

            Thickness p = Padding;
            double width = Math.Max(0, RenderSize.Width - p.Left - p.Right);
            double height = Math.Max(0, RenderSize.Height - p.Top - p.Bottom);
            double side = Math.Min(width, height);
            if (side <= 0)
                return;

            double scale = side / IconGrid;
            var transform = new TransformGroup();
            transform.Children.Add(new ScaleTransform(scale, scale));
            transform.Children.Add(new TranslateTransform(p.Left + (width - side) / 2, p.Top + (height - side) / 2));

            dc.PushTransform(transform);
            dc.DrawGeometry(Foreground, null, geometry);
            dc.Pop();
        }
    }
}
