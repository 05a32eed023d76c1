/*
 * Builds the row-by-row view models for an activity's data panel. PaginatedDataSections_VM works
 * from a fully loaded activity. It can split image sections, copy last-edit history into the
 * matching data records, then turn each section into a PaginatedDataSection_VM holding one
 * initialised row per attribute. Callers read signoffs back by walking those sections and their
 * rows. ChangeLastEditInfoVisibility saves the setting and re-runs step 1, and each run clears and
 * rebuilds SectionsAfterStep1Split. TemplatedDataSections_VM builds the same section objects from
 * a bare attribute list, with no activity and signoffs turned off.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Data;

using Telbevex.Desktop.Properties;
using LiveChartsCore.SkiaSharpView.WPF.Extensions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ActivityDetails.ActivityData
{
    public class PaginatedDataSections_VM : ActivityDataSections_VM
    {
        /// <summary>
        /// Kept for step 1, which reads the activity, its history, its assignments and its signoffs
        /// from it.
        /// </summary>
        ActivityFullyLoaded _afl;

        public PaginatedDataSections_VM(ActivityFullyLoaded afl,
            bool showLastEditInfo, bool breakUpImageSections)
            :base(afl.Activity.InstanceAtts,afl.Activity)
        {
            _afl = afl;
            this.ShowLastEditInfo = showLastEditInfo;
            // Whether signoffs are shown comes from the loaded activity's flag, not from a
            // constructor argument.
            this.ShowDataSignoffs = afl.isDataSignoffsEnabled;
            this.BreakUpImageSections = breakUpImageSections;
        }


        /// <summary>
        /// Step 1 since we now add the "Data Signoffs" checkbox and "Last Edit" info
        /// </summary>
        /// <param name="initCellsInBackground">Passed on to each row's initialisation</param>
        public async Task Init_Step1_Set_UnPaginated_Sections(bool initCellsInBackground)
        {
            // Runs before the loop over Sections below, so the loop sees the sections as they are
            // after the split.
            if (this.BreakUpImageSections == true)
            {
                this.BreakImagesUpIntoIndividualSections();
            }

            if (this.ShowLastEditInfo == true)
            {
                // Runs before any row is created, so rows are built from records that already hold
                // the history values.
                UpdateWithLastEditInfo(_afl.Activity, _afl.DataRecHistory);
            }

            // A single collection shared by every section built in this call. It stays empty when
            // signoffs are off.
            var signoffTeamAbbreviations = new ObservableCollection<string>();
            if (ShowDataSignoffs == true)
            {
                foreach (var assignmentAndPlan in _afl.Activity.Assignments)
                {
                    // Adds one abbreviation per assignment, in assignment order, read from index 3
                    // of the parent's SystemAtts.
                    signoffTeamAbbreviations.Add(assignmentAndPlan.Parent.SystemAtts[3].DataRec.vString());
                }
            }

            // Cleared first, so a repeat call such as the one from ChangeLastEditInfoVisibility
            // replaces the sections instead of appending to them.
            SectionsAfterStep1Split.Clear();

            foreach (var section in this.Sections)
            {
                var pds = new PaginatedDataSection_VM(signoffTeamAbbreviations);

                pds.Header = section.Header;

                pds.Parent_id = section.Parent_id;
                pds.ExcludeFromPdf = section.ExcludeFromPdf;

                DataPanelRow_VM rowItem;

                foreach (var the1 in section.Atts)
                {
                    // Each attribute takes the panel's editability before its row is built from
                    // it.
                    the1.isEditable = this.IsEditable;

                    rowItem = new DataPanelRow_VM(the1, this.ShowLastEditInfo);

                    // Each row is awaited in turn, so rows are initialised one after another, in
                    // section and attribute order.
                    await rowItem.Init(ShowDataSignoffs, _afl.Activity.Assignments, _afl.DataSignoffs, initCellsInBackground);

                    pds.Rows.Add(rowItem);
                }
 
                SectionsAfterStep1Split.Add(pds);
            }

        }



        public async Task Init_Step2_Set_Paginated_Sections_IsThisUsed(double panel_width, 
            double first_available_height, double subsequent_page_height)
        {
        }



        /// <summary>
        /// Joins each section's signoffs in section order. A section whose rows all return null
        /// adds nothing.
        /// </summary>
        public List<Tuple2_BoolInt> GetDataSignoffs()
        {
            var ret = new List<Tuple2_BoolInt>();
            foreach (var page in SectionsAfterStep1Split)
            {
                ret.AddRange(page.GetDataSignoffs());
            }
            return ret;
        }

        /// <summary>
        /// Insert "last edit values" from history into the matching data records
        /// </summary>
        /// <param name="ai">Activity whose attributes are updated</param>
        /// <param name="history">Data record history entries</param>
        private void UpdateWithLastEditInfo(ActivityInstance ai, IList<ActivityDataRecHistory> history)
        {
            // With null or empty history, the records are left as they are.
            if (history == null || history.Count == 0)
                return;

            foreach (var item in history)
            {
                // Only the first attribute whose record has this idD is updated, and entries with
                // no match are skipped. If two entries share idD 7, the later entry's values
                // overwrite the earlier ones.
                DataAtt? att = ai.InstanceAtts.FirstOrDefault(q => q.DataRec?.idD == item.IdD);

                if (att != null && att.DataRec != null)
                {
                    att.DataRec.LastModified_Date = item.LastModified_Date;
                    att.DataRec.LastModified_User = item.LastModified_User;
                    att.DataRec.LastModified_UserId = item.LastModified_UserId;
                }
            }
        }

        /// <summary>
        /// Show or hide last edit info
        /// </summary>
        /// <param name="isNowVisible">Whether last edit info is shown</param>
        public async Task ChangeLastEditInfoVisibility(bool isNowVisible)
        {
            this.ShowLastEditInfo = isNowVisible;

            // Stored in the user settings and saved to disk before the sections are rebuilt.
            Settings.Default.ShowLastEditInfo = isNowVisible;
            Settings.Default.Save();


            // Turning the info off does not clear values copied by an earlier run, because
            // UpdateWithLastEditInfo only ever writes values.
            await Init_Step1_Set_UnPaginated_Sections(true);
        }
    }

    public class PaginatedDataSection_VM : DataAttSection_VM
    {
        public double predicted_height { get; set; }
        public bool startNewPagePlease { get; set; }

        public double height_of_content_without_groupbox { get; set; }

        public double height_of_control_pre_pagination { get; set; }

        public List<DataPanelRow_VM> Rows { get; set; } = new List<DataPanelRow_VM>();
        /// <summary>
        /// The constructor replaces this default with its argument, which is null for templated
        /// sections.
        /// </summary>
        public ObservableCollection<string> SignoffTeamAbbreviations { get; set; } = new ObservableCollection<string>();

        public PaginatedDataSection_VM(ObservableCollection<string> signoffTeamAbbreviations)
        {
            SignoffTeamAbbreviations = signoffTeamAbbreviations;
        }


        /// <summary>
        /// Collection of dataRecId and new Val from within each row
        /// </summary>
        public List<Tuple2_IntString> GetChanges()
        {
            // Holds one entry per row whose GetChange returns non-null. The list is empty when no
            // row reports a change.
            var ret = new List<Tuple2_IntString>();

            Tuple2_IntString ret1 = null;
            foreach (var rr in Rows)
            {
                ret1 = rr.GetChange();
                if (ret1 != null)
                {
                    ret.Add(ret1);
                }
            }
            return ret;
        }


        /// <summary>
        /// Works the same way as GetChanges but collects signoffs, so rows that return null are
        /// left out.
        /// </summary>
        public List<Tuple2_BoolInt> GetDataSignoffs()
        {
            var ret = new List<Tuple2_BoolInt>();
            Tuple2_BoolInt ret1 = null;
            foreach (var rr in Rows)
            {
                ret1 = rr.GetDataSignoff();
                if (ret1 != null)
                {
                    ret.Add(ret1);
                }
            }
            return ret;
        }


    }

    /// <summary>
    /// Used when there is no activity instance, so the base receives null for it and there are no
    /// history or signoff inputs.
    /// </summary>
    public class TemplatedDataSections_VM : ActivityDataSections_VM
    {
        public TemplatedDataSections_VM(List<DataAtt> atts)
            :base(atts,null)
        {

        }

            /// <summary>
            /// Step 1 
            /// </summary>
            public void Init_Step1_Set_UnPaginated_Sections()
        {
            SectionsAfterStep1Split.Clear();

            foreach (var section in this.Sections)
            {
                // No abbreviation collection is passed, because signoffs are never shown here.
                var pds = new PaginatedDataSection_VM(null);

                pds.Header = section.Header;

                pds.Parent_id = section.Parent_id;
                pds.ExcludeFromPdf = section.ExcludeFromPdf;

                DataPanelRow_VM a;

                foreach (var the1 in section.Atts)
                {
                    the1.isEditable = this.IsEditable;

                    a = new DataPanelRow_VM(the1,this.ShowLastEditInfo);

                    // Signoffs are turned off, assignments and signoffs are null, and cells are
                    // initialised in the background.
                    a.Init(false, null, null,true);

                    pds.Rows.Add(a);
                }

                SectionsAfterStep1Split.Add(pds);
            }


        }

    }


}
