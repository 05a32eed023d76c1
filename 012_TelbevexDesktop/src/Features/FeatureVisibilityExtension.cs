/*
 * XAML markup extension that turns an application feature into a Visibility: Visible when the
 * feature gate enables it, otherwise WhenDisabled, which defaults to Collapsed.
 */
using Telbevex.UI.Core.Features;
using System;
using System.Windows;
using System.Windows.Markup;

namespace Telbevex.Desktop.Features
{
    [MarkupExtensionReturnType(typeof(Visibility))]
    public sealed class FeatureVisibilityExtension : MarkupExtension
    {
        public FeatureVisibilityExtension()
        {
        }

        public FeatureVisibilityExtension(AppFeature feature)
        {
            Feature = feature;
        }

        public AppFeature Feature { get; set; }

        public Visibility WhenDisabled { get; set; } = Visibility.Collapsed;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Runs once when the XAML loads, so later changes to the gate do not update the
            // element.
            return FeatureGate.IsEnabled(Feature) ? Visibility.Visible : WhenDisabled;
        }
    }
}
