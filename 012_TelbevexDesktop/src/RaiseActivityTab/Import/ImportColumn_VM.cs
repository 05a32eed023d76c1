using System.Collections.Generic;
using System.Linq;
using static Telbevex.Base.Business.SpreadsheetImportRules;
using Telbevex.WpfInterop;
namespace Telbevex.Desktop.RaiseActivityTab.Import;
/// <summary>
///   One column of the block, with its own reading, chosen from the list of readings a column can take.
/// </summary>
public class ImportColumn_VM : Base_VM
{
	private readonly   System.Action<ImportColumn_VM, ColumnChoice>  _onChoice;
	private            bool                                           _updating;
	private            ColumnChoice                                   _selected;

	public              int    Index      { get; }
	public              string GroupName  { get; }

	/// <summary>
	///   The group name shared by a column and the cells under it.
	/// </summary>
	public static     string CellGroupName(int index)
	{
		// The same name for a column and its cells lets the view group them; it depends only on
		// the index.
		return $"ImportCol{index}";
	}

	public              string Header     { get; }
	public              IReadOnlyList<ColumnChoice>  Choices  { get; }

	public              ColumnChoice  SelectedChoice
	{
		get => _selected;
		set
		{
			// A null or the same choice is ignored, so resetting the selection to itself never
			// re-reads the plan.
			if (value == null || System.Object.ReferenceEquals(_selected, value))
			{
				return;
			}
			_selected = value;
			RaisePropertyChanged(nameof(SelectedChoice));
			// A selection set by Update is not a choice by the user and must not call back, or
			// Update would re-read the plan in a loop.
			if (!_updating)
			{
				_onChoice(this, value);
			}
		}
	}

	/// The column is read into the payload, not skipped.
	private   bool  _isImported;
	public    bool  IsImported        { get => _isImported; private set { _isImported = value; RaisePropertyChanged(nameof(IsImported)); } }


	public ImportColumn_VM(ColumnMatch column, IReadOnlyList<ColumnChoice> choices,
						   System.Action<ImportColumn_VM, ColumnChoice> onChoice)
	{
		_onChoice = onChoice;
		Choices   = choices;
		Index     = column.Index;
		GroupName = CellGroupName(column.Index);
		Header    = column.Header.Length == 0 ? "Column " + (column.Index + 1) : column.Header;
		Update(column);
	}

	/// <summary>
	///   Moves the selection to the choice that matches the reading the plan has settled on, or to the last
	///   choice when none does, without reporting it back as a choice.
	/// </summary>
	public   void  Update(ColumnMatch column)
	{
		_updating = true;
		try
		{
			// With no matching choice the last one is taken, so the list never shows an empty
			// selection.
			SelectedChoice = Choices.FirstOrDefault(c => c.Matches(column)) ?? Choices[Choices.Count - 1];
			IsImported     = column.Kind != ColumnKind.Ignored;
		}
		finally
		{
			_updating = false;
		}
	}
}
