/*
 * Represents one row of an export list, tying an activity to a target object and sending it
 * through a series of optional export steps. The constructor fills a data-lake record from the
 * global context and chooses between matching an existing object by id and always creating a new
 * one. DoApiExportAsync first checks IsValidImportRow, then inserts that record, then optionally
 * adds attachments, a rendered PDF with its work history, and two client-specific uploads, in that
 * order. The PDF and upload steps report through StatusItem_VM objects and append failures to
 * error text. The row's Errors and Results setters also set the visibility flags used by the view.
 */
using Telbevex.Base;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.DataLakeInterfaces;
using Telbevex.Desktop.ActivityDetails.ActivityHistory;
using Telbevex.Desktop.ClientSpecificSpecials.JalnoVik;
using Telbevex.Desktop.Exporting;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.Ext.ADO;
using Telbevex.TrafficRouter.DesktopAE;
using Telbevex.TrafficRouter.DesktopDAD;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Globals;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using static Telbevex.WpfInterop.DragDrop_DataUriItem_ViewModel.DragDrop_DataUriItem_VM;

namespace Telbevex.Desktop.SimUiInterop.ViewModels
{
    public class ApiExportRowItem_VM : Base_VM
    {
        /// <summary>
        /// Each status item stands for one export option. Its IsVisible flag is what the validity
        /// check and the export steps test before doing any work for that option.
        /// </summary>
        public StatusItem_VM Attach { get; set; }
        public StatusItem_VM Attrib { get; set; }
        public StatusItem_VM Create { get; set; }
        public StatusItem_VM Pdf { get; set; }
        public StatusItem_VM Client_JalnoVik_TeamBinder { get; set; }

        Visibility _ErrorsVis = Visibility.Collapsed;
        /// <summary>
        /// Set only by the Errors setter, so the error area shows only while there is error text.
        /// </summary>
        public Visibility ErrorsVis
        {
            get => _ErrorsVis;
            set { _ErrorsVis = value; RaisePropertyChanged("ErrorsVis"); }
        }
        Visibility _ResultsVis = Visibility.Collapsed;
        public Visibility ResultsVis
        {
            get => _ResultsVis; 
            set { _ResultsVis = value; RaisePropertyChanged("ResultsVis"); }
        }

        string _Errors;
        /// <summary>
        /// Any non-empty string makes ErrorsVis Visible, and null or "" collapses it. Callers
        /// append with Environment.NewLine, so a second failure adds a line rather than replacing
        /// the first.
        /// </summary>
        public string Errors
        {
            get => _Errors;
            set
            {
                _Errors = value;
                if(value != null && value.Length > 0)
                {
                    ErrorsVis = Visibility.Visible;
                }
                else
                {
                    ErrorsVis = Visibility.Collapsed;
                }
                RaisePropertyChanged("Errors");
            }
        }

        string _Results;
        /// <summary>
        /// Works like Errors: non-empty text shows the results area. The chunked upload appends
        /// progress lines here, and the catch in DoApiExportAsync replaces the whole text with an
        /// "ERROR:" message.
        /// </summary>
        public string Results
        {
            get => _Results;
            set
            {
                _Results = value;
                if(value != null && value.Length > 0)
                {
                    ResultsVis = Visibility.Visible;
                }
                else
                {
                    ResultsVis = Visibility.Collapsed;
                }
                RaisePropertyChanged("Results");
            }
        }

        double _rowOpacity = 1;
        /// <summary>
        /// Set by IsIgnored: 0.3 dims an ignored row, and 1 shows it normally.
        /// </summary>
        public double RowOpacity
        {
            get => _rowOpacity;
            set { _rowOpacity = value; RaisePropertyChanged("RowOpacity"); }
        }

        public string RowNumCaption { get; set; }

        public ImageSource Icon { get; set; }

        public string ActivityDescription { get; set; }
        
        string _NewObjectName;
        public string NewObjectName
        {
            get => _NewObjectName;
            set
            {
                _NewObjectName = value;
                RaisePropertyChanged("NewObjectName");
            }
        }

        /// <summary>
        /// The record sent to the API table. It carries the activity, the ids from the global
        /// context and the match rule chosen in the constructor, and it collects the PDF step's
        /// errors.
        /// </summary>
        public dad_api_export_row_item dataLakeRow { get; private set; }

        bool _IsIgnored;
        /// <summary>
        /// Ignoring a row only dims it and makes IsValidImportRow return false. Nothing is removed
        /// from the list.
        /// </summary>
        public bool IsIgnored
        {
            get => _IsIgnored;
            set
            {
                _IsIgnored = value;
                if(value)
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
        /// A positive xo_id means the row targets an existing object. Zero or a negative id means a
        /// new object tagged xo_tag will be created. Example: xo_id 0 and xo_tag "P-1" give
        /// NewObjectName "create 'P-1'", match type "DAD:Always Create" and Create set to Planned.
        /// </summary>
        public ApiExportRowItem_VM(CachedImages ci, int row, ActivityInstance activity, int xo_id, string xo_tag, int rs_id)
        {
            dataLakeRow = new dad_api_export_row_item()
            {
                activity = activity,
                proj_id = GeneralContext.proj.id,
                teamAE_id = GeneralContext.teamAE_id,
                user_id = GeneralContext.user.id,
                xo_id = xo_id,
                xo_tag = xo_tag,
                rs_id = rs_id,
                rootDir = App.MyDocumentsTemp()
            };

            ActivityDescription = activity?.D;
            // Example: row 3 gives the caption "3. ".
            RowNumCaption = $"{row}. ";
            Attach = new StatusItem_VM();
            Attrib = new StatusItem_VM();
            Create = new StatusItem_VM();
            Pdf = new StatusItem_VM();
            Client_JalnoVik_TeamBinder = new StatusItem_VM();
            if(xo_id > 0)
            {
                // For an existing object the Create option is marked Invalid, and matching uses
                // the id as text with an empty new tag.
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
                // match_value stays empty here. The tag, passed through ReturnSQLString, becomes
                // the value for the new object.
                dataLakeRow.match_type = "DAD:Always Create";
                dataLakeRow.match_value = "";
                dataLakeRow.match_new_tag_value = xo_tag.ReturnSQLString();
            }
            if(activity != null)
            {
                // The icon comes from the activity's state in the current app scope, looked up by
                // activity.C. With no activity, no state or no icon name, Icon stays null.
                var actState = App.CurrentScopeContainer.GetActivityStateForAppScope(activity.C);
                if(actState is not null && actState.icon_name is not null)
                {
                    Icon = ci.GetIcon(actState.icon_name).ImageSource;
                }
            }

        }


        /// <summary>
        /// Checked in order: an ignored row is never exported. Otherwise the row qualifies with a
        /// visible Attrib holding at least one attribute value, a visible Create on a row with
        /// xo_id 0, or any visible Attach. Example: xo_id 5 with only Create visible returns false,
        /// and a row with only Pdf visible is never exported.
        /// </summary>
        public bool IsValidImportRow()
        {
            if(IsIgnored)
            {
                return false;
            }
            if(Attrib.IsVisible && dataLakeRow.attribs_id_value != null && dataLakeRow.attribs_id_value.Count > 0)
            {
                return true;
            }
            if (Create.IsVisible && dataLakeRow.xo_id == 0)
            {
                return true;
            }
            if (Attach.IsVisible)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the steps in a fixed order so that attachments and the PDF are added only after the
        /// row record has been inserted. The flags choose the optional steps. The layer and folder
        /// hierarchy strings go only to the insert call.
        /// </summary>
        public async Task DoApiExportAsync(bool processAndReturnImportResults, 
            XObj layer,
            ActivityDetailsExportOptions_VM pdfExportOptions, 
            bool appendPDF, 
            bool importAttachments, 
            string ComponentLocationFolderHierarchy, 
            string ComponentTypeFolderHierarchy, 
            bool ClientSpecialJalnoVikPDFtoTeamBinder,
            bool ClientSpecialJalnoVikAttachmentstoTeamBinder)
        {
            // Invalid or ignored rows return quietly without changing any status or text.
            if (!IsValidImportRow())
            {
                return;
            }
            try
            {
                // If this insert throws, none of the later steps run.
                await dataLakeRow.DoApiExport_InsertIntoApiTableAsync(GeneralContext.pipeAE, 
                    GeneralContext.pipeDAD, processAndReturnImportResults, layer, ComponentLocationFolderHierarchy, ComponentTypeFolderHierarchy);

                // Both the caller's flag and the row's Attach visibility must be true. The PDF
                // step below uses the same pairing.
                if (importAttachments && Attach.IsVisible)
                {
                    await dataLakeRow.DoApiExport_AddAttachmentsAsync(GeneralContext.pipeAE, GeneralContext.pipeDAD);
                }
                if (appendPDF && Pdf.IsVisible)
                {
                    await DoApiExport_AddWorkHistory_andPDFAsync(pdfExportOptions);
                }
                // There is no visibility check at this point. Each client-specific method checks
                // the project and its own status item itself.
                if(ClientSpecialJalnoVikPDFtoTeamBinder)
                {
                    await DoApiExport_ClientSpecialJalnoVikPDFtoTeamBinder(pdfExportOptions);
                }
                if(ClientSpecialJalnoVikAttachmentstoTeamBinder)
                {
                    await DoApiExport_ClientSpecialJalnoVikAttachmentstoTeamBinder();
                }

            }
            catch (Exception ex)
            {
                // The PDF and client-specific methods catch most of their own exceptions, so this
                // mostly receives failures from the insert and attachment steps. It replaces any
                // earlier Results text.
                Results = "ERROR: " + ex.Message;
            }
        }



        /// <summary>
        /// Do api export work_history and pdf.
        /// </summary>
        /// <param name="eo"></param>
        /// <returns></returns>
        async Task DoApiExport_AddWorkHistory_andPDFAsync(ActivityDetailsExportOptions_VM eo)
        {
            //pdf export
            Pdf.UpdateStatus(StatusItem_VM.OptionStatus.InProgress);

            // Pdf is set to InProgress before the try. The try ends by setting Success and the
            // catch by setting Fail.
            try
            {
                //create the activity document
                //pass the eo into the activity document and export it
                ActivityDocumentForExport_VM afe = new ActivityDocumentForExport_VM(eo);
                // Init loads the activity document by id. The rule-set name, LastModifiedTicks and
                // the system attributes used below all come from it.
                await afe.Init(dataLakeRow.activity.id); //Async

                Int64 DateTicks = 0;
                var desc = afe.rulesetName.ReturnSQLString(); //Short name
                var username = GeneralContext.user.D.ReturnSQLString();
                int ae_activity_id = dataLakeRow.activity.id;
                int ae_master_id = 1;
                int ae_project_id = GeneralContext.proj.id;
                //afe.afl.LastModifiedTicks is populated with an async call, but can also be set from API
                if (afe.afl.LastModifiedTicks is null)
                {
                    // When Init left LastModifiedTicks null, it is fetched from the AE pipe so
                    // that DateTicks can be read from it.
                    afe.afl.LastModifiedTicks = await ActivityCalls.GetLastModifiedTicks(GeneralContext.pipeAE, afe.afl.Activity.id);
                }
                DateTicks = afe.afl.LastModifiedTicks.Value;
                DateTime t = DateTime.UtcNow; //ae uses utc time
                t = t.ToUniversalTime(); //doesn't hurt to be sure
                // timeStamp is the current UTC time in ticks. It is written to the activity's
                // timestamp record after the file is stored.
                var timeStamp = t.Ticks;
                // Registers the activity against the target object with its last-modified ticks. A
                // return of zero or less skips the PDF render and upload.
                int dad_activity_id = await ExportToDADCalls.AddActivity(GeneralContext.pipeDAD, dataLakeRow.xo_id, DateTicks,
                        desc, username, ae_activity_id, ae_master_id, ae_project_id);
                if (dad_activity_id > 0)
                {
                    // eo must be initialised with this document before the exporter is built from
                    // it.
                    await eo.Init(new List<ActivityDocumentForExport_VM> { afe }); //this sets the pipes and database name for the export window
                    //export the activity document
                    ActivityExporter aee = new ActivityExporter(eo);


                    await aee.ExportToPDF(afe, eo);


                    // The PDF is read back from "<shortFilenameNoExtension>_final.pdf" in the AE
                    // temp directory. If it is missing, ReadAllBytes throws and the catch records
                    // the error.
                    string filename = GeneralContext.dbAE_tempDir + "\\" + afe.shortFilenameNoExtension + "_final.pdf";

                    byte[] byteArray = File.ReadAllBytes(filename);

                    //Insert file into dad database
                    int fileId = await ExportToDADCalls.InsertFileAsync(GeneralContext.pipeDAD, byteArray);

                    // The id of the data record whose date ticks receive the export timestamp
                    // below.
                    int timestamp_datarec_id = afe.afl.Activity.SystemAtts[4].DataRec.idD;

                    // The stored file id is linked to the new activity with its byte count and
                    // name. Only after that is the AE timestamp updated.
                    await ExportToDADCalls.AddFile(GeneralContext.pipeDAD, dad_activity_id, fileId, byteArray.Length, afe.shortFilenameNoExtension);
                    await DataRecCalls.UpdateDateTicks(GeneralContext.pipeAE, timestamp_datarec_id, timeStamp);

                }

                Pdf.UpdateStatus(StatusItem_VM.OptionStatus.Success);
            }
            catch (Exception s)
            {
                // These errors go onto dataLakeRow.Errors, not this row's Errors property, so
                // ErrorsVis does not change for PDF failures. The message is also shown through
                // Notify_Error.
                string message = $"Error exporting PDF for activity {dataLakeRow.activity.D} {dataLakeRow.activity.id}. {s.Message}";
                if (dataLakeRow.Errors == null)
                {
                    dataLakeRow.Errors = message;
                }
                else
                {
                    dataLakeRow.Errors += Environment.NewLine + message;
                }
                message.Notify_Error(s);
                Pdf.UpdateStatus(StatusItem_VM.OptionStatus.Fail);
            }
        }

        /// <summary>
        /// Renders the activity as a PDF and uploads it in base64 parts to an external endpoint,
        /// filed under the activity's associated object. It runs only in one fixed project and only
        /// when its status item is visible.
        /// </summary>
        async Task DoApiExport_ClientSpecialJalnoVikPDFtoTeamBinder(ActivityDetailsExportOptions_VM eo)
        {
            // This gate uses a fixed project id. Any other project returns without changing
            // status.
            if (App.CurrentScopeContainer.cap.project.id != 12791)
            {
                return;
            }
            if (!Client_JalnoVik_TeamBinder.IsVisible)
            {
                return;
            }
            // Every exit below sets this status to Fail or Success.
            Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.InProgress);

            try
            {
                //create the activity document
                //pass the eo into the activity document and export it
                ActivityDocumentForExport_VM afe = new ActivityDocumentForExport_VM(eo);
                await afe.Init(dataLakeRow.activity.id); //Async

                // The same eo used by the regular PDF step is initialised again with this document
                // before exporting.
                await eo.Init(new List<ActivityDocumentForExport_VM> { afe }); //this sets the pipes and database name for the export window
                //export the activity document
                ActivityExporter aee = new ActivityExporter(eo);

                await aee.ExportToPDF(afe, eo);

                // The path follows the regular PDF step. The whole file is read into memory before
                // the checks below.
                string exportedFileName = GeneralContext.dbAE_tempDir + "\\" + afe.shortFilenameNoExtension + "_final.pdf";

                byte[] byteArray = File.ReadAllBytes(exportedFileName);

                //JalnoVik Specific implementation 
                if (afe.simObj is null)
                {
                    //association to LOT is null
                    string message = $"Unable to export to TeamBinder API, this activity does not have an associated LOT. Activity {dataLakeRow.activity.D} {dataLakeRow.activity.id}.";
                    // Without an associated object there is no upload target, so the row fails
                    // before any network call.
                    if (Errors == null)
                    {
                        Errors = message;
                    }
                    else
                    {
                        Errors += Environment.NewLine + message;
                    }
                    message.Notify_Error();
                    Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Fail);
                    return;
                }

                //TeamBinder API max file size is 50MB
                if (byteArray.Length > 50000000)
                {
                    // Files larger than 50,000,000 bytes are refused before splitting. A file of
                    // exactly 50,000,000 bytes is still allowed.
                    string message = $"Unable to export to TeamBinder API, maximum file size is 50MB. Activity {dataLakeRow.activity.D} {dataLakeRow.activity.id}.";
                    if (Errors == null)
                    {
                        Errors = message;
                    }
                    else
                    {
                        Errors += Environment.NewLine + message;
                    }
                    message.Notify_Error();
                    Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Fail);
                    return;
                }

                //Now we have to break the file into blocks
                List<List<byte>> chunks = byteArray.ToList().SplitList(2500000).ToList();

                // The byte list is split with SplitList(2500000), and each part is posted in
                // order. errorFound stops the loop at the first failed part and keeps Success from
                // being set.
                bool errorFound = false;
                // The first post uses this local name. The name the server returns for part 0 is
                // used for all later parts, so they are appended to the same file.
                string result_filename = afe.shortFilenameNoExtension + ".pdf"; //will be updated after the first chunk is uploaded
                //Now append each chunks to the new file
                for (int i = 0; i < chunks.Count(); i++)
                {
                    // isNewFile is true only for the first part and isLastPart only for the last,
                    // so a single-part file sends both as true. With three parts the flags go
                    // (true, false), (false, false), (false, true).
                    string json = new PdfExport_Model()
                    {
                        LotId = afe.simObj.D,
                        Filename = result_filename,
                        Base64Content = Convert.ToBase64String(chunks[i].ToArray()),
                        isNewFile = i == 0,
                        isLastPart = i == chunks.Count() - 1
                    }.GetJson();

                    PdfExport_POST post = new PdfExport_POST();
                    string result = await post.Go(json);

                    try
                    {
                        // A reply that fails to parse is ignored here, and a null result keeps the
                        // local file name. The raw text is still checked for an error below.
                        var r = JsonConvert.DeserializeObject<PdfExport_Result>(result);
                        if (r != null)
                        {
                            if (i == 0)
                            {
                                result_filename = r.UploadedFileName;
                            }
                        }
                    }
                    catch (Exception) { }

                    // Any reply that contains "error", in any letter case, counts as a failure
                    // even if it parsed. The loop stops and later parts are not sent.
                    if (result.ToLower().Contains("error"))
                    {
                        errorFound = true;
                        string message = $"TeamBinder API returned error {result}. Activity {dataLakeRow.activity.D} {dataLakeRow.activity.id}.";
                        if (Errors == null)
                        {
                            Errors = message;
                        }
                        else
                        {
                            Errors += Environment.NewLine + message;
                        }
                        message.Notify_Error();
                        Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Fail);
                        break;
                    }
                    // Each successful part adds a line. Results starts null, so the text begins
                    // with a newline. Example: two parts give "Part 1 of 2 uploaded." and then
                    // "Part 2 of 2 uploaded.", each followed by the raw reply.
                    Results += Environment.NewLine + $"Part {i + 1} of {chunks.Count()} uploaded. {result}";
                }
                if (!errorFound)
                {
                    Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Success);
                }

            }
            catch (Exception s)
            {
                // Any exception lands here, including ones from rendering or reading the file, and
                // the status is set to Fail.
                string message = $"Error exporting PDF to TeamBinder API. Activity {dataLakeRow.activity.D} {dataLakeRow.activity.id}. {s.Message}";
                if (Errors == null)
                {
                    Errors = message;
                }
                else
                {
                    Errors += Environment.NewLine + message;
                }
                message.Notify_Error(s);
                Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Fail);
            }
        }

        /// <summary>
        /// Uploads each file attached to the activity's user-driven events to the external
        /// endpoint, one call per file, with the associated object's D as the target. It uses the
        /// same project and visibility gates as the PDF upload.
        /// </summary>
        async Task DoApiExport_ClientSpecialJalnoVikAttachmentstoTeamBinder()
        {
            if(App.CurrentScopeContainer.cap.project.id != 12791)
            {
                return;
            }
            if(!Client_JalnoVik_TeamBinder.IsVisible)
            {
                return;
            }
            Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.InProgress);

            try
            {
                //create the activity document
                //pass the eo into the activity document and export it
                //So that we don't have all that other stuff
                var pdfsForTeamBinder = new ActivityDetailsExportOptions_VM
                {
                    IsPDFAttachmentsChecked = true,
                    IsSimDataChecked = false,
                    IsSimImageChecked = false,
                    IsSimRefPdfsChecked = false,
                    IsSimRelsChecked = false,
                    IsSimSavedLayoutChecked = false,
                    IsSimWiringChecked = false
                };

                // The options object above turns on only PDF attachments. The document is built
                // from it, so the caller's export options are left unchanged by this step.
                ActivityDocumentForExport_VM afe = new ActivityDocumentForExport_VM(pdfsForTeamBinder);

                await afe.Init(dataLakeRow.activity.id); //Async

                await pdfsForTeamBinder.Init(new List<ActivityDocumentForExport_VM> { afe }); //this sets the pipes and database name for the export window
                pdfsForTeamBinder.OpenFileAfterExport = false; //Don't do that

                // Same missing-object check as the PDF upload, made before any file is sent.
                if (afe.simObj is null)
                {
                    //association to LOT is null
                    string message = $"Unable to export to TeamBinder API, this activity does not have an associated LOT. Activity {dataLakeRow.activity.D} {dataLakeRow.activity.id}.";
                    if (Errors == null)
                    {
                        Errors = message;
                    }
                    else
                    {
                        Errors += Environment.NewLine + message;
                    }
                    message.Notify_Error();
                    Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Fail);
                    return;
                }

                //Now we export the attachments
                if (!(afe.afl.Activity.UserDrivenEvents is null))
                {
                    // Events with no files are skipped. A failed file stops only the rest of that
                    // event's files, and the next event's files are still tried.
                    foreach (var ude in afe.afl.Activity.UserDrivenEvents)
                    {
                        var tempUserUDE = new UserDrivenEventHistoryListItem_VM(ude, preventExpand: false, excludeFromCount: false);
                        if(!(ude.Files is null) && ude.Files.Count > 0)
                        {
                            foreach(var uf in ude.Files)
                            {
                                try
                                {
                                    //IMPORTANT -- unknown if there is a size limit to TeamBinder API
                                    await ExportFileToTeamBinder.Go(uf, afe.simObj.D);
                                    // The status is updated after every file, so it ends as the
                                    // result of the last file tried. If no event has files, it
                                    // stays InProgress.
                                    Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Success);
                                }
                                catch(Exception e1)
                                {
                                    string message = $"{e1.Message}. Activity {dataLakeRow.activity.D} {dataLakeRow.activity.id}.";
                                    if (Errors == null)
                                    {
                                        Errors = message;
                                    }
                                    else
                                    {
                                        Errors += Environment.NewLine + message;
                                    }
                                    message.Notify_Error();
                                    Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Fail);
                                    break; //We escape the file loop, but not the event loop
                                }
                            }
                        }
                    }
                }
                // else do nothing, because it doesn't have attachments


            }
            catch(Exception e2)
            {
                // Catches failures from building the document or walking the events. It uses the
                // same message text as the PDF upload.
                string message = $"Error exporting PDF to TeamBinder API. Activity {dataLakeRow.activity.D} {dataLakeRow.activity.id}. {e2.Message}";
                if (Errors == null)
                {
                    Errors = message;
                }
                else
                {
                    Errors += Environment.NewLine + message;
                }
                message.Notify_Error(e2);
                Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Fail);
            }

        }
    }
}
