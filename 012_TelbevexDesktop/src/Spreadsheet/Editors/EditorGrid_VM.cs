	using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Prism.Events;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Desktop.BindableMVVMGrid;
using Telbevex.UI.Core.Cells;
using Telbevex.Base.Objects;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.WpfInterop;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.Desktop.Spreadsheet.CellContextFunctions;

namespace Telbevex.Desktop.Spreadsheet.Editors
{
	public class EditorGrid_VM : BaseGrid_VM, IDisposable
	{
		#region Properties 

		/// <summary>
		/// Cleared on dispose, so members that reach the grid through it must cope with null
		/// afterwards.
		/// </summary>
		public SpreadsheetControl spreadsheet { get; private set; }

		string _StatusPanelCaptionLeft;
		public string StatusPanelCaptionLeft
		{ 
			get 
			{ 	return _StatusPanelCaptionLeft; 
			}
			set
			{
				_StatusPanelCaptionLeft = value;
				RaisePropertyChanged("StatusPanelCaptionLeft");	
			}
		}

		string _StatusPanelCaptionRight;
		public string StatusPanelCaptionRight
		{ 
			get 
			{ 	return _StatusPanelCaptionRight; 
			}
			set
			{
				_StatusPanelCaptionRight = value;
				RaisePropertyChanged("StatusPanelCaptionRight");	
			}
		}

		public RowCol_VM SelectedColumn { get; set; }

		double _PageBreakOffsetDip;
		/// <summary>
		/// Setting this also raises HasPageBreak, because that property is derived from the offset
		/// and has no setter of its own to notify.
		/// </summary>
		public double PageBreakOffsetDip
		{
			get
			{
				return _PageBreakOffsetDip;
			}
			set
			{
				_PageBreakOffsetDip = value;
				RaisePropertyChanged("PageBreakOffsetDip");
				RaisePropertyChanged("HasPageBreak");
			}
		}

		public bool HasPageBreak
		{
			get
			{
				// An offset of zero or less means there is no page break to draw.
				return _PageBreakOffsetDip > 0;
			}
		}

		public ObservableCollection<SheetBand_VM> Bands { get; } = new ObservableCollection<SheetBand_VM>();

		public ObservableCollection<SheetSectionRule_VM> SectionRules { get; } = new ObservableCollection<SheetSectionRule_VM>();

		#endregion

		#region Constructor 

		/// <summary>
		/// Both subscriptions hand grid events from the shared aggregator to this view model.
		/// </summary>
		public EditorGrid_VM(IEventAggregator ea, SpreadsheetControl spreadsheet)
		{
			this.spreadsheet = spreadsheet;

			this._IsSelected = false;
			ea.GetEvent<WpfInterop.PrismEventAggregator.GridRowSelectedEvent>().Subscribe(GridRowSelected);
			ea.GetEvent<WpfInterop.PrismEventAggregator.GridCellRightClickedEvent>().Subscribe(GridCellRightClicked);
		}

		bool disposedValue = false;

		protected override void Dispose(bool disposing)
		{
			// The base class is disposed on every call. Only the local clean-up is guarded by
			// disposedValue.
			base.Dispose(disposing);

			if (!disposedValue)
			{
				if (disposing)
				{
					spreadsheet = null;
				}

				disposedValue = true;
			}
		}

		// Wraps the internal RaisePropertyChanged
		public void RaiseColDefsPropertyChanged()
		{
			RaisePropertyChanged("ColDefs");
		}

		// ColDefs[0] is the leading activity column; ColDefs[n] is data column n-1.
		// So a band's Col maps to the data column Col-1, whose ColDefs index is Col.

	    public bool HasBands { get { return Bands.Count > 0; } }

		/// <summary>
		/// HasBands is raised by hand because it is computed from Bands.Count and the collection
		/// does not notify it.
		/// </summary>
		public void SetBands( IEnumerable< SheetBand > bands )
	    {
		    Bands.Clear();
		    foreach( SheetBand band in bands )
			    Bands.Add( new SheetBand_VM( band ) );
		    RaisePropertyChanged( "HasBands" );
	    }

	    /// <summary>
	    /// Each column given here gets one divider. The list is rebuilt from scratch, so an empty
	    /// input removes every divider.
	    /// </summary>
	    public void SetSectionStarts( IEnumerable< int > columns )
	    {
		    SectionRules.Clear();
		    foreach( int col in columns )
			    SectionRules.Add( new SheetSectionRule_VM( col ) );
	    }

		// Column widths are fitted to their content; the activity cell is measured with
		// the same Arial font it displays in.
		public const double MinSingleFieldBandWidth = 170;    // hard floor for one-field sets
		public const double HeaderPadding = 40;
		public const double ActivityPadding = 85;
		public const double MaxActivityColumnWidth = 420;     // hard ceiling for the activity column: keeps a single long description from blowing it out

		/// <summary>
		/// Column 0 passes no surplus. Data columns pass their current width as the surplus, and
		/// the rules class resolves it together with the chosen width, the fit and the ceiling.
		/// </summary>
		public void ApplyBandMinimumWidths(System.Windows.Media.Typeface headerFont)
		{
			for (int i = 0; i < ColDefs.Count; i++)
			{
				// The result of FitWidth feeds the width rules, and out max gives the ceiling,
				// where 0 means none.
				double fit = FitWidth(i, headerFont, out double max);
                double surplus = i == 0 ? 0 : ColDefs[i].Size.Value;
                double width = SpreadsheetColumnWidthRules.Resolve(SpreadsheetColumnWidthRules.ChosenWidth(ColDefs[i].qab), surplus, fit, max);
                SetColumnWidth(i, width);
			}
		}

		/// <summary>
		/// An index outside ColDefs is ignored rather than thrown on.
		/// </summary>
		public void AutoFitColumn(int col, System.Windows.Media.Typeface headerFont)
		{
			if (col < 0 || col >= ColDefs.Count) return;
			double fit = FitWidth(col, headerFont, out double max);
			SetColumnWidth(col, SpreadsheetColumnWidthRules.AutoFit(ColDefs[col].qab, fit, max));
		}

		public void ResetAllColumnWidths(System.Windows.Media.Typeface headerFont)
		{
			// All fits and ceilings are measured first, so ResetAll can see every column at once.
			var fits = new double[ColDefs.Count];
			var maxes = new double[ColDefs.Count];
			for (int i = 0; i < ColDefs.Count; i++)
				fits[i] = FitWidth(i, headerFont, out maxes[i]);

			var widths = SpreadsheetColumnWidthRules.ResetAll(ColDefs.Select(c => c.qab).ToList(), fits, maxes);
			for (int i = 0; i < widths.Length; i++)
				SetColumnWidth(i, widths[i]);
		}

		// Natural fit and upper bound for one column.
		double FitWidth(int i, System.Windows.Media.Typeface headerFont, out double max)
		{
			string rawHeader = ColDefs[i].Caption ?? "";
			// An empty caption is not measured. Its header width counts as 0, so only the content
			// decides the fit.
			double headerWidth = rawHeader.Length == 0 ? 0 : WpfInterop.Helpers.MeasureString(rawHeader, headerFont, 12f).Width;

			if (i == 0)
			{
				// Activity text is measured in Arial at 12, the font it is shown in. A different
				// font here would fit the column to the wrong width.
				var arialCell = new System.Windows.Media.Typeface("Arial");
				double contentWidth = 0;
				foreach (ColumnarRow_VM row in this.Rows.OfType<ColumnarRow_VM>())
				{
					string text = row.ai?.D;
					if (text != null && text.Length > 0)
						contentWidth = Math.Max(contentWidth, WpfInterop.Helpers.MeasureString(text, arialCell, 12f).Width);
				}
				max = MaxActivityColumnWidth;
				// Example: a header 100 wide needs 140, and the widest description at 300 needs
				// 385, so the fit is 385. The 420 ceiling is applied by the width rules.
				return Math.Max(headerWidth + HeaderPadding, contentWidth + ActivityPadding);
			}

			// Data columns: widest realised cell.
			double contentMax = 0;
			foreach (Telbevex.Desktop.BindableMVVMGrid.BaseRow_VM row in Rows)
			{
				// Data column i reads cell i-1, because ColDefs[0] is the activity column. Rows
				// with fewer cells are skipped.
				if (row.Cells != null && (i - 1) < row.Cells.Count)
					contentMax = Math.Max(contentMax, row.Cells[i - 1].CellWidth);
			}

			// A band of span 1 over this column gets the 170 floor, so a one-field set heading is
			// not clipped.
			bool lone = Bands.Any(b => b.Span == 1 && b.Col == i);

			// No ceiling on data columns.
			max = 0;
			return Telbevex.Base.DataResults.SpreadsheetQuery.SpreadsheetPlacementRules.ColumnWidth(
				headerWidth, HeaderPadding, contentMax, 20d, lone ? MinSingleFieldBandWidth : 0);
		}

		// Applies a new width to a column and tells the grid when it changed.
		void SetColumnWidth(int i, double width)
		{
			// The width is written and the resize notification sent only when the width changes,
			// so unchanged columns trigger no resize work.
			if (width != ColDefs[i].Size.Value)
			{
				ColDefs[i].Size = new GridLength(width);
				ColumnResizingCompleted(i, false);
			}
		}

		// Sets the single-line flag on a column, its query attribute and each of its cells.
		public void SetColumnSingleLine( int colIndex, bool singleLine )
		{
			// Column 0 is the activity column and cannot be made single-line. Indexes outside
			// ColDefs are ignored.
			if( colIndex <= 0 || colIndex >= ColDefs.Count )
				return;

			RowCol_VM rc = ColDefs[ colIndex ];
			rc.IsSingleLine = singleLine;
			if( rc.qab != null )
				rc.qab.SingleLine = singleLine;

			foreach( var bc in Rows )
			{
				// Only Cell_VM cells carry the flag. Other cell types in the column are left
				// alone.
				if( bc.Cells != null && colIndex - 1 < bc.Cells.Count && bc.Cells[ colIndex - 1 ] is Cell_VM v )
					v.IsSingleLine = singleLine;
			}
		}

		// Brings each column's cells in line with its query attribute's SingleLine setting.
		public void ApplyColumnSingleLines()
		{
			for( int i = 1; i < ColDefs.Count; i++ )
			{
				bool wrap = ColDefs[ i ].qab?.SingleLine ?? false;
				// A column is touched only if either flag is set. This turns single-line on where
				// the attribute asks for it and clears a stale column flag where it no longer
				// does.
				if( wrap || ColDefs[ i ].IsSingleLine )
					SetColumnSingleLine( i, wrap );
			}
		}

		public bool ColumnHasTextCells(int colIndex){
			if(colIndex <= 0 || colIndex >= ColDefs.Count){	return false;}
			foreach(BaseRow_VM bc in this.Rows){
				if(bc.Cells != null){
					if(colIndex - 1 < bc.Cells.Count){
						var bcell = bc.Cells[colIndex - 1];
						if(bcell is ReadOnlyStringCell_VM){
							// The first qualifying cell in any row decides the result, so a single
							// text-like cell makes the whole column count as text.
							return true; // read only cells are about text display. write cells are handled by the text switch on below.
						}
						var drc = bcell as DataRec_VM;
						if(drc != null){
							if(drc.da != null && drc.dr != null){
								if(drc.da.C == DataAtt.DataTypes.String || drc.da.C == DataAtt.DataTypes.String){
									// text is little affected by the added padding of a drop down box.
									return true; 
								}
								if(drc.da.C == DataAtt.DataTypes.Numeric && drc.isEditable == false){
									// narrow cell for raw number not flipping to textual cell with indicator and tooltip.
									return true; 
								}
							}
						}
					}
				}
			}
			return false;
		}
		

		public List<ActivityInstance> GetAllActivities()
		{
			List<ActivityInstance> rtn = new List<ActivityInstance>();
			// Every row is cast to ColumnarRow_VM, so a row of any other type throws here.
			foreach(ColumnarRow_VM r in this.Rows)
			{
				rtn.Add(r.ai);
			}
			return rtn;
		}

		public List<ActivityInstance> GetSelectedActivities()
		{
			List<ActivityInstance> rtn = new List<ActivityInstance>();
			foreach (ColumnarRow_VM r in this.Rows)
			{
				// A row whose IsSelected is null counts as not selected.
				if (r.IsSelected == true)
				{
					rtn.Add(r.ai);
				}
			}
			return rtn;
		}

		public void FillDown()
		{
			// The typed value is committed first, so the source cell's latest edit is what gets
			// copied.
			this.CommitPendingEdit();
			int ii = ColDefs.IndexOf(SelectedColumn);
			if (ii <= 0)
				return;
			DataRec_VM first = null;

			foreach(ColumnarRow_VM r in this.Rows)
			{
				if(r.IsSelected == true)
				{
					DataRec_VM c = (r.Cells != null && ii - 1 < r.Cells.Count) ? r.Cells[ii-1] as DataRec_VM : null;
					if(c != null && c.isEditable && c.dr != null)
					{
						// The first selected editable cell, top to bottom, becomes the source.
						// Every later selected editable cell takes its value.
						if(first == null)
						{
							first = c;
							continue;
						}
						c.dr.v = first.dr.v;
						c.RaiseValueChanged();
					}
				}
			}
		}

		// Fills the editable cells of every column down the selected rows, as planned by
		// SpreadsheetFillDownRules. Returns the number of cells filled.
		public int FillDownAllColumns()
		{
			this.CommitPendingEdit();

			// Snapshot the rows once so the rules and the copies below read the same list.
			var rows = this.Rows.OfType<ColumnarRow_VM>().ToList();
			// Rows can differ in length, so the widest row sets the column count and Editable
			// bounds-checks each lookup.
			int cols = rows.Count == 0 ? 0 : rows.Max(r => r.Cells?.Count ?? 0);
			DataRec_VM Editable(int row, int col)
			{
				var cells = rows[row].Cells;
				// A cell qualifies only if it is an editable DataRec_VM with both da and dr
				// present, which is why the copy below can dereference dr without checks.
				return (cells != null && col < cells.Count && cells[col] is DataRec_VM d && d.isEditable && d.da != null && d.dr != null) ? d : null;
			}

			var copies = SpreadsheetFillDownRules.AllColumns(
				rows.Select(r => r.IsSelected == true).ToList(), cols, (r, c) => Editable(r, c) != null);
			foreach (var copy in copies)
			{
				// Both ends are looked up again through the same snapshot the plan was built from,
				// so the positions in the plan stay valid.
				var c = Editable(copy.SourceRow, copy.Column);
				var t = Editable(copy.TargetRow, copy.Column);
				t.dr.v = c.dr.v;
				t.RaiseValueChanged();
			}
			return copies.Count;
		}

		// Commit the value being typed in a cell before acting on the grid: the focused text
		// box's binding is flushed and focus is cleared, so actions such as paste or fill down
		// read the current value.
		public void CommitPendingEdit()
		{
			EditorGrid g = spreadsheet?.ediGrid;
			if (g == null)
				return;
			DependencyObject scope = System.Windows.Input.FocusManager.GetFocusScope(g);
			// Nothing is done unless the focused element lies inside this editor grid. Focus
			// elsewhere in the window is left alone.
			if (scope == null || !(System.Windows.Input.FocusManager.GetFocusedElement(scope) is Visual focused) || !g.IsAncestorOf(focused))
				return;

			if (focused is TextBox tb)
				tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
			// Focus is cleared even for non-text elements, so no editor stays open over the action
			// that follows.
			System.Windows.Input.FocusManager.SetFocusedElement(scope, null);
		}

		public async Task Paste(Tuple4_IntIntIntInt cellRef)
		{
			var g = this.spreadsheet.ediGrid;
			int row = cellRef.Item1, col = cellRef.Item2;
			// PasteFromExcel returns how many cells it could not parse. The user is told only when
			// that count is above zero.
			int skipped = await PasteFromExcel.Go(g, row, col);
			if (skipped > 0)
				Display.Notify("Paste from Excel", $"{skipped} cell(s) were skipped due to invalid format.", Display2.Category.Info);
		}

		public async Task SortAsync(int sortDir)
		{
			try
			{
				await spreadsheet.Sort(sortDir);
			}
			catch (Exception ex)
			{
				// Sort failures are shown to the user rather than rethrown, because this is the
				// end of the async chain.
				Display.Notify("Sort Error", ex.Message, Display2.Category.Error);
			}
		}

		bool? _IsSelected;
		public bool? IsSelected// this handles the checkbox value change normally done in the datatemaplates but the header is in the grid.
		{
			get
			{
				return _IsSelected;
			}
			set
			{
				// A null value is copied to every row as well, which leaves all rows in the
				// indeterminate state.
				_IsSelected = value;
				RaisePropertyChanged("IsSelected");

				if (this.Rows == null)
					return;
				// Suppress the shift-click handling while the header checkbox sets every row.
				_auto_selecting_rows = true;
				try
				{
					foreach (BaseRow_VM r in this.Rows)
					{
						((ColumnarRow_VM)r).IsSelected = _IsSelected;	// set the rows nullable boolean to the headers nullable boolean value
					}
				}
				finally
				{
					_auto_selecting_rows = false;
				}
			}
		}

		private async void GridCellRightClicked(Tuple4_IntIntIntInt value)
		{
			CellContextFunctions.Menu mnu = new CellContextFunctions.Menu(this, value);

			// The menu is prepared before it opens, so it never shows without its items.
			await mnu.PrepForPopupAsync(new List<Obj>());

			// open the pop up menu....
			mnu.IsOpen = true;
		}

		// Shift-click state
		bool _auto_selecting_rows = false;
		Tuple<bool, int, int> _last_row_selection = null;
		Tuple<bool, int, int> _last_row_shift_actioned = null;
		private void GridRowSelected(Tuple<bool, int, int> value)
		{
		// The shift state is read at event time. This relies on the event being handled
		// synchronously with the click.
		bool shift_key_down = (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));

			if (_auto_selecting_rows)//bypass the calculating below bacause we are not specifying a range as we select upwards or downards.
				return;

			if (_last_row_selection == null)
			{
				// The first click ever only records the anchor.
				_last_row_selection = value;
				_last_row_shift_actioned = null;
				return;
			}
			
			if(!shift_key_down)
			{
				// don't bother - normal click - just select that cell and store the details, reset the shift click mechanism.
				_last_row_selection = value;
				_last_row_shift_actioned = null;
				return;
			}

			// you have a left or right shift key pressed and have clicked somewhere.  This value is where the new clicked row is.
			int clicked_row = value.Item2;

			// Either the last_row_selection
			bool clicked_on = (_last_row_selection == null) ? false : _last_row_selection.Item1;	// fill with the 1st item or make it false if it is unknown (no clicks yet)
			int previous_click = (_last_row_selection == null) ? -1 : _last_row_selection.Item2;	//unknown so select all down until we hit the clicked row.

			// The previous shift range is reverted to the opposite state before the new one is
			// applied, so shrinking a range deselects rows that fall outside it.
			if (_last_row_shift_actioned != null)
			{
				// revert the prev shalt + click back to how we found it
				SelectRange(_last_row_shift_actioned.Item2, previous_click, !clicked_on);
			}

			// The anchor row itself is excluded, because SelectRange returns at once when both
			// ends are equal. Every other row in the span takes the anchor's selected state.
			SelectRange(clicked_row, previous_click, clicked_on);
			// The anchor is not moved, so further shift-clicks keep extending from the same row.
			_last_row_shift_actioned = value;

		}
	
		// Shows the number of selected rows in the left status caption.
		public void UpdateSelectedCount()
		{
			// Null selection counts as not selected. An empty caption is shown instead of "0
			// selected".
			int count = Rows.Where(x => ((ColumnarRow_VM)x).IsSelected.GetValueOrDefault(false)).Count();
			StatusPanelCaptionLeft = count == 0 ? "" : $"{count} selected";
		}

		// Select a range of rows from row1 to row2 and apply select value to them - where select determines what to apply.
		private void SelectRange(int row1, int row2, bool select)
		{
			// Equal ends mean an empty span, so nothing is changed.
			if (row1 == row2)
				return;
			int from, end;
			if (row1 > row2)
			{
				from = row2;
				end = row1;
			}
			else
			{
				from = row1;
				end = row2;
			}
			// mutate IsSelected without re-entering GridRowSelected, which would loop back into
			// SelectRange / shift handling for this shift-click range.
			_auto_selecting_rows = true;
			try
			{
				foreach (ColumnarRow_VM itm in this.Rows)
				{
					if (itm.row >= from && itm.row <= end)
						itm.IsSelected = select;
				}
			}
			finally
			{
				_auto_selecting_rows = false;
			}
		}

		// Adds dropped files to the target row, or to every selected row when the target is
		// one of several selected rows.
		public void ApplyDroppedFiles(ColumnarRow_VM target, string[] fullPaths)
		{
			if (target == null || fullPaths == null || fullPaths.Length == 0) return;

			var selected = new List<ColumnarRow_VM>();
			foreach (ColumnarRow_VM r in this.Rows)
				if (r.IsSelected == true) selected.Add(r);

			// A drop onto a lone selected row, or onto an unselected one, applies to that row
			// only, and the row becomes selected.
			if (target.IsSelected == true && selected.Count > 1)
			{
				// The files go to every selected row.
				foreach (ColumnarRow_VM r in selected)
					r.AddPendingFiles(fullPaths);
				return;
			}

			target.AddPendingFiles(fullPaths);
			target.IsSelected = true;
		}

		#endregion
	}
}
