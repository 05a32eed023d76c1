using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telbevex.WpfInterop;
using Material.Icons;
using Material.Icons.WPF;

namespace Telbevex.WpfInterop.BaseContextFunctions
{
    /// <summary>
    /// Represents a custom WPF MenuItem directly bound to specific UI functions, enabling unique menu actions
    /// keyed by the user's selection and current environmental context.
    /// </summary>
    public class BaseMenuItem : MenuItem, IDisposable
    {
		private string _IconFont = null;
		
		public String IconFont
		{
			get
			{
				return _IconFont;
			}
			set
			{
				_IconFont = value;
			}

		}
        
        public String Prefix { get; set; } = null;
        public String Suffix { get; set; } = null;
        /// <summary>
        /// Indicates whether this instance has been disposed to prevent double-dispose
        /// and ensure unmanaged resources are cleaned up once.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Unique BaseFunction instance connected to this specific menu item.
        /// </summary>
        public BaseFunction function { get; private set; } = null;

        /// <summary>
        /// Determines if the menu item is valid by calling the associated BaseFunction's validation method.
        /// Handles exceptions and rethrows for upstream exception handling.
        /// Can be overridden to provide additional logic.
        /// </summary>
        /// <returns>A task containing the validation Boolean result.</returns>
        public virtual async Task<Boolean> IsValidAsync()
        {
            try
            {
                return await function.IsValidAsync();
            }
            catch (Exception x)
            {
                throw x;
            }
        }

		/// <summary>
		/// Constructor for creating a menu item with a bound function and optional icon reference.
		/// Sets up instant visual text labels, static icons, and error notification handling.
		/// </summary>
		/// <param name="function">The UI function bound to this menu item.</param>
		/// <param name="ci">Cached icons reference for consistent iconography.</param>
		public BaseMenuItem(BaseFunction function, CachedImages ci)
        {
            // The function must not be null, because its caption, tooltip and icon fields are read
            // throughout the constructor.
            this.function = function;

            // Attach the click event handler.
            Click += new RoutedEventHandler(OnBaseMenuItem_Click);

            // Set a transparent background initially.
            Background = Brushes.Transparent;
            // A non-empty tooltip is used twice: as grey suffix text beside the caption and as the
            // hover tooltip.
            if (function.tooltip != null && function.tooltip.Length > 0)
                Suffix = function.tooltip;

               // Initialize a StackPanel layout and populate text controls for caption and tooltip.
               StackPanel sp = new StackPanel
               {
			VerticalAlignment = VerticalAlignment.Center,
			Orientation = Orientation.Horizontal
               };
			// Prefix is read here during construction, so a value assigned afterwards does not
			// appear in the header.
			if(Prefix != null && Prefix.Length > 0)
			{
				TextBlock tb1 = new TextBlock
				{
					Text = Prefix,
					Foreground = Brushes.DarkGray,
				};
				sp.Children.Add(tb1);
			}
    
               sp.Children.Add(new TextBlock { Text = function.caption});
               if (Suffix != null && Suffix.Length > 0)
               {
                   TextBlock tb = new TextBlock
                   {
                       Text = Suffix,
                       Foreground = Brushes.DarkGray,
                       Margin = new Thickness(5, 0, 0, 0)
                   };
                   sp.Children.Add(tb);
               }

               // Assign the populated panel as the menu item's header.
               Header = sp;
            
            // FindResource throws if CustomMenuItemTemplate cannot be found, so construction fails
            // without that template.
            Template = (ControlTemplate)FindResource("CustomMenuItemTemplate");

			// icon_font takes priority over icon_string when both are set.
			if (function.icon_font != null && function.icon_font.Length > 0) // Use the iconFont, if there is one.
            {
				this.IconFont = function.icon_font;
				// Enum.Parse is case-sensitive and throws for a name that is not a
				// MaterialIconKind member. That exception is not caught here, unlike a failure
				// with icon_string.
				var kind = (MaterialIconKind)Enum.Parse(typeof(MaterialIconKind), function.icon_font);
                MaterialIcon materialIcon = new MaterialIcon
                {
                    Kind = kind,
                    Foreground = Brushes.DodgerBlue, // Set the desired color
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(0), // Remove any default margin
                    Padding = new Thickness(0),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Icon = materialIcon;
            }
			else if (function.icon_string != null && function.icon_string.Length > 0) // Use the iconString, if there is one.
			{
				// A failing image lookup only notifies the user, and the item is still built
				// without an icon.
				try
				{
                  Icon = ci.GetIcon(function.icon_string).ImageControl;
				}
				catch (Exception e)
				{
					Globals.Display.Notify("Error", e.Message, Display2.Category.Error);
				}
			}

			if (function.tooltip != null && function.tooltip.Length > 0)
				ToolTip = function.tooltip;

		}

        /// <summary>
        /// Clears the bound function and releaes event handlers to support disposal and avoid lingering references.
        /// </summary>
        /// <param name="disposing">Disposal indicator.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Once function is cleared, a call to IsValidAsync or a click after disposal
                    // would hit a null reference.
                    function = null; // clear the function reference

                    // Removing the handler with a new delegate works because delegate equality
                    // compares the target and the method.
                    Click -= new RoutedEventHandler(OnBaseMenuItem_Click); // Release the click event handler

                    function = null;
                    Header = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Public Dispose method to initiate disposal and suppress finalization.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handles the menu item's click event, executing the associated item function.
        /// Displays error messages on exceptions and marks event as handled.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Routed event arguments.</param>
        private async void OnBaseMenuItem_Click(object sender, RoutedEventArgs e) // async void because its the event handler.
        {

            // Click events bubble up from child items, so only a click that started on this item
            // runs its own function.
            if (e.Source == (MenuItem)this)
            {
                try
                {
                    await function.GoAsync();
                    
                }
                catch (Exception x)
                {
                    // Errors from GoAsync are shown to the user instead of thrown, because an
                    // async void handler has no caller to receive them.
                    Globals.Display.Notify("Error", x.Message, Display2.Category.Error);
                }
				finally
				{
					// The event is marked handled whether GoAsync succeeds or fails.
					e.Handled = true;
				}
            }
        }
    }
}
