/*
 * View model for one import-preview row: it wraps an engine RowResult, creates one ImportCell_VM
 * per column, and tracks whether the row is included and already raised. The owner supplies
 * onEdit, which is handed to each cell, and onTick, which is called when the include checkbox
 * actually changes. Update swaps in a re-evaluated RowResult without rebuilding the cells.
 */
using System.Collections.ObjectModel;
using static Telbevex.Base.Business.SpreadsheetImportRules;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.RaiseActivityTab.Import {
	/// <summary>One row in the import preview — wraps its engine result, its cells,
	/// its own raise status, and the checkbox that includes it in the next raise run.</summary>
	public class ImportRow_VM : Base_VM {
		readonly Action<ImportRow_VM> _onTick;

		public ImportRow_VM (RowResult row, IReadOnlyList<ColumnMatch> columns, Action<ImportCell_VM, string> onEdit, Action<ImportRow_VM> onTick) {
			Row = row;
			_onTick = onTick;
			// Cells past the end of row.Cells or row.CellProblems get empty text and no problem;
			// the flag is true only for columns whose Kind isn't Ignored.
			for (var c = 0; c < columns.Count; c++) Cells.Add(new ImportCell_VM(this, c, CellText(row, c), CellProblem(row, c), columns[c].Kind != ColumnKind.Ignored, onEdit));
		}
		public RowResult Row { get; private set; }
		public ObservableCollection<ImportCell_VM> Cells { get; } = new ObservableCollection<ImportCell_VM>();

		public int SheetRow => Row.SheetRow;
		public bool IsReady => Row.IsReady;
		public string ProblemText => Row.ProblemText;
		public bool HasProblems => !Row.IsReady;
		public string? RowToolTip => Row.IsReady ? (string?)null : Row.ProblemText;

		bool _isIncluded = true;
		public bool IsIncluded {
			get => _isIncluded;
			// Setting the same value returns early, so onTick fires only on a real change.
			set { if (_isIncluded == value) return; _isIncluded = value; RaisePropertyChanged(nameof(IsIncluded)); RaisePropertyChanged(nameof(WillRaise)); _onTick(this); }
		}
		public bool WillRaise => IsIncluded && IsReady && !Raised;

		bool _raised;
		public bool Raised => _raised;

		int _activityId;
		public int ActivityId { get => _activityId; private set { _activityId = value; RaisePropertyChanged(nameof(ActivityId)); } }

		public void Update (RowResult row, IReadOnlyList<ColumnMatch> columns) {
			Row = row;
			// The cell count stays as it was built; a cell whose index lies beyond the new column
			// list gets a false flag.
			for (var c = 0; c < Cells.Count; c++) Cells[c].Update(CellText(row, c), CellProblem(row, c), c < columns.Count && columns[c].Kind != ColumnKind.Ignored);
			RaisePropertyChanged(nameof(IsReady));
			RaisePropertyChanged(nameof(HasProblems));
			RaisePropertyChanged(nameof(ProblemText));
			RaisePropertyChanged(nameof(RowToolTip));
			RaisePropertyChanged(nameof(WillRaise));
		}

		/// <summary>
		/// Nothing clears _raised, so once a row is marked its WillRaise stays false.
		/// </summary>
		public void MarkRaised (int activityId) { _raised = true; ActivityId = activityId; RaisePropertyChanged(nameof(Raised)); RaisePropertyChanged(nameof(WillRaise)); }

		static string CellText (RowResult row, int c) => c < row.Cells.Count ? row.Cells[c] : "";
		static string? CellProblem (RowResult row, int c) => c < row.CellProblems.Count ? row.CellProblems[c] : null;
	}
}
