/*
 * Abstract base for one context-menu action: it holds display data and the owning BaseMenu, and
 * leaves validity checks and execution to subclasses. BaseMenuItem builds its label and icon from
 * these fields and calls GoAsync when clicked.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Extensions;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;

namespace Telbevex.WpfInterop.BaseContextFunctions
{
    public abstract class BaseFunction
    {
        public string caption { get; set; }

        public List<BaseFunction> childFunctions { get; set; } = null;

        public BaseMenu cm { get; private set; } = null;

        /// <summary>
        /// When set, this takes precedence over icon_string in BaseMenuItem, and it must parse as a
        /// MaterialIconKind name or that constructor throws.
        /// </summary>
        public string icon_font { get; set; } = null;

        public string icon_string { get; set; } = null;

        public string tooltip { get; set; } = null;

        protected BaseFunction(BaseMenu cm)
        {
            this.cm = cm;
        }

        public abstract Task<bool> IsValidAsync();

        public abstract Task GoAsync();
    }
}
