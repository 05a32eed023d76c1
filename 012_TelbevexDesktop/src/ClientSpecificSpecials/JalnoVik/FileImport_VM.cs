/*
 * Drives a three-step spreadsheet import into the dad store. Step1_FindAndLoadFile loads a chosen
 * workbook into the ReoGrid control. Step2_ValidateFormat reads its header and data rows into
 * Rows, and Step3_Go exports those rows. Step2 decides from row 0 whether the sheet is keyed by
 * lot or by document, maps each header name to a dad attribute id by searching the Completions
 * layer built in Init, and splits each data row into batches of attribute id/value pairs. Step3
 * sends the batches in order, collects the returned uids for bulk processing, and polls a cancel
 * flag set through ProgressCancelCommand.
 */
using Telbevex.TrafficRouter.DesktopDAD;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.VisualElements;
using Microsoft.Win32;
using Material.Icons;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using unvell.ReoGrid;
using static Telbevex.WpfInterop.Display2;
using System.Threading.Tasks;
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.CompositeObjects.Tuples;
using System.Drawing.Imaging;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;

namespace Telbevex.Desktop.ClientSpecificSpecials.JalnoVik
{
    public class FileImport_VM : Base_VM
    {
        /// <summary>
        /// Used as the layer id in Init, so both the attribute search and the export target this
        /// layer.
        /// </summary>
        public const int CompletionsLayer_id = 1494624;
        public const string CompletionsLayer_Name = "Completions";
        /// <summary>
        /// Column holding the row key: 1 for lot sheets and 2 for document sheets.
        /// Step2_ValidateFormat sets it and uses it both to name each data row and to find the end
        /// of the data.
        /// </summary>
        private int _key_col_index;

        private string _DocNumAttributeDesc;
        public string DocNumAttributeDesc
        {
            get { return _DocNumAttributeDesc; }
            set
            {
                _DocNumAttributeDesc = value;
                RaisePropertyChanged("DocNumAttributeDesc");
            }
        }

        private string _ImportTypeDesc;
        public string ImportTypeDesc
        {
            get { return _ImportTypeDesc; }
            set
            {
                _ImportTypeDesc = value;
                RaisePropertyChanged("ImportTypeDesc");
            }
        }

        private bool _Step1Completed;
        public bool Step1Completed
        {
            get { return _Step1Completed; }
            set
            {
                _Step1Completed = value;
                RaisePropertyChanged("Step1Completed");
            }
        }

        private bool _Step2Completed;
        public bool Step2Completed
        {
            get { return _Step2Completed; }
            set
            {
                _Step2Completed = value;
                RaisePropertyChanged("Step2Completed");
            }
        }

        private string _Step2Results;
        public string Step2Results
        {
            get { return _Step2Results; }
            set
            {
                _Step2Results = value;
                RaisePropertyChanged("Step2Results");
            }
        }

        private string _Step3Errors;
        public string Step3Errors
        {
            get { return _Step3Errors; }
            set
            {
                _Step3Errors = value;
                RaisePropertyChanged("Step3Errors");
            }
        }

        /// <summary>
        /// Built by Init. Its id limits the attribute search in Step2, and Step3 passes it to every
        /// export, so Init must run before either step.
        /// </summary>
        public XObj layer { get; set; }

        #region Data source

        /// <summary>
        /// Filled by Step2_ValidateFormat with one entry per batch of up to 99 values, not one per
        /// sheet row, and read by Step3_Go.
        /// </summary>
        private List<FileImportRow_VM> Rows { get; set; }

        private string _selected_file;
        public string selected_file
        {
            get { return _selected_file; }
            set
            {
                _selected_file = value;
                RaisePropertyChanged("selected_file");
            }
        }

        private string _ValidityFailure;
        public string ValidityFailure
        {
            get { return _ValidityFailure; }
            set
            {
                _ValidityFailure = value;
                RaisePropertyChanged("ValidityFailure");
            }
        }

        #endregion

        public async Task Init()
        {
            // Resetting both flags and the file label puts the view back at its first step.
            Step1Completed = false;
            Step2Completed = false;
            selected_file = "No file selected.";
            layer = new XObj()
            {
                B = 98,
                C = 1833,
                D = CompletionsLayer_Name,
                id = CompletionsLayer_id
            };
        }

        public async Task Step1_FindAndLoadFile(ReoGridControl grid)
        {
            // Both flags are cleared before the dialog opens, so a cancelled dialog leaves the
            // wizard needing a new file and a new validation.
            Step1Completed = false;
            Step2Completed = false;
            OpenFileDialog dlg = new OpenFileDialog();
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                // Open document 
                string[] filenames = dlg.FileNames;
                // Only the first selected file is used, because the break ends the loop after it.
                // The workbook is read as an Excel 2007 (xlsx) file.
                foreach (string filename in filenames)
                {
                    selected_file = filename;
                    grid.Load(selected_file, unvell.ReoGrid.IO.FileFormat.Excel2007);
                    Step1Completed = true;
                    break;
                }
            }
        }

        public async Task Step2_ValidateFormat(ReoGridControl grid)
        {
            Step2Completed = false;
            ValidityFailure = "";
            Update_Busy_Status(true, "Performing basic file validation...");
            // Row 0 is the header. Cell [0,1] reading 'Lot No' marks a lot sheet; otherwise cell
            // [0,2] reading 'Document No.' marks a document sheet. The lot test runs first, so a
            // sheet matching both is treated as LOT.
            string first_cell = grid.CurrentWorksheet.Cells[0, 1].Data?.ToString();
            string second_cell = grid.CurrentWorksheet.Cells[0, 2].Data?.ToString();

            if (first_cell == "Lot No")
            {
                _key_col_index = 1;
                ImportTypeDesc = "LOT";
            }
            else if (second_cell == "Document No.")
            {
                _key_col_index = 2;
                ImportTypeDesc = "DOC";
            }
            else
            {
                ImportTypeDesc = "Unknown";
                // Returning here leaves Step2Completed false and Rows as any earlier run left it.
                ValidityFailure += "Key cell (Lot No or Document No.) is not where it should be, exiting out.";
                return;
            }

            // attrib_names and attrib_ids stay parallel: entry a describes sheet column a + 1, and
            // every header gets exactly one id, which is 0 when no match was made.
            List<string> attrib_names = new List<string>();
            List<int> attrib_ids = new List<int>();
            int attribute_count = 0;
            int attribute_indeterminate_count = 1;
            Rows = new List<FileImportRow_VM>();
            Update_Busy_Status(true, "Retrieving attribute descriptions...");

            try
            {
                // Header names are read from column 1 rightwards until the first empty header
                // cell. The key column is therefore one of the attributes, and any column after a
                // gap is ignored.
                for (int col_idx = 1; col_idx <= grid.CurrentWorksheet.ColumnCount; col_idx++)
                {
                    if (grid.CurrentWorksheet.Cells[0, col_idx].Data == null)
                    {
                        break;
                    }
                    else
                    {
                        string attrib_name = grid.CurrentWorksheet.Cells[0, col_idx].Data.ToString();
                        attrib_names.Add(attrib_name);
                    }
                }

                attribute_count = attrib_names.Count;
            }
            catch (Exception ex)
            {
                ValidityFailure += "Error validating attribute columns. " + ex.Message;
                return;
            }

            try
            {
                Update_Busy_Status(true, "Retrieving attribute descriptions...");
                List<int> LayerIds = new List<int> { layer.id };
                List<int> attribute_xobj_type_ids = new List<int> { 27 };
                ProgressIncrementalMaximum = attribute_count;
                ProgressIsIndeterminate = false;
                foreach (string attrib_name in attrib_names)
                {
                    Update_Busy_Status(true, "Retrieving attribute id from dad for '" + attrib_name + "'...", attribute_indeterminate_count, attribute_count);
                    bool match_found = false;

                    // Only a result whose D equals the header text exactly is accepted, and the
                    // first such result supplies the id. If results come back but none match
                    // exactly, the column gets 0 and is reported as ambiguous.
                    List<Tuple2_IntXObj> attribs = await SingleObjectCalls.SearchAsync(GeneralContext.pipeDAD, LayerIds, attrib_name, attribute_xobj_type_ids);
                    if (attribs == null || attribs.Count == 0)
                    {
                        // A zero id marks the column to be skipped when rows are built.
                        attrib_ids.Add(0);
                        ValidityFailure += "Attribute not found in dad and will be ignored: " + attrib_name + " " + Environment.NewLine;
                    }
                    else
                    {
                        foreach (var a in attribs)
                        {
                            if (a.Item2.D == attrib_name)
                            {
                                attrib_ids.Add(a.Item2.id);
                                match_found = true;
                                break;
                            }
                        }

                        if (!match_found)
                        {
                            attrib_ids.Add(0);
                            ValidityFailure += "Ambiguous attribute matches found in dad. " + attrib_name + " " + Environment.NewLine;
                        }
                    }

                    // Drives the progress display from 1 up to attribute_count.
                    attribute_indeterminate_count++;
                }
            }
            catch (Exception ex)
            {
                ValidityFailure += "Error matching attribute names to the dad. " + ex.Message;
                return;
            }


         
            //At this point we have dad attribute id corresponding to each column found (with 0 identifying errors)

            try
            {
                CachedImages ci = new CachedImages(); //Cache image filenames so that the same doc doesn't generate chunks of the same image
                FileImportRow_VM docRow = null;
                int attrib_id = 0;
                string attrib_name = "";
                attribute_count = 2;
                // Chunk numbers are shared across the whole sheet rather than restarted per row,
                // so the second row's first batch continues from the first row's last number.
                int doc_chunk_count = 1;
                ProgressHeader = "Preparing document updates to send to dad...";
                // Data rows start at row 1 and stop at the first row whose key cell is empty; any
                // rows after that are not read.
                for (int r = 1; r < grid.CurrentWorksheet.RowCount; r++)
                {
                    if (grid.CurrentWorksheet.Cells[r, _key_col_index].Data == null)
                    {
                        break;
                    }
                    else
                    {
                        string doc_name = grid.CurrentWorksheet.Cells[r, _key_col_index].Data.ToString();
                        Update_Busy_Status(true, "Preparing '" + doc_name + "'...", r, grid.CurrentWorksheet.RowCount);

                        // Row building runs on a worker thread, but each worksheet read is
                        // marshalled back to the UI thread with Dispatcher.Invoke, because the
                        // grid is a WPF control owned by that thread.
                        await Task.Run(() =>
                        {
                            // rowStarted is local to each sheet row, so a new batch always opens
                            // at the row's first matched column and no batch mixes values from two
                            // rows.
                            bool rowStarted = false;
                            for (int a = 0; a <= attrib_ids.Count - 1; a++)
                            {
                                attrib_name = attrib_names[a];
                                attrib_id = attrib_ids[a];

                                if (attrib_id > 0)
                                {
                                    // A new batch starts when a row begins or when the current
                                    // batch reaches 99 values. For example, 250 matched columns
                                    // give batches of 99, 99 and 52, all with the same doc_name
                                    // and rising chunk numbers. A row begins at its first matched
                                    // column, whatever its position.
                                    if (!rowStarted || docRow.dataLakeRow.attribs_id_value.Count >= 99)
                                    {
                                        rowStarted = true;
                                        docRow = new FileImportRow_VM(ci, doc_chunk_count++, doc_name);
                                        docRow.dataLakeRow.attribs_id_value = new List<Telbevex.Base.CompositeObjects.Tuples.Tuple2_IntString>();
                                        Rows.Add(docRow);
                                    }

                                    //assign grid data to dad database for this attrib as a string, max. of 250 chars.
                                    int col_idx = a + 1;
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        if (grid.CurrentWorksheet.Cells[r, col_idx].Data == null)
                                        {
                                            // An empty cell is still sent, as a null value for its
                                            // attribute id.
                                            docRow.dataLakeRow.attribs_id_value.Add(new Tuple2_IntString(attrib_id, null));
                                        }
                                        else
                                        {
                                            string attrib_value = grid.CurrentWorksheet.Cells[r, col_idx].Data.ToString();
                                            // Example: a 300-character value keeps only its first
                                            // 250 characters.
                                            if (attrib_value != null && attrib_value.Length > 250)
                                            {
                                                attrib_value = attrib_value.Substring(0, 250);
                                            }

                                            docRow.dataLakeRow.attribs_id_value.Add(new Tuple2_IntString(attrib_id, attrib_value));
                                        }
                                    });
                                }
                            }
                        });
                    }

                    // Rows.Count counts batches, so a row with more than 99 matched columns adds
                    // more than one to this total.
                    Step2Results = $"{Rows.Count} valid rows ready for import.";
                }
            }
            catch (Exception ex)
            {
                // Unlike the earlier catches, this one assigns rather than appends, so it replaces
                // any unmatched-attribute messages already collected.
                ValidityFailure = "Error validating JalnoVik document import rows. " + ex.Message;
                return;
            }

            // Reached only when all three stages finish. Unmatched attributes do not stop
            // validation; they only add text to ValidityFailure.
            Step2Completed = true;
        }

        /// <summary>
        /// Sends each batch in order, checks for cancel before each one, and logs every batch to
        /// Manual_JalnoVik_Import.log in the user's temp documents folder. This assumes Step2 has
        /// filled Rows.
        /// </summary>
        public async Task Step3_Go()
        {
            Log log = new Log(App.MyDocumentsTemp() + @"\Manual_JalnoVik_Import.log");
            ProgressHeader = "Updating dad";
            Update_Busy_Status(true, "Updating dad...");
            ProgressIsIndeterminate = false;
            ProgressIncrementalMaximum = Rows.Count;
            // Kept false, so uids are gathered and sent to ProcessAndReturnImportResults in groups
            // instead of after each call. The same flag is passed to DoApiExportAsync.
            bool ProcessAndReturnResultsForEveryCall = false;
            bool errorsFound = false;
            try
            {
                ProgressIncrementalValue = 0;
                int row = 1;
                ActivityDetailsExportOptions_VM eo = new ActivityDetailsExportOptions_VM();
                eo.LoadSettings();
                string ComponentLocationFolderHierarchy = "Import";
                string ComponentTypeFolderHierarchy = "Import";
                // The location folder is always Import. The type folder follows the key type found
                // in Step2 and stays Import for any other value.
                if (ImportTypeDesc == "LOT")
                {
                    ComponentTypeFolderHierarchy = "LOT";
                }
                else if (ImportTypeDesc == "DOC")
                {
                    ComponentTypeFolderHierarchy = "Documents";
                }

                List<int> dad_uids_for_processing = new List<int>();
                foreach (FileImportRow_VM rr in Rows)
                {
                    // The flag is checked only between batches, so a batch already sending runs to
                    // its end. Returning here skips the final flush below, so any uids collected
                    // since the last group of 100 are not passed to ProcessAndReturnImportResults.
                    if (_cancelInProgress == true)
                    {
                        Display.Notify("Import interrupted", "The import process was cancelled and only partially completed.", Category.Warning);
                        _cancelInProgress = false;
                        log.Write("Process cancelled by user.");
                        return;
                    }
                    else
                    {
                        rr.dataLakeRow.DoAttribExport = true;
                        await rr.DoApiExportAsync(ProcessAndReturnResultsForEveryCall, layer, eo, false, false, ComponentLocationFolderHierarchy, ComponentTypeFolderHierarchy, false, false);
                        // A batch with visible errors makes the run count as completed with
                        // errors, and its uids are not forwarded for processing.
                        if (rr.ErrorsVis == Visibility.Visible)
                        {
                            errorsFound = true;
                        }
                        else
                        {
                            dad_uids_for_processing.AddRange(rr.dataLakeRow.dad_uids);
                        }

                        ProgressIncrementalValue++;
                        log.Write($"{row} - Updated: '{rr.dataLakeRow.match_new_tag_value}' {rr.Errors} ...");
                        Update_Busy_Status(true, "Updating: '" + rr.dataLakeRow.match_new_tag_value + "' ...", row, Rows.Count);
                        row++;
                        // Example: if each batch returns 30 uids, the list holds 120 after the
                        // fourth batch. It is then flushed and starts again empty.
                        if (ProcessAndReturnResultsForEveryCall == false && dad_uids_for_processing.Count >= 100)
                        {
                            await ExportToDADCalls.ProcessAndReturnImportResults(GeneralContext.pipeDAD, dad_uids_for_processing);
                            dad_uids_for_processing.Clear();
                        }
                    }
                }

                // Sends whatever is left under 100 after the last batch.
                if (ProcessAndReturnResultsForEveryCall == false && dad_uids_for_processing.Count > 0)
                {
                    Update_Busy_Status(true, "Finalising...");
                    await ExportToDADCalls.ProcessAndReturnImportResults(GeneralContext.pipeDAD, dad_uids_for_processing);
                    dad_uids_for_processing.Clear();
                }
            }
            catch (Exception ex)
            {
                // The catch returns before the completion dialogs below, so a failure shows only
                // this notification; the finally block still runs.
                Step3Errors = "Error importing via DAD API. '" + ex.Message + "'. ";
                log.Write(Step3Errors);
                Display.Notify("Import Failure", Step3Errors, Category.Error);
                return;
            }
            finally
            {
                // The busy indicator and cancel flag are cleared on every exit path, including cancel and failure.
                Update_Busy_Status(false, "");
                _cancelInProgress = false;
            }
            
            // Reached only when the loop ends without a cancel or an exception.
            if (errorsFound)
            {
                Step3Errors = "The dad update process has completed with errors. Check log file " + log.Filename + " for details.";
                ErrorDialog("Completed (with errors)", Step3Errors);
            }
            else
            {
                MessageDialog("Complete", "The dad update process has completed.");
            }
        }

        #region Cancel Button
        /// <summary>
        /// Set by the cancel button and read by Step3_Go between batches. Step3_Go clears it when
        /// it stops.
        /// </summary>
        private bool _cancelInProgress = false;
        private ICommand _progressCancelCommand;
        public ICommand ProgressCancelCommand
        {
            get
            {
                // Created once, on first read. Its can-execute test is CanExecute, which disables
                // the button while a cancel is pending.
                if (_progressCancelCommand == null) return _progressCancelCommand = new CommandHandler(() => ProgressCancelClicked(), () => CanExecute);
                return _progressCancelCommand;
            }
        }
        public bool CanExecute
        {
            get
            {
                // check if executing is allowed, i.e., validate, check if a process is running, etc. 
                if (_cancelInProgress == true)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public void ProgressCancelClicked()
        {
            Update_Busy_Status(true, "Cancelling...");
            // Only raises the flag; the running import stops at its next batch boundary.
            _cancelInProgress = true;
        }
        #endregion


    }
}
