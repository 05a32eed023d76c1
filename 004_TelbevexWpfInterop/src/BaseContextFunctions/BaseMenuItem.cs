/*
 * A MenuItem bound to one BaseFunction. The constructor builds a horizontal header with the
 * caption and optional grey prefix or suffix text. It also sets the automation name and id,
 * applies the item template, and picks either a Material icon or a cached image. BaseMenu calls
 * IsValidAsync to show or collapse the item, and a click runs the function's GoAsync with errors
 * reported through Globals.Display. Dispose detaches the click handler and drops the function and
 * header.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telbevex.WpfInterop.BaseContextFunctions
{
    public class BaseMenuItem : MenuItem, IDisposable
    {
        #region private
        private bool disposedValue;
        #endregion

        #region Public properties
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public BaseFunction function { get; private set; }
        #endregion

        #region Public methods
        public virtual async Task<bool> IsValidAsync()
        {
            try
            {
                // Exceptions from the function propagate to the caller, such as BaseMenu's
                // validation loop.
                return await function.IsValidAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Builds the screen-reader name from the caption. For example, "_Delete item(s)..." loses
        /// "_" to become "Delete item(s)...", then "(s)" becomes "s", then trailing dots, ellipsis,
        /// colons and spaces are trimmed, giving "Delete items". A null or whitespace caption gives
        /// an empty string.
        /// </summary>
        internal static string AccessibleName(string caption)
        {
            if (string.IsNullOrWhiteSpace(caption)) return string.Empty;
            return caption.Replace("_", string.Empty).Replace("(s)", "s").Trim().TrimEnd('.', '…', ':', ' ').Trim();
        }

        public BaseMenuItem(BaseFunction function, CachedImages ci) : base()
        {
            this.function = function;

            this.Click += (OnBaseMenuItem_Click);
            this.Background = Brushes.Transparent;
            // The tooltip is also used as the suffix, so it appears both as grey text beside the
            // caption and as the ToolTip.
            if (function.tooltip != null && function.tooltip.Length > 0)
            {
                this.Suffix = function.tooltip;
            }

            // we need a stackpanel so we can upright justify the prefix and suffix
            var sp = new StackPanel()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = System.Windows.Controls.Orientation.Horizontal
            };

            // Prefix and Suffix are read only here, so changing them after construction does not
            // rebuild the header.
            if (this.Prefix != null && this.Prefix.Length > 0)
            {
                sp.Children.Add(new TextBlock() { Text = this.Prefix, Foreground = Brushes.DarkGray });
            }
            sp.Children.Add(new TextBlock() { Text = function.caption });

            if (this.Suffix != null && this.Suffix.Length > 0)
            {
                sp.Children.Add(new TextBlock()
                {
                    Text = this.Suffix,
                    Foreground = Brushes.DarkGray,
                    Margin = new Thickness(5, 0, 0, 0)
                });
            }

            this.Header = sp;

            AutomationProperties.SetName(this, AccessibleName(function.caption));
            // The automation id is "Menu." followed by the function's runtime type name. The
            // template comes from the "CustomMenuItemTemplate" resource, and FindResource throws
            // if it is absent.
            AutomationProperties.SetAutomationId(this, $"Menu.{function.GetType().Name}"); this.Template = (ControlTemplate)this.FindResource("CustomMenuItemTemplate");

            // map AppIcon via IconCatalog to Material.Icons; absent when function.Icon == None
            Material.Icons.MaterialIconKind? materialIconKind = null;
            Brush iconBrush = null;
            // A set AppIcon is drawn in IconColour when that is given, otherwise in the brush for
            // the "Accent" key.
            if (function.Icon != Telbevex.Base.Objects.AppIcon.None)
            {
                materialIconKind = Icons.IconCatalog.KindFor(function.Icon);
                if (function.IconColour.HasValue)
                {
                    var freezableBrush = new SolidColorBrush(function.IconColour.Value);
                    // Freezing makes the brush immutable, so WPF can share it without change
                    // tracking.
                    freezableBrush.Freeze();
                    iconBrush = freezableBrush;
                }
                else
                {
                    iconBrush = Icons.IconBrushKeys.ResolveKey("Accent");
                }
            }
            // If KindFor yields no kind even though Icon is set, the code falls back to the image
            // path below.
            if (materialIconKind.HasValue)
            {
                this.Icon = new Material.Icons.WPF.MaterialIcon
                {
                    Kind = materialIconKind.Value,
                    Foreground = iconBrush,
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
            }
            else if (!string.IsNullOrEmpty(function.icon_string))
            {
                // image icon path
                try
                {
                    // The cached image is sized 28 by 16 with -4 side margins. A failure is shown
                    // as a notification instead of thrown, so the item is still created, just
                    // without an icon.
                    var img = ci.GetIcon(function.icon_string).ImageControl;
                    img.Width = 28;
                    img.Height = 16;
                    img.Stretch = Stretch.Uniform;
                    img.Margin = new Thickness(-4, 0, -4, 0);
                    img.HorizontalAlignment = HorizontalAlignment.Center;
                    img.VerticalAlignment = VerticalAlignment.Center;
                    RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
                    this.Icon = img;
                }
                catch (Exception ex)
                {
                    Globals.Display.Notify("Error", ex.Message, Display2.Category.Error);
                }
            }

            if (function.tooltip != null && function.tooltip.Length > 0)
                this.ToolTip = function.tooltip;
        }
        #endregion
        #region behaviours
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeat calls do nothing. With disposing false, only the flag is set.
            if (!disposedValue)
            {
                if (disposing)
                {
                    function = null;
                    this.Click -= OnBaseMenuItem_Click;
                    this.function = null;
                    this.Header = null;
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Click is a routed event that bubbles up from nested items. The Source check makes only
        /// the clicked item run its function.
        /// </summary>
        private async void OnBaseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (e.Source != this) return;
            // This is an async void handler, so exceptions from GoAsync are caught and shown here
            // rather than left to escape. Handled is set whether the call succeeds or fails.
            try
            {
                await function.GoAsync();
            }
            catch (Exception ex)
            {
                Globals.Display.Notify("Error", ex.Message, Display2.Category.Error);
            }
            finally
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
