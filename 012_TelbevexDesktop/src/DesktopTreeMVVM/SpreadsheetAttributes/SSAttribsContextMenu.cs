/*
 * Builds a context menu of three items from SelectAll, DeSelectAll and SelectDadLinked, each given
 * this menu and ci, and tears it down with the dispose pattern: disposing drops the panel
 * reference, disposes each item and empties Items.
 */
using System;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.ContextFunctions;

namespace Telbevex.Desktop.DesktopTreeMVVM.SpreadsheetAttributes
{
    public class SSAttribsContextMenu : BaseMenu
    {
        /// <summary>
        /// Set once teardown has run, so later Dispose calls do nothing.
        /// </summary>
        private bool disposedValue;

        public object panel { get; private set; }
        public GenericNode_VM node { get; set; }

        public SSAttribsContextMenu(object panel)
        {
            this.panel = panel;

            Items.Add(new BaseMenuItem(new SelectAll(this), ci));
            Items.Add(new BaseMenuItem(new DeSelectAll(this), ci));
            Items.Add(new BaseMenuItem(new SelectDadLinked(this), ci));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    panel = null;
                    // Every entry must be a BaseMenuItem, or the cast throws.
                    foreach (object item in Items)
                    {
                        ((BaseMenuItem)item).Dispose();
                    }
                    Items.Clear();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
