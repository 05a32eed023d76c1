/*
 * Drives one activity row of the spreadsheet editor. ColumnarRow is the Grid view, and
 * ColumnarRow_VM is its view model. The view turns clicks, arrow keys, context-menu requests and
 * file drops into calls on the view model or on the grid view model it holds in ss_vm. The view
 * model publishes selection and key events through the Prism event aggregator, keeps files waiting
 * to be uploaded on the next save, and builds a ChangeSet from its dirty data cells.
 * PrepareForPublish switches the row in and out of print mode, hides the selection while printing
 * and restores it afterwards.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Desktop.BindableMVVMGrid;
using Telbevex.Desktop.GeneralControls.Attachments;
using Telbevex.UI.Core.Cells;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Icons;
using Telbevex.WpfInterop.PrismEventAggregator;
using Material.Icons;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Telbevex.Desktop.Spreadsheet.Editors
{
    public partial class ColumnarRow : Grid, IDisposable
    {
        /// <summary>
        /// Counts every row constructed across the process. It is incremented in the constructor
        /// and never decremented, including in Dispose.
        /// </summary>
        public static int rowInitCount;

        private bool disposedValue;

        public ColumnarRow()
        {
            InitializeComponent();

            // These three handlers are detached again in Dispose(true), so a disposed row no
            // longer reacts to data context changes or clicks.
            DataContextChanged += Row_DataContextChanged;
            spActivity.MouseLeftButtonDown += SpActivity_MouseLeftButtonDown;
            spActivity.MouseRightButtonDown += SpActivity_MouseRightButtonDown;

            rowInitCount++;
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes a second Dispose call a no-op, so handlers are never removed
            // twice.
            if (!disposedValue)
            {
                if (disposing)
                {
                    DataContextChanged -= Row_DataContextChanged;
                    spActivity.MouseLeftButtonDown -= SpActivity_MouseLeftButtonDown;
                    spActivity.MouseRightButtonDown -= SpActivity_MouseRightButtonDown;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Grid _myGrid
        {
            get;
            private set;
        }

        private void Grid_Initialized(object sender, EventArgs e)
        {
            // Runs its body at most once per row: the first Initialized event with a sender stores
            // the grid and lays out its columns with the flag false. Any later event is ignored
            // because _myGrid is already set.
            if (_myGrid == null && sender != null)
            {
                _myGrid = (Grid)sender;
                ((BaseRow_VM)DataContext).AddColumnsToGrid(_myGrid, false);
            }
        }

        /// <summary>
        /// Every data context change lays the columns out again on this row with the flag true. The
        /// cast expects the new context to be a BaseRow_VM.
        /// </summary>
        private void Row_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BaseRow_VM)DataContext).AddColumnsToGrid(this, true);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);

            // Only the four arrow keys are forwarded. The view model publishes them as a
            // GridRowKeyPressedEvent for this row.
            if (e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Down)
            {
                ColumnarRow_VM vm = (ColumnarRow_VM)DataContext;
                if (vm != null)
                    vm.ArrowKeyPressed(e.Key);
            }
        }

        private void SpActivity_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ColumnarRow_VM vm = (ColumnarRow_VM)DataContext;
            // Each click flips the selection. The setter then refreshes the grid's selected count
            // and publishes GridRowSelectedEvent.
            vm.IsSelected = !vm.IsSelected;
        }

        private async void SpActivity_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ColumnarRow_VM vm = (ColumnarRow_VM)DataContext;
            RowContextFunctions.Menu mnu = new RowContextFunctions.Menu(vm);
            // Handled is set before the await because everything after the await runs once the
            // routed event has already finished. The menu opens only after PrepForPopupAsync has
            // processed the grid's current selected activities.
            e.Handled = true;
            await mnu.PrepForPopupAsync(vm.ss_vm.GetSelectedActivities());
            mnu.IsOpen = true;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Only file drops show a copy cursor. Any other data shows no-drop.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            ColumnarRow_VM vm = DataContext as ColumnarRow_VM;
            if (vm == null)
                return;

            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Display.Notify("Invalid dropped object", "Only files can be dropped onto activities.", Display2.Category.Error);
                return;
            }

            string[] dropped = (string[])e.Data.GetData(DataFormats.FileDrop);
            // Paths that are not existing files, such as folders, are filtered out, and a null
            // array becomes empty. For example, dropping one folder and two files passes two paths
            // on.
            string[] files = dropped?.Where(p => System.IO.File.Exists(p)).ToArray() ?? Array.Empty<string>();

            if (files.Length == 0)
            {
                Display.Notify("No files added", "Folders cannot be dropped — drop individual files.", Display2.Category.Info);
                return;
            }

            // The surviving paths go to the grid view model together with this row. The event is
            // marked handled only on this path.
            vm.ss_vm.ApplyDroppedFiles(vm, files);
            e.Handled = true;
        }

        private void AttachmentBadge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press is swallowed so it does not bubble further. The flyout toggle happens on
            // button up.
            e.Handled = true;
        }

        private void AttachmentBadge_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is ColumnarRow_VM vm)
                vm.IsFlyoutOpen = !vm.IsFlyoutOpen;

            e.Handled = true;
        }

        private void RemovePendingFile_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the attachment object. Otherwise nothing is removed, but
            // the click is still marked handled.
            if (DataContext is ColumnarRow_VM vm
                && sender is FrameworkElement element
                && element.Tag is AttachmentFileObject_FromFileSystem file)
            {
                vm.RemovePendingFile(file);
            }

            e.Handled = true;
        }

        // A right-click on a data cell runs its RightClickCommand, which opens the cell menu. It is
        // taken on the preview, as the cell's TextBox marks the right button down handled.
        private void Cell_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Content that is not a DataRec_VM, or a cell missing da or dr, leaves the event
            // unhandled so it continues as usual.
            if (((ContentPresenter)sender).Content is DataRec_VM cell && cell.da != null && cell.dr != null)
            {
                cell.RightClickCommand.Execute(null);
                e.Handled = true;
            }
        }

        private void ClearPendingFiles_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ColumnarRow_VM vm)
                vm.ClearPendingFiles();

            e.Handled = true;
        }
    }

    /// <summary>
    /// View model for one activity's row. It holds the activity instance, its state and alert
    /// icons, files awaiting upload, the selection state, and the data cells inherited from
    /// BaseRow_VM.
    /// </summary>
    public class ColumnarRow_VM : BaseRow_VM, IDisposable
    {

        public string Activity_Tooltip { get; set; }

        /// <summary>
        /// Visible by default. It is hidden only while PrepareForPublish is in PDF mode.
        /// </summary>
        private bool _IsActivityCheckboxVisible = false;
        public bool IsActivityCheckboxVisible
        {
            get
            {
                return _IsActivityCheckboxVisible;
            }
            set
            {
                _IsActivityCheckboxVisible = value;
                RaisePropertyChanged("IsActivityCheckboxVisible");
            }
        }

        /// <summary>
        /// Filled once from ai.D in the constructor. Like the icon properties, it raises no change
        /// notification.
        /// </summary>
        public string ActivityName { get; set; }

        /// <summary>
        /// Bound to the activity state icon's <see cref="MaterialIcon.Kind"/> in
        /// ColumnarRow.xaml.
        /// </summary>
        public MaterialIconKind IconKind { get; set; } = MaterialIconKind.Bug;

        /// <summary>
        /// Bound to the activity state icon's <see cref="MaterialIcon.Foreground"/> in
        /// ColumnarRow.xaml.
        /// </summary>
        public Brush IconBrush { get; set; } = ActivityStateIconExtensions.GreyFallbackBrush();

        /// <summary>
        /// Set only when ai.E is greater than zero. Otherwise the alert icon stays hidden because
        /// _hasAlert is false.
        /// </summary>
        public MaterialIconKind AlertIconKind { get; set; }
        public Brush AlertIconBrush { get; set; }

        private bool _hasAlert = false;

        public bool AlertIconVisible
        {
            get
            {
                // hide the alert icon when there are pending files to avoid overlap,
                // the attachment badge is the more actionable indicator
                return _hasAlert && !HasPendingFiles;
            }
        }

        private bool _IsFlyoutOpen = false;

        /// <summary>
        /// Controls visibility of the pending-files flyout above this row.
        /// Toggled by clicking the attachment badge icon.
        /// </summary>
        public bool IsFlyoutOpen
        {
            get
            {
                return _IsFlyoutOpen;
            }
            set
            {
                _IsFlyoutOpen = value;
                RaisePropertyChanged("IsFlyoutOpen");
            }
        }

        /// <summary>
        /// User-picked files pending upload on the next Save.
        /// </summary>
        public ObservableCollection<AttachmentFileObject_FromFileSystem> PendingFiles { get; } = new ObservableCollection<AttachmentFileObject_FromFileSystem>();

        /// <summary>
        /// PendingFileCount, HasPendingFiles and AttachmentBadgeVisible are computed from
        /// PendingFiles, so any change to the collection must be followed by
        /// RaisePendingFilesChanged for bindings to refresh.
        /// </summary>
        public int PendingFileCount
        {
            get => PendingFiles.Count;
        }

        public bool HasPendingFiles
        {
            get => PendingFiles.Count > 0;
        }

        public bool AttachmentBadgeVisible
        {
            get => HasPendingFiles;
        }

        /// <summary>
        /// Returns null when empty. With files a.pdf and b.png, it returns the header line followed
        /// by a.pdf and b.png, each on its own line.
        /// </summary>
        public string PendingFilesTooltip
        {
            get
            {
                if (!HasPendingFiles) return null;
                return $"Files to upload on save:{Environment.NewLine}" +
                       string.Join(Environment.NewLine, PendingFiles.Select(f => f.DisplayName));
            }
        }

        /// <summary>
        /// Full paths of the pending files, in the order they were added.
        /// </summary>
        public IEnumerable<string> PendingFilePaths
        {
            get => PendingFiles.Select(f => f.filenameLong);
        }

        /// <summary>
        /// Add files to this row's pending list, skipping duplicates (by full path).
        /// </summary>
        public void AddPendingFiles(IEnumerable<string> fullPaths)
        {
            // A null sequence returns without raising any notification.
            if (fullPaths == null) return;

            foreach (var path in fullPaths)
            {
                if (string.IsNullOrWhiteSpace(path)) continue;
                if (!System.IO.File.Exists(path)) continue;
                // The path comparison ignores case, so the same path typed with different
                // capitalisation is added only once.
                if (PendingFiles.Any(f => string.Equals(f.filenameLong, path, StringComparison.OrdinalIgnoreCase)))
                    continue;

                // The display name is the file-name part of the path.
                PendingFiles.Add(new AttachmentFileObject_FromFileSystem(path, System.IO.Path.GetFileName(path)));
            }

            // Notifications are raised once after the loop, even when every path was skipped.
            RaisePendingFilesChanged();
        }

        public void RemovePendingFile(AttachmentFileObject_FromFileSystem file)
        {
            // A null or unknown file changes nothing, but the flyout is still closed if the list
            // is empty and notifications still fire.
            if (file != null && PendingFiles.Contains(file))
                PendingFiles.Remove(file);

            // close flyout once empty
            if (PendingFiles.Count == 0)
                IsFlyoutOpen = false;

            RaisePendingFilesChanged();
        }

        public void ClearPendingFiles()
        {
            PendingFiles.Clear();
            IsFlyoutOpen = false;
            RaisePendingFilesChanged();
        }

        /// <summary>
        /// Refreshes every property derived from PendingFiles. AlertIconVisible is included because
        /// it hides while files are pending.
        /// </summary>
        private void RaisePendingFilesChanged()
        {
            RaisePropertyChanged(nameof(PendingFileCount));
            RaisePropertyChanged(nameof(HasPendingFiles));
            RaisePropertyChanged(nameof(AttachmentBadgeVisible));
            RaisePropertyChanged(nameof(AlertIconVisible));
            RaisePropertyChanged(nameof(PendingFilesTooltip));
        }

        /// <summary>
        /// Upper bound applied in CalcMyCellWidths. A computed width of 310 is stored as 250.
        /// </summary>
        private const int MaxCellWidth = 250;

        public EditorGrid_VM ss_vm
        {
            get;
            private set;
        }


        private bool? _IsSelected = false;

        public bool? IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                RaisePropertyChanged("IsSelected");
                // The setter needs ss_vm and _ea, so it must not run after Dispose has cleared
                // them.
                ss_vm.UpdateSelectedCount();
                // Publishes the selection, the row index and the activity id. Reading .Value means
                // only true or false may be assigned here.
                _ea.GetEvent<GridRowSelectedEvent>().Publish(new Tuple<bool, int, int>(_IsSelected.Value, this.row, _ai.id));
            }
        }

        public int rs_id
        {
            get;
            private set;
        }

        public XObj xo
        {
            get;
            private set;
        }

        private bool disposedValue;

        /// <summary>
        /// _inPublish and _selectedBeforePublish let PrepareForPublish restore the user's selection
        /// after PDF mode.
        /// </summary>
        private bool _inPublish;

        private bool? _selectedBeforePublish;

        private ActivityInstance _ai;
        public ActivityInstance ai
        {
            get
            {
                return _ai;
            }
        }

        private IEventAggregator _ea;

        /// <summary>
        /// Stores the grid view model, ruleset id, xo, aggregator and activity. It then picks the
        /// state icon and the optional alert icon. The row starts unselected, with its checkbox
        /// visible.
        /// </summary>
        public ColumnarRow_VM(IEventAggregator ea, EditorGrid_VM ss_vm, CachedImages ci, int row, ActivityInstance ai, int colCount, int rs_id, XObj xo)
            : base(row, colCount)
        {
            this.ss_vm = ss_vm;
            this.rs_id = rs_id;
            this.xo = xo;

            _ea = ea;
            _ai = ai;
            _IsSelected = false;

            ActivityName = ai.D;

            IsActivityCheckboxVisible = true;

            // If no state is found for ai.C, the Bug icon and grey brush defaults remain.
            var appState = App.CurrentScopeContainer.GetActivityStateForAppScope(ai.C);

            if (appState != null)
            {
                IconKind = ActivityStateIconExtensions.IconStyle(appState).Kind;
                IconBrush = ActivityStateIconExtensions.StateBrush(appState);
            }

            if (ai.E > 0)
            {
                ActivityAlert aa = new ActivityAlert((ActivityAlert.InfoFlag)ai.E);

                AlertIconKind = Telbevex.WpfInterop.Icons.IconCatalog.KindFor(Telbevex.Base.Objects.AppIcon.Flag);
                var frozen = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(aa.colorR, aa.colorG, aa.colorB));
                // Freezing makes the brush immutable, so WPF can share it without change tracking.
                frozen.Freeze();
                AlertIconBrush = frozen;
                _hasAlert = true;
            }
        }

        #region IDisposable Support

        /// <summary>
        /// The base class is disposed first on every call. This class's own references are cleared
        /// only on the first call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (this.ss_vm != null)
                        this.ss_vm = null;

                    // release frozen brushes and shared icon references so GC can clean them up
                    AlertIconBrush = null;
                    IconBrush = null;

                    _ai = null;
                    _ea = null;
                }

                disposedValue = true;
            }
        }

        #endregion IDisposable Support

        public void ArrowKeyPressed(Key k)
        {
            // The column is always 0, since the key comes from the row itself rather than from a
            // cell.
            _ea.GetEvent<GridRowKeyPressedEvent>().Publish(new Tuple<int, int, Key>(row, 0, k));
        }

        public void CalcMyCellWidths()
        {
            foreach (BaseCell_VM bc in Cells)
            {
                // Each cell measures itself first, and any width over MaxCellWidth is then
                // clamped.
                bc.CalcMyWidthUsingVM();

                if (bc.CellWidth > MaxCellWidth)
                    bc.CellWidth = MaxCellWidth;
            }
        }

        public List<double> GetMyCellWidths()
        {
            List<double> outL = new List<double>();
            // width of the activity name plus the checkbox and icon columns in front of it
            outL.Add((int)Telbevex.WpfInterop.Helpers.MeasureString(ai.D, new Typeface("Arial"), 12f).Width + 85);
            // that's my width of the first grid cell


            if (Cells != null && Cells.Count>0)
            {
                foreach(BaseCell_VM bc in Cells)
                {
                    outL.Add(bc.CellWidth);
                }
            }

            return outL;
        }

        public ChangeSet GetChangeSet()
        {
            ChangeSet cs = new ChangeSet()
            {
                DataChanges = new List<Tuple2_IntString>()
            };
            cs.Activity_id = ai.id;
            cs.temp_ai_loaded = ai;
            // The raising ruleset id is chosen by ChangeSetRaiseRules from the activity id and
            // this row's rs_id.
            cs.Raising_Ruleset_id = ChangeSetRaiseRules.RaisingRulesetIdFor(ai.id, this.rs_id);

            foreach (BaseCell_VM bc in Cells)
            {
                if (bc is DataRec_VM)
                {
                    DataRec_VM dr = (DataRec_VM)bc;
                    // Only cells that report unsaved changes contribute. A row with none still
                    // returns a ChangeSet, with an empty DataChanges list.
                    if (dr.IsUnsavedChange())
                        cs.DataChanges.Add(dr.GetDataChange());
                }
            }

            return cs;
        }

        /// <summary>
        /// Called after a successful save. Every data cell is marked clean, the pending files are
        /// dropped, and a selected row is deselected through the setter, so the count and event
        /// still update.
        /// </summary>
        public void MarkSaved()
        {
            foreach (BaseCell_VM bc in Cells)
            {
                if (bc is DataRec_VM)
                {
                    DataRec_VM dr = (DataRec_VM)bc;
                    dr.MarkClean();
                }
            }

            // pending files were just uploaded with the save, clear the list
            if (HasPendingFiles)
                ClearPendingFiles();

            if (IsSelected == true)
            {
                IsSelected = false;
            }
        }

        public async Task PrepareForPublish(bool GetReadyForPdf)
        {
            foreach (var cell in Cells)
            {
                if (cell is DataRec_VM drCell)
                {
                    // Every data cell is switched into or out of presentation mode before the
                    // selection and width steps below.
                    drCell.SetIsPresentation(GetReadyForPdf);
                }
            }
            if (GetReadyForPdf)
            {
                // Capture user's selection before the page-break columns hide this row's
                // checkbox, so they aren't surprised by a checked-but-invisible row in the grid.
                if (!_inPublish)
                {
                    _selectedBeforePublish = IsSelected;
                    _inPublish = true;
                }

                IsSelected = false;
                IsActivityCheckboxVisible = false;
            }
            foreach (var cell in Cells)
            {
                // The width limit is read from the column definition one past the cell's own Col.
                // If that index is out of range, or the size is not absolute, there is no limit.
                int writeToColIndex = cell.Col + 1;
                double maxWidth = (writeToColIndex < ColDefs.Count && ColDefs[writeToColIndex].Size.IsAbsolute)
                    ? ColDefs[writeToColIndex].Size.Value
                    : double.PositiveInfinity;
                // A cell is blanked only in PDF mode when PrintsContents rejects its width.
                // Leaving PDF mode resets every cell to not blank.
                cell.IsBlankForPrint = GetReadyForPdf && !SpreadsheetPdfRules.PrintsContents(maxWidth);
            }

            if (!GetReadyForPdf)
            {
                IsActivityCheckboxVisible = true;

                if (_inPublish)
                {
                    _inPublish = false;
                    // Only a row that was selected before publishing is reselected. Otherwise it
                    // stays in the false state forced during publishing.
                    if (_selectedBeforePublish == true)
                    {
                        IsSelected = true;
                    }
                }
            }
        }

    }
}
