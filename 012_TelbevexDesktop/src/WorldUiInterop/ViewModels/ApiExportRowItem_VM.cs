/*
 * View model for one row of an API export list. The constructor fills a dad_api_export_row_item
 * from the activity and from GeneralContext, and chooses between matching an existing object by id
 * and always creating a new one. It also sets the row icon from the activity's state for the
 * current scope. IsValidImportRow gates DoApiExportAsync, which inserts the row into the API
 * table, then optionally adds attachments and a work history entry with a PDF. It finally copies
 * the data lake row's Errors and Results into the bound properties and settles the status items.
 * The Errors and Results setters drive their visibility flags, and IsIgnored drives RowOpacity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.DataLakeInterfaces;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Writes;
using Telbevex.UI.Core;
using Telbevex.WpfInterop;
using static Telbevex.WpfInterop.Globals;
using Telbevex.WpfInterop.Icons;
using Material.Icons;
using MaterialIconKind = Material.Icons.MaterialIconKind;
using System.Windows;
using System.Windows.Media;
using Telbevex.Desktop.Exporting;
using Telbevex.Desktop.Exporting.Exporters;

namespace Telbevex.Desktop.WorldUiInterop.ViewModels
{
    /// <summary>
    /// No data. Just UI interop.
    /// </summary>
    public class ApiExportRowItem_VM : Base_VM
    {
        /// <summary>
        /// Stays Collapsed until Errors is given a non-empty string.
        /// </summary>
        private Visibility _ErrorsVis = Visibility.Collapsed;
        public Visibility ErrorsVis 
        {
            get => _ErrorsVis;
            set
            {
                _ErrorsVis = value;
                RaisePropertyChanged(nameof(ErrorsVis));
            }
        }

        /// <summary>
        /// Stays Collapsed until Results is given a non-empty string.
        /// </summary>
        private Visibility _ResultsVis = Visibility.Collapsed;
        public Visibility ResultsVis
        {
            get => _ResultsVis;
            set
            {
                _ResultsVis = value;
                RaisePropertyChanged(nameof(ResultsVis));
            }
        }
        /// <summary>
        /// Icon shown in the row number slot — identifies the activity's ASI-derived state.
        /// Not part of <c>dad_api_export_row_item</c>; resolved once at construction from
        /// the activity's <c>.C</c> via <c>App.CurrentScopeContainer.GetActivityStateForAppScope(...)</c>.
        /// Initialised to <see cref="MaterialIconKind.Asterisk"/>; left at its initial value when
        /// the activity has no ASI for the current scope (see
        /// <see cref="ActivityStateIconExtensions.IconStyle"/>).
        /// </summary>
        public MaterialIconKind IconKind { get; set; } = MaterialIconKind.Asterisk;

        /// <summary>
        /// Foreground brush for <see cref="IconKind"/>. Resolved from the ASI via <c>StateBrush</c>
        /// when present; otherwise grey.
        /// </summary>
        public Brush IconBrush { get; set; } = ActivityStateIconExtensions.GreyFallbackBrush();

        /// <summary>
        /// Per-step indicators for attachments, attributes, object creation and the PDF. All four
        /// are created in the constructor, and the export methods move them to InProgress and then
        /// Success or Fail.
        /// </summary>
        public StatusItem_VM Attach { get; set; }
        public StatusItem_VM Attrib { get; set; }
        public StatusItem_VM Create { get; set; }
        public StatusItem_VM Pdf { get; set; }

        private string _Errors;
        public string Errors
        {
            get => _Errors;
            set
            {
                _Errors = value;
                // Both null and empty hide the panel, because value?.Length > 0 is false for null.
                if (value?.Length > 0)
                {
                    ErrorsVis = Visibility.Visible;
                }
                else
                {
                    ErrorsVis = Visibility.Collapsed;
                }
                RaisePropertyChanged(nameof(Errors));
            }
        }

        private string _Results;
        public string Results
        {
            get => _Results;
            set
            {
                _Results = value;
                // Same rule as Errors: a null or empty string collapses the results panel.
                if (value?.Length > 0)
                {
                    ResultsVis = Visibility.Visible;
                }
                else
                {
                    ResultsVis = Visibility.Collapsed;
                }
                RaisePropertyChanged(nameof(Results));
            }
        }

        /// <summary>
        /// Starts fully opaque; IsIgnored switches it between 1 and 0.3.
        /// </summary>
        private double _rowOpacity = 1;
        public double RowOpacity
        {
            get => _rowOpacity;
            set
            {
                _rowOpacity = value;
                RaisePropertyChanged(nameof(RowOpacity));
            }
        }

        public string RowNumCaption { get; set; }
        public string ActivityDescription { get; set; }

        private string _NewObjectName;
        public string NewObjectName
        {
            get => _NewObjectName;
            set
            {
                _NewObjectName = value;
                RaisePropertyChanged(nameof(NewObjectName));
            }
        }

        /// <summary>
        /// Request data sent by DoApiExportAsync. After the export it holds the Errors and Results
        /// text that the export calls wrote to it. It is set only in the constructor.
        /// </summary>
        public dad_api_export_row_item dataLakeRow { get; private set; }
        private bool _IsIgnored = false;
        public bool IsIgnored
        {
            get => _IsIgnored;
            set
            {
                _IsIgnored = value;
                // Ignored rows are dimmed to 0.3 opacity, and IsValidImportRow rejects them.
                if (value == true)
                {
                    RowOpacity = 0.3;
                }
                else
                {
                    RowOpacity = 1;
                }
            }
        }

        /// <summary>
        /// The row number becomes the caption, for example row 3 gives "3. ". The activity may be
        /// null; then ActivityDescription stays null and the icon keeps its defaults.
        /// GeneralContext.proj and userTelbevex are read here, so they must be set before a row is
        /// built.
        /// </summary>
        public ApiExportRowItem_VM(CachedImages ci, int row, ActivityInstance activity, int xo_id, string xo_tag, int rs_id)
        {
            dataLakeRow = new()
            {
                activity = activity,
                proj_id = GeneralContext.proj.id,
                teamAE_id = GeneralContext.teamAE_id,
                user_id = GeneralContext.userTelbevex.id,
                xo_id = xo_id,
                xo_tag = xo_tag,
                rs_id = rs_id,
                rootDir = App.MyDocumentsTemp()
            };
            ActivityDescription = activity?.D;
            RowNumCaption = $"{row}. ";
            Attach = new StatusItem_VM();
            Attrib = new StatusItem_VM();
            Create = new StatusItem_VM();
            Pdf = new StatusItem_VM();
            // A positive xo_id targets an existing object: it is matched by id, so xo_id 42 gives
            // match_value "42", and Create is Invalid because nothing new is made. For 0 or a
            // negative id, the row always creates a new object tagged xo_tag, and Create is
            // Planned.
            if (xo_id > 0)
            {
                Create.UpdateStatus(StatusItem_VM.OptionStatus.Invalid);
                NewObjectName = "";
                dataLakeRow.match_type = "DAD:id";
                dataLakeRow.match_value = xo_id.ToString();
                dataLakeRow.match_new_tag_value = "";
            }
            else
            {
                Create.UpdateStatus(StatusItem_VM.OptionStatus.Planned);
                NewObjectName = "create '" + xo_tag + "'";
                dataLakeRow.match_type = "DAD:Always Create";
                dataLakeRow.match_value = "";
                dataLakeRow.match_new_tag_value = xo_tag;
            }

            // Resolve the row number slot icon from the activity's own ASI. .C identifies the
            // activity's ASI, which GetActivityStateForAppScope resolves for the current scope;
            // that state then drives the icon style and fill.
            if (activity != null)
            {
                // When no state is found for activity.C, the Asterisk icon and the grey brush
                // remain.
                ActivityStateForAppScope asi = App.CurrentScopeContainer.GetActivityStateForAppScope(activity.C);
                if (asi != null)
                {
                    IconKind = asi.IconStyle().Kind;
                    IconBrush = asi.StateBrush();
                }
            }
        }

        /// <summary>
        /// Returns true when the row is not ignored and at least one visible step has work. That
        /// means Attrib with at least one attribs_id_value entry, Create with xo_id exactly 0, or
        /// Attach. A null attribs_id_value makes the attribute test false.
        /// </summary>
        public bool IsValidImportRow()
        {
            if (IsIgnored) return false;
            if (Attrib.IsVisible == true && this.dataLakeRow.attribs_id_value?.Count > 0)
            {
                return true;
            }
            if (Create.IsVisible == true && this.dataLakeRow.xo_id == 0)
            {
                return true;
            }
            if (Attach.IsVisible == true)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Runs the export steps in order: the API table insert, then attachments, then the work
        /// history and PDF. Any exception ends the sequence early. The finally block merges error
        /// and result text and marks Create, Attrib and, when requested, Attach as Success or Fail.
        /// </summary>
        public async Task DoApiExportAsync(bool processAndReturnImportResults, XObj layer, ActivityDetailsExportOptions_VM pdfExportOptions, bool appendPDF, bool importAttachments, string ComponentLocationFolderHierarchy, string ComponentTypeFolderHierarchy)
        {
            // First, do no harm
            if (IsValidImportRow() == false)
            {
                return;
            }
            // Becomes true only after the table insert returns. An exception thrown by the
            // attachment step resets it to false in the catch block.
            bool exportedCleanly = false;
            // Create and Attrib are marked in progress before the insert. Attach and Pdf are
            // marked only when their own steps start.
            Create.UpdateStatus(StatusItem_VM.OptionStatus.InProgress);
            Attrib.UpdateStatus(StatusItem_VM.OptionStatus.InProgress);
            try
            {
                await dataLakeRow.DoApiExport_InsertIntoApiTableAsync(GeneralContext.Tools, processAndReturnImportResults, layer, ComponentLocationFolderHierarchy, ComponentTypeFolderHierarchy);
                exportedCleanly = true;

                // Attachments need both the caller's request and a visible Attach item.
                if (importAttachments && Attach.IsVisible == true)
                {
                    Attach.UpdateStatus(StatusItem_VM.OptionStatus.InProgress);
                    await dataLakeRow.DoApiExport_AddAttachmentsAsync(GeneralContext.Tools);
                }
                if (appendPDF && Pdf.IsVisible == true)
                {
                    // The PDF helper catches its own exceptions and writes them into
                    // dataLakeRow.Errors. So a PDF failure reaches Errors through the finally
                    // block, not through the catch.
                    await DoApiExport_AddWorkHistory_andPDFAsync(pdfExportOptions);
                }
            }
            catch (Exception ex)
            {
                exportedCleanly = false;
                // This replaces any earlier text. The finally block then appends
                // dataLakeRow.Errors after a newline.
                Errors = "ERROR: " + ex.Message;
            }
            finally
            {
                if (string.IsNullOrEmpty(dataLakeRow.Errors) == false)
                {
                    // Appends rather than overwrites, so an exception message and data lake errors
                    // both remain visible.
                    Errors = string.IsNullOrEmpty(Errors) ? dataLakeRow.Errors : Errors + Environment.NewLine + dataLakeRow.Errors;
                }

                if (string.IsNullOrEmpty(dataLakeRow.Results) == false)
                {
                    Results = dataLakeRow.Results;
                }

                // ok needs a clean run and no error text. A PDF error recorded in
                // dataLakeRow.Errors therefore also marks Create, Attrib and Attach as Fail.
                bool ok = exportedCleanly && string.IsNullOrEmpty(Errors);

                Settle(Create, ok);
                Settle(Attrib, ok);
                // Pdf is not settled here; its helper sets its final status itself.
                if (importAttachments) Settle(Attach, ok);
            }
        }

        /// <summary>
        /// Moves the item through InProgress and then to Success when ok is true, otherwise to
        /// Fail.
        /// </summary>
        private static void Settle(StatusItem_VM status, bool ok)
        {
            status.UpdateStatus(StatusItem_VM.OptionStatus.InProgress);
            status.UpdateStatus(ok ? StatusItem_VM.OptionStatus.Success : StatusItem_VM.OptionStatus.Fail);
        }

        /// <summary>
        /// Loads the activity's document package and records a work history activity through
        /// AddActivityTool, using the activity's last-modified ticks. When that returns a positive
        /// id, it exports a PDF, stores the file bytes, links the file to that activity and updates
        /// the modified-timestamp row. Errors are logged, not rethrown.
        /// </summary>
        private async Task DoApiExport_AddWorkHistory_andPDFAsync(ActivityDetailsExportOptions_VM eo)
        {
            Pdf.UpdateStatus(StatusItem_VM.OptionStatus.InProgress);

            try
            {
                // create the doc package
                ActivityDocumentForExport_VM docPkg = new(eo);

                // now get the shapes objects from the server
                await docPkg.Init(dataLakeRow.activity.id);

                long modifiedTicks = 0L;

                // begin - one dc_work_history row per row of filtered Work History
                string desc = docPkg.rulesetName;   // 'Translate' work history description
                string username = GeneralContext.userTelbevex.D;
                int ae_activity_id = dataLakeRow.activity.id;
                int ae_master_id = 1;
                int ae_project_id = GeneralContext.proj.id;

                // fall back to the server when the loaded activity carries no last-modified ticks
                if (docPkg.afl.LastModifiedTicks.HasValue == false)
                {
                    docPkg.afl.LastModifiedTicks = await Tools.AE.GetActivityLastModifiedTicksAsync(docPkg.afl.Activity.id);
                }
                modifiedTicks = docPkg.afl.LastModifiedTicks.Value;

                // Captured before the PDF export, so the timestamp written at the end reflects
                // when this step began.
                DateTime dt = DateTime.UtcNow;
                dt = dt.ToUniversalTime();
                long timeStamp = dt.Ticks;

                // The returned id decides whether a PDF is produced; a value of 0 or less skips
                // the export.
                AEToolResult<int> atr = await GeneralContext.Tools.Execute(new AddActivityTool(), new AddActivityInput(dataLakeRow.xo_id, modifiedTicks, desc, username, ae_activity_id, ae_master_id, ae_project_id));
                int dad_activity_id = atr.Value;
                // end - one dc_work_history row per...

                // next - if export to PDF
                if (dad_activity_id > 0)
                {
                    
                    // next - create the export file for attaching to the DAD activity
                    List<ActivityDocumentForExport_VM> docPkgs = new() {docPkg};
                    // The options are initialised with a one-item list holding this row's package
                    // before the exporter is built from them.
                    await eo.Init(docPkgs);
                    ActivityExporter ae = new(eo);

                    await ae.ExportToPDF(docPkg, eo);

                    // Reads the file that ExportToPDF leaves in dbAE_tempDir. For example,
                    // shortFilenameNoExtension "A12" resolves to "A12_final.pdf".
                    string fullFileName = GeneralContext.dbAE_tempDir + "\\" + docPkg.shortFilenameNoExtension + "_final.pdf";
                    byte[] PDfBytes = File.ReadAllBytes(fullFileName);
                    // The bytes are stored first to obtain dad_file_id. AddFileTool then links
                    // that file to the activity with its byte length and name.
                    AEToolResult<int> iftr = await GeneralContext.Tools.Execute(new InsertFileTool(), new InsertFileInput(PDfBytes));
                    int dad_file_id = iftr.Value;
                    int timestamp_datarec_id = docPkg.afl.Activity.SystemAtts[4].DataRec.idD; // the system dc_strings dc_id for the "Date/Time Modified" handler
                    await GeneralContext.Tools.Execute(new AddFileTool(), new AddFileInput(dad_activity_id, dad_file_id, PDfBytes.Length, docPkg.shortFilenameNoExtension));
                    ///
                    ///     IMPORTANT: update the  "Date/Time Modified" handler after the add_file
                    ///
                    await Tools.AE.UpdateDateTicksByRowIdAsync(timestamp_datarec_id, timeStamp);
                }

                // Also reached when no PDF was made because the returned activity id was not
                // positive.
                Pdf.UpdateStatus(StatusItem_VM.OptionStatus.Success);
            }
            catch(Exception e)
            {
                // The message names the activity and is appended to dataLakeRow.Errors on a new
                // line. It is also shown as a notification, and Pdf is marked Fail. The caller's
                // finally block then folds it into Errors.
                string msg = $"Error exporting PDF for activity {dataLakeRow.activity.D} {dataLakeRow.activity.id}. {e.Message}";
                dataLakeRow.Errors = dataLakeRow.Errors == null ? msg : dataLakeRow.Errors + Environment.NewLine + msg;
                Display.Notify("Error", msg, Display2.Category.Error);
                Pdf.UpdateStatus(StatusItem_VM.OptionStatus.Fail);
            }
        }

    }
}
