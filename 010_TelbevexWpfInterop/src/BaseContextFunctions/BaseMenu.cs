using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base.Objects;
using System.Windows.Interop;

namespace Telbevex.WpfInterop.BaseContextFunctions
{
    /// <summary>
    /// Provides a customized context menu tailored to the current environment and
    /// set of selected patents. This class enhances the standard ContextMenu by
    /// incorporating dynamic item filtering, icon management, and background
    /// rendering optimized for application-specific UI behaviors.
    ///
    /// The context menu automatically evaluates each MenuItem’s validity based on
    /// the user’s selection, hides irrelevant items in real time, and applies
    /// custom styling such as background color, borders, and font colors to align
    /// with the overall design system.
    /// </summary>
    /// <remarks>
    /// Derived from the ContextMenu class to retain native behavior and styling compatibility.
    /// </remarks>
    public class BaseMenu : ContextMenu
    {
        /// <summary>
        /// Holds the list of patents that have been selected by the user in the environment.
        /// The set represents possible targets for actions in this menu.
        /// </summary>
        public List<Obj> Selected_Objs { get; protected set; } = null;

        /// <summary>
        /// The CachedImages object used to retrieve images that may be used on the menu items.
        /// Instatiated when a BaseMenu is instatiated.
        /// </summary>
        protected virtual CachedImages ci { get; set; } = null;

        /// <summary>
        /// Protected constructor that sets the presentation style of the class.
        /// This is a basic context menu of the typical style.
        /// </summary>
        protected BaseMenu()
        {
            ci = new CachedImages();
            this.Background = new SolidColorBrush(Color.FromArgb(Convert.ToByte(255), Convert.ToByte(250), Convert.ToByte(250), Convert.ToByte(250)));
            this.BorderBrush = Brushes.Black;
            this.Foreground = Brushes.Black;
            // FindResource throws if CustomContextMenu cannot be found, so construction fails
            // without that style.
            this.Style = (Style)FindResource("CustomContextMenu");
        }

        /// <summary>
        /// Prepares the popup context for dynamic visibility filtering.
        /// Each derived class will need to override this method to add the items to the context menu.
        /// The derived class will also need to override the child menu to it's version and include the same code to prep the context menu for display.
        /// </summary>
        /// <param name="selection">List of patents currently selected.</param>
        /// <returns>True if any menu items are available; otherwise false.</returns>
        public virtual async Task<bool> PrepForPopupAsync(List<Obj> selection)
        {
            // The selection is stored before validation so that each function can read it through
            // its menu while IsValidAsync runs.
            Selected_Objs = selection;

            // Hide the separators and show the menu items that are valid in the current context.
            if (Items == null || Items.Count == 0) { return false; }
            // Returns false when no item is valid, which lets the caller skip showing an empty
            // menu.
            return await IsAnyMenuItemValidAsync();
        }

        /// <summary>
        /// Checks each submenu item for validity under the current selection state.
        /// Iterates all items, toggling visibility for separators and invoking async
        /// validation logic for menu items.
        /// </summary>
        /// <returns>True if at least one item is valid; otherwise false.</returns>
        protected async Task<bool> IsAnyMenuItemValidAsync()
        {
            int validCount = 0;
            bool previousItemWasValidMenuItem = false;
            
            int itemIndex = 0;
            var totalStopwatch = System.Diagnostics.Stopwatch.StartNew();

            // Items are checked one at a time in order, and each IsValidAsync is awaited before
            // the next one starts.
            foreach (UIElement item in Items)
            {
                if (item is Separator)
                {
                    var separator = (Separator)item;

                    // A separator shows only when the item directly before it was a visible menu
                    // item. Leading separators and separators after hidden items collapse.
                    separator.Visibility = previousItemWasValidMenuItem ? Visibility.Visible : Visibility.Collapsed;
                }

                // Resetting the flag here means a separator also counts as not valid, so two
                // separators in a row never both show.
                previousItemWasValidMenuItem = false; // If it's not a separator, we need to check if it's a valid menu item.

                if (item is BaseMenuItem)
                {
                    var menuItem = (BaseMenuItem)item;
                    var captionTitle = menuItem.function?.caption;
                    
                    var itemStopwatch = Stopwatch.StartNew();
                    var currentIndex = itemIndex++;
                    
                    bool isValid;
                    try
                    {
                        isValid = await menuItem.IsValidAsync();
                        itemStopwatch.Stop();
                    }
                    catch (Exception)
                    {
                        itemStopwatch.Stop();
                        // An exception from any item stops the loop and propagates. Later items
                        // keep whatever visibility they had before.
                        throw;
                    }

                    menuItem.Visibility = isValid ? Visibility.Visible : Visibility.Collapsed;
                    if (isValid) 
                    { 
                        validCount++;
                        previousItemWasValidMenuItem = true;
                    }
                }
            }

            totalStopwatch.Stop();

            return (validCount > 0);
        }

        /// <summary>
        /// Returns the ids of the currently selected objects.
        /// </summary>
        public List<int> Selected_Obj_ids()
        {
            // Selected_Objs stays null until PrepForPopupAsync has run.
            return EObj.ids(Selected_Objs);
        }
    }
}
