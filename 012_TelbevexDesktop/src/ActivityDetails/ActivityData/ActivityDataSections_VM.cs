/*
 * Builds the view models behind an activity's data panel. ActivityDataSections_VM keeps the
 * paginated sections and merges their pending edits into one list. DataPanelRow_VM turns one
 * DataAttRow_VM into either a full-width cell (attachment, hyperlink, image, instruction text) or
 * a labelled data cell with an optional "last edited" line. After construction, Init adds per-team
 * sign-off toggles for labelled cells and initializes full-width cells. GetChange and
 * GetDataSignoff then read back what the user edited or approved.
 */
using System.Collections.ObjectModel;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.Spreadsheet.Editors.CellTypes;

namespace Telbevex.Desktop.ActivityDetails.ActivityData
{
    #region 23 BASE VM FOR ActivityDataPanel_VM & ActivityData_ReviewSign ---------------------------------------
    /// <summary>
    /// Shared base that gathers edits from every paginated section it holds.
    /// </summary>
    public abstract class ActivityDataSections_VM : DataAtts_VM
    {
        #region 02 BINDINGS -----------------------------------------------------------------------
        public bool IsEditable { get; set; }
        #endregion BINDINGS

        #region 05 PROPERTIES ---------------------------------------------------------------------
        /// <summary>
        /// Only this class can replace the collection, but its contents can be changed through the
        /// collection itself; GetChanges walks the items in their current order.
        /// </summary>
        public ObservableCollection<PaginatedDataSection_VM> SectionsAfterStep1Split { get; private set; } = new ObservableCollection<PaginatedDataSection_VM>();
        #endregion PROPERTIES

        #region 07 EVENTWIRING --------------------------------------------------------------------
        #endregion EVENTWIRING

        #region 09 CONSTRUCTORS -------------------------------------------------------------------
        // -------------------------------------------
        public ActivityDataSections_VM(List<DataAtt> atts, Obj parent) : base(atts, parent)
        {
        }
        #endregion CONSTRUCTORS

        #region 15 METHODS ------------------------------------------------------------------------
        // -------------------------------------------
        public List<Tuple2_IntString> GetChanges()
        {
            // Concatenates each section's changes in section order; with no sections the result is
            // an empty list, not null.
            List<Tuple2_IntString> changes = new List<Tuple2_IntString>();
            foreach (var x in this.SectionsAfterStep1Split)
                changes.AddRange(x.GetChanges());

            return changes;
        }
        #endregion METHODS
    }
    #endregion BASE VM FOR ActivityDataPanel_VM & ActivityData_ReviewSign

    #region 23 BASE VM FOR DataPanelRow_VM_2 & DataPanelRow_VM_3 ---------------------------------------
    /// <summary>
    /// One row of the data panel, holding either a full-width display cell or a labelled editable
    /// cell together with its sign-off toggles.
    /// </summary>
    public class DataPanelRow_VM : Telbevex.WpfInterop.Base_VM
    {
        #region 02 BINDINGS -----------------------------------------------------------------------
        
        #endregion BINDINGS

        #region 05 PROPERTIES ---------------------------------------------------------------------
        /// <summary>
        /// Set by the second constructor for the four full-width data types; otherwise left null,
        /// and Init and GetChange test for that.
        /// </summary>
        public Cell_VM full_width_cell { get; set; }
      
        /// <summary>
        /// Set by the second constructor for every other data type, so a row has either this or
        /// full_width_cell, never both.
        /// </summary>
        public DataRec_VM cell { get; set; }

        public double generated_height { get; set; } 

        /// <summary>
        /// Rebuilt by AddSignOffs with one entry per plan whose parent id is positive.
        /// </summary>
        public ObservableCollection<DataSignoff_VM> SignOffs { get; set; } = new ObservableCollection<DataSignoff_VM>();

        // the data entry date last modified (displays under the attribute).  not to be displayed when data is in "column" mode (read-only)
        public string log_value { get; set; }
        /// <summary>
        /// True only when showLastEditInfo was requested and the cell's record has an idD greater
        /// than zero.
        /// </summary>
        public bool log_visible { get; set; }
        #endregion PROPERTIES

        #region 07 EVENTWIRING --------------------------------------------------------------------
        #endregion EVENTWIRING

        #region 09 CONSTRUCTORS -------------------------------------------------------------------
        // -------------------------------------------
        public DataPanelRow_VM()
        {
            
        }

        // -------------------------------------------
        public DataPanelRow_VM(DataAttRow_VM dataAttRow, bool showLastEditInfo)
        {
            var da = dataAttRow.da;

            // Every cell built by this constructor gets row index 0.
            int row = 0;
            try
            {
                // Full-width types are chosen by comparing enum values, so this test depends on
                // the declaration order of DataAtt.DataTypes between InstructionText and
                // Hyperlink.
                if ((DataAtt.DataTypes.InstructionText <= da.C) && (da.C <= DataAtt.DataTypes.Hyperlink))
                {
                    switch (da.C)
                    {
                        case DataAtt.DataTypes.Attachment:
                            this.full_width_cell = new AttachmentCell_VM(da, da.DataRec, dataAttRow.isEditable, row);
                            break;

                        case DataAtt.DataTypes.Hyperlink:
                            // The link target comes from the first system attribute's record (null
                            // if that record is missing), and the visible text comes from da.D.
                            HyperlinkCell_VM c = new HyperlinkCell_VM(da, da.SystemAtts[0].DataRec?.vString(), row);
                            c.DisplayText = da.D;
                            this.full_width_cell = c;
                            break;

                        case DataAtt.DataTypes.Image:
                            this.full_width_cell = new ImageCell_VM(da, da.DataRec, dataAttRow.isEditable, row);
                            break;

                        case DataAtt.DataTypes.InstructionText:
                            // Shows da.D unless system attribute 0 has a record; for example, with
                            // D "See manual" and a record holding "Step 3", the cell shows "Step
                            // 3".
                            string s = da.D;
                            if (da.SystemAtts[0].DataRec != null)
                                s = da.SystemAtts[0].DataRec.vString();
                            this.full_width_cell = new ReadOnlyStringCell_VM(0, s);
                            break;
                    }

                    this.full_width_cell.IsFullWidthCell = true;
                }
                else
                {
                    List<string> picklist_items = null;

                    switch (da.C)
                    {
                        case DataAtt.DataTypes.Url:
                            this.cell = new HyperlinkCell_VM(da, da.DataRec, dataAttRow.isEditable, row);
                            break;

                        case DataAtt.DataTypes.Date:
                            this.cell = new DateCell_VM(da, da.DataRec, dataAttRow.isEditable, row);
                            break;

                        case DataAtt.DataTypes.Picklist:
                            // Picklist options live in system attribute 2 as a semicolon-separated
                            // string: "Red;Green;Blue" gives three items, an empty string gives
                            // one empty item, and a missing record or null value leaves the list
                            // null.
                            DataRec drPicklist = da.SystemAtts[2].DataRec;
                            if (drPicklist != null)
                            {
                                string drs = drPicklist.vString();
                                if (drs != null)
                                    picklist_items = drs.Split(';').ToList();
                            }

                            this.cell = new PicklistCell_VM(da, da.DataRec, dataAttRow.isEditable, row, picklist_items);
                            break;

                        case DataAtt.DataTypes.Barcode:
                            this.cell = new BarcodeCell_VM(da, da.DataRec, dataAttRow.isEditable, row);
                            break;

                        default:
                            this.cell = new DataRec_VM(da, da.DataRec, dataAttRow.isEditable, row);
                            break;
                    }

                    DataRec drHeader = da.SystemAtts[0].DataRec;

                    // For these two client ids, the header is the record value, falling back to
                    // da.D when the value is missing or empty; for every other client, da.D is the
                    // header and the record value becomes verbose_text.
                    if (GeneralContext.client.id == 12358 ||
                        GeneralContext.client.id == 12789)
                    {
                        this.cell.header_text = drHeader?.vString() ?? "";
                        if (this.cell.header_text == "")
                            this.cell.header_text = da.D;
                    }
                    else
                    {
                        this.cell.verbose_text = drHeader?.vString();
                        this.cell.header_text = da.D;
                    }

                    this.log_visible = false;
                    if (this.cell != null)
                    {
                        this.cell.isEditable = dataAttRow.isEditable;

                        this.cell.IsFullWidthCell = false;
                        // The edit line needs a saved record (idD > 0); a record without a
                        // LastModified_Date shows "never".
                        if (showLastEditInfo && this.cell.da.DataRec != null &&
                            this.cell.da.DataRec.idD > 0)
                        {
                            this.log_visible = true;
                            if (this.cell.da.DataRec.LastModified_Date == null)
                            {
                                this.log_value = $"last edited: never";
                            }
                            else
                            {
                                DateTime lit = (DateTime)this.cell.da.DataRec.LastModified_Date;

                                // Produces text such as "last edited: <user> on <long date> at
                                // <short time>", taking the time part after ToLocalTime.
                                this.log_value = $"last edited: {this.cell.da.DataRec.LastModified_User} on {lit.ToLongDateString()} at {lit.ToLocalTime().ToShortTimeString()}";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows the original exception unchanged, so a failing cell constructor still
                // surfaces to the caller.
                throw;
            }
        }

        // -------------------------------------------
        public async Task Init(bool showDataSignoffs, List<ActivityAssignmentAndPlan> plans, List<DataSignoff_VM> existing_dataSignoffs, bool runInBackground)
        {
            // Sign-offs apply only to labelled cells; a full-width cell's Init is awaited unless
            // runInBackground is set, in which case it is started and this method returns without
            // waiting for it.
            if (showDataSignoffs && this.cell != null)
                AddSignOffs(plans, existing_dataSignoffs);

            if (this.full_width_cell != null)
            {
                if (runInBackground)
                    this.full_width_cell.Init();
                else
                    await this.full_width_cell.Init();
            }
        }

        // -------------------------------------------
        private void AddSignOffs(List<ActivityAssignmentAndPlan> plans, List<DataSignoff_VM> existing_dataSignoffs)
        {
            // -- set existing signoffs
            this.SignOffs.Clear();
            // SignOffs is cleared first, so a null or empty plan list leaves the row with no
            // toggles.
            if (plans == null || plans.Count == 0)
                return;

            // Stays 0 when there is no current team; because only plans whose parent id is
            // positive produce toggles, none of them is then enabled.
            int current_team_id_ae = 0;
            if (GeneralContext.teamAE != null)
                current_team_id_ae = GeneralContext.teamAE.id;

            DataSignoff_VM x = null;
            foreach (ActivityAssignmentAndPlan plan in plans)
            {
                int parent_id = 0;
                if (plan != null && plan.Parent != null)
                    parent_id = plan.Parent.id;

                if (parent_id > 0)
                {
                    // A cell without a saved record uses data id 0 for matching and for the new
                    // sign-off.
                    int data_id = 0;
                    if (this.cell.da.DataRec != null)
                        data_id = this.cell.da.DataRec.idD;

                    bool isApproved = false;
                    if (existing_dataSignoffs != null)
                        x = existing_dataSignoffs.FirstOrDefault(x => x.idD == data_id && x.TeamAE_id == plan.Parent.id);
                    if (x != null)
                        isApproved = x.IsApproved;
                    DataSignoff_VM signOff = new DataSignoff_VM(data_id, plan.Parent.id, isApproved);
                    // Only the toggle for the user's current team can be changed.
                    signOff.IsEnabled = plan.Parent.id == current_team_id_ae;
                    this.SignOffs.Add(signOff);
                }
            }
        }

        // -------------------------------------------
        public Tuple2_IntString GetChange()
        {
            // Returns null both for full-width rows and for unchanged cells, so callers can skip
            // null results.
            if (this.cell == null)
                return null;

            if (this.cell.get_isChanged() == false)
                return null;

            return this.cell.GetDataChange();
        }

        // -------------------------------------------
        public Tuple2_BoolInt GetDataSignoff()
        {
            // Returns the first enabled toggle as (IsApproved, idD), or null when the current team
            // has no toggle on this row.
            foreach (var signoff_vm in this.SignOffs)
            {
                if (signoff_vm.IsEnabled)
                    return new Tuple2_BoolInt(signoff_vm.IsApproved, signoff_vm.idD);
            }

            return null;
        }
        #endregion METHODS
    }
    #endregion BASE VM FOR DataPanelRow_VM_2 & DataPanelRow_VM_3
}
