/*
 * Turns a block of rows, pasted from the clipboard or read from an .xlsx file, into an ImportPlan
 * through the static SpreadsheetImportRules, and shows that plan as column and row view models
 * that can be corrected before raising. The plan is the single source of truth: loading, a column
 * choice and a cell edit each replace Plan as a whole, and the child view models are then updated
 * by index from Plan.Columns and Plan.Rows. Raising sends the pending rows to the Raise tab in
 * batches, marks each row that gets an activity id, and collects those rows in RaisedRows.
 * IsRaising gates almost every command while a raise runs, and ShowingResult switches the window
 * from the check steps to the result view.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Telbevex.Base;
using Telbevex.Base.Business;
using static Telbevex.Base.Business.SpreadsheetImportRules;
using Telbevex.Base.CompositeObjects;
using Telbevex.Desktop;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.WpfInterop;
using Microsoft.Win32;
namespace Telbevex.Desktop.RaiseActivityTab.Import;
/// <summary>
///   Paste or open, check, raise. Reading, checking and edits run on the parser's own rules, so the
///   window says before the raise what it is going to do, and a wrong figure corrects before it is sent.
/// </summary>
public class ImportActivities_VM : Base_VM
{
	/// <summary>
	/// The Raise tab supplies the defaults description, the payload arguments, the change set for
	/// each row and the actual send.
	/// </summary>
	private readonly RaiseActivityTab_VM _tab;
	/// <summary>
	/// Passed to Build on every load and used for the template, where column 0 is the description
	/// and column n takes its hint from _atts[n - 1].
	/// </summary>
	private readonly IReadOnlyList<ImportAttribute>  _atts;
	/// <summary>
	/// Built once from the attributes and shared by every column view model, so each column offers
	/// the same list of readings.
	/// </summary>
	private readonly IReadOnlyList<ColumnChoice> _choices;
	public   string                              TypeName { get; }
	public   string                              Verb     { get; }
	public   string                              Heading  { get; }
	public   string         TemplateHeadingsText { get; }

	/// <summary>
	/// Starts as ImportPlan.Empty and is only ever replaced, never changed in place, so the
	/// children must be re-synced after each assignment.
	/// </summary>
	public   ImportPlan                          Plan                 { get; private set; } = ImportPlan.Empty;
	public   ObservableCollection<ImportColumn_VM> Columns                 { get; } = new();
	public   ObservableCollection<ImportRow_VM>    Rows                    { get; } = new();
	public   ObservableCollection<RaisedRow>     RaisedRows           { get; } = new();


	public ImportActivities_VM(RaiseActivityTab_VM tab, string typeName, string verb,
							   IReadOnlyList<ImportAttribute> atts)
	{
		_tab    = tab;
		_atts   = atts;
		_choices = Choices(atts);
		TypeName = typeName;
		Verb     = verb;
		Heading  = $"Import {typeName} activities from a spreadsheet";
		TemplateHeadingsText = "The first row holds the headings. The template has them ready: "
							 + string.Join(", ", TemplateHeaders(atts)) + ".";

		PasteCommand        = new DelegateCommand(Paste, () => !IsRaising);
		OpenCommand         = new DelegateCommand(Open, () => !IsRaising);
		SaveTemplateCommand = new DelegateCommand(SaveTemplate, () => !IsRaising);
		// DelegateCommand takes a plain action, so the async lambda is async void; without this
		// catch an exception from RaiseAsync would escape to the dispatcher instead of showing in
		// the status line.
		RaiseCommand        = new DelegateCommand(
			async () => { try { await RaiseAsync(); } catch (Exception ex) { ShowStatus("The raise stopped: " + ex.Message, true); } },
			() => CanRaise);
		CloseCommand        = new DelegateCommand(() => CloseRequested?.Invoke(this, EventArgs.Empty), () => !IsRaising);
		ChangeCommand       = new DelegateCommand(() => ChangeRequested?.Invoke(this, EventArgs.Empty), () => !IsRaising);
		// These two depend on RaisedRows rather than IsRaising; they are re-evaluated whenever
		// RefreshCommands runs, which happens from RefreshCounts and the IsRaising setter.
		CopyListCommand     = new DelegateCommand(CopyList, () => RaisedRows.Count > 0);
		OpenInSpreadsheetCommand = new DelegateCommand(OpenInSpreadsheet, () => RaisedRows.Count > 0);
		ImportMoreCommand   = new DelegateCommand(ImportMore, () => !IsRaising);
		// Has no CanExecute check, and a null parameter does nothing.
		OpenActivityCommand = new DelegateCommand<RaisedRow>(r => { if (r != null) OpenActivityDetails.Go(r.ActivityId); });

		// Fills the defaults, count and button texts for the empty plan so the window has text
		// before anything is loaded.
		RefreshDefaults();
		RefreshCounts();
	}


	public   event EventHandler  CloseRequested;
	public   event EventHandler  ChangeRequested;

	public   DelegateCommand  PasteCommand             { get; }
	public   DelegateCommand  OpenCommand              { get; }
	public   DelegateCommand  SaveTemplateCommand      { get; }
	public   DelegateCommand  RaiseCommand             { get; }
	public   DelegateCommand  CloseCommand             { get; }
	public   DelegateCommand  ChangeCommand            { get; }
	public   DelegateCommand  CopyListCommand          { get; }
	public   DelegateCommand  OpenInSpreadsheetCommand { get; }
	public   DelegateCommand  ImportMoreCommand        { get; }
	public   DelegateCommand<RaisedRow> OpenActivityCommand { get; }


	/// <summary>
	/// Stays "the clipboard" until a load names its source, and it feeds the count line.
	/// </summary>
	private   string  _source = "the clipboard";
	public    string  Source                { get => _source; private set { _source = value; RaisePropertyChanged(nameof(Source)); } }

	private   bool  _hasRows;
	public    bool  HasRows                 { get => _hasRows; private set { _hasRows = value; RaisePropertyChanged(nameof(HasRows)); RaisePropertyChanged(nameof(CheckVisibility)); } }
	/// <summary>
	/// Visible only while rows are loaded and the result is not shown, so both the HasRows and
	/// ShowingResult setters notify it.
	/// </summary>
	public    Visibility  CheckVisibility
	{
		get
		{
			if (!HasRows || ShowingResult)
			{
				return Visibility.Collapsed;
			}

			return Visibility.Visible;
		}
	}
	private   string  _countLine   = "";
	public    string  CountLine             { get => _countLine; private set { _countLine = value; RaisePropertyChanged(nameof(CountLine)); } }

	private   string  _raiseLine = "";
	public    string  RaiseLine             { get => _raiseLine; private set { _raiseLine = value; RaisePropertyChanged(nameof(RaiseLine)); } }
	private   string  _raiseButtonText = RaiseButtonText(0);
	public    string  RaiseButton           { get => _raiseButtonText; private set { _raiseButtonText = value; RaisePropertyChanged(nameof(RaiseButton)); } }
	private   string  _defaultsText = "";
	public    string  Defaults              { get => _defaultsText; private set { _defaultsText = value; RaisePropertyChanged(nameof(Defaults)); } }
	private   string  _statusText = "";
	public    string  StatusText            { get => _statusText; private set { _statusText = value; RaisePropertyChanged(nameof(StatusText)); RaisePropertyChanged(nameof(StatusVisibility)); } }
	/// <summary>
	/// An empty status text hides the status area, which is how ShowStatus("", false) clears it.
	/// </summary>
	public    Visibility  StatusVisibility => string.IsNullOrEmpty(_statusText) ? Visibility.Collapsed : Visibility.Visible;
	private   bool  _statusIsError;
	public    bool  StatusIsError           { get => _statusIsError; private set { _statusIsError = value; RaisePropertyChanged(nameof(StatusIsError)); } }

	private void ShowStatus(string text, bool isError)
	{
		StatusIsError = isError;
		StatusText    = text;
	}

	/// <summary>
	/// Every command that checks !IsRaising is re-evaluated as soon as the flag changes.
	/// </summary>
	private   bool  _isRaising;          public    bool  IsRaising { get => _isRaising; private set { _isRaising = value; RaisePropertyChanged(nameof(IsRaising)); RefreshCommands(); } }
	public    int   RaisedCount           => RaisedRows.Count;

	private   bool  _showingResult;
	public    bool  ShowingResult         { get => _showingResult; private set { _showingResult = value; RaisePropertyChanged(nameof(ShowingResult)); RaisePropertyChanged(nameof(ResultVisibility)); RaisePropertyChanged(nameof(StepsVisibility)); RaisePropertyChanged(nameof(CheckVisibility)); } }
	public    Visibility  ResultVisibility  => ShowingResult ? Visibility.Visible : Visibility.Collapsed;
	public    Visibility  StepsVisibility   => ShowingResult ? Visibility.Collapsed : Visibility.Visible;

	private   string  _resultText = "";
	public    string  Result                { get => _resultText; private set { _resultText = value; RaisePropertyChanged(nameof(Result)); } }
	private   string  _leftOutText = "";
	public    string  LeftOut               { get => _leftOutText; private set { _leftOutText = value; RaisePropertyChanged(nameof(LeftOut)); RaisePropertyChanged(nameof(LeftOutVisibility)); } }
	public    Visibility  LeftOutVisibility => string.IsNullOrEmpty(_leftOutText) ? Visibility.Collapsed : Visibility.Visible;


	/// <summary>
	/// Evaluated lazily on each use, so it always reflects the rows' current WillRaise.
	/// </summary>
	private   IEnumerable<ImportRow_VM>  PendingRows => Rows.Where(r => r.WillRaise);
	public    bool  CanRaise  => !IsRaising && HasRows && PendingRows.Any();

	private   void  RefreshCommands()
	{
		PasteCommand.RaiseCanExecuteChanged();        OpenCommand.RaiseCanExecuteChanged();
		SaveTemplateCommand.RaiseCanExecuteChanged(); RaiseCommand.RaiseCanExecuteChanged();
		CloseCommand.RaiseCanExecuteChanged();        ChangeCommand.RaiseCanExecuteChanged();
		CopyListCommand.RaiseCanExecuteChanged();     OpenInSpreadsheetCommand.RaiseCanExecuteChanged();
		ImportMoreCommand.RaiseCanExecuteChanged();
	}

	/// <summary>
	/// For example, with 3 of 5 rows pending the raise line reads from (3, 5) and the button text
	/// from 3. The commands are refreshed last because CanRaise depends on PendingRows, which
	/// raises no notification of its own.
	/// </summary>
	private   void  RefreshCounts()
	{
		int count = PendingRows.Count();
		RaiseLine   = SpreadsheetImportRules.RaiseLine(count, Rows.Count);
		RaiseButton = RaiseButtonText(count);
		CountLine   = Telbevex.Base.Business.SpreadsheetImportRules.CountLine(Plan, Source);
		RefreshCommands();
	}

	/// <summary>
	/// Rebuilds the plan and both child collections from scratch; a row's cell edits go to
	/// OnCellEdit, while its second callback only recounts.
	/// </summary>
	public   void  Load(IReadOnlyList<IReadOnlyList<string>> block, string source)
	{
		Plan   = Build(block, _atts);
		Source = source;

		Columns.Clear();
		foreach (ColumnMatch column in Plan.Columns)
		{
			Columns.Add(new ImportColumn_VM(column, _choices, OnColumnChoice));
		}

		Rows.Clear();
		foreach (RowResult row in Plan.Rows)
		{
			Rows.Add(new ImportRow_VM(row, Plan.Columns, OnCellEdit,
									  _ => { RefreshCounts(); }));
		}

		// With no data rows, the count line is shown as an error status instead of an empty
		// status.
		HasRows = Plan.Rows.Count > 0;
		ShowingResult = false;

		ShowStatus(HasRows ? "" : Telbevex.Base.Business.SpreadsheetImportRules.CountLine(Plan, source), !HasRows);
		RefreshDefaults();
		RefreshCounts();
	}

	/// <summary>
	/// Public so the owner can call it when the Raise window changes; any exception from describing
	/// the defaults falls back to fixed text.
	/// </summary>
	public   void  RefreshDefaults()
	{
		try
		{
			Defaults = $"Each activity is raised the way the Raise window is set now: "
					 + $"{Telbevex.Base.Business.SpreadsheetImportRules.DefaultsText(_tab.DescribeRaiseDefaults())}.";
		}
		catch (Exception)
		{
			Defaults = "Each activity is raised the way the Raise window is set now: see the Raise window.";
		}
	}

	private   void  Paste()
	{
		string text;
		try
		{
			// A clipboard without text reads as empty and ends at the whitespace check below.
			text = System.Windows.Clipboard.ContainsText() ? System.Windows.Clipboard.GetText() : "";
		}
		catch (Exception ex)
		{
			ShowStatus($"The clipboard could not be read: {ex.Message}", true);
			return;
		}
		if (string.IsNullOrWhiteSpace(text))
		{
			ShowStatus("The clipboard holds no text. Copy the rows in Excel, the heading row included, then Paste.",
					   true);
			return;
		}

		// Rows are split on "\r\n" and each cell is unquoted before the block is loaded.
		List<IReadOnlyList<string>> block =
			ClipboardGridParser.Parse(text, "\r\n")
							   .Select(cells => (IReadOnlyList<string>)cells.Select(ClipboardGridParser.Unquote).ToList())
							   .ToList();
		Load(block, "the clipboard");
	}

	private   void  Open()
	{
		var dialog = new OpenFileDialog
		{
			Title=  "Open the rows to import",
			Filter = "Excel workbook (*.xlsx)|*.xlsx",
			CheckFileExists = true
		};
		if (dialog.ShowDialog() != true)
		{
			return;
		}

		ImportedSheet sheet;
		try
		{
			// IOException is caught before the general case so a file locked by another program
			// gets its own message.
			sheet = ImportedSheet.Load(dialog.FileName);
		}
		catch (IOException)
		{
			ShowStatus(Path.GetFileName(dialog.FileName) + " could not be opened. If it is open in Excel, close it there and try again.", true);
			return;
		}
		catch (Exception ex)
		{
			ShowStatus(Path.GetFileName(dialog.FileName) + " could not be read: " + ex.Message, true);
			return;
		}

		var block = new List<IReadOnlyList<string>>();
		// Every row gets exactly ColumnCount cells, so the block is rectangular whatever the sheet
		// holds.
		for (int row = 0; row < sheet.RowCount; row++)
		{
			var cells = new string[sheet.ColumnCount];
			for (int column = 0; column < sheet.ColumnCount; column++)
			{
				cells[column] = sheet.Cell(row, column);
			}
			block.Add(cells);
		}
		Load(block, Path.GetFileName(dialog.FileName));
	}

	private   void  SaveTemplate()
	{
		var dialog = new SaveFileDialog
		{
			Title= "Save a template for the rows to import",
			Filter = "Excel workbook (*.xlsx)|*.xlsx",
			FileName   = TemplateFileName(TypeName),
			AddExtension = true,
			DefaultExt = ".xlsx"
		};
		if (dialog.ShowDialog() != true)
		{
			return;
		}

		try
		{
			using var workbook = new XlsxWorkbook();
			XlsxSheet sheet = workbook.AddSheet("Rows");
			// Column n after the first reads _atts[n - 1], so the headings must be the description
			// heading followed by no more headings than there are attributes.
			List<string> headings = TemplateHeaders(_atts);
			for (int column = 0; column < headings.Count; column++)
			{
				sheet.SetHeader(column, headings[column]);
				// Row 0 is the heading row, so each note sits on its heading.
				sheet.Note(0, column, column == 0
					? $"Required. The activity's description, {50} characters at most."
					: TemplateHint(_atts[column - 1]) + ". Leave blank to set nothing.");
			}
			workbook.SaveTo(dialog.FileName, false);
			ShowStatus("Template saved: " + Path.GetFileName(dialog.FileName) + ". Fill the rows under the headings, "
					 + "then Open it here or copy the block and Paste.", false);
		}
		catch (IOException)
		{
			ShowStatus(Path.GetFileName(dialog.FileName) + " could not be written. If it is open in Excel, close it there and try again.", true);
		}
		catch (Exception ex)
		{
			ShowStatus("The template could not be saved: " + ex.Message, true);
		}
	}

	/// <summary>
	///   Setting a column by hand re-reads the plan with that column's new reading, then every column and
	///   row takes the reading the plan has settled on.
	/// </summary>
	private   void  OnColumnChoice(ImportColumn_VM column, ColumnChoice choice)
	{
		// Remap returns a new plan for the chosen reading, and the loops below are bounded by both
		// counts so a shorter plan cannot index past either list.
		Plan = Remap(Plan, column.Index, choice.Kind, choice.Attribute);
		for (int index = 0; index < Columns.Count && index < Plan.Columns.Count; index++)
		{
			Columns[index].Update(Plan.Columns[index]);
		}
		for (int index = 0; index < Rows.Count && index < Plan.Rows.Count; index++)
		{
			Rows[index].Update(Plan.Rows[index], Plan.Columns);
		}

		// Clears any earlier error, since the plan has just been re-read.
		ShowStatus("", false);
		RefreshCounts();
	}

	/// <summary>
	///   An edited cell re-reads under the rule of its column, and its row takes the new reading.
	/// </summary>
	private   void  OnCellEdit(ImportCell_VM cell, string text)
	{
		// A cell whose row is no longer in Rows, for example after ImportMore, is ignored.
		int rowIndex = Rows.IndexOf(cell.Row);
		if (rowIndex < 0)
		{
			return;
		}

		// Only this row is re-synced; the columns keep their readings, as a cell edit does not
		// change them.
		Plan = WithCell(Plan, rowIndex, cell.ColumnIndex, text);
		Rows[rowIndex].Update(Plan.Rows[rowIndex], Plan.Columns);
		RefreshCounts();
	}

	private   async Task  RaiseAsync()
	{
		// A snapshot taken before the raise, so toggling rows while it runs cannot change what is
		// sent or what the stop text reports.
		List<ImportRow_VM> pending = PendingRows.ToList();
		if (IsRaising || pending.Count == 0)
		{
			return;
		}

		// Set before the payload is built, as that may wait on the server and a second click must
		// not start the same rows again.
		IsRaising = true;
		// If BuildRaisePayloadArgsAsync throws, args stays null, the finally clears IsRaising, and
		// the exception reaches the catch in RaiseCommand.
		RaiseActivityTab_VM.RaisePayloadArgs args = null;
		try
		{
			args = await _tab.BuildRaisePayloadArgsAsync();
		}
		finally
		{
			if (args == null) IsRaising = false;
		}
		// A null payload means the Raise window could not build one; nothing starts and IsRaising
		// is false again.
		if (args == null)
		{
			return;
		}

		ShowStatus("", false);
		var clock = Stopwatch.StartNew();
		int raisedThisTime = 0;
		bool stopped  = false;

		try
		{
			// In fifties; a batch without an answer counts as where to stop.
			foreach (List<ImportRow_VM> batch in Telbevex.Base.Business.SpreadsheetImportRules.Batches(pending, 50))
			{
				// The progress shows the count reached once this batch is through; for example,
				// with 120 pending, the second batch shows 100 of 120.
				string progress = ProgressText(raisedThisTime + batch.Count, pending.Count);
				Update_Busy_Status(true, progress, raisedThisTime, pending.Count);

				List<ChangeSet> changeSets = batch.Select(r => _tab.NewDescriptionChangeSet(
					r.Row.Description, r.Row.DataChanges.ToList(), args)).ToList();

				Telbevex.Base.TrafficRouterCallInfo result = null;
				try
				{
					result = await _tab.SendRaiseAsync(changeSets, args);
				}
				catch (Exception)
				{
					// A dropped stretch counts as where to stop, so what has gone through is not raised again.
				}

				// A failed send and an answer without ids are treated the same way: the loop
				// stops, and later batches are never sent.
				List<int> ids = result?.result_ints;
				if (ids == null || ids.Count == 0)
				{
					stopped = true;
					break;
				}

				// Ids are paired with the batch's rows in order; only the rows paired here are
				// marked, so raisedThisTime may be less than the rows sent.
				IReadOnlyList<RaisedRow> raised = Telbevex.Base.Business.SpreadsheetImportRules.PairResults(
					batch.Select(b => b.Row).ToList(), ids);
				for (int column = 0; column < raised.Count; column++)
				{
					batch[column].MarkRaised(raised[column].ActivityId);
					RaisedRows.Add(raised[column]);
				}
				raisedThisTime += raised.Count;
				result = null;
			}
		}
		finally
		{
			// Runs whether the loop finishes, stops or throws, so the busy state and IsRaising are
			// always cleared.
			clock.Stop();
			Update_Busy_Status(false);
			IsRaising = false;
		}

		if (stopped)
		{
			// Includes rows from the batch that failed and from every batch never sent, giving
			// their sheet row numbers.
			List<int> notRaised = pending.Where(r => !r.Raised).Select(r => r.SheetRow).ToList();
			string text = StoppedText(raisedThisTime, notRaised);
			ShowStatus(text, true);
			Display.Notify("Not every activity was raised", text, Display2.Category.Info);
			RefreshCounts();
			return;
		}

		// Left out lists rows that were excluded and never raised, and included rows that were not
		// ready.
		Result = ResultText(raisedThisTime, clock.Elapsed);
		LeftOut = Telbevex.Base.Business.SpreadsheetImportRules.LeftOutText(
			Rows.Where(r => !r.IsIncluded && !r.Raised).Select(r => r.SheetRow),
			Rows.Where(r => r.IsIncluded && !r.IsReady).Select(r => r.SheetRow));
		ShowingResult = true;
		RefreshCounts();
	}

	private   void  CopyList()
	{
		try
		{
			// Copies RaisedRows as tab-separated text built by the rules class.
			System.Windows.Clipboard.SetText(Telbevex.Base.Business.SpreadsheetImportRules.ResultTsv(RaisedRows));
			ShowStatus($"{RaisedRows.Count} {(RaisedRows.Count == 1 ? "line" : "lines")} copied: "
					 + "row, activity and name, ready to paste into Excel.", false);
		}
		catch (Exception ex)
		{
			ShowStatus("The list could not be copied: " + ex.Message, true);
		}
	}

	private   void  OpenInSpreadsheet()
	{
		try
		{
			// Data starts at row 1 under the row 0 headings, one line per raised row with its
			// sheet row, activity id and name.
			using var workbook = new XlsxWorkbook();
			XlsxSheet sheet = workbook.AddSheet("Raised");
			sheet.SetHeader(0, "Row");
			sheet.SetHeader(1, "Activity");
			sheet.SetHeader(2, "Name");
			for (int row = 0; row < RaisedRows.Count; row++)
			{
				sheet.Set(row + 1, 0, RaisedRows[row].SheetRow);
				sheet.Set(row + 1, 1, RaisedRows[row].ActivityId);
				sheet.Set(row + 1, 2, RaisedRows[row].Name);
			}
			// The file name carries the local time to the second.
			workbook.Save("ae_raised_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx");
		}
		catch (Exception ex)
		{
			ShowStatus("The list could not be opened: " + ex.Message, true);
		}
	}

	/// <summary>
	/// Clears the plan and the grid, but RaisedRows is kept, so copying or opening the list of
	/// raised activities still works afterwards.
	/// </summary>
	private   void  ImportMore()
	{
		Plan = ImportPlan.Empty;
		Columns.Clear();
		Rows.Clear();
		HasRows = false;
		ShowingResult = false;
		ShowStatus("", false);
		RefreshCounts();
	}
}
