using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.ScopesAndReports.ScopesTree;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Icons;
using Material.Icons;
using System;
using System.Windows.Input;

namespace Telbevex.Desktop.ScopesAndReports.SelectReportFormat
{
    /// <summary>
    /// View-model for the modal tree-based picker used to select a report format.
    /// </summary>
    internal class SelectReportFormat_VM : Base_VM
    {
        /// <summary>Set by the host window; invoked when the user applies the selection to close the dialog.</summary>
        public Action CloseRequested { get; set; }

        /// <summary>Material icon displayed with the context label.</summary>
        public MaterialIconKind ContextFontIcon { get; set; }

        /// <summary>Title string for the window context label.</summary>
        public string ContextString { get; set; }

        /// <summary>Embedded report formats tree; defaults to the Reports context.</summary>
        public ScopesTree_VM ReportsTree_VM { get; private set; }

        /// <summary>The report format selected from the tree; null until Apply is clicked.</summary>
        public SavedReport SelectedReportFormat { get; private set; }

        /// <summary>Initializes a new instance and prepares the embedded report formats tree.</summary>
        public SelectReportFormat_VM()
        {
            ContextFontIcon = IconCatalog.KindFor(AppIcon.SavedReport);
            ContextString = "Select Report Format";
            // Counts are switched off because the picker only needs the format names.
            ReportsTree_VM = new ScopesTree_VM(Contexts.Reports) { IncludeCounts = false };
            // Loads the tree at once so the picker is filled when the window opens.
            ReportsTree_VM.Refresh_CAP_Has_Changed();
        }
        private ICommand _ApplyClickedCommand;
        public ICommand ApplyClickedCommand
        { get { return _ApplyClickedCommand ?? (_ApplyClickedCommand = new CommandHandler(() => ApplyClickedCommand_Clicked(), () => ApplyClickedCommand_CanExecute)); } }
        public bool ApplyClickedCommand_CanExecute
        {
            get
            {
                // A missing tree, core or empty selection disables Apply instead of throwing.
                if (ReportsTree_VM == null || ReportsTree_VM.Core == null || ReportsTree_VM._selecteds == null || ReportsTree_VM._selecteds.Count == 0) return false;
                if (!ReportsTree_VM._selecteds.TrueForAll(x => x.A == ObjTypes.PivotTreeSavedReport)) return false;
                // Apply needs every selected item to be a persisted report format (id above zero)
                // whose destination is Scope, so built-in and File formats cannot be picked.
                if (!ReportsTree_VM._selecteds.TrueForAll(x => x is SavedReport && x.id > 0 && ((SavedReport)x).B == SavedReport.OutputDestination.Spreadsheet)) return false;
                return true;
            }
        }
        public async void ApplyClickedCommand_Clicked()
        {
            if (ReportsTree_VM == null)
                return;
            try
            {
                // Only the first SavedReport in the selection is taken, even when several are
                // selected.
                foreach (var item in ReportsTree_VM._selecteds)
                {
                    if (item is SavedReport)
                    {
                        SelectedReportFormat = (SavedReport)item;
                        break;
                    }
                }
                // Runs only after the selection is stored, so the host reads a filled
                // SelectedReportFormat once the dialog returns true.
                CloseRequested?.Invoke();
            }
            catch (Exception e)
            {
                Display.Notify("Error Applying Report Format", e.Message, Display2.Category.Error);
            }
            finally
            {
                // Clears the busy state on every path, including after an error.
                Update_Busy_Status(false, "");
            }
        }
    }
}
