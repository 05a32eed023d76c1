/*
 * Hosts one spreadsheet of activity query results in a WPF control: it builds a query in stages,
 * downloads the rows, attaches external-object data, orders the columns and fills the editor grid.
 * Init_RefreshAfterThis must run first because it creates the menu and state icons and sets the
 * DataContext that the vm property reads. Refresh then rebuilds the subset temp table, creates a
 * new query in _qq, re-adds saved columns and loads results into _qr. External values come either
 * from a KedgeSpreadsheetSource or from tool calls on a temp table named in _eqj_TempTable, before
 * the results go to vm.Core and the grid. A change-set job tracked per sheet locks the sheet while
 * it runs or has failed; the preview handlers then swallow editing input. ClosePreparation drops
 * the temp tables before the sheet is thrown away.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.PivotData;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ChangeActivityStatus2;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.Desktop.DesktopTreeMVVM.SpreadsheetAttributes;
using Telbevex.Desktop.ScopesAndReports.SaveAndEdit;
using Telbevex.Desktop.ScopesAndReports.ScopesTree;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.Desktop.Spreadsheet.Attributes;
using Telbevex.Desktop.Spreadsheet.Editors;
using Telbevex.Desktop.WorldUiInterop;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Spreadsheet;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.BaseContextFunctions;
using Telbevex.WpfInterop.Icons;
using Telbevex.WpfInterop.Tree;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Telbevex.Desktop.Spreadsheet;

#pragma warning disable CS8669

public partial class SpreadsheetControl : UserControl, IDisposable
{
	/// <summary>
	/// Makes Dispose run its teardown once; OnChangeSetJobsChanged also checks it so job events
	/// that arrive after disposal are ignored.
	/// </summary>
	private bool disposedValue;
	public bool _buttonMenuClicked;//if true, then spawn menu in upper left.

	/// <summary>
	/// Created in Init_RefreshAfterThis; PrepAndOpenMenu dereferences it, so the menu cannot open
	/// before Init has run.
	/// </summary>
	private SpreadsheetContextFunctions.Menu _menu;
	/// <summary>
	/// Assigned in Init and cleared in Dispose; Refresh and the apply handler call
	/// App.Proj_or_TeamAE() again rather than reading this field.
	/// </summary>
	private Obj _proj_or_teamAE;

	/// <summary>
	/// Raised by CloseThisSheet with this control as sender and null event args; the control itself
	/// does nothing more to close.
	/// </summary>
	public event EventHandler? RemoveThisSpreadsheet;
	public event EventHandler? RemoveAllSpreadsheets;
	
	/// <summary>
	/// Each entry pairs a list of activity state numbers with a one-third-scale icon; the grid
	/// loader and the Excel exporter both receive it.
	/// </summary>
	public List<Tuple<List<int>, ImageSource>> _states_and_icons;
	public QueryAE_viaApi? _qq { get; private set; }
	public QueryResults? _qr { get; private set; }

	/// <summary>
	/// Set only on the non-kedge external path; AddWorldAttributes sends it with every call and
	/// ClosePreparation drops it.
	/// </summary>
	private string _eqj_TempTable;
	/// <summary>
	/// A non-empty list tells the attribute apply handler that the world-data path is active and
	/// its external columns must be diffed.
	/// </summary>
	private List<WorldAttributeRow> _eqj_AttributeRows;
	private PivotEs _eqj_data;
    /// <summary>
    /// A non-null value marks the sheet as kedge mode; Refresh and the apply handler use it to pick
    /// how external columns are loaded.
    /// </summary>
    private KedgeSpreadsheetSource _eae;

	/// <summary>
	/// Ensures ChangeSetJobs.Adopt runs once per control, after its first successful refresh.
	/// </summary>
	private bool _jobAdoptionChecked;
	/// <summary>
	/// Job id whose saved rows are recorded in _markedSavedIds; a different id empties that set.
	/// </summary>
	private int _markedJobId;
	/// <summary>
	/// Width the picker had when the split button last collapsed it; 0 means it was never collapsed
	/// by the button, so expanding uses PickerFirstOpenWidth.
	/// </summary>
	private double colLeftWidth;

	/// <summary>
	/// Wires the buttons, grid and attribute tree, subscribes to the app-wide job collection and
	/// starts the spinner, which keeps turning until Dispose stops it.
	/// </summary>
	public SpreadsheetControl()
	{
		InitializeComponent();

		btnMenu.Click += OnBtnMenu_Click;
		btnSplit.Click += BtnSplit_Click;
		Loaded += OnSpreadsheetControl_Loaded;

		ediGrid.MouseRightButtonDown += OnGrid_MouseRightButtonDown;
		attributeTree.ApplyClicked += AttributeTree_ApplyClicked;
		// Preview events tunnel down before the grid's cells see them, so setting Handled in these
		// handlers stops input from reaching the editors while the job lock holds.
		ediGrid.PreviewMouseLeftButtonDown += OnGrid_PreviewMouseDownWhileLocked;
		ediGrid.PreviewMouseDown += OnGrid_PreviewMiddleDownWhileLocked;
		ediGrid.PreviewKeyDown += OnGrid_PreviewKeyDownWhileLocked;
		ediGrid.PreviewTextInput += OnGrid_PreviewTextInputWhileLocked;
		ediGrid.PreviewDragEnter += OnGrid_PreviewDragWhileLocked;
		ediGrid.PreviewDragOver += OnGrid_PreviewDragWhileLocked;
		ediGrid.PreviewDrop += OnGrid_PreviewDragWhileLocked;
		// An app-wide event keeps a reference to this control through its handler, which is why
		// Dispose must unsubscribe it.
		App.ChangeSetJobs.Changed += OnChangeSetJobsChanged;

		// One full turn, 0 to 360 degrees, every 1.2 seconds, repeated without end.
		var spin = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1.2)))
		{
			RepeatBehavior = RepeatBehavior.Forever
		};
		bandSpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, spin);
	}

	/// <summary>
	/// Undoes every subscription made in the constructor, detaches the sheet from job tracking,
	/// stops the spinner, disposes the grid's view model and drops the cached query data; a second
	/// call does nothing.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if(!disposedValue)
		{
			if(disposing)
			{
				btnMenu.Click -= OnBtnMenu_Click;
				Loaded -= OnSpreadsheetControl_Loaded;
				ediGrid.MouseRightButtonDown -= OnGrid_MouseRightButtonDown;
				btnSplit.Click -= BtnSplit_Click;
				attributeTree.ApplyClicked -= AttributeTree_ApplyClicked;
				ediGrid.PreviewMouseLeftButtonDown -= OnGrid_PreviewMouseDownWhileLocked;
				ediGrid.PreviewMouseDown -= OnGrid_PreviewMiddleDownWhileLocked;
				ediGrid.PreviewKeyDown -= OnGrid_PreviewKeyDownWhileLocked;
				ediGrid.PreviewTextInput -= OnGrid_PreviewTextInputWhileLocked;
				ediGrid.PreviewDragEnter -= OnGrid_PreviewDragWhileLocked;
				ediGrid.PreviewDragOver -= OnGrid_PreviewDragWhileLocked;
				ediGrid.PreviewDrop -= OnGrid_PreviewDragWhileLocked;

				App.ChangeSetJobs.Changed -= OnChangeSetJobsChanged;
				if(base.DataContext is Spreadsheet_VM sheetVm)
				{
					// Detaching and clearing BandJob means the job collection no longer maps to
					// this sheet and the band shows no job.
					App.ChangeSetJobs.DetachSheet(sheetVm);
					sheetVm.BandJob = null;
				}
				// Passing null removes the animation from the angle property, which ends the
				// endless spin.
				bandSpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, null);
				if(ediGrid is not null && ediGrid.DataContext is EditorGrid_VM vm)
					vm.Dispose();
				_menu = null;
				_proj_or_teamAE = null;
				_states_and_icons = null;
				_eqj_AttributeRows = null;
				_eqj_data = null;
                _eae = null;
				_qq = null;
				_qr = null;
			}
			disposedValue = true;
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Casts DataContext on every read: null before Init_RefreshAfterThis sets it, and an
	/// InvalidCastException if some other non-null object is there.
	/// </summary>
	public Spreadsheet_VM vm => (Spreadsheet_VM)base.DataContext;

	/// <summary>
	/// The columns of the spreadsheet about to refresh. Prefers the live query; falls back
	/// to the saved scope's attribute selection.
	/// </summary>
	private List<QueryAttributeBase> GetCurrentColumnSettings()
	{
		// Stays empty when there is no live query and the saved scope has no column selection.
		List<QueryAttributeBase> result = new List<QueryAttributeBase>();
		// After a first refresh the live query holds the columns the user last applied, so a later
		// refresh keeps them; before that, the saved scope is the only source.
		if(_qq is not null)
		{
			//Column settings are retrieved via the query itself
			result = _qq.GetSelectedAttribs();
		}
		else
		{
			if(vm.subset.sso is null) return result;
			// Null-conditional access turns a missing data record or value into null, which the
			// next check treats as no selection.
			string stringDataAttributeSet = vm.subset.sso.SystemAtts[SavedScope.ssa_index_selectedAttributeString].DataRec?.v?.ToString();
			if (string.IsNullOrEmpty(stringDataAttributeSet))
			{
				//No saved attribute selection for this savescope
				return result;
			}
			// Splits on Delim2 and parses each segment with a template-attribute instance used
			// only as a parser; segments that deserialise to null are dropped, so three segments
			// with one unreadable one give two columns.
			string[] seg = stringDataAttributeSet.Split(TelbevexConstants.Delim2);
			QueryAttributeBasic qab = new QueryAttributeBasic(QueryColumn.ColTypes.TemplateAttributeData);
			int index = 0;
			foreach(var s in seg)
			{
				QueryAttributeBase q = qab.Deserialise(s);
				if (q != null) result.Add(q);
				index++;
			}
		}
		return result;
	}

	/// <summary>
	/// Prepares what Refresh depends on: the context menu, the icon for each grouped activity
	/// state, and finally the DataContext.
	/// </summary>
	public async Task Init_RefreshAfterThis(Spreadsheet_VM vm)
	{
		CachedImages images = new CachedImages();
		_menu = new SpreadsheetContextFunctions.Menu(this);
		_states_and_icons = new List<Tuple<List<int>, ImageSource>>();
		_proj_or_teamAE = App.Proj_or_TeamAE();
		foreach (ActivityStateForAppScope a in App.CurrentScopeContainer.GroupedActivityStates)
		{
			// Both axes scale by 0.333, so a 48-pixel icon is drawn at about 16 pixels in the
			// grid.
			TransformedBitmap n = new TransformedBitmap((BitmapSource)images.GetIcon(IconCatalog.ExportPngFor(a.Icon, a.colorR, a.colorG, a.colorB)).BitmapImage, new ScaleTransform(0.333, 0.333));
			List<int> list = new List<int>();
			list.AddRange(a.included_states);
			// A group that lists 13 without 11 gets 11 added, so [13] becomes [13, 11] and both
			// states show this icon.
			if (list.Contains(13) && !list.Contains(11))//Draft & Planned Draft
			{
				list.Add(11);
			}
			var b = new Tuple<List<int>, ImageSource>(list, n);
			_states_and_icons.Add(b);
		}
		// Set last, so the vm property only returns this sheet once the menu and icons exist.
		base.DataContext = vm;
	}

	/// <summary>
	/// Rebuilds the whole sheet; with reloadExistingAttributeSelections false only the query's
	/// default columns load. Errors are shown as notifications and leave the grid as it was,
	/// because population only happens after a clean run.
	/// </summary>
	public async Task Refresh(bool reloadExistingAttributeSelections)
	{
		List<QueryAttributeBase> selectedAttribs = new List<QueryAttributeBase>();
		List<QueryAttributeBase> columnsToLoad_AE = new List<QueryAttributeBase>();
		List<QueryAttributeBase> columnsToLoad_External = new List<QueryAttributeBase>();
		if (reloadExistingAttributeSelections)
		{
			//selectedAttribs will be set to be re-enacted after load
			selectedAttribs = GetCurrentColumnSettings();
		}
		// The layout exactly as loaded, before the placement rules move any columns.
		List<QueryAttributeBase> layoutAsLoaded = selectedAttribs;
		// Stays 0 unless the placement rules resolve saved template columns and report some they
		// could not place.
		int missingSavedColumns = 0;
		// Lets the finally block clear the busy state first and the code after it then skip grid
		// population when any step threw.
		bool failed = false;
		try
		{
			vm.Update_Busy_Status(true, "Refreshing query...");
			await vm.subset.RefreshTempTable(ActivitySubsetDefinition_VM.Contexts.Spreadsheet);//no need for forced relevancy
			// An empty reference means the subset produced no activity list; the throw lands in
			// the catch below, which shows the message and marks the refresh failed.
			if(string.IsNullOrEmpty(vm.subset.TempTableRef))
			{
				throw new InvalidOperationException("Could not find the activities for this spreadsheet. " + (vm.subset.LastBuildError ?? "The server did not build the activity list."));
			}
			if(_qq is not null && _qq.tempTableRef is not null && _qq.tempTableRef.Length > 0)
			{
				//If this is a re-run for the same spreadsheet, the temp table may have been sent to the AE api server and as such must be dropped.
				await Tools.AE.DropTempTableAsync(_qq.tempTableRef);
				_qq = null;
			}
			// A new query object is created on every refresh, keyed by the current user's id; the
			// old one's temp table was dropped just above.
			_qq = new QueryAE_viaApi(GeneralContext.userTelbevex.id);
			if(_qq == null) return;

			vm.Update_Busy_Status(true, "Finding activities...");

            // 0 means no team restriction; a team id is passed only when the current object is a
            // team and the subset is not showing every team.
            int teamAE_id = 0;
            if (App.Proj_or_TeamAE().A == ObjTypes.Team && !vm.subset.ShowsEveryTeam)
            {
                teamAE_id = App.Proj_or_TeamAE().id;
            }
            await _qq.Step1_BuildInitialTempTableAsync(teamAE_id, vm.subset.TempTableRef);

			vm.Update_Busy_Status(true, "Checking templates for attributes...");
			List<DataAtt> atts = await _qq.FindAllAvailableDataAtts();
			vm.Update_Busy_Status(true, "Checking for other types of planned activities...");
            List<ActivityRuleset> planned_types = await _qq.FindAllPertinentPlannedRulesets();

			if(reloadExistingAttributeSelections)
			{
				//selectedAttribs will be set to be re-enacted after load
				foreach(QueryAttributeBase q in selectedAttribs)
				{
					// Types other than these four (such as Description and Icon) go to neither
					// list.
					switch(q.colType)
					{
						case(QueryColumn.ColTypes.TemplateAttributeData):
						case (QueryColumn.ColTypes.GeneralData):
						case(QueryColumn.ColTypes.PlannedRuleset):
						{
							columnsToLoad_AE.Add(q);
							break;
						}
						case (QueryColumn.ColTypes.WorldDataSource):
						{
							columnsToLoad_External.Add(q);
							break;
						}
					}
				}
				// Attributes the scope no longer offers are filtered out here.
				HashSet<int> offered = new(atts.Select(a => a.id));
				// Non-data-attribute columns pass through; data-attribute columns stay only if
				// their UniqueId is offered, so offered {4, 7} and saved {4, 9} load only 4.
				List<QueryAttributeBase> filteredAe = columnsToLoad_AE
					.Where(q => q is not QueryAttributeDataAtt a || offered.Contains(a.UniqueId))
					.ToList();
				// Skipped when nothing remains, leaving the query with its default columns.
				if(filteredAe.Count > 0) await _qq.Step2_AddAndRemoveColumns(filteredAe, GeneralContext.proj.id, teamAE_id);
			}

			vm.Update_Busy_Status(true, "Downloading results...");
			// First download; if saved template columns are placed below, the results may be
			// downloaded a second time.
			_qr = await _qq.Step9_LoadFinalResultsAsync();
			_qr.AvailableTemplateAtts = atts;
			_qr.AvailablePlannedTypes = planned_types;

			vm.Update_Busy_Status(true, "Reading activity type forms...");
			// Forms are looked up for each result row's rs_id and checked against the available
			// attributes; the placement rules below need them.
			List<SheetTypeForm> typeForms = await SheetTypeForms.LoadAsync(_qr.UnorderedResultList.Select(r => r.rs_id), atts);
			vm.Core.TypeForms = typeForms;

			if(reloadExistingAttributeSelections)
			{
				// Placement runs only when the saved selection holds template attribute columns;
				// other selections keep their saved order.
				if(selectedAttribs.Any(q => q.colType == QueryColumn.ColTypes.TemplateAttributeData))
				{
					SpreadsheetPlacementRules.Resolved resolved = SpreadsheetPlacementRules.ResolveSaved(selectedAttribs, typeForms);
					missingSavedColumns = resolved.MissingCount;
					selectedAttribs = resolved.Columns;
					// Rebuilt from the resolved list, so it replaces the external columns split
					// out earlier and follows the resolved order.
					columnsToLoad_External = selectedAttribs.Where(q => q.colType == QueryColumn.ColTypes.WorldDataSource).ToList();
					List<QueryAttributeBase> columnsToLoad_Resolved = selectedAttribs.Where(q => q.colType != QueryColumn.ColTypes.WorldDataSource).ToList();
					// True means the columns changed and the results must be downloaded again;
					// false means the existing results are only re-keyed to the current columns.
					if(await _qq.Step2_AddAndRemoveColumns(columnsToLoad_Resolved, GeneralContext.proj.id, teamAE_id))
					{
						vm.Update_Busy_Status(true, "Downloading results...");
						_qr = await _qq.Step9_LoadFinalResultsAsync();
						_qr.AvailableTemplateAtts = atts;
						_qr.AvailablePlannedTypes = planned_types;
					}
					else
					{
						//step2 only loads results, doesn't reprocess if there were no changes.  Reprocess results with current columns.
						_qq.KeyRecordsToColumns(_qr);
					}
				}
			}

			// A kedge-enabled project reads external data from the kedge source;
			// otherwise it comes from the connected external data source.
			_eae = null;
			// Kedge mode needs external object ids and server support; its external columns are
			// added to the query now, but their values load only after the rows are keyed.
			if (_qr.xo_ids != null && _qr.xo_ids.Count > 0 && GeneralContext.SupportsKedgeOperations)
			{
				_eae = new KedgeSpreadsheetSource(App.CurrentScopeContainer?.CurrentKedgeSchema);
				foreach (QueryAttributeBase q in columnsToLoad_External) _qq.Columns.Add(new QueryColumn(q));
			}
			else
			{
				if(_qr.xo_ids != null && _qr.xo_ids.Count > 0)
				{
					vm.Update_Busy_Status(true, "Querying external data source...");
					// Names the temp table from the user id and a random number between 10000000
					// and 99999999, for example user 42 gives "AEviaDAD_42_53810027".
					Random rnd = new Random();
					int temp_guid = rnd.Next(10000000, 99999999);
					_eqj_TempTable = "AEviaDAD_" + GeneralContext.userTelbevex.id.ToString() + "_" + temp_guid.ToString();
					// The tool's return value is discarded; only the table it builds on the server
					// is used.
					_ = (await GeneralContext.Tools.Execute(new BuildSpreadsheetTool(), new BuildSpreadsheetInput(_eqj_TempTable, _qr.xo_ids))).Value;
					// Returns the attribute rows and the per-object pivot data in one call.
					Tuple2_ListWorldAttributeRowPivotEs worldAttRows = (await GeneralContext.Tools.Execute(new EarlyResultsTool(), new EarlyResultsInput(_eqj_TempTable))).Value;
					if (worldAttRows is not null)
					{
						_eqj_AttributeRows = worldAttRows.Item1;
						_eqj_data = worldAttRows.Item2;
						foreach (QueryRowRecord qrr in _qr.UnorderedResultList)
						{
							if (qrr.xo is not null)
							{
								// Rows are matched to pivot entries by external object id; a row
								// with no matching entry gets no external data.
								PivotE pe = _eqj_data.FirstOrDefault(q => q.EObj_id == qrr.xo.id);
								if (pe is not null)
								{
									qrr.AppendExternalData(pe);
								}
							}
						}
					}
					else
					{
						// With no early results the table name is cleared, which skips the later
						// step that adds saved external columns.
						_eqj_TempTable = null;
						_eqj_AttributeRows = null;
					}
				}
			}

			vm.Update_Busy_Status(true, "Displaying results...");
			// The world-data path adds the saved external columns here, passing an empty remove
			// list because this query is new.
			if(_eqj_TempTable is not null && columnsToLoad_External.Count > 0) await AddWorldAttributes(
				new List<QueryAttributeBase>(), columnsToLoad_External);

			// Copies layout, matched by column key, from the selection as first loaded onto the
			// Description and Icon columns.
			SpreadsheetColumnWidthRules.CarryLayoutByKey(layoutAsLoaded, _qq.Columns
				.Where(c => c.colType == QueryColumn.ColTypes.Description
					|| c.colType == QueryColumn.ColTypes.Icon)
				.Select(c => c.qab));
			// Reordering comes before keying so KeyRecordsToColumns works on the final column
			// order.
			Refresh_ResequenceColumnsToMatchSelectedAttribs(selectedAttribs);
			//Re-Process the new results by columns.
			_qq.KeyRecordsToColumns(_qr);

			// Kedge external columns load after KeyRecordsToColumns; the world-DB
			// path above loads its columns before keying.
			if (_eae != null)
			{
				vm.Update_Busy_Status(true, "Querying external data source...");
				await LoadKedgeValuesAsync(CurrentExternalColumns());
			}

			// vm.Core must be filled before the attribute tree loads its children below.
			vm.Core.Qr = _qr;
			vm.Core.Eqj_AttributeRows = _eqj_AttributeRows;
			vm.Core.IsKedge = _eae != null;
			vm.Core.SelectedAttribs = selectedAttribs;
			vm.Core.SpreadsheetColumns = _qq.Columns;
			vm.Core.OffersExecutionTeamStatus = await SpreadsheetPickerScope.OffersExecutionTeamStatusAsync();
			await vm.Core.TreeRoot_DataNode.LoadChildren(vm.Core, Application.Current.Dispatcher);
			((SSAttribsNode_VM)vm.Core.TreeRoot_DataNode).SetCheckedNodes(_qq.Columns.Select(q => q.qab).ToList());
			await ((SSAttribsNode_VM)vm.Core.TreeRoot_DataNode).MarkDadLinkedAsync();
			// Re-applies any filter text the user had typed, since the tree was just reloaded.
			if (!string.IsNullOrWhiteSpace(vm.Core.Filter))
				vm.Core.ApplyFilter();

			string? missingSavedMessage = SpreadsheetPlacementRules.MissingColumnsMessage(missingSavedColumns);
			if(missingSavedMessage is not null)
			{
				Display.Notify("Saved columns", missingSavedMessage, Display2.Category.Error);
			}

			SavedScope sso = vm.subset?.savedScope;
			if(sso?.C == SavedScope.ScopeSource.ActivityIds)
			{
				// For a scope made of hand-picked activities, the ids stored in system attribute 6
				// are compared with the activity ids that came back, and a message is shown when
				// some are missing.
				IReadOnlyCollection<int> picked = SpreadsheetHandPickedRules.ParsePickedIds(sso.SystemAtts?[6]?.DataRec?.vString());
				IEnumerable<int> found = _qr.UnorderedResultList.Where(r => r.ai is not null).Select(r => r.ai.id);
				string? missingMessage = SpreadsheetHandPickedRules.MissingPickedMessage(picked, found);
				if(missingMessage is not null) Display.Notify("Picked activities", missingMessage, Display2.Category.Error);
			}
		}
		catch(Exception ex)
		{
			failed = true;
			Display.Notify("Error", ex.Message, Display2.Category.Error);
		}
		finally
		{
			vm.Update_Busy_Status(false);
		}
		// Nothing below runs after an error or without both query and results, so the grid keeps
		// its previous contents.
		if (failed || _qq == null || _qr == null) return;

		Refresh_PopulateGridControl();
		// Adoption runs once per control and only after a refresh that reached this point.
		if (!_jobAdoptionChecked && vm is not null)
		{
			_jobAdoptionChecked = true;
			App.ChangeSetJobs.Adopt(vm, vm.JobScopeName);
		}
		// Emptied so that the handler call below re-marks the current job's saved rows in the
		// freshly populated grid.
		_markedSavedIds.Clear();
		OnChangeSetJobsChanged(this, EventArgs.Empty);
	}

	/// <summary>
	/// False when no view model is set.
	/// </summary>
	public bool IsJobLocked => vm?.IsJobLocked == true;

	/// <summary>
	/// True while the sheet has unsaved edits: rows the grid shows as dirty, or pending
	/// file changes.
	/// </summary>
	public bool HasUnsavedEdits()
	{
		// False before a grid view model exists, since no rows can have changed yet.
		if (ediGrid?.DataContext is not EditorGrid_VM) return false;
		// A change set counts as dirty only when it has at least one data change; empty change
		// lists are ignored.
		bool gridDirty = GetChanges(false).Any(c => c.DataChanges is { Count: > 0 });
		return gridDirty || GetPendingFilePaths(false).Count > 0;
	}

	/// <summary>
	/// Activity ids already marked as saved for the current job.
	/// </summary>
	private readonly HashSet<int> _markedSavedIds = new();

	/// <summary>
	/// Runs on every job-collection change and directly after each refresh: it links the sheet's
	/// job to the band, updates the lock, marks newly saved rows and handles completion once.
	/// </summary>
	private void OnChangeSetJobsChanged(object? sender, EventArgs e)
	{
		if(disposedValue || DataContext is not Spreadsheet_VM sheetVm) return;
		TrackedJob_VM job = App.ChangeSetJobs.ForSheet(sheetVm);
		sheetVm.BandJob = job;
		// Locked while the job is running or has failed; a finished or absent job unlocks the
		// sheet.
		bool locked = job is { IsRunning: true } or { IsFailed: true };
		// The tree is only enabled or disabled when the lock actually changes.
		if(sheetVm.IsJobLocked != locked)
		{
			sheetVm.IsJobLocked = locked;
			attributeTree.IsEnabled = !locked;
		}
		if(job is null) return;
		if(_markedJobId != job.JobId)
		{
			_markedJobId = job.JobId;
			_markedSavedIds.Clear();	// new job on this grid
		}

		// HashSet.Add returns false for ids already marked, so marked {3, 5} and saved [3, 5, 8]
		// give fresh [8].
		List<int> fresh = job.SavedActivityIds().Where(id => _markedSavedIds.Add(id)).ToList();
		if(fresh.Count > 0) EditorGridInterop.MarkRowsSaved(ediGrid, fresh);

		// FinishHandled makes the success notice and the refresh happen once per job, though this
		// handler fires many times.
		if(job.IsFinished && !job.FinishHandled)
		{
			job.FinishHandled = true;
			if(job.IsDone)
			{
				Display.Notify("Success", $"Activity updates submitted successfully.{Environment.NewLine}{job.BandText}{Environment.NewLine}Transaction id: {job.JobId}", Display2.Category.Info);
				// Fire-and-forget refresh that reloads the saved column selection so the grid
				// shows the submitted values.
				_ = Refresh(true);
			}
		}
	}

	/// <summary>
	/// While locked, left clicks are swallowed unless they land on a scroll bar.
	/// </summary>
	private void OnGrid_PreviewMouseDownWhileLocked(object sender, System.Windows.Input.MouseButtonEventArgs e)
	{
		if(!IsJobLocked) return;
		if(IsInsideScrollBar(e.OriginalSource as DependencyObject)) return;   // blocked rows stay scrollable
		e.Handled = true;
	}

	private void OnGrid_PreviewMiddleDownWhileLocked(object sender, System.Windows.Input.MouseButtonEventArgs e)
	{
		if(IsJobLocked && e.ChangedButton == MouseButton.Middle) e.Handled = true;
	}

	private void OnGrid_PreviewKeyDownWhileLocked(object sender, System.Windows.Input.KeyEventArgs e)
	{
		if(!IsJobLocked) return;
		// With Alt held, WPF reports Key.System and puts the real key in SystemKey.
		Key key = e.Key == Key.System ? e.SystemKey : e.Key;
		bool ctrlHeld = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
		// Only navigation, bare modifiers, Ctrl+C and Ctrl+A get through while locked; every other
		// key is swallowed.
		bool allowed = key switch
		{
			Key.Tab => true,
			Key.PageUp or Key.PageDown or Key.End or Key.Home => true,
			Key.Left or Key.Right or Key.Up or Key.Down => true,   // navigation stays available
			Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl => true,
			Key.C => ctrlHeld,                            // copy stays available
			Key.A => ctrlHeld,                            // select all stays available
			_ => false
		};
		if(allowed) return;
		e.Handled = true;
	}

	private void OnGrid_PreviewTextInputWhileLocked(object sender, System.Windows.Input.TextCompositionEventArgs e)
	{
		if(IsJobLocked) e.Handled = true;
	}

	private void OnGrid_PreviewDragWhileLocked(object sender, System.Windows.DragEventArgs e)
	{
		if(!IsJobLocked) return;
		// None tells the drag source that the grid will not accept the drop.
		e.Effects = System.Windows.DragDropEffects.None;
		e.Handled = true;
	}

	/// <summary>
	/// Walks up from the clicked element; VisualTreeHelper.GetParent only accepts Visual and
	/// Visual3D, so other elements such as text runs go through the logical tree.
	/// </summary>
	private static bool IsInsideScrollBar(DependencyObject? d)
	{
		while(d is not null)
		{
			if(d is System.Windows.Controls.Primitives.ScrollBar) return true;
			d = d is System.Windows.Media.Visual or System.Windows.Media.Media3D.Visual3D ? System.Windows.Media.VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
		}
		return false;
	}

	/// <summary>
	/// Disables the status-change, refresh and report-format items while locked and sets a tooltip
	/// saying why; other items are left unchanged.
	/// </summary>
	private void ApplyJobLockToMenu()
	{
		bool locked = IsJobLocked;
		foreach(var item in _menu.Items)
		{
			if(item is not Telbevex.WpfInterop.BaseContextFunctions.BaseMenuItem menuItem) continue;
			// These three functions would change or reload the sheet while a background save is
			// running.
			bool meddles = menuItem.function is ChangeStatusFunction
				or SpreadsheetContextFunctions.Refresh
				or SpreadsheetContextFunctions.OpenReportFormat;
			if(!meddles) continue;
			menuItem.IsEnabled = !locked;
			menuItem.ToolTip = locked ? "Not while this sheet is saving in the background" : null;
		}
	}

	private void Refresh_PopulateGridControl()
	{
		ediGrid.Visibility = Visibility.Hidden;//Clear grid (otherwise you can see the grid header column info change while refreshing, although it's not as you'd expect as the values aren't refreshed/reloaded until all the following steps are complete).
		try
		{
			// The finally restores visibility even when loading the grid throws.
			EditorGridInterop.LoadGrid_NewEditor(this, ediGrid, _qq, _qr, _states_and_icons);
		}
		finally
		{
			ediGrid.Visibility = Visibility.Visible;
		}
	}

	/// <summary>
	/// Puts the fixed columns first, then the columns found for selectedAttribs (by column
	/// key) in that order, then any remaining columns.
	/// </summary>
	private void Refresh_ResequenceColumnsToMatchSelectedAttribs(List<QueryAttributeBase> selectedAttribs)
	{
		// An empty selection leaves the column order unchanged.
		if (_qq == null || _qq.Columns == null || selectedAttribs == null || selectedAttribs.Count == 0) return;
		List<QueryColumn> ordered = new List<QueryColumn>();
		foreach (QueryColumn col in _qq.Columns)
		{
			if (col.colType == QueryColumn.ColTypes.Description || col.colType == QueryColumn.ColTypes.Icon) ordered.Add(col);
		}
		// Columns are matched by type and column key; with columns [Desc, Icon, A, B, C] and
		// selection [C, A] the result is [Desc, Icon, C, A, B].
		foreach (QueryAttributeBase attrib in selectedAttribs)
		{
			QueryColumn col = _qq.Columns.FirstOrDefault(col => col.qab != null && col.qab.colType == attrib.colType && col.qab.ColumnKey == attrib.ColumnKey);
			if (col != null && !ordered.Contains(col)) ordered.Add(col);
		}
		foreach (QueryColumn col in _qq.Columns)
		{
			if (!ordered.Contains(col)) ordered.Add(col);
		}
		// The same collection is cleared and refilled rather than replaced, so anything holding
		// _qq.Columns sees the new order.
		_qq.Columns.Clear();
		foreach (QueryColumn col in ordered) _qq.Columns.Add(col);
	}

	/// <summary>
	/// Free a torn-down sheet's database artifacts.
	/// </summary>
	public async Task ClosePreparation()
	{
		if(_qq is not null && _qq.tempTableRef is not null && _qq.tempTableRef.Length > 0)
		{
			//The query may have been sent to the AE api server and so must be dropped.
			await Tools.AE.DropTempTableAsync(_qq.tempTableRef);
		}
		if(_eqj_TempTable is not null && _eqj_TempTable.Length > 0)
		{
			await GeneralContext.Tools.Execute(new DropSpreadsheetTool(), new DropSpreadsheetInput(_eqj_TempTable));
		}
		// The subset's own temp table.
		if(vm?.subset is not null) await vm.subset.DropTempTable();
	}

	/// <summary>
	/// Only raises RemoveThisSpreadsheet; it does not drop temp tables, which ClosePreparation
	/// does.
	/// </summary>
	public async Task CloseThisSheet()
	{
		RemoveThisSpreadsheet?.Invoke(this, null);
	}

	/// <summary>
	/// Close every open sheet.
	/// </summary>
	public void CloseAllSheets()
	{
		RemoveAllSpreadsheets?.Invoke(this, null);
	}

	public async void ExportToKML()
	{
		// Only the activities selected in the grid are exported.
		List<ActivityInstance> selectedActivities = GetSelectedActivities();
		await CoordinatesExporter.GenerateKMLFile(selectedActivities);
	}
	public List<ChangeSet> GetChanges(bool selectedRowsOnly)
	{
		return EditorGridInterop.GetChanges(ediGrid, selectedRowsOnly);
	}
	public Dictionary<int, List<string>> GetPendingFilePaths(bool selectedRowsOnly)
	{
		return EditorGridInterop.GetPendingFilePaths(ediGrid, selectedRowsOnly);
	}
	public List<ActivityInstance> GetSelectedActivities()
	{
		return EditorGridInterop.GetSelectedActivities(ediGrid, _qr);
	}
	public List<Telbevex.Base.External.XObj> GetSelectedXObjs()
	{
		return EditorGridInterop.GetSelectedXObjs(ediGrid, _qr);
	}
	public async Task CreateNewReport()
	{
		// This local vm holds the export options and hides the sheet's vm property, which is
		// reached through this.vm below.
		Telbevex.Desktop.Exporting.ExportWindowsAndOptions.SpreadsheetExportOptions_VM vm = new Telbevex.Desktop.Exporting.ExportWindowsAndOptions.SpreadsheetExportOptions_VM(
			ediGrid, this.vm.subset.DataSourceIsPivotTreeAndHasAnotherLevel, this.vm.subset.DataSourceIsPivotTree);
		bool? ok = new SaveNewReportWindow
		{
			Owner = Application.Current.MainWindow,
			ShowInTaskbar = false,
			WindowStartupLocation = WindowStartupLocation.CenterScreen,
			DataContext = new SaveAndEdit_VM(SaveAndEdit_VM.Contexts.Report, this, (Spreadsheet_VM)base.DataContext, vm)
		}.ShowDialog();
		// Page setup is copied to the sheet only when the dialog returns true.
		if(ok == true)
		{
			this.vm.PdfPageSetup = vm.PageSetup;	// a Cancel leaves the sheet untouched
		}
		ediGrid.RefreshPageEdge();			// refresh it either way
		// The reports tree is refreshed from its root only after a successful save.
		if(ok == true && App.CurrentScopeContainer?.ReportsTree_VM is { } tree)
		{
			await tree.RefreshSomething(Application.Current.Dispatcher, BaseWithTree_VM.RefreshType.RefreshRoot, true);
		}
	}
	public async Task SelectAndApplyReportFormat()
	{
		// A null result, such as a cancelled choice, leaves everything as it is.
		SavedReport? selectedReport = OpenReportFormat.GetSavedLayout();
		if(selectedReport is not null)
		{
			//Clone current state into new one with report attributes
			Spreadsheet_VM sheetVm = this.DataContext as Spreadsheet_VM;
			// Works on a partial clone, so the current sheet's subset is left untouched and the
			// report opens as a new sheet.
			ActivitySubsetDefinition_VM subset = sheetVm.subset.ClonePartial();
			SavedScope? scope = subset.savedScope;
			await subset.InitAsync(Application.Current.MainWindow.Dispatcher, IfPivotTree_ReuseCurrentAppTree: false, sso: selectedReport);
			_ = await AppWorkflows.OpenSpreadsheet.Go(subset);
		}
	}
	public async Task Sort(int sortDir)
	{
		// Sorts the grid's rows through the query and results, then repopulates the grid to show
		// the new order.
		await EditorGridInterop.SortAsync(ediGrid, _qq, _qr, sortDir);
		Refresh_PopulateGridControl();
	}
	public async void ExportToDADAPI()
	{
		ExportToDADAPIWindow newWindow = new()
		{
			Owner = Application.Current.MainWindow,
			WindowStartupLocation = WindowStartupLocation.CenterOwner
		};
		// The window gets this control before it is shown, so it can read the sheet's state.
		newWindow.Init(this);
		newWindow.ShowDialog();
	}
	public void ExportToExcel()
	{
		Telbevex.Desktop.Spreadsheet.ExcelExporter.Go(_qq, _qr, _states_and_icons);
	}
	/// <summary>
	/// Exports only the grid rows whose IsSelected is true; any missing activity or external object
	/// id counts as 0, so a row for activity 12 without an object is keyed (12, 0).
	/// </summary>
	public void ExportSelectedToExcel()
	{
		// Selection is keyed by (activity id, external object id).
		HashSet<(int ai, int xo)> ticked = new();
		if (ediGrid.DataContext is EditorGrid_VM egvm)
		{
			foreach (ColumnarRow_VM row in egvm.Rows)
			{
				if (row.IsSelected == true)
					ticked.Add((row.ai?.id ?? 0, row.xo?.id ?? 0));
			}
		}
		// Warns and stops when nothing is ticked, since an export would be empty.
		if (ticked.Count == 0)
		{
			Display.Notify("Oops", "You need to select at least 1 activity for this function.", Display2.Category.Error);
			return;
		}
		Telbevex.Desktop.Spreadsheet.ExcelExporter.Go(_qq, _qr, _states_and_icons, includeRow: r => ticked.Contains((r.ai?.id ?? 0, r.xo?.id ?? 0)));
	}
    public void ExportToPdf()
    {
		ExportGateway.ExportSpreadsheet(ediGrid, vm);
	}
	/// <summary>
	/// Exports the selected activities; the export opens afterwards only when exactly one was
	/// selected.
	/// </summary>
	public async void ExportToPdfs()
	{
		List<ActivityInstance> selected = ((EditorGrid_VM)ediGrid.DataContext).GetSelectedActivities();
		if (selected == null || selected.Count == 0)
		{
			Display.Notify("Oops", "You need to select at least 1 activity for this function.", Display2.Category.Error);
			return;
		}
		ExportGateway.ExportActivities(selected, openAfterExport: selected.Count == 1);
	}

	//########################################################################
	private async void AttributeTree_ApplyClicked(object sender, ApplyClickedEventArgs e)
	{
		// The async void wrapper lets the event call the task-returning handler below.
		await OnAttributeTree_ApplyClickedAsync(sender, e);
	}
	/// <summary>
	/// Resets sorting, diffs external columns in world-data mode, sends the AE column changes,
	/// downloads the results again, then reloads the external columns by the matching path and
	/// repopulates the grid.
	/// </summary>
	private async Task OnAttributeTree_ApplyClickedAsync(object sender, ApplyClickedEventArgs e)
	{
		_qq.DebugColumnOutput("OnAttributeList_ApplyClickedAsync - ############################");
		try
		{
			vm.Update_Busy_Status(true, "Updating spreadsheet...");

			//Go back to default sorting.
			foreach(QueryColumn col in _qq.Columns)
			{
				if(col.qab != null)
				{
					col.qab.Sort_dir = 0;
					col.qab.Sort_index = 0;
				}
			}

			int teamAE_id = 0;
			if(App.Proj_or_TeamAE().A == ObjTypes.Team) teamAE_id = App.Proj_or_TeamAE().id;

			// This is the event's own list; the diff below empties it, but the diff only runs in
			// world-data mode, so kedge mode receives it whole.
			List<QueryAttributeBase> columnsSelected = e.ColumnsToLoad_External;
			List<QueryAttributeBase> columnsToAdd = new List<QueryAttributeBase>();
			List<QueryAttributeBase> columnsToRemove = new List<QueryAttributeBase>();
			List<QueryAttributeBase> columns_old_external = new List<QueryAttributeBase>();

			if (_eae == null && _eqj_AttributeRows != null && _eqj_AttributeRows.Count > 0)
			{
				foreach (QueryColumn col in _qq.Columns)
				{
					if (col.colType == QueryColumn.ColTypes.WorldDataSource) columns_old_external.Add(col.qab);
				}
				if (columnsSelected.Count > 0)
				{
					// Each selected column is looked up by type and UniqueId among the old ones;
					// matches stay, new ones are added and any left over are removed, so old {A,
					// B} and selected {B, C} add C and remove A.
					do
					{
						QueryAttributeBase sc = columnsSelected[0];
						QueryAttributeBase? ex1 = columns_old_external.FirstOrDefault(ex1 => ex1.colType == sc.colType && ex1.UniqueId == sc.UniqueId);
						if (ex1 == null) columnsToAdd.Add(sc);
						else columns_old_external.Remove(ex1);
						columnsSelected.Remove(sc);
					} while (columnsSelected.Count > 0);
				}
				columnsToRemove.AddRange(columns_old_external);
			}

			// AE columns are sent every time; the external columns are handled after the results
			// are downloaded again.
			await _qq.Step2_AddAndRemoveColumns(e.ColumnsToLoad_AE, GeneralContext.proj.id, teamAE_id);
			_qr = await _qq.Step9_LoadFinalResultsAsync();
			if (_eae != null)
			{
				await ReloadKedgeAttributes(columnsSelected);
			}
			else if(_eqj_AttributeRows != null && _eqj_AttributeRows.Count > 0)
			{
				await AddWorldAttributes(columnsToRemove, columnsToAdd);
			}

			vm.Update_Busy_Status(true, "Displaying results...");
			Refresh_PopulateGridControl();
		}
		catch(Exception ex)
		{
			Display.Notify("Error", ex.Message, Display2.Category.Error);
		}
		finally
		{
			vm.Update_Busy_Status(false);
		}
	}
	/// <summary>
	/// Sends column changes to the external-data table, downloads its final results, updates the
	/// query's external columns and appends each object's data to its result rows.
	/// </summary>
	private async Task AddWorldAttributes(List<QueryAttributeBase> columnsToRemove, List<QueryAttributeBase> columnsToAdd)
	{
		// Skip the add/remove round trip when nothing changed.
		if (columnsToRemove.Count > 0 || columnsToAdd.Count > 0)
		{
			await GeneralContext.Tools.Execute(new AddRemoveColumnsTool(), new AddRemoveColumnsInput(_eqj_TempTable, columnsToRemove, columnsToAdd));
		}
		PivotEs data;
		try
		{
			// A null result value becomes an empty set, so no rows receive data.
			data = (await GeneralContext.Tools.Execute(new FinalResultsTool(), new FinalResultsInput(_eqj_TempTable))).Value ?? new();
		}
		catch(Exception wex)
		{
			throw new Exception("Error loading results from connected dad data source.", wex);
		}
		// Columns change only after a successful download, so a download error leaves the query's
		// column list as it was.
		foreach (QueryAttributeBase qab in columnsToRemove)
		{
			QueryColumn? qc = _qq.GetColumnFromQAB(qab);
			if(qc != null) _qq.Columns.Remove(qc);
		}
		foreach(QueryAttributeBase c in columnsToAdd) _qq.Columns.Add(new QueryColumn(c));
		foreach (QueryRowRecord qrr in _qr.UnorderedResultList)
		{
			if (qrr.xo != null)
			{
				PivotE pe = data.FirstOrDefault(q => q.EObj_id == qrr.xo.id);
				if (pe != null)
				{
					qrr.AppendExternalData(pe);
				}
			}
		}
	}

	/// <summary>
	/// External columns in their current order.
	/// </summary>
	private List<QueryAttributeBase> CurrentExternalColumns()
		=> _qq.Columns.Where(c => c.colType == QueryColumn.ColTypes.WorldDataSource).Select(c => c.qab).ToList();

	/// <summary>
	/// Replace the whole external block with the new selection, in order: remove the old
	/// external columns, carry their layout over, add the new set, then reload the values.
	/// </summary>
	private async Task ReloadKedgeAttributes(List<QueryAttributeBase> columnsSelected)
	{
		// Layout is carried from the old columns to the new ones by key before the old ones are
		// gone from the query.
		List<QueryColumn> old = _qq.Columns.Where(c => c.colType == QueryColumn.ColTypes.WorldDataSource).ToList();
		foreach (QueryColumn q in old) _qq.Columns.Remove(q);
		SpreadsheetColumnWidthRules.CarryLayoutByKey(old.Select(c => c.qab), columnsSelected);
		foreach (QueryAttributeBase q in columnsSelected) _qq.Columns.Add(new QueryColumn(q));
		await LoadKedgeValuesAsync(columnsSelected);
	}

	/// <summary>
	/// Load kedge values for the external columns and append them to the result rows.
	/// </summary>
	private async Task LoadKedgeValuesAsync(List<QueryAttributeBase> orderedExternalColumns)
	{
		(List<WorldAttributeRow> atts, PivotEs data) = await _eae.LoadAsync(_qr.xo_ids, orderedExternalColumns);
		_eqj_AttributeRows = atts;
		_eqj_data = data;
		AppendExternalDataToRows(data);
	}

	private void AppendExternalDataToRows(PivotEs data)
	{
		if (data == null || _qr?.UnorderedResultList == null) return;
		// A dictionary keyed by object id makes each row a single lookup; if two entries share an
		// id, the later one wins.
		Dictionary<int, PivotE> byObj = new(data.Count);
		foreach (PivotE pe in data) byObj[pe.EObj_id] = pe;
		foreach (QueryRowRecord qrr in _qr.UnorderedResultList)
		{
			if (qrr.xo != null && byObj.TryGetValue(qrr.xo.id, out PivotE? pe))
				qrr.AppendExternalData(pe);
		}
	}

	//#########################################################################
	//#########################################################################
	//#########################################################################

	private async Task PrepAndOpenMenu()
	{
		// Activities come first, then external objects; the menu opens only when PrepForPopupAsync
		// returns true.
		List<Obj> selected = new List<Obj>();
		selected.AddRange(GetSelectedActivities());
		selected.AddRange(GetSelectedXObjs());
		if (await _menu.PrepForPopupAsync(selected))
		{
			// Applied after preparation so the items it disables already exist.
			ApplyJobLockToMenu();
			_menu.IsOpen = true;
		}
	}

	private async void OnBtnMenu_Click(object sender, RoutedEventArgs e)
	{
		// Marks the menu as opened from the button rather than from a right-click on the grid.
		_buttonMenuClicked = true;
		await PrepAndOpenMenu();
	}
	private async void OnGrid_MouseRightButtonDown(Object sender, System.Windows.Input.MouseButtonEventArgs e)
	{
		_buttonMenuClicked = false;
		await PrepAndOpenMenu();
	}
	const double PickerFirstOpenWidth = 330.0;   // first open width of the attribute picker

	private void OnSpreadsheetControl_Loaded(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Reset the attribute picker to collapsed for a freshly opened sheet — synchronous so
	/// it lands on the sheet's first frame.  A saved width is kept: only MinWidth zeroes
	/// and the column parks at its collapsed width, leaving the toggle button armed for a
	/// return to the remembered width.
	/// </summary>
	public void CollapsePickerAtOpen()
	{
		colLeft.MinWidth = 0;	// so MinWidth doesn't block animating the width to nothing
		colLeft.BeginAnimation(ColumnDefinition.WidthProperty, new GridLengthAnimation { From = new GridLength(5, GridUnitType.Pixel), To = new GridLength(5, GridUnitType.Pixel), Duration = TimeSpan.Zero });
		imgExpand.Visibility = Visibility.Visible;
		imgCollapse.Visibility = Visibility.Collapsed;
	}

	/// <summary>
	/// MinWidth 0 marks the picker as collapsed, so this toggles between the two states; the button
	/// stays disabled until each 250 ms animation completes.
	/// </summary>
	private void BtnSplit_Click(object sender, RoutedEventArgs e)
	{
		btnSplit.IsEnabled = false;
		if (colLeft.MinWidth == 0)
		{
			GridLengthAnimation a = new GridLengthAnimation();
			// Stop removes the animated value when it ends, so the column falls back to its own
			// Width once the expansion has played.
			a.FillBehavior = FillBehavior.Stop;
			a.Completed += (s, _) =>
			{
				btnSplit.IsEnabled = true;
				// Setting MinWidth to 200 marks the picker as expanded for the next click.
				colLeft.MinWidth = 200;
				imgExpand.Visibility = Visibility.Collapsed;
				imgCollapse.Visibility = Visibility.Visible;
			};
			a.From = new GridLength(5, GridUnitType.Pixel);
			// Expands to the remembered width, for example 410 after the picker was collapsed at
			// 410, or to 330 if it was never collapsed by this button.
			a.To = new GridLength(colLeftWidth > 0 ? colLeftWidth : PickerFirstOpenWidth, GridUnitType.Pixel);
			a.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 250));
			colLeft.BeginAnimation(ColumnDefinition.WidthProperty, a);
		}
		else
		{
			// Records the current width before MinWidth is zeroed, so the next expansion returns
			// to it.
			colLeftWidth = colLeft.ActualWidth;
			colLeft.MinWidth = 0;
			GridLengthAnimation a = new GridLengthAnimation();
			a.Completed += (s, _) =>
			{
				btnSplit.IsEnabled = true;
				imgExpand.Visibility = Visibility.Visible;
				imgCollapse.Visibility = Visibility.Collapsed;
			};
			a.From = new GridLength(colLeftWidth, GridUnitType.Pixel);
			a.To = new GridLength(5, GridUnitType.Pixel);
			a.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 250));
			colLeft.BeginAnimation(ColumnDefinition.WidthProperty, a);
		}
	}
}
