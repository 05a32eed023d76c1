/*
 * View model for exporting activity query results to DAD through its API. Init collects the
 * query's attribute columns that have external links, loads the layers, and builds one
 * ApiExportRowItem_VM for each activity that has a matching result row, counting the rows with no
 * linked object. The option properties share RowResults: their setters push a Planned or Invalid
 * status into the matching StatusItem_VM of each row already in the list, so they only reach rows
 * that Init has added. GoAsync then exports the rows one at a time with the chosen layer and
 * options, and reports completion or errors.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.Exporting.ExportWindowsAndOptions;
using Telbevex.Ext.ADO.DataInterfaces;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static Telbevex.TrafficRouter.DesktopAE.RelCalls;
using static Telbevex.TrafficRouter.DesktopDAD.ExportToDADCalls;
using static Telbevex.TrafficRouter.DesktopDAD.GeneralCalls;

namespace Telbevex.Desktop.SimUiInterop.ViewModels {
    public class ExportToDADApi_VM : Base_VM {
        #region props

        private bool? _IgnoreTheseActivities = false;
        public bool? IgnoreTheseActivities {
            get { return _IgnoreTheseActivities; }
            set {
                _IgnoreTheseActivities = value;
                // Only a true value changes the rows. It collapses the create options, marks every
                // row's Create status Invalid, and sets rows with no linked object (xo_id 0) to
                // ignored. Setting false leaves the rows as they were.
                if (value.GetValueOrDefault()) {
                    CreateOptionsVisibility = System.Windows.Visibility.Collapsed;
                    if (RowResults != null) {
                        foreach (var row in RowResults) {
                            row.Create.UpdateStatus(StatusItem_VM.OptionStatus.Invalid);
                            if (row.dataLakeRow.xo_id == 0) {
                                row.IsIgnored = true;
                            }
                        }
                    }
                }

                RaisePropertyChanged("IgnoreTheseActivities");
            }
        }

        private bool? _CreateComponentAlways = false;
        public bool? CreateComponentAlways {
            get { return _CreateComponentAlways; }
            set {
                _CreateComponentAlways = value;
                // When true, this shows the create options. For unlinked rows only (xo_id 0), it
                // plans the Create step and clears IsIgnored, which undoes what
                // IgnoreTheseActivities did to them. Linked rows are left as they are, and setting
                // false changes nothing.
                if (value.GetValueOrDefault()) {
                    CreateOptionsVisibility = System.Windows.Visibility.Visible;
                    if (RowResults != null) {
                        foreach (var row in RowResults) {
                            if (row.dataLakeRow.xo_id == 0) {
                                row.Create.UpdateStatus(StatusItem_VM.OptionStatus.Planned);
                                row.IsIgnored = false;
                            }
                        }
                    }
                }

                RaisePropertyChanged("CreateComponentAlways");
            }
        }

        private System.Windows.Visibility _CreateOptionsVisibility;
        public System.Windows.Visibility CreateOptionsVisibility {
            get { return _CreateOptionsVisibility; }
            set {
                _CreateOptionsVisibility = value;
                RaisePropertyChanged("CreateOptionsVisibility");
            }
        }

        public ObservableCollection<XObj> LayerItems { get; set; }

        private int _SelectedLayerIndex;
        /// <summary>
        /// GoAsync reads LayerItems at this index, so the index must be in range when Go is
        /// pressed. Init resets it to 0.
        /// </summary>
        public int SelectedLayerIndex {
            get { return _SelectedLayerIndex; }
            set {
                _SelectedLayerIndex = value;
                RaisePropertyChanged("SelectedLayerIndex");
            }
        }

        public ObservableCollection<ComboBoxItem> TagFieldItems { get; set; }

        private int _SelectedTagFieldItemIndex;
        /// <summary>
        /// Init puts a single entry into TagFieldItems and selects it, so this index is 0 after
        /// Init.
        /// </summary>
        public int SelectedTagFieldItemIndex {
            get { return _SelectedTagFieldItemIndex; }
            set {
                _SelectedTagFieldItemIndex = value;
                RaisePropertyChanged("SelectedTagFieldItemIndex");
            }
        }

        private bool? _AppendPDF = false;
        public bool? AppendPDF {
            get { return _AppendPDF; }
            set {
                bool? oldValue = _AppendPDF;
                bool? newValue = value;
                // Rows are touched only on an actual change, so setting the same value again
                // leaves their Pdf statuses alone. AreWeGeneratingPDFs is raised as well because
                // it is derived from this flag.
                if (oldValue != newValue) {
                    _AppendPDF = value;
                    RaisePropertyChanged("AppendPDF");
                    RaisePropertyChanged("AreWeGeneratingPDFs");
                    if (RowResults != null) {
                        foreach (var row in RowResults) {
                            if (_AppendPDF.GetValueOrDefault()) {
                                row.Pdf.UpdateStatus(StatusItem_VM.OptionStatus.Planned);
                            } else {
                                row.Pdf.UpdateStatus(StatusItem_VM.OptionStatus.Invalid);
                            }
                        }
                    }
                }
            }
        }

        private bool? _ImportAttachments = false;
        public bool? ImportAttachments {
            get { return _ImportAttachments; }
            set {
                bool? oldValue = _ImportAttachments;
                bool? newValue = value;
                // This follows the same change guard as AppendPDF, applied to each row's Attach
                // status.
                if (oldValue != newValue) {
                    _ImportAttachments = value;
                    RaisePropertyChanged("ImportAttachments");
                    if (RowResults != null) {
                        foreach (var row in RowResults) {
                            if (_ImportAttachments.GetValueOrDefault()) {
                                row.Attach.UpdateStatus(StatusItem_VM.OptionStatus.Planned);
                            } else {
                                row.Attach.UpdateStatus(StatusItem_VM.OptionStatus.Invalid);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Init sets this only when at least one attribute column of the query has an external link
        /// that survives the idE filter.
        /// </summary>
        private bool? _UpdateAttributeDataEnabled = false;
        public bool? UpdateAttributeDataEnabled {
            get { return _UpdateAttributeDataEnabled; }
            set {
                _UpdateAttributeDataEnabled = value;
                RaisePropertyChanged("UpdateAttributeDataEnabled");
            }
        }
        private bool? _UpdateAttributeData = false;
        public bool? UpdateAttributeData {
            get { return _UpdateAttributeData; }
            set {
                bool? oldValue = _UpdateAttributeData;
                bool? newValue = value;
                if (oldValue != newValue) {
                    _UpdateAttributeData = value;
                    RaisePropertyChanged("UpdateAttributeData");
                    if (RowResults != null) {
                        foreach (var row in RowResults) {
                            // A row is planned only when the option is on and the row has at least
                            // one attribute pair. GetAttribPairsForRow returns null when no links
                            // were kept, so such rows go Invalid. For example, a row whose pairs
                            // list is empty stays Invalid even with the option checked.
                            if (_UpdateAttributeData.GetValueOrDefault() && row.dataLakeRow.attribs_id_value != null && (row.dataLakeRow.attribs_id_value.Count > 0)) {
                                row.Attrib.UpdateStatus(StatusItem_VM.OptionStatus.Planned);
                            } else {
                                row.Attrib.UpdateStatus(StatusItem_VM.OptionStatus.Invalid);
                            }
                        }
                    }
                }
            }
        }

        public ActivityDetailsExportOptions_VM vm_ActivityPDF { get; set; }

        private bool? _ClientSpecialJalnoVikPDFtoTeamBinder_Checked = false;
        /// <summary>
        /// This and the attachments option below both drive the same Client_JalnoVik_TeamBinder
        /// status. Whichever was changed last wins.
        /// </summary>
        public bool? ClientSpecialJalnoVikPDFtoTeamBinder_Checked {
            get { return _ClientSpecialJalnoVikPDFtoTeamBinder_Checked; }
            set {
                bool? oldValue = _ClientSpecialJalnoVikPDFtoTeamBinder_Checked;
                bool? newValue = value;
                // This also raises AreWeGeneratingPDFs, because that getter reads this flag.
                if (oldValue != newValue) {
                    _ClientSpecialJalnoVikPDFtoTeamBinder_Checked = value;
                    RaisePropertyChanged("ClientSpecialJalnoVikPDFtoTeamBinder_Checked");
                    RaisePropertyChanged("AreWeGeneratingPDFs");
                    if (RowResults != null) {
                        foreach (var row in RowResults) {
                            if (_ClientSpecialJalnoVikPDFtoTeamBinder_Checked.GetValueOrDefault()) {
                                row.Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Planned);
                            } else {
                                row.Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Invalid);
                            }
                        }
                    }
                }
            }
        }
        public bool ClientSpecialJalnoVikPDFtoTeamBinder_Visible {
            get {
                if (App.CurrentScopeContainer.cap.project.id != 12791) return false;//12791 is the client-specific project
                // Returns true only for the CSA and DSA roles within that project. The value is
                // computed on each read, and no change notification is raised for it.
                switch (App.CurrentRole) {
                case Telbevex.Base.TelbevexConstants.TelbevexRoles.CSA:
                case Telbevex.Base.TelbevexConstants.TelbevexRoles.DSA:
                    return true;
                }
                return false;
            }
        }

        private bool? _ClientSpecialJalnoVikAttachmentstoTeamBinder_Checked = false;
        public bool? ClientSpecialJalnoVikAttachmentstoTeamBinder_Checked {
            get { return _ClientSpecialJalnoVikAttachmentstoTeamBinder_Checked; }
            set {
                bool? oldValue = _ClientSpecialJalnoVikAttachmentstoTeamBinder_Checked;
                bool? newValue = value;
                // Unlike the PDF variant, this setter does not raise AreWeGeneratingPDFs.
                if (oldValue != newValue) {
                    _ClientSpecialJalnoVikAttachmentstoTeamBinder_Checked = value;
                    RaisePropertyChanged("ClientSpecialJalnoVikAttachmentstoTeamBinder_Checked");
                    if (RowResults != null) {
                        foreach (var row in RowResults) {
                            if (_ClientSpecialJalnoVikAttachmentstoTeamBinder_Checked.GetValueOrDefault()) {
                                row.Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Planned);
                            } else {
                                row.Client_JalnoVik_TeamBinder.UpdateStatus(StatusItem_VM.OptionStatus.Invalid);
                            }
                        }
                    }
                }
            }
        }
        public bool ClientSpecialJalnoVikAttachmentstoTeamBinder_Visible {
            get {
                // This uses the same project and role rule as
                // ClientSpecialJalnoVikPDFtoTeamBinder_Visible.
                if (App.CurrentScopeContainer.cap.project.id != 12791) return false;//12791 is the client-specific project
                switch (App.CurrentRole) {
                case Telbevex.Base.TelbevexConstants.TelbevexRoles.CSA:
                case Telbevex.Base.TelbevexConstants.TelbevexRoles.DSA:
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// IsSQLAuth and IsWindowsAuth are separate flags that default to false and true. Neither
        /// setter changes the other.
        /// </summary>
        private bool? _IsSQLAuth = false;
        public bool? IsSQLAuth {
            get { return _IsSQLAuth; }
            set {
                bool? oldValue = _IsSQLAuth;
                bool? newValue = value;
                if (oldValue != newValue) {
                    _IsSQLAuth = value;
                    RaisePropertyChanged("IsSQLAuth");
                }
            }
        }

        private bool? _IsWindowsAuth = true;
        public bool? IsWindowsAuth {
            get { return _IsWindowsAuth; }
            set {
                bool? oldValue = _IsWindowsAuth;
                bool? newValue = value;
                if (oldValue != newValue) {
                    _IsWindowsAuth = value;
                    RaisePropertyChanged("IsWindowsAuth");
                }
            }
        }

        private string _SQLUsername;
        public string SQLUsername {
            get { return _SQLUsername; }
            set {
                _SQLUsername = value;
                RaisePropertyChanged("SQLUsername");
            }
        }

        /// <summary>
        /// Returns true when either AppendPDF or the client-special PDF option is checked, and both
        /// of those setters raise change notification for this property. It reads .Value, so both
        /// flags must be non-null here.
        /// </summary>
        public bool AreWeGeneratingPDFs {
            get {
                if (AppendPDF.Value) {
                    return true;
                }
                return ClientSpecialJalnoVikPDFtoTeamBinder_Checked.Value;
            }
        }

        /// <summary>
        /// Starts collapsed. GoAsync's finally block shows it whether or not the export succeeded.
        /// </summary>
        private Visibility _CloseVisibility = Visibility.Collapsed;
        public Visibility CloseVisibility {
            get { return _CloseVisibility; }
            set {
                _CloseVisibility = value;
                RaisePropertyChanged("CloseVisibility");
            }
        }

        private Visibility _GoVisibility;
        public Visibility GoVisibility {
            get { return _GoVisibility; }
            set {
                _GoVisibility = value;
                RaisePropertyChanged("GoVisibility");
            }
        }


        private bool _IsGoEnabled;
        public bool IsGoEnabled {
            get { return _IsGoEnabled; }
            set {
                _IsGoEnabled = value;
                RaisePropertyChanged("IsGoEnabled");
            }
        }

        private string _ResultsCaption;
        public string ResultsCaption {
            get { return _ResultsCaption; }
            set {
                _ResultsCaption = value;
                RaisePropertyChanged("ResultsCaption");
            }
        }

        private Visibility _UserOptionsVisible;
        public Visibility UserOptionsVisible {
            get { return _UserOptionsVisible; }
            set {
                _UserOptionsVisible = value;
                RaisePropertyChanged("UserOptionsVisible");
            }
        }

        private Visibility _ResultsVisible;
        public Visibility ResultsVisible {
            get { return _ResultsVisible; }
            set {
                _ResultsVisible = value;
                RaisePropertyChanged("ResultsVisible");
            }
        }

        private Visibility _RaisedAndUnlinkedVisibility;
        public Visibility RaisedAndUnlinkedVisibility {
            get { return _RaisedAndUnlinkedVisibility; }
            set {
                _RaisedAndUnlinkedVisibility = value;
                RaisePropertyChanged("RaisedAndUnlinkedVisibility");
            }
        }
        public string RaisedAndUnlinkedCaption1 { get; set; }

        /// <summary>
        /// Holds one entry per activity that has a matching query row, filled on the UI dispatcher
        /// by Init. The option setters iterate it, and GoAsync exports the rows in this order.
        /// </summary>
        public ObservableCollection<ApiExportRowItem_VM> RowResults { get; set; }
        #endregion

        #region construct init
        /// <summary>
        /// Starts in a loading state, and Init later replaces the progress text and hides it.
        /// vm_ActivityPDF preconfigures the PDF passed to every row's export: status, history and
        /// images are included, referenced PDFs and the saved layout and image are left out, and
        /// the file is not opened afterwards.
        /// </summary>
        public ExportToDADApi_VM() {
            ProgressHeader = @"Loading";
            ProgressCaption = "Loading, please wait...";
            ProgressVisibility = Visibility.Visible;

            LayerItems = new ObservableCollection<XObj>();
            TagFieldItems = new ObservableCollection<ComboBoxItem>();
            RowResults = new ObservableCollection<ApiExportRowItem_VM>();

            vm_ActivityPDF = new ActivityDetailsExportOptions_VM() {
                fileFormat = ActivityDetailsExportOptions_VM.FileFormats.PDF,

                IsActivityStatusChecked = true,
                IsActivityHistoryChecked = true,
                IsActivityImagesChecked = true,

                IsSimRefPdfsChecked = false,

                IsSimSavedLayoutChecked = false,
                IsSimImageChecked = false,

                OpenFileAfterExport = false,
            };
        }

        /// <summary>
        /// Fills the layer and tag lists and RowResults from the activity list and its query
        /// results. The row loop awaits one activity at a time.
        /// </summary>
        public async Task Init(Telbevex.TrafficRouter.DesktopAE.PipelineDesktopAE pipeline, List<ActivityInstance> ais, QueryAE_Base qq, QueryResults qr) {
            // Resets the dialog to its options view before loading. The progress text is set now
            // for the later export but stays hidden.
            IsGoEnabled = true;
            UserOptionsVisible = Visibility.Visible;
            RaisedAndUnlinkedVisibility = Visibility.Collapsed;
            ResultsVisible = Visibility.Collapsed;
            UpdateAttributeDataEnabled = false;
            ResultsCaption = "Export Plan";

            ProgressHeader = @"Exporting";
            ProgressCaption = "Export in progress...";
            ProgressVisibility = Visibility.Collapsed;

            //------------ get attribute columns
            List<int> attribUIds = new List<int>();
            // Collects the UniqueId of every attribute column. The link lookup matches against
            // these ids, and GetAttribPairsForRow later maps each link back to its column by the
            // same id.
            foreach (QueryColumn qc in qq.Columns) {
                if (qc.colType == QueryColumn.ColTypes.Attribute) {
                    attribUIds.Add(qc.qab.UniqueId);
                }
            }
            // Cleared first so that, when no links come back, nothing from an earlier Init
            // remains.
            linkedAttributes = null;
            var rels = await GetChildMatches(pipeline, 62, attribUIds);
            if (rels != null && rels.Count > 0) {
                linkedAttributes = new List<Rel_Attribute_ExternalAttribute>();
                foreach (Rel_Attribute_ExternalAttribute r in rels) {
                    // Only links with idE of 0 or more are kept, and idE becomes the external id
                    // in each attribute pair. The update-attributes option is enabled only when at
                    // least one link survives.
                    if (r.idE >= 0) {
                        linkedAttributes.Add(r);
                    }
                }
                if (linkedAttributes.Count > 0) {
                    UpdateAttributeDataEnabled = true;
                }
            }


            var retVal = await GetLayers_v130(GeneralContext.pipeDAD);
            List<XObj> layers = retVal;

            // LayerItems and TagFieldItems are bound collections, so they are changed through the
            // dispatcher on the UI thread. The first layer and the single tag option are
            // preselected by index 0.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                LayerItems.Clear();
                foreach (var layerItem in layers) {
                    LayerItems.Add(layerItem);
                }

                TagFieldItems.Clear();
                TagFieldItems.Add(new ComboBoxItem() { Content = "Brief Description (from 'Applicable To' section when raising activities)" });

                SelectedTagFieldItemIndex = 0;

                SelectedLayerIndex = 0;
            }));

            Application.Current.Dispatcher.Invoke(new Action(() => {
                RowResults.Clear();
                ResultsVisible = Visibility.Visible;
            }));

            // row counts only the activities that get a result record, so numbering stays
            // consecutive. For example, with three activities where the second has no matching
            // record, the rows are numbered 1 and 2. The image cache ci is shared by every row.
            int row = 1;
            CachedImages ci = new CachedImages();

            int xo_id = 0;
            string xo_tag = "";

            var orderedResultList = qr.OrderedResultList(qq.Columns);
            int unlinkedCount = 0;
            foreach (var ai in ais) {
                try {
                    // Takes the first ordered result row for this activity. Activities with no
                    // result row get no row item.
                    var qrr = orderedResultList.FirstOrDefault(q => q.ai.id == ai.id);
                    if (qrr != null) {
                        // These are reset for each activity so that values from the previous one
                        // do not carry over.
                        xo_id = 0;
                        xo_tag = "";
                        // An object id above 0 counts as linked. Otherwise the activity's system
                        // data is fetched, and the string of entry 6, when present, becomes
                        // xo_tag. xo_id stays 0 in that case, which the option setters treat as
                        // unlinked.
                        if ((qrr.xo != null) && (qrr.xo.id > 0)) {
                            xo_id = qrr.xo.id;
                        } else {
                            unlinkedCount++;
                            ai.SystemAtts = await TrafficRouter.DesktopAE.ObjCalls.GetSystemDataRecs(GeneralContext.pipeAE, ai);
                            var dr = ai.SystemAtts[6].DataRec;
                            if (dr != null) {
                                xo_tag = dr.vString();
                            }
                        }
                        ApiExportRowItem_VM item = new ApiExportRowItem_VM(ci, row, ai, xo_id, xo_tag, qrr.rs_id);
                        // This is null when no attribute links were kept, and the
                        // UpdateAttributeData setter treats null as nothing to export.
                        item.dataLakeRow.attribs_id_value = GetAttribPairsForRow(qq, qr, qrr);

                        // Each row is added on the UI thread as soon as it is built, so the list
                        // fills while later activities are still loading.
                        Application.Current.Dispatcher.Invoke(new Action(() => {
                            RowResults.Add(item);
                        }));

                        row++;
                    }
                } catch (Exception ex) {
                    throw ex;
                }
            }

            // The unlinked notice appears only when at least one matched activity had no object id
            // above 0.
            if (unlinkedCount > 0) {
                RaisedAndUnlinkedVisibility = Visibility.Visible;
                RaisedAndUnlinkedCaption1 = $"There are {unlinkedCount} activities that have not been linked to DAD objects.";
            }


            // This runs after every row exists so that its setter reaches all of them. Each row's
            // Create status becomes Invalid, and unlinked rows stay ignored until
            // CreateComponentAlways is set.
            IgnoreTheseActivities = true;
        }

        /// <summary>
        /// Holds the external-attribute links kept by Init, or null when there are none. idP is
        /// matched to a column's UniqueId, and idE is the id written into each pair.
        /// </summary>
        private List<Telbevex.Base.Rel.Rel_Attribute_ExternalAttribute> linkedAttributes = null;

        /// <summary>
        /// Builds (idE, value) pairs for one result row. Each link finds the first attribute column
        /// whose UniqueId equals idP and reads that column's cell. Links with no such column, or
        /// whose value is null, add nothing, so the list can be empty. For example, links (idP 7,
        /// idE 40) and (idP 9, idE 41), where only column 7 has a value, give one pair (40, value).
        /// </summary>
        private List<Tuple2_IntString> GetAttribPairsForRow(QueryAE_Base qq, QueryResults qr, QueryRowRecord qrr) {
            if ((linkedAttributes == null) || (linkedAttributes.Count == 0)) return null;

            List<Tuple2_IntString> retVal = new List<Tuple2_IntString>();
            int uniqueIdAE = 0;
            int idDAD = 0;
            string pair_Value = "";

            foreach (Rel_Attribute_ExternalAttribute rel in linkedAttributes) {
                uniqueIdAE = rel.idP;
                idDAD = rel.idE;
                QueryColumn aeColumn = null;
                foreach (var qc in qq.Columns) {
                    if (qc.colType == QueryColumn.ColTypes.Attribute && qc.qab.UniqueId == uniqueIdAE) {
                        aeColumn = qc;
                        break;
                    }
                }
                if (aeColumn != null) {
                    pair_Value = GetValueForRowColumn(qq, qr, aeColumn, qrr);
                    if (pair_Value != null) {
                        retVal.Add(new Tuple2_IntString(idDAD, pair_Value));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Walks the columns in query order. It keeps one position for the row's data recs
        /// (Attribute and OtherComponent columns) and another for its external component data
        /// (ExternalComponent columns), so the matched column's index counts only columns of its
        /// own kind. For example, with columns Activity, Attribute A, ExternalComponent E,
        /// Attribute B, matching B reads dataRecs[1] and matching E reads pe.data[0].
        /// </summary>
        private string GetValueForRowColumn(QueryAE_Base qq, QueryResults qr, QueryColumn qc_match, QueryRowRecord qrr) {
            int colNumber = 0;
            int drIndex = 0;
            int peIndex = 0;
            try {
                foreach (QueryColumn qc in qq.Columns) {
                    switch (qc.colType) {
                    case QueryColumn.ColTypes.Activity:
                        if (qc == qc_match) {
                            // An Activity column yields the activity's D value.
                            return qrr.ai.D;
                        }
                        break;
                    case QueryColumn.ColTypes.Attribute:
                    case QueryColumn.ColTypes.OtherComponent:
                        if (qc == qc_match) {
                            DataRec dr = qrr.dataRecs[drIndex];
                            // A missing rec, or one with idD of 0 or less, gives null, which
                            // GetAttribPairsForRow skips.
                            if ((dr != null) && (dr.idD > 0)) {
                                if (dr.dt == DataAtt.DataTypes.Position3) {
                                    // For Position3 values, the 'Latitude: ', 'Longitude: ' and
                                    // 'Altitude: ' labels are removed from the text.
                                    return dr.vString().Replace("Latitude: ", "").Replace("Longitude: ", "").Replace("Altitude: ", "");
                                } else {
                                    return dr.vString();
                                }

                            } else {
                                return null;
                            }
                        } else {
                            drIndex++;
                        }
                        break;
                    case QueryColumn.ColTypes.ExternalComponent:
                        if (qc == qc_match) {
                            // A null pe, or a null entry at that position, gives null.
                            return qrr.pe?.data[peIndex]?.v;
                        }
                        peIndex++;
                        break;
                    }
                    colNumber++;
                }
            } catch (Exception exc) {
                return exc.Message;
            }
            // A column not found among qq.Columns gives null.
            return null;
        }

        /// <summary>
        /// Processes import results in a single call on the DAD pipeline, passing null as the
        /// second argument. GoAsync calls it only when rows do not process their own results.
        /// </summary>
        public async Task PostProcessAllRowResults() {
            await ProcessAndReturnImportResults(GeneralContext.pipeDAD, null);
        }
        #endregion

        #region button clicks

        /// <summary>
        /// Exports every row in order and awaits each one before starting the next. The option
        /// flags are read with .Value, so each must be non-null at this point.
        /// </summary>
        public async Task GoAsync(QueryResults qr) {

            ResultsCaption = "Export Results";
            ProgressVisibility = Visibility.Visible;

            bool errorsFound = false;
            // While this stays true, each row processes its own import results inside
            // DoApiExportAsync, and the batch post-process after the loop is skipped.
            bool processAndReturnImportResults = true;
            // Both folder hierarchies are passed to every row as empty strings.
            string ComponentLocationFolderHierarchy = "";
            string ComponentTypeFolderHierarchy = "";
             
            try {
                // This throws when LayerItems is empty or the index is out of range, and the catch
                // below then reports it as an import failure.
                Telbevex.Base.External.XObj layer = LayerItems[this.SelectedLayerIndex];
                foreach (ApiExportRowItem_VM rr in RowResults) {
                    // The attribute export flag is copied onto each row before its export starts.
                    rr.dataLakeRow.DoAttribExport = this.UpdateAttributeData.Value;
                    await rr.DoApiExportAsync(processAndReturnImportResults, layer, vm_ActivityPDF, AppendPDF.Value, ImportAttachments.Value, ComponentLocationFolderHierarchy, ComponentTypeFolderHierarchy, ClientSpecialJalnoVikPDFtoTeamBinder_Checked.Value, ClientSpecialJalnoVikAttachmentstoTeamBinder_Checked.Value);
                    // A single row with visible errors is enough to end with the error dialog, and
                    // later rows still run.
                    if (rr.ErrorsVis == Visibility.Visible) {
                        errorsFound = true;
                    }
                }
                if (!processAndReturnImportResults) {
                    await PostProcessAllRowResults();
                }
            } catch (Exception e) {
                Display.Notify(@"Import Failure", "Error importing via DAD API. '" + e.Message + "'. ", Display2.Category.Error);
                return;
            } finally {
                ProgressVisibility = Visibility.Hidden;
                CloseVisibility = Visibility.Visible;
            }
            if (errorsFound) {
                Display2.ErrorDialog("Completed (with errors)", "The export to DAD process has completed with errors.");
            } else {
                Display2.MessageDialog("Complete", "The export to DAD process has completed.");
            }
        }
        #endregion
    }
}
