/*
 * A ContextMenu that stores the current selection before it opens, then hides items whose
 * functions report invalid. It returns whether anything is left to show. The constructor applies
 * fixed colours and the "CustomContextMenu" style, and FindResource throws if that resource is
 * missing.
 */
using Telbevex.Base.Objects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telbevex.WpfInterop.BaseContextFunctions
{
    public class BaseMenu : ContextMenu
    {
        #region properties
        public List<Obj> Selected_Objs { get; protected set; }
        protected virtual CachedImages ci { get; set; }
        #endregion
        #region constructors
        protected BaseMenu() : base()
        {
            ci = new CachedImages();
            this.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(Convert.ToByte(255), Convert.ToByte(250), Convert.ToByte(250), Convert.ToByte(250)));
            this.BorderBrush = Brushes.Black;
            this.Foreground = Brushes.Black;
            this.Style = (System.Windows.Style)this.FindResource("CustomContextMenu");
        }
        #endregion
        #region functions
        public virtual async Task<bool> PrepForPopupAsync(List<Obj> selection)
        {
            this.Selected_Objs = selection;

            // The selection is stored even when the menu has no items, and the result is then
            // false without any validation.
            if (this.Items == null || this.Items.Count == 0)
            {
                return false;
            }
            else
            {
                // check to see if there is anything that will be in this context menu
                return await IsAnyMenuItemValidAsync();
            }
        }
        protected async Task<bool> IsAnyMenuItemValidAsync()
        {
            int validCount = 0;
            bool previousItemWasValidMenuItem = false;

            // Items are checked one at a time in order, each awaited in turn. For example, A
            // valid, separator, B invalid, separator, C valid gives: first separator visible, B
            // hidden, second separator hidden, C shown, result true.
            foreach (System.Windows.UIElement uie in this.Items)
            {
                // A separator stays visible only when the item just before it was a visible
                // BaseMenuItem. So leading separators and the second of two adjacent separators
                // collapse.
                if (uie is Separator)
                {
                    ((Separator)uie).Visibility = previousItemWasValidMenuItem ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
                // Reset for every item, separators and non-BaseMenuItem elements included, so only
                // an immediately preceding valid item counts.
                previousItemWasValidMenuItem = false;
                if (uie is BaseMenuItem)
                {
                    var valid = await ((BaseMenuItem)uie).IsValidAsync();
                    ((BaseMenuItem)uie).Visibility = valid ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    if (valid)
                    {
                        validCount++;
                        previousItemWasValidMenuItem = true;
                    }
                }
            }
            return validCount > 0;
        }
        /// <summary>
        /// Reads Selected_Objs, which PrepForPopupAsync sets, so call this after preparing the
        /// menu.
        /// </summary>
        public List<int> Selected_Obj_ids() => Selected_Objs.ids();
        #endregion
    }
}
