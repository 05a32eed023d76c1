using System;
using System.Linq;
using Telbevex.Base.DataResults.SpreadsheetQuery;

namespace Telbevex.Desktop.Spreadsheet.Editors
{
	// A heading above a group of adjacent columns, taken from a SheetBand.
	public class SheetBand_VM
	{
		public SheetBand_VM( SheetBand band )
		{
			Col = band.Start;
			Span = band.Span;
			Label = band.Label;
			// A null set name is stored as an empty string, so bindings never see null.
			SetName = band.SetName ?? "";
			StartsSection = band.StartsSection;
		}

		public int Col { get; }
		public int Span { get; }
		public string Label { get; }
		public string SetName { get; }
		public bool StartsSection { get; }
	}
}
