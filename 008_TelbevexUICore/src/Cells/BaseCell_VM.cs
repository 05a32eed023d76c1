using System;

namespace Telbevex.UI.Core.Cells
{
	/// <summary>
	/// Root of all grid cells: position, span and width used by grid layout.
	/// </summary>
	public class BaseCell_VM : BusyViewModelBase, IDisposable
	{
		public int CellWidth { get; set; }
		public int Col { get; set; }
		public int ColSpan { get; set; } = 1;

		private bool _isBlankForPrint = false;

		public bool IsBlankForPrint
		{
			get => _isBlankForPrint;
			set => SetProperty(ref _isBlankForPrint, value);
		}

		#region IDisposable
		// To detect redundant calls
		private bool disposedValue;
		/// <summary>
		/// Only records that disposal happened; subclasses that own resources override this and
		/// call base.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(true);
			// No finalizer is declared here; this stops one in a subclass from running after
			// explicit disposal.
			GC.SuppressFinalize(this);
		}

		#endregion IDisposable

		// Override this method in your class to calculate a custom width from the VM contents.
		public virtual void CalcMyWidthUsingVM()
		{
		}

	}
}
