using System;
using Telbevex.WpfInterop;
namespace Telbevex.Desktop.RaiseActivityTab.Import;
/// <summary>
///   One cell under the header row, and its row. The cell is edited in place, and the problem is why the
///   cell is not counted.
/// </summary>
public class ImportCell_VM : Base_VM
{
	private readonly System.Action<ImportCell_VM, string> _onEdit;
	public   ImportRow_VM  Row        { get; }
	public   int           ColumnIndex { get; }
	public   string        GroupName  { get; }

	private   bool  _updating;
	/// The cell's text; an edit is reported back unless the cell is being updated.
	private   string  _text;
	public    string  Text
	{
		get => _text;
		set
		{
			// A null from the binding is read as an empty cell, so a cleared cell and an empty one
			// compare equal.
			if (value == null)
			{
				value = "";
			}
			// An unchanged text is not reported, so focus leaving a cell does not re-read the
			// plan.
			if (value == _text)
			{
				return;
			}
			_text = value;
			RaisePropertyChanged(nameof(Text));
			// Text set by Update comes from the plan and must not be reported back as an edit.
			if (!_updating)
			{
				_onEdit(this, value);
			}
		}
	}

	private   string  _problem;
	/// Why the cell is not counted, if anything.
	public    string  Problem   { get => _problem; private set { _problem = value; RaisePropertyChanged(nameof(Problem)); RaisePropertyChanged(nameof(HasProblem)); } }
	public    bool    HasProblem => !string.IsNullOrEmpty(_problem);

	/// The cell's column is read into the payload.
	private   bool  _isImported;
	public    bool  IsImported  { get => _isImported; private set { _isImported = value; RaisePropertyChanged(nameof(IsImported)); } }

	public ImportCell_VM(ImportRow_VM row, int columnIndex, string text, string problem, bool isImported, System.Action<ImportCell_VM, string> onEdit)
	{
		Row       = row;
		ColumnIndex = columnIndex;
		GroupName = ImportColumn_VM.CellGroupName(columnIndex);
		_onEdit    = onEdit;
		_text      = text;
		_problem   = problem;
		_isImported = isImported;
	}

	public void Update(string text, string problem, bool isImported)
	{
		_updating = true;
		try
		{
			// Text is set first while the flag is on, then problem and import state follow the
			// same plan reading.
			Text      = text;
			Problem   = problem;
			IsImported = isImported;
		}
		finally
		{
			_updating = false;
		}
	}
}
