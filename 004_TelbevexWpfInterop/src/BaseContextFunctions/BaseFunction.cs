/*
 * Abstract base for one context-menu action. It holds display data (caption, tooltip, an AppIcon
 * with optional colour, or an image path) and the owning menu. GoAsync runs the action and
 * IsValidAsync decides whether the item is shown.
 */
using Telbevex.Base.Objects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Telbevex.WpfInterop.BaseContextFunctions
{
    public abstract class BaseFunction
    {
        #region properties
        public string caption { get; set; }
        public List<BaseFunction> childFunctions { get; set; }
        public BaseMenu cm { get; private set; }
        public string icon_string { get; set; }  // relative path to the file like "pack://application:,,,/Resources/Icons/Action/14/arrow_down_14.png"
        public string tooltip { get; set; }
        /// <summary>
        /// In BaseMenuItem a value other than None takes precedence over icon_string.
        /// </summary>
        public AppIcon Icon { get; set; } = AppIcon.None;
        public Color? IconColour { get; set; } = null;
        #endregion
        protected BaseFunction(BaseMenu cm)
        {
            this.cm = cm;
        }
        #region class methods
        public abstract Task GoAsync();
        public abstract Task<bool> IsValidAsync();
        #endregion
    }
}
