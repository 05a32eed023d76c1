/*
 * Combines the status panel and the paginated data sections of one activity into a single view
 * model. Init_1_Status must run first: it stores the loaded activity, builds and refreshes
 * StatusControl_VM, and forwards its refresh requests. Init_2_Data then builds the data sections
 * from the same stored activity, and RefreshUIAsync raises change notifications so bindings pick
 * up both.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Desktop.ActivityDetails.ActivityData;
using Telbevex.Desktop.ActivityDetails.ActivityStatus;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Telbevex.Desktop.ActivityDetails
{
    public class DataRowsAndActivityStatus_VM : Base_VM
    {
        public PaginatedDataSections_VM sections_vm { get; set; }
        public StatusControl_VM status_vm { get; set; }
        private ActivityFullyLoaded _afl = null;
        ActivityInstance _ai;
        ActivityRuleset _ar;

        public event EventHandler? RequiresRefresh;


        /// <summary>
        /// Reads through sections_vm, so accessing it before Init_2_Data has run throws.
        /// </summary>
        public ObservableCollection<PaginatedDataSection_VM> SectionsAfterStep1Split
        {
            get
            {
                return sections_vm.SectionsAfterStep1Split;
            }
        }

        #region Setup and refresh
        /// <summary>
        /// Sets the _afl field that Init_2_Data relies on, so it must be awaited first.
        /// </summary>
        public async Task Init_1_Status(ActivityFullyLoaded afl)
        {
            _afl = afl;
            _ai = afl.Activity;
            _ar = afl.ActivityRuleset;

            Stopwatch _sw = new Stopwatch();
            _sw.Start();
            Trace.TraceInformation("Status start");
            try
            {
                status_vm = new StatusControl_VM(afl);
                status_vm.RequiresRefresh += ChildControlHasAskedForFullRefresh;

                await status_vm.Refresh();
            }
            catch (Exception ex)
            {
                // Shows the error to the user and then rethrows, so the caller still sees the
                // failure.
                Display.Notify("Error", ex.Message, WpfInterop.Display2.Category.Failure);
                throw;
            }

            Trace.TraceInformation($"Status finish and took ({_sw.ElapsedMilliseconds}ms)");
            _sw.Restart();
        }

        public async Task Init_2_Data(bool IsEditable, bool breakUpImageSections, bool initCellsInBackground)
        {
            Stopwatch _sw = new Stopwatch();
            _sw.Start();
            Trace.TraceInformation("DataPanel Init - Start ");

            // The same setting is passed for both of the last two constructor arguments.
            bool showLastEditInfo = Properties.Settings.Default.ShowLastEditInfo;

            sections_vm = new PaginatedDataSections_VM(_afl, showLastEditInfo, showLastEditInfo);
            sections_vm.IsEditable = IsEditable;
            await sections_vm.Init_Step1_Set_UnPaginated_Sections(initCellsInBackground);

            Trace.TraceInformation($"DataPanel Init - Finish and took ({_sw.ElapsedMilliseconds}ms)");
            _sw.Restart();
        }

        /// <summary>
        /// Needs status_vm, so it works only after Init_1_Status.
        /// </summary>
        public void PrepareForPublish(bool GetReadyForPdf)
        {
            status_vm.PrepareForPublish(GetReadyForPdf);
        }

        /// <summary>
        /// Contains no await; it only signals bindings to re-read the view models built by the Init
        /// methods.
        /// </summary>
        public async Task RefreshUIAsync()
        {
            RaisePropertyChanged("status_vm");
            RaisePropertyChanged("SectionsAfterStep1Split");
        }
        #endregion


        #region childHandlers

        /// <summary>
        /// Raises this view model's own event, so listeners attach here rather than to the child.
        /// </summary>
        private void ChildControlHasAskedForFullRefresh(object? sender, EventArgs e)
        {
            RequiresRefresh?.Invoke(this, null);
        }

        #endregion childHandlers

    }
}
