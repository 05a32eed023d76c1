/*
 * Builds row view models for a fully loaded activity's data sections.
 * Init_Step1_Set_UnPaginated_Sections copies last-edit history onto data records, builds signoff
 * column headers, and turns each base section into a PaginatedDataSection_VM whose rows follow
 * SectionLayoutRules, with comment rows inserted where the layout calls for them. All sections
 * built in one pass share a single signoff header collection. ChangeLastEditInfoVisibility stores
 * the new choice and reruns step 1. GetDataSignoffs gathers signoff selections from the sections
 * the last pass built.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Data;
using Telbevex.UI.Core.Abstractions;

namespace Telbevex.UI.Core.ActivityDetails.Data
{
    public class PaginatedDataSections_VM : ActivityDataSections_VM
    {
        /// <summary>
        /// Kept from construction so step 1 can be rerun when last-edit visibility changes.
        /// </summary>
        private ActivityFullyLoaded _afl;
        private readonly ISessionContext _session;
        private readonly IUserSettings _settings;

        /// <summary>
        /// Base sections come from the activity's own instance attributes. Signoff display follows
        /// the activity's data-signoff flag rather than a parameter.
        /// </summary>
        public PaginatedDataSections_VM(ActivityFullyLoaded afl, bool showLastEditInfo, ISessionContext session,
            IUserSettings settings) : base(afl.Activity.InstanceAtts, afl.Activity)
        {
            _afl = afl;
            _session = session;
            _settings = settings;
            ShowLastEditInfo = showLastEditInfo;
            ShowDataSignoffs = afl.isDataSignoffsEnabled;
        }

        /// <summary>
        /// Clears and rebuilds SectionsAfterStep1Split from Sections, so a second call replaces the
        /// earlier sections instead of appending to them. Rows are awaited one at a time, so
        /// sections and rows keep layout order. initCellsInBackground is handed to every row's
        /// Init.
        /// </summary>
        public async Task Init_Step1_Set_UnPaginated_Sections(bool initCellsInBackground)
        {
            //Apply last edit info to the data records
            if (ShowLastEditInfo)
            {
                // Copies history onto the activity's data records before any row of this pass is
                // built.
                UpdateWithLastEditInfo(_afl.Activity, _afl.DataRecHistory);
            }

            //Set up collection storing signoff team abbrs
            var signoffAbbrs = new ObservableCollection<string>();

            //Populate signoff colmn header
            if (ShowDataSignoffs)
            {
                var signoffAssignments = _afl.Activity.Assignments;
                // Headers are added only when the activity has at least one assignment. A null or
                // empty list leaves the shared collection empty, so every section reports
                // HasRowSignoffs as false.
                if (signoffAssignments is { Count: > 0 })
                {
                    // DataRowRules picks the assignments that get a signoff column, producing one
                    // header per picked assignment in the order returned.
                    foreach (var assignment in DataRowRules.SignoffAssignments(_afl.Activity.Assignments))
                    {
                        signoffAbbrs.Add(SignoffColumnHeader(assignment));
                    }
                }
            }

            //Process sections
            SectionsAfterStep1Split.Clear();
            foreach (var firstSection in Sections)
            {
                // Every section receives the same signoffAbbrs instance, so all sections show the
                // same signoff columns.
                var section = new PaginatedDataSection_VM(signoffAbbrs)
                {
                    Header = firstSection.Header,
                    Parent_id = firstSection.Parent_id,
                    ExcludeFromPdf = firstSection.ExcludeFromPdf,
                    Columns = firstSection.Columns
                };

                //Build a quick lookup from each DataAtt object to its row view-model so we only
                //construct cells for fields actually placed in the section.
                var rowsByAtt = new Dictionary<DataAtt, DataAttRow_VM>(ReferenceEqualityComparer.Instance);
                foreach (var r in firstSection.Atts)
                {
                    // Keyed by reference, so DataAtt objects that compare equal still map to their
                    // own rows. A reference that appears twice keeps its last row.
                    rowsByAtt[r.da] = r;
                }

                foreach (var row in SectionLayoutRules.SectionRows(firstSection.Atts.Select(a => a.da).ToList(), firstSection.Header))
                {
                    if (row.IsComments)
                    {
                        // Comment rows have no base row and are initialised without signoff data.
                        section.Rows.Add(await NewCommentsRowAsync(row.Da, initCellsInBackground));
                        continue;
                    }

                    // Every non-comment layout row must refer to an attribute of this section, or
                    // the indexer throws KeyNotFoundException.
                    var baseRow = rowsByAtt[row.Da];
                    // The base row's editability is set from this collection's IsEditable at build
                    // time.
                    baseRow.isEditable = IsEditable;

                    // PlacementId is the placement's id when there is one, otherwise the
                    // attribute's own id for a set header, otherwise 0.
                    var thisRow = new DataPanelRow_VM(baseRow, ShowLastEditInfo, _session)
                    {
                        PlacementId = row.Placement?.id ?? (SectionLayoutRules.IsSetHeader(row.Da) ? row.Da.id : 0),
                        IsCompactCaption = row.IsCompactCaption,
                        CompactCaption = row.CompactCaption,
                    };

                    if (row.HideName)
                    {
                        thisRow.HideName();
                    }
                    if (thisRow.cell != null)
                    {
                        // The cell's verbose text is rewritten by the layout row's SecondLineFor,
                        // which is given the section header.
                        thisRow.cell.verbose_text = row.SecondLineFor(thisRow.cell.verbose_text, firstSection.Header);
                    }
                    // Assignments and signoffs are passed for every row, together with
                    // ShowDataSignoffs.
                    await thisRow.Init(ShowDataSignoffs, _afl.Activity.Assignments, _afl.DataSignoffs, initCellsInBackground);

                    section.Rows.Add(thisRow);
                }

                SectionsAfterStep1Split.Add(section);
            }
        }

        /// <summary>
        /// Builds a comments row for the header attribute, passing false and nulls for the signoff
        /// arguments.
        /// </summary>
        private async Task<DataPanelRow_VM> NewCommentsRowAsync(DataAtt header, bool runInBackground)
        {
            var row = DataPanelRow_VM.CommentsRow(header, IsEditable, ShowLastEditInfo, _session);
            await row.Init(false, null, null, runInBackground);
            
            return row;
        }

        private static string SignoffColumnHeader(ActivityAssignmentAndPlan plan)
        {
            return DataRowRules.SignoffColumnHeader(plan);
        }

        /// <summary>
        /// Collects signoff entries from each section of the last step 1 pass, in section order.
        /// The foreach cast expects every item to be a PaginatedDataSection_VM.
        /// </summary>
        public List<Tuple2_BoolInt> GetDataSignoffs()
        {
            var signoffsToApply = new List<Tuple2_BoolInt>();
            foreach (PaginatedDataSection_VM section in SectionsAfterStep1Split)
            {
                signoffsToApply.AddRange(section.GetDataSignoffs());
            }

            return signoffsToApply;
        }

        /// <summary>
        /// Each history item is matched to the first instance attribute whose data record idD
        /// equals the item's IdD, and items with no match are skipped. Null or empty history
        /// changes nothing.
        /// </summary>
        private void UpdateWithLastEditInfo(ActivityInstance ai, IList<ActivityDataRecHistory> history)
        {
            if (history != null && history.Count != 0)
            {
                foreach (var item in history)
                {
                    var correspondingAtt = ai.InstanceAtts.FirstOrDefault(q => q.DataRec?.idD == item.IdD);
                    if (correspondingAtt?.DataRec != null)
                    {
                        correspondingAtt.DataRec.LastModified_Date = item.LastModified_Date;
                        correspondingAtt.DataRec.LastModified_User = item.LastModified_User;
                        correspondingAtt.DataRec.LastModified_UserId = item.LastModified_UserId;
                    }
                }
            }
        }
        
        /// <summary>
        /// Stores the choice in user settings, then rebuilds all sections with cells initialised in
        /// background mode.
        /// </summary>
        public async Task ChangeLastEditInfoVisibility(bool isNowVisible)
        {
            ShowLastEditInfo = isNowVisible;
            _settings.ShowLastEditInfo = isNowVisible;
            await Init_Step1_Set_UnPaginated_Sections(true);
        }
    }

    /// <summary>
    /// One built section: its rows, the signoff header list it shares with its sibling sections,
    /// and layout height and page-break fields.
    /// </summary>
    public class PaginatedDataSection_VM : DataAttSection_VM
    {
        public double predicted_height { get; set; }
        public bool startNewPagePlease { get; set; }
        public double height_of_content_without_groupbox { get; set; }
        public double height_of_control_pre_pagination { get; set; }

        public bool HasRowSignoffs => SignoffTeamAbbreviations is { Count: > 0 };

        /// <summary>
        /// Returns one flag per row, in row order, taken from each row's Spans.
        /// </summary>
        public List<bool> RowSpans()
        {
            return Rows.Select((r) => r.Spans).ToList();
        }

        public List<DataPanelRow_VM> Rows { get; set; } = new List<DataPanelRow_VM>();

        public ObservableCollection<string> SignoffTeamAbbreviations { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Keeps the given collection instance. A null argument makes HasRowSignoffs false.
        /// </summary>
        public PaginatedDataSection_VM(ObservableCollection<string> signoffTeamAbbreviations)
        {
            SignoffTeamAbbreviations = signoffTeamAbbreviations;
        }

        public override string ToString()
        {
            // When the header is blank, falls back to a count label, for example "Section, 3
            // field(s)" for three rows.
            return !string.IsNullOrWhiteSpace(Header) ? Header : $"Section, {Rows.Count} field(s)";
        }
        
        /// <summary>
        /// Rows whose GetChange returns null are left out.
        /// </summary>
        public List<Tuple2_IntString> GetChanges()
        {
            var result = new List<Tuple2_IntString> ();
            Tuple2_IntString res = null;
            foreach (var ri in Rows)
            {
                res = ri.GetChange();
                if (res != null)
                {
                    result.Add(res);
                }
            }
            return result;
        }

        /// <summary>
        /// Rows whose GetDataSignoff returns null are left out, so the list holds only rows with a
        /// signoff entry.
        /// </summary>
        public List<Tuple2_BoolInt> GetDataSignoffs()
        {
            var result = new List<Tuple2_BoolInt>();
            Tuple2_BoolInt res = null;
            foreach (var ri in Rows)
            {
                res = ri.GetDataSignoff();
                if (res != null)
                {
                    result.Add(res);
                }
            }
            return result;
        }
    }
}
