/*
 * Builds paginated sections from a bare list of data attributes, following the same section layout
 * as the activity-based version but without last-edit history or signoffs. Each section is given a
 * null signoff header list, so none reports row signoffs. Row initialisation is started in
 * background mode and its task is not awaited, so this method does not wait for rows to finish
 * initialising.
 */
using System.Collections.Generic;
using System.Linq;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels.Data;
using Telbevex.UI.Core.Abstractions;

namespace Telbevex.UI.Core.ActivityDetails.Data
{
    public class TemplatedDataSections_VM : ActivityDataSections_VM
    {
        private readonly ISessionContext _session;

        /// <summary>
        /// Passes null as the activity to the base constructor.
        /// </summary>
        public TemplatedDataSections_VM(List<DataAtt> atts, ISessionContext session) : base(atts, null)
        {
            _session = session;
        }

        /// <summary>
        /// Clears and rebuilds SectionsAfterStep1Split, so a rerun replaces the earlier sections.
        /// </summary>
        public void Init_Step1_Set_UnPaginated_Sections()
        {
            //Process sections
            SectionsAfterStep1Split.Clear();
            foreach (var firstSection in Sections)
            {
                // A null header list means HasRowSignoffs is false for this section.
                var section = new PaginatedDataSection_VM(null)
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
                    // Keyed by reference. A DataAtt that appears twice keeps its last row.
                    rowsByAtt[r.da] = r;
                }

                foreach (var row in SectionLayoutRules.SectionRows(firstSection.Atts.Select(a => a.da).ToList(), firstSection.Header))
                {
                    if (row.IsComments)
                    {
                        section.Rows.Add(NewCommentsRow(row.Da));
                        continue;
                    }

                    // Throws KeyNotFoundException if the layout yields an attribute that is not in
                    // this section.
                    var baseRow = rowsByAtt[row.Da];
                    baseRow.isEditable = IsEditable;

                    // PlacementId is the placement's id, otherwise the attribute's id for a set
                    // header, otherwise 0.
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
                        thisRow.cell.verbose_text = row.SecondLineFor(thisRow.cell.verbose_text, firstSection.Header);
                    }

                    // The returned task is not awaited, and the row is added straight away.
                    thisRow.Init(false, null, null, true);
                    section.Rows.Add(thisRow);
                }

                SectionsAfterStep1Split.Add(section);
            }
        }
        
        /// <summary>
        /// Comments row with no signoff data, initialised without waiting.
        /// </summary>
        private DataPanelRow_VM NewCommentsRow(DataAtt header)
        {
            var row = DataPanelRow_VM.CommentsRow(header, IsEditable, ShowLastEditInfo, _session);
            row.Init(false, null, null, true);
            return row;
        }
    }
}
