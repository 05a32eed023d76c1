namespace Telbevex.Desktop.Spreadsheet.Editors
{
	// A section divider at a column that starts a new section.
	public class SheetSectionRule_VM
	{
		public SheetSectionRule_VM( int col )
		{
			// Col uses the same ColDefs indexing as a band's Col.
			Col = col;
		}

		public int Col { get; }
	}
}
