/*
 * A view model that exports activities from a spreadsheet query to DAD and shows one status row
 * per activity. Init must run first. It reads which query columns are linked to external
 * attributes, loads the visible layers into the picker and builds the rows. The option setters
 * then switch each row's status items between Planned and Invalid. GoAsync exports the rows one at
 * a time, using the chosen layer, the PDF options and the folder paths. StatusItem_VM keeps five
 * visibility flags that UpdateStatus moves between the states invalid, planned, in progress,
 * success and fail.
 */
using Telbevex.L4.Toolbox.Core;
using Telbevex.WpfInterop;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Serialization;
using Material.Icons.WPF;
using Telbevex.L4.Toolbox.Telbevex;
using Telbevex.Base;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.UI.Core;
using System.Windows.Media.Animation;
using Telbevex.Desktop.Spreadsheet;
using Telbevex.Desktop.Exporting;
using Newtonsoft.Json.Linq;
using System.Security.Policy;
using Telbevex.Desktop.WorldUiInterop.Connections;
using sis = System.IO;
using Telbevex.L4.Toolbox.Dad.Tools.Layers;
using Telbevex.L4.Toolbox.Dad.Tools.Writes;
using Telbevex.Base.Rel;
using Telbevex.Base.Objects.Dad;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;


namespace Telbevex.Desktop.WorldUiInterop.ViewModels
{
    public class ExportToDADApi_VM : Base_VM
    {

        #region work variables and props

        /// <summary>
        /// When set to true, the Create option panel is hidden, every row's Create status becomes
        /// Invalid, and each unlinked row (xo_id 0) is marked ignored. Setting it to false changes
        /// only the flag. It does not touch CreateComponentAlways. Init ends by setting this to
        /// true, so rows start with creation off.
        /// </summary>
        private bool? _IgnoreTheseActivities = false;
        public bool? IgnoreTheseActivities
        {
            get { return _IgnoreTheseActivities; }
            set
            {
                _IgnoreTheseActivities = value;
                if (value == true)
                {
                    CreateOptionsVisibility = Visibility.Hidden;
                    if (RowResults != null)
                    {
                        foreach (var rr in RowResults)
                        {
                            rr.Create.UpdateStatus(StatusItem_VM.OptionStatus.Invalid);
                            if (rr.dataLakeRow.xo_id == 0) { rr.IsIgnored = true; }
                        }
                    }
                }
                base.RaisePropertyChanged("IgnoreTheseActivities");
            }
        }

        /// <summary>
        /// When set to true, the Create options are shown, and every unlinked row (xo_id 0) gets
        /// Create set back to Planned and is no longer ignored. Linked rows are left alone. GoAsync
        /// combines this flag with IsIgnored and xo_id to decide whether a row creates a component.
        /// </summary>
        private bool? _CreateComponentAlways = false;
        public bool? CreateComponentAlways
        {
            get { return _CreateComponentAlways; }
            set
            {
                _CreateComponentAlways = value;
                if (value == true)
                {
                    CreateOptionsVisibility = Visibility.Visible;
                    if (RowResults != null)
                    {
                        foreach (var rr in RowResults)
                        {
                            if (rr.dataLakeRow.xo_id == 0)
                            {
                                rr.Create.UpdateStatus(StatusItem_VM.OptionStatus.Planned);
                                rr.IsIgnored = false;
                            }
                        }
                    }
                }
                base.RaisePropertyChanged("CreateComponentAlways");
            }
        }

        /// <summary>
        /// Switched only by the IgnoreTheseActivities and CreateComponentAlways setters, and only
        /// when either is set to true.
        /// </summary>
        private Visibility _CreateOptionsVisibility;
        public Visibility CreateOptionsVisibility
        {
            get { return _CreateOptionsVisibility; }
            set
            {
                _CreateOptionsVisibility = value;
                base.RaisePropertyChanged("CreateOptionsVisibility");
            }
        }




        /// <summary>
        /// Bound to the Layer picker above the grid.
        /// Populated from dad.layer.list.
        /// </summary>
        public ObservableCollection<XObj> LayerItems { get; set; }


        /// <summary>
        /// Used directly as an index into LayerItems by GoAsync, so it must be in range when export
        /// starts. Init resets it to 0 after refilling the list.
        /// </summary>
        private int _SelectedLayerIndex;
        public int SelectedLayerIndex
        {
            get { return _SelectedLayerIndex; }
            set
            {
                _SelectedLayerIndex = value;
                base.RaisePropertyChanged("SelectedLayerIndex");
            }
        }

        /// <summary>
        /// A null assignment is stored as an empty string, and the field starts empty.
        /// DadFolderPathRules.ForRow therefore always gets a non-null location.
        /// </summary>
        private string _LocationFolderPath = "";
        public string LocationFolderPath
        {
            get { return _LocationFolderPath; }
            set
            {
                _LocationFolderPath = value ?? "";
                base.RaisePropertyChanged("LocationFolderPath");
            }
        }

        /// <summary>
        /// Same null-to-empty rule as LocationFolderPath. It is passed to DadFolderPathRules.ForRow
        /// for each row.
        /// </summary>
        private string _TypeFolderPath = "";
        public string TypeFolderPath
        {
            get { return _TypeFolderPath; }
            set
            {
                _TypeFolderPath = value ?? "";
                base.RaisePropertyChanged("TypeFolderPath");
            }
        }

        /// <summary>
        /// MUST be a pick-list, so the index maps to a known tag-field key.
        /// </summary>
        public ObservableCollection<ComboBoxItem> TagFieldItems { get; set; }

        /// <summary>
        /// Init fills TagFieldItems with one entry and sets this to 0. Nothing else in this class
        /// reads it.
        /// </summary>
        private int _SelectedTagFieldItemIndex;
        public int SelectedTagFieldItemIndex
        {
            get { return _SelectedTagFieldItemIndex; }
            set
            {
                _SelectedTagFieldItemIndex = value;
                base.RaisePropertyChanged("SelectedTagFieldItemIndex");
            }
        }

        /// <summary>
        /// Acts only on a real change. It also raises AreWeGeneratingPDFs, because that value is
        /// derived from this one.
        /// </summary>
        private bool? _AppendPDF = false;
        public bool? AppendPDF
        {
            get { return _AppendPDF; }
            set
            {
                if (_AppendPDF != value)
                {
                    _AppendPDF = value;
                    base.RaisePropertyChanged("AppendPDF");
                    base.RaisePropertyChanged("AreWeGeneratingPDFs");
                    if (RowResults != null)
                    {
                        foreach (var rr in RowResults)
                        {
                            // Only true plans a PDF. False and null (indeterminate) both make the
                            // row's Pdf status Invalid.
                            if (_AppendPDF == true) { rr.Pdf.UpdateStatus(StatusItem_VM.OptionStatus.Planned); }
                            else { rr.Pdf.UpdateStatus(StatusItem_VM.OptionStatus.Invalid); }
                        }
                    }
                }
            }
        }

        private bool? _ImportAttachments = false;
        public bool? ImportAttachments
        {
            get { return _ImportAttachments; }
            set
            {
                // Acts only on a real change. Every row's Attach status follows the flag: Planned
                // when true, Invalid when false or null.
                if (_ImportAttachments != value)
                {
                    _ImportAttachments = value;
                    base.RaisePropertyChanged("ImportAttachments");
                    if (RowResults != null)
                    {
                        foreach (var rr in RowResults)
                        {
                            if (_ImportAttachments == true) { rr.Attach.UpdateStatus(StatusItem_VM.OptionStatus.Planned); }
                            else { rr.Attach.UpdateStatus(StatusItem_VM.OptionStatus.Invalid); }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Init sets this true only when at least one linked attribute with a non-negative external
        /// id was found. Otherwise it stays false.
        /// </summary>
        private bool? _UpdateAttributeDataEnabled = false;
        public bool? UpdateAttributeDataEnabled
        {
            get { return _UpdateAttributeDataEnabled; }
            set
            {
                _UpdateAttributeDataEnabled = value;
                base.RaisePropertyChanged("UpdateAttributeDataEnabled");
            }
        }

        private bool? _UpdateAttributeData = false;
        public bool? UpdateAttributeData
        {
            get { return _UpdateAttributeData; }
            set
            {
                if (_UpdateAttributeData != value)
                {
                    _UpdateAttributeData = value;
                    base.RaisePropertyChanged("UpdateAttributeData");

                    if (RowResults != null)
                    {
                        foreach (var rr in RowResults)
                        {
                            // A row is planned only if it actually carries attribute pairs. For
                            // example, a row whose GetAttribPairsForRow result was null or empty
                            // gets Invalid even when the option is switched on.
                            if (_UpdateAttributeData == true && rr.dataLakeRow.attribs_id_value != null && rr.dataLakeRow.attribs_id_value.Count > 0)
                                { rr.Attrib.UpdateStatus(StatusItem_VM.OptionStatus.Planned); }
                            else { rr.Attrib.UpdateStatus(StatusItem_VM.OptionStatus.Invalid); }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// IsSQLAuth and IsWindowsAuth are independent flags. Neither setter changes the other, and
        /// nothing else in this class reads them.
        /// </summary>
        private bool? _IsSQLAuth = false;
        public bool? IsSQLAuth
        {
            get { return _IsSQLAuth; }
            set
            {
                if (_IsSQLAuth != value)
                {
                    _IsSQLAuth = value;
                    base.RaisePropertyChanged("IsSQLAuth");
                }
            }
        }

        private bool? _IsWindowsAuth = true;
        public bool? IsWindowsAuth
        {
            get { return _IsWindowsAuth; }
            set
            {
                if (_IsWindowsAuth != value)
                {
                    _IsWindowsAuth = value;
                    base.RaisePropertyChanged("IsWindowsAuth");
                }
            }
        }

        private string _SQLUsername;
        public string SQLUsername
        {
            get { return _SQLUsername; }
            set { _SQLUsername = value; base.RaisePropertyChanged("SQLUsername"); }
        }


        /// <summary>
        /// Derived from AppendPDF. The AppendPDF setter raises the change notice for this property.
        /// </summary>
        public bool AreWeGeneratingPDFs
        {
            get
            {
                return AppendPDF.Value;
            }
        }

        /// <summary>
        /// These PDF options are handed to every row's export. The constructor presets PDF format
        /// with activity status, history and images, excludes the simulation parts, and does not
        /// open the file afterwards.
        /// </summary>
        public Exporting.ExportWindowsAndOptions.ActivityDetailsExportOptions_VM vm_ActivityPDF { get; set; }

        /// <summary>
        /// Starts hidden. The finally block in GoAsync shows it whether the export succeeded or
        /// threw.
        /// </summary>
        private Visibility _CloseVisibility = System.Windows.Visibility.Hidden;
        public Visibility CloseVisibility
        {
            get { return _CloseVisibility; }
            set { _CloseVisibility = value; base.RaisePropertyChanged("CloseVisibility"); }
        }


        private Visibility _GoVisibility;
        public Visibility GoVisibility
        {
            get { return _GoVisibility; }
            set { _GoVisibility = value; base.RaisePropertyChanged("GoVisibility"); }
        }

        private bool _IsGoEnabled;
        public bool IsGoEnabled
        {
            get { return _IsGoEnabled; }
            set { _IsGoEnabled = value; base.RaisePropertyChanged("IsGoEnabled"); }
        }


        private string _ResultsCaption;
        public string ResultsCaption
        {
            get { return _ResultsCaption; }
            set { _ResultsCaption = value; base.RaisePropertyChanged("ResultsCaption"); }
        }

        private Visibility _UserOptionsVisible;
        public Visibility UserOptionsVisible
        {
            get { return _UserOptionsVisible; }
            set
            {
                _UserOptionsVisible = value;
                base.RaisePropertyChanged("UserOptionsVisible");
            }
        }

        private Visibility _ResultsVisible;
        public Visibility ResultsVisible
        {
            get { return _ResultsVisible; }
            set
            {
                _ResultsVisible = value;
                base.RaisePropertyChanged("ResultsVisible");
            }
        }

        private Visibility _RaisedAndUnlinkedVisibility;
        public Visibility RaisedAndUnlinkedVisibility
        {
            get { return _RaisedAndUnlinkedVisibility; }
            set
            {
                _RaisedAndUnlinkedVisibility = value;
                base.RaisePropertyChanged("RaisedAndUnlinkedVisibility");
            }
        }

        /// <summary>
        /// A plain auto-property with no notification, so Init raises its change event by hand
        /// after setting it.
        /// </summary>
        public string RaisedAndUnlinkedCaption1 { get; set; }


        /// <summary>
        /// One item per activity that Init matched to a query row, numbered from 1. Items are
        /// always added on the dispatcher thread.
        /// </summary>
        public ObservableCollection<ApiExportRowItem_VM> RowResults { get; set; }
        #endregion


        /// <summary>
        /// Shows a loading progress banner until Init hides it. The three collections are created
        /// here, before any binding, so the option setters always find RowResults non-null.
        /// </summary>
        public ExportToDADApi_VM() : base()
        {
            base.ProgressHeader = "Loading";
            base.ProgressCaption = "Loading, please wait...";
            base.ProgressVisibility = Visibility.Visible;
            LayerItems = new ObservableCollection<XObj>();
            TagFieldItems = new ObservableCollection<ComboBoxItem>();
            RowResults = new ObservableCollection<ApiExportRowItem_VM>();
            vm_ActivityPDF = new Exporting.ExportWindowsAndOptions.ActivityDetailsExportOptions_VM()
            {
                fileFormat = Exporting.ExportWindowsAndOptions.BaseExportOptions_VM.FileFormats.PDF,
                IsActivityStatusChecked = true,
                IsActivityHistoryChecked = true,
                IsActivityImagesChecked = true,
                IsSimRefPdfsChecked = false,
                IsSimSavedLayoutChecked = false,
                IsSimImageChecked = false,
                OpenFileAfterExport = false
            };
        }

        /// <summary>
        /// Steps run in this order: reset visibility and captions, collect the ids of the
        /// template-attribute columns, load the attribute links, load the layers and the tag-field
        /// list, then build one row per activity. It finishes by applying IgnoreTheseActivities.
        /// Activities with no matching query row are skipped without a row.
        /// </summary>
        public async Task Init(List<ActivityInstance> ais, QueryAE_Base qq, QueryResults qr)
        {
            IsGoEnabled = true;
            UserOptionsVisible = Visibility.Visible;
            RaisedAndUnlinkedVisibility = Visibility.Hidden;
            ResultsVisible = Visibility.Hidden;
            UpdateAttributeDataEnabled = false;
            ResultsCaption = "Export Plan";
            base.ProgressHeader = "Exporting";
            base.ProgressCaption = "Export in progress...";
            base.ProgressVisibility = Visibility.Hidden;

            // Only TemplateAttributeData columns count. Their UniqueIds are the AE-side ids used
            // to ask for links to external attributes.
            List<int> uids = new List<int>();
            foreach (var item in qq.Columns)
            {
                if (item.colType == QueryColumn.ColTypes.TemplateAttributeData) { uids.Add(item.qab.UniqueId); }
            }

            // Cleared first so that a repeated Init does not keep links from an earlier query.
            // Null here means no links, and GetAttribPairsForRow then returns null for every row.
            linkedAttributes = null;
            var RelChildMatches = await Tools.AE.GetRelChildMatchesAsync((int)RelTypes.Attribute_WorldAttribute, uids);
            if (RelChildMatches != null && RelChildMatches.Count > 0)
            {
                linkedAttributes = new List<Rel_Attribute_WorldAttribute>();
                foreach (Rel_Attribute_WorldAttribute rel in RelChildMatches)
                {
                    // Only links with a non-negative external id are kept. If none are kept,
                    // attribute updating stays disabled.
                    if (rel.idE >= 0)
                    {
                        linkedAttributes.Add(rel);
                    }
                }
                if (linkedAttributes.Count > 0)
                {
                    UpdateAttributeDataEnabled = true;
                }
            }


            var layersResult = await GeneralContext.Tools.Execute(
                new GetLayersTool(),
                new GetLayersInput());

            // A failed tool call and a successful call with a null value both give an empty list.
            // GoAsync then refuses to export and shows its error dialog.
            List<XObj> layers = layersResult.Success ? (layersResult.Value ?? new List<XObj>()) : new List<XObj>();

            // LayerItems and TagFieldItems are bound to the UI, so they are changed through the
            // dispatcher. Invoke blocks until the change is done.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                LayerItems.Clear();
                foreach (var layer in layers) { LayerItems.Add(layer); }

                TagFieldItems.Clear();
                TagFieldItems.Add(new ComboBoxItem { Content = "Brief Description (from 'Applicable To' section when raising activities)" });
                SelectedTagFieldItemIndex = 0;
                SelectedLayerIndex = 0;
            }));


            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                RowResults.Clear();
                ResultsVisible = Visibility.Visible;
            }));


            // Row numbers advance only for activities found in the query results. For example, if
            // three activities come in and the second is not in the results, the rows are numbered
            // 1 and 2.
            int row = 1;
            CachedImages ci = new CachedImages();
            int xo_id = 0;                                      // for the export, we need an id and a tag
            string xo_tag = "";

            // The query rows are put in column and status-view order once. Each activity is then
            // found by id, and the first match wins.
            var orderedResultList = qr.OrderedResultList(qq.Columns, Desktop.Spreadsheet.EditorGridInterop.StatusViews());
            int unlinkedCount = 0;
            foreach (var ai in ais)
            {
                try
                {
                    var qrr = orderedResultList.FirstOrDefault(q => q.ai.id == ai.id);
                    if (qrr != null)
                    {
                        // Reset for every activity so that an unlinked row never inherits the id
                        // or tag of the row before it.
                        xo_id = 0;
                        xo_tag = "";
                        // A row counts as linked when it has an object with a positive id. For
                        // example, an object with id 42 gives xo_id 42 and an empty tag. With no
                        // object, xo_id is 0, the activity is counted as unlinked, and the tag
                        // comes from its system data.
                        if (qrr.xo != null && qrr.xo.id > 0)
                        {
                            xo_id = qrr.xo.id;
                        }
                        else
                        {
                            unlinkedCount += 1;

                            // The system data records are fetched and stored back on the activity.
                            // The tag is read from the record at index 6, and a null record leaves
                            // the tag empty.
                            var getSysDataRecsResults = await Tools.AE.GetSystemDataRecsAsync(ai);
                            ai.SystemAtts = getSysDataRecsResults;
                            DataRec dr = ai.SystemAtts[6].DataRec;
                            if (dr != null) { xo_tag= dr.vString(); }
                        }
                        // The attribute pairs are attached right after the row is built. They stay
                        // null when Init found no attribute links.
                        var item = new ApiExportRowItem_VM(ci, row, ai, xo_id, xo_tag, qrr.rs_id);
                        //31/08/2026 add in any relevant attributes
                        item.dataLakeRow.attribs_id_value = GetAttribPairsForRow(qq, qr, qrr);

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            RowResults.Add(item);
                        }));
                        row += 1;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // The banner and caption appear only when at least one unlinked activity was found.
            // Otherwise the banner stays hidden, as set at the top of Init.
            if (unlinkedCount > 0)
            {
                RaisedAndUnlinkedVisibility = Visibility.Visible;
                RaisedAndUnlinkedCaption1 = $"There are {unlinkedCount} activities that have not been linked to dad objects.";
                base.RaisePropertyChanged("RaisedAndUnlinkedCaption1");
            }
            // Applied last, after every row exists, so the setter's loop reaches all rows: Create
            // becomes Invalid and every unlinked row is ignored.
            IgnoreTheseActivities = true;
        }


        /// <summary>
        /// Rows are exported one at a time in collection order, each awaited before the next. Each
        /// row's ErrorsVis is collected into a single completed or completed-with-errors dialog. An
        /// exception from any row ends the loop, so rows after it are not exported, and only the
        /// failure dialog is shown.
        /// </summary>
        public async Task GoAsync(QueryResults qr)
        {
            // This guard runs before anything changes, because LayerItems[SelectedLayerIndex]
            // would throw on an empty list. The user gets an explanation instead.
            if (LayerItems == null || LayerItems.Count == 0)
            {
                WpfInterop.Display2.ErrorDialog(
                    "Cannot export",
                    "No DAD design layers are visible to you on this project, " +
                    "and an export needs one.\n\n" +
                    "Every export path — including attribute-only exports — is " +
                    "scoped to a layer. The layer list comes from dad.layer.list, " +
                    "which asks DAD to honour the connecting identity's permissions, " +
                    "so an empty list means DAD is returning no layers for this " +
                    "connection.\n\n" +
                    "Ask whoever administers the DAD database to check the layer " +
                    "permissions for this project's connection. Nothing has been " +
                    "exported.");
                return;
            }
            ResultsCaption = "Export Results";  // so users know results caption logic is different.
            base.ProgressVisibility = Visibility.Visible;
            // all this within a try loop in case something goes wrong.
            bool errorsFound = false;
            bool processAndReturnImportResults = true;
            try
            {
                // One layer is chosen for the whole run and applies to every row.
                XObj layer = LayerItems[SelectedLayerIndex];

                foreach (ApiExportRowItem_VM rr in RowResults)
                {
                    // The attribute export follows the global option. The row's Attrib status only
                    // controls how that option is displayed.
                    rr.dataLakeRow.DoAttribExport = UpdateAttributeData.Value;
                    // For example, a linked row with xo_id 42 gets false even when
                    // CreateComponentAlways is on. An unlinked row that is still ignored also gets
                    // false.
                    rr.dataLakeRow.DoCreations = CreateComponentAlways == true && rr.IsIgnored == false && rr.dataLakeRow.xo_id == 0;

                    // Path is only carried on a row whose DadPath is meaningful —
                    // a creation row or an explicit Location-folder dad.path.set.
                    // For everything else these are empty and the procedures do
                    // not touch the path.
                    string locFolder = DadFolderPathRules.ForRow(
                        LocationFolderPath, rr.dataLakeRow.DoCreations);
                    // Both folder paths pass through the same rule with the row's creation flag,
                    // so the rule decides per row whether a path is sent or left empty.
                    string typeFolder = DadFolderPathRules.ForRow(
                        TypeFolderPath, rr.dataLakeRow.DoCreations);

                    await rr.DoApiExportAsync(processAndReturnImportResults, layer, vm_ActivityPDF, AppendPDF.Value, ImportAttachments.Value, locFolder, typeFolder);
                    // Errors are read from the row's error visibility, which its export sets. Rows
                    // that fail this way do not stop the loop.
                    if (rr.ErrorsVis == Visibility.Visible) { errorsFound = true; }
                }

                // With processAndReturnImportResults true, each row's export is asked to process
                // and return its import results itself, and this batch post-processing step is
                // skipped.
                if (!processAndReturnImportResults) { await PostProcessAllRowResults(); }
            }
            catch (Exception ex)
            {
                WpfInterop.Display2.ErrorDialog(
                    "Export failed",
                    "The export to DAD failed and nothing was exported.\n\n" + ex.Message);
                // Returning inside catch still runs the finally block, which hides progress and
                // shows Close. The completion dialogs after the try are skipped.
                ResultsCaption = "Export failed";
                return;
            }
            finally
            {
                base.ProgressVisibility = Visibility.Collapsed;
                CloseVisibility = Visibility.Visible;
            }

            if (errorsFound) { WpfInterop.Display2.ErrorDialog("Completed (with errors)", "The export to dad process has completed with errors."); }
            else { WpfInterop.Display2.MessageDialog("Complete", "The export to dad process has completed.");  }
        }

        /// <summary>
        /// Filled by Init and read by GetAttribPairsForRow while Init builds the rows. Each entry
        /// pairs an AE attribute id (idP) with an external one (idE).
        /// </summary>
        List<Rel_Attribute_WorldAttribute> linkedAttributes;
        private const int col_Identifier = 0;
        private const int col_Tag = 1;
        /// <summary>
        /// For each link, this finds the first template-attribute column whose UniqueId equals idP,
        /// reads that column's value in the row, and adds the pair (idE, value). It returns null
        /// when there are no links, and an empty list when no link matches a column or every value
        /// is null. For example, a link with idP 15 and idE 300 and a column 15 holding "A1" gives
        /// (300, "A1").
        /// </summary>
        private List<Tuple2_IntString> GetAttribPairsForRow(QueryAE_Base qq, QueryResults qr, QueryRowRecord qrr)
        {
            if (linkedAttributes == null || linkedAttributes.Count == 0) { return null; }

            List<Tuple2_IntString> retval = new();
            int idP = 0;                // id of the AE attribute
            int idE = 0;                // id of the external attribute
            string v = "";
            foreach (var rr in linkedAttributes)        // linkedAttributes contains a list of the attribs where AE matches external
            {
                idP = rr.idP;           // this is the id of the AE attribute
                idE = rr.idE;           // this is the equivalent id in external land

                // find this in the spreadsheet columns
                QueryColumn qc_match = null;
                // The first matching column is used. Links whose attribute is not a column in the
                // query are skipped.
                foreach (QueryColumn qc in qq.Columns)
                {
                    if (qc.colType == QueryColumn.ColTypes.TemplateAttributeData && qc.qab.UniqueId == idP)
                    {
                        qc_match = qc;
                        break;
                    }
                }

                if (qc_match != null)
                {
                    v = GetValueForRowColumn(qq, qr, qc_match, qrr);
                    // A null value drops the pair entirely, so a row never sends an external
                    // attribute without a value.
                    if (v != null)
                        { retval.Add(new Tuple2_IntString(idE, v)); }         // external attribute id and the corresponding value to display
                }
            }
            return retval;
        }

        /// <summary>
        /// This walks the columns in query order with two cursors. iData counts the columns that
        /// have an entry in qrr.dataRecs (template attribute data and server-side general data).
        /// piData counts the WorldDataSource columns, which index into qrr.pe.data. The cursors
        /// only line up if they skip exactly the columns that have no entry in those arrays. For
        /// example, with the columns Icon, Description, attribute A, client-side general and
        /// attribute B, attribute B reads dataRecs[1].
        /// </summary>
        private string GetValueForRowColumn(
            QueryAE_Base qq,
            QueryResults qr,
            QueryColumn qc_match,
            QueryRowRecord qrr)
        {

            int iData = 0;                                  // pointer to data array in qrr
            int piData = 0;                                 // pointer to pick list data in qrr
            try
            {
                // Icon and Description columns return or continue before either cursor moves,
                // because they have no slot in either array.
                foreach (var qc in qq.Columns)
                {
                    // Icon columns carry no
                    // underlying AE data — value cannot be obtained.
                    if (qc.colType == QueryColumn.ColTypes.Icon) { continue; }

                    if (qc.colType == QueryColumn.ColTypes.Description)
                    {
                        // A Description column takes its value from the activity itself, not from
                        // the data arrays.
                        if (qc == qc_match) { return qrr.ai.D; }
                    }
                    else
                    {
                        bool go = true;
                        // Client-side general columns set go to false, so neither cursor moves for
                        // them.
                        if (qc.colType == QueryColumn.ColTypes.GeneralData && qc.qab is QueryAttributeGeneral)
                        {
                            QueryAttributeGeneral qatt = (QueryAttributeGeneral)qc.qab;
                            // client side generic columns have no entry in the data array
                            if (QueryColumn.IsClientSide(qatt.gd)) { go = false; }
                        }

                        if (go)                                                                                 // if it has a corresponding query record in the 2nd list
                        {
                            if (qc.colType == QueryColumn.ColTypes.TemplateAttributeData || qc.colType == QueryColumn.ColTypes.GeneralData)
                            {
                                if (qc == qc_match)
                                {
                                    var dr = qrr.dataRecs[iData];
                                    // A missing record, or one whose idD is not positive, gives
                                    // null, and the caller then drops the pair.
                                    if (dr != null && dr.idD > 0)
                                    {
                                        if (dr.dt == DataAtt.DataTypes.GeoCoords)
                                        {
                                            // Only the labels are removed from geo coordinates.
                                            // The numbers and whatever separators vString places
                                            // between them are kept.
                                            string s = dr.vString().Replace("Latitude: ", "").Replace("Longitude: ", "").Replace("Altitude: ", "");

                                            return s;
                                        }
                                        else
                                        {
                                            return dr.vString();
                                        }
                                    }
                                    else { return null; }
                                }
                                // The cursor moves only after a non-matching data column, so the
                                // matching column reads the slot at the current count.
                                iData += 1;
                            }
                            else if (qc.colType == QueryColumn.ColTypes.WorldDataSource)
                            {
                                if (qc == qc_match)
                                {
                                    // The null-conditionals give null when pe or the element is
                                    // null. An index past the end of data is not guarded against.
                                    return qrr.pe?.data[piData]?.v;
                                }
                                piData += 1;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            // Reached when qc_match is not among the columns, or is of a type that none of the
            // branches above handle.
            return null;
        }

        /// <summary>
        /// Passes all export results to the post processing tool.
        /// </summary>
        /// <returns></returns>
        public async Task PostProcessAllRowResults()
        {
            // The input passes null to ProcessImportInput, and the tool result is not read here.
            var r = await GeneralContext.Tools.Execute(
                new ProcessImportTool(),
                new ProcessImportInput(null));
        }



    }

    /// <summary>
    /// Five flags encode one status. A0 means the option applies, A1 planned, A4 in progress, A2
    /// success and A3 fail. Views bind each flag to its own indicator, and only UpdateStatus moves
    /// between the states.
    /// </summary>
    public class StatusItem_VM : Base_VM
    {
        #region private
        public enum OptionStatus { Invalid, // transparent = invalid
            Planned, 
            Success,
            Fail,
            InProgress
        }
        private Visibility _A0 = Visibility.Hidden;
        private Visibility _A1 = Visibility.Hidden;
        private Visibility _A2 = Visibility.Hidden;
        private Visibility _A3 = Visibility.Hidden;
        private Visibility _A4 = Visibility.Hidden;
        #endregion

        #region properties
        public Visibility A0
        {
            get { return _A0; }
            set
            {
                _A0 = value;
                base.RaisePropertyChanged("A0");
            }
        }

        public Visibility A1
        {
            get { return _A1; }
            set
            {
                _A1 = value;
                base.RaisePropertyChanged("A1");
            }
        }

        public Visibility A2
        {
            get { return _A2; }
            set
            {
                _A2 = value;
                base.RaisePropertyChanged("A2");
            }
        }

        public Visibility A3
        {
            get { return _A3; }
            set
            {
                _A3 = value;
                base.RaisePropertyChanged("A3");
            }
        }

        public Visibility A4
        {
            get { return _A4; }
            set
            {
                _A4 = value;
                base.RaisePropertyChanged("A4");
            }
        }

        /// <summary>
        /// True until the item is invalidated. A Planned update makes it true again.
        /// </summary>
        public bool IsVisible
        {
            get { return A0 == Visibility.Visible; }
        }
        #endregion

        /// <summary>
        /// A new item starts as applicable with no state flag shown. It is neither planned nor in
        /// progress.
        /// </summary>
        public StatusItem_VM() : base()
        {
            A0 = Visibility.Visible;
            A1 = Visibility.Hidden;
            A2 = Visibility.Hidden;
            A3 = Visibility.Hidden;
            A4 = Visibility.Hidden;
        }

        /// <summary>
        /// Invalid hides only A0 and leaves the other flags as they are. Planned shows A0 and A1
        /// and does not clear A2, A3 or A4.
        /// </summary>
        public void UpdateStatus(OptionStatus newStatus)
        {
            // if we do not have a status go invalid
            if (newStatus == OptionStatus.Invalid) { A0 = Visibility.Hidden; }

            // if we change to planned retry the export
            else if (newStatus == OptionStatus.Planned)
            {
                // Setting A0 here brings an invalidated item back into play, so later InProgress
                // and result updates are accepted again.
                A0 = Visibility.Visible;
                A1 = Visibility.Visible;
            }

            // we are exporting
            else
            {
                // Once A0 is hidden, InProgress, Success and Fail are all ignored.
                if (A0 != Visibility.Hidden)
                {
                    // change to in progress
                    if (newStatus == OptionStatus.InProgress)
                    {
                        // only update the state if still planned
                        if (A1 == Visibility.Visible)
                        {
                            // The move from planned to in progress happens only if A1 is showing.
                            // For example, Planned then InProgress then Success shows A1, then A4
                            // with A1 hidden, then A2 with A4 hidden.
                            A1 = Visibility.Hidden;
                            A4 = Visibility.Visible;
                        }
                    }

                    // or a result has been returned
                    else if (newStatus == OptionStatus.Fail || newStatus == OptionStatus.Success)
                    {
                        // only update the state if still in progress
                        if (A4 == Visibility.Visible)
                        {
                            // A result is accepted only from in progress. A Success or Fail that
                            // arrives without an earlier InProgress leaves the flags unchanged.
                            A4 = Visibility.Hidden;
                            if (newStatus == OptionStatus.Success) { A2 = Visibility.Visible; }
                            else if (newStatus == OptionStatus.Fail) { A3 = Visibility.Visible; }
                        }
                    }
                }
            }
        }
    }
}
