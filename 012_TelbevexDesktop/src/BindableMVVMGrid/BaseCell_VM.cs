/*
 * Supplies the shared column layout fields for grid cells, a disposal pattern that only records
 * whether disposal has happened, and an empty width hook that derived cells may override.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ActivityDetails.ActivityData;
using Telbevex.WpfInterop;
using Material.Icons;
using System;
using ColorPicker.Models;
using System.Windows;
using Telbevex.Base.Business;

namespace Telbevex.Desktop.BindableMVVMGrid
{
    public class BaseCell_VM : Base_VM, IDisposable
    {
        private bool disposedValue;

        /// <summary>
        /// Defaults to a span of one column.
        /// </summary>
        public int ColSpan { get; set; } = 1;
        public int CellWidth { get; set; }
        public int Col { get; set; }

        /// <summary>
        /// Override point for derived cells; here it only sets the flag, so repeated calls do
        /// nothing more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty by default; derived cells override it to compute CellWidth.
        /// </summary>
        public virtual void CalcMyWidthUsingVM()
        {

        }
    }
}
