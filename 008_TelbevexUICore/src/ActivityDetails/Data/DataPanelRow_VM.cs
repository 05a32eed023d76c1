using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Data;
using Telbevex.UI.Core.Abstractions;
using Telbevex.UI.Core.Cells;

namespace Telbevex.UI.Core.ActivityDetails.Data;

public class DataPanelRow_VM : BusyViewModelBase
{
    private bool _isUnsavedMarked;
    private readonly ISessionContext _session;

    public Cell_VM? full_width_cell { get; set; }

    public DataRec_VM? cell { get; set; }

    public double generated_height { get; set; }

    //log
    public string? log_value { get; set; }
    public bool log_visible { get; set; }

    /// <summary>
    /// Set when this row belongs to a group of the form - the members of a set under a
    /// "set:" key. Used as the group key, so a run of them stands out together against
    /// the form they hang off.
    /// </summary>
    public string? GroupKey { get; private set; }

    /// <summary>The caption of the group this row belongs to.</summary>
    public string? GroupCaption { get; private set; }

    /// <summary>
    /// True for the caption-bearing member of a run - the one a member's own label must
    /// not paint, since the line above already carries the caption.
    /// </summary>
    public bool IsGroupCaption { get; private set; }

    /// <summary>Presentation-cleaned caption. Null for non-caption rows.</summary>
    public string? caption_text { get; private set; }

    /// <summary>
    ///     Whether this row spans the section body: a full-width cell, a compact row, or
    ///     what the layout rules say of a caption or comments row.
    /// </summary>
    public bool Spans
        => SectionLayoutRules.Spans(DataAtt.DataTypes.String, IsGroupCaption, IsCommentsRow)
           || full_width_cell != null
           || IsCompactRow;

    /// <summary>True for the synthetic Comments row added after a set's last member.</summary>
    public bool IsCommentsRow { get; private set; }

    /// <summary>Compact rows: a compact caption line above the value.</summary>
    public bool IsCompactCaption { get; set; }

    /// <summary>Compact caption text. Null outside compact rows.</summary>
    public string? CompactCaption { get; set; }

    /// <summary>True for the compact-mode value row.</summary>
    public bool IsCompactRow => CompactCaption != null && cell != null;

    /// <summary>True for a label-less kind whose cell owns the prefix - its box sits under the field title.</summary>
    public bool NameHidden { get; private set; }

    /// <summary>Hides the field title for kinds whose cell owns the prefix - the box is then drawn under it.</summary>
    public void HideName()
    {
        NameHidden = true;
        if (cell != null) cell.header_visible = false;
    }

    /// <summary>
    /// Compact rows show the compact caption, and rows whose name is hidden show no label at all.
    /// </summary>
    public string? label_text => IsCompactRow ? CompactCaption : NameHidden ? null : cell?.header_text;

    /// <summary>
    /// A required field keeps its name area visible even without text, so the required mark still
    /// has a place to show.
    /// </summary>
    public bool label_name_visible => cell != null && (!string.IsNullOrEmpty(label_text) || cell.header_required);

    public string? label_verbose => IsCompactRow ? null : cell?.verbose_text;

    /// <summary>
    /// True where the note title has nothing to carry - a label-less kind (its
    /// cell owns the prefix, <see cref="NameHidden"/>), outside compact mode.
    /// </summary>
    public bool BoxUnderTitle => NameHidden && !IsCompactRow && cell != null;

    /// <summary>
    /// True where the label panel has nothing to show - no visible name and no verbose
    /// text - so the cell is the panel's whole content.
    /// </summary>
    public bool LabelPanelEmpty => cell != null && !label_name_visible && string.IsNullOrEmpty(label_verbose);

    /// <summary>
    /// In compact mode the full field name, as a hover tooltip on the caption.
    /// Null outside compact mode.
    /// </summary>
    public string? label_tooltip => IsCompactRow ? cell?.header_text : null;

    /// <summary>
    /// Never null, so bindings get an empty mark when there is no cell.
    /// </summary>
    public string? label_required_mark => cell?.header_required_mark ?? string.Empty;

    public double cell_max_width
    {
        // The comments row takes the theoretical width (null max width) instead of a
        // component.
        get => !IsCommentsRow && cell?.da is { } da ? SectionLayoutRules.EditorMaxWidth(da.C) ?? double.PositiveInfinity : double.PositiveInfinity;
    }

    /// <summary>
    ///     Opaque identity of the row this one's rendering is reusable across: the
    ///     placed attribute's id after splitting, which holds steady across refreshes
    ///     of the same form while a view is <em>retained</em> — unlike the list's
    ///     item references, which swap wholesale on every refresh and therefore force
    ///     the list to tear everything down and rebuild from scratch. Compared,
    ///     never interpreted.
    /// </summary>
    public int PlacementId { get; set; }

    /// <summary>Whether the activity form marks this row as holding an unsaved change.</summary>
    /// <remarks>
    ///     Set by <see cref="RefreshUnsavedMark"/>, and notifies when it changes.
    /// </remarks>
    public bool IsUnsavedMarked
    {
        get => _isUnsavedMarked;
        private set => SetProperty(ref _isUnsavedMarked, value);
    }

    /// <summary>
    ///     Marks this row from the cell's own witness, and says whether it is marked.
    /// </summary>
    /// <remarks>
    ///     Clears a mark whose row is no longer unsaved as well as setting one - a Cancel that
    ///     leaves a stale mark up is exactly the kind of untruth the marks exist to not tell.
    /// </remarks>
    public bool RefreshUnsavedMark(bool enabled)
    {
        // Disabling marks clears every mark, and a row without a cell is never marked.
        IsUnsavedMarked = enabled && cell != null && cell.IsUnsavedChange();
        return IsUnsavedMarked;
    }

    public ObservableCollection<DataSignoff_VM> SignOffs { get; set; } = new();

    public DataPanelRow_VM()
    {
    }

    public static DataPanelRow_VM Caption(string groupKey, string captionText)
        => new()
        {
            GroupKey = groupKey,
            GroupCaption = captionText,
            IsGroupCaption = true,
            caption_text = SectionLayoutRules.CaptionFor(captionText),
        };

    public static bool IsMemberOf(DataAtt header, DataAtt next)
        => SectionLayoutRules.IsMemberOf(header, next);

    public static DataPanelRow_VM CommentsRow(DataAtt header, bool isEditable, bool showLastEditInfo, ISessionContext session)
    {
        // Borrows the set header's id and record, so the comments row is placed and saved as part
        // of that set.
        var synthetic = new DataAtt
        {
            id = header.id,
            B = header.B,
            C = DataAtt.DataTypes.String,
            D = "Comments",
            E = header.E,
            DataRec = header.DataRec,
            SetId = header.SetId,
            SetName = header.SetName,
        };

        var comments = new DataAttRow_VM(synthetic) { isEditable = isEditable };
        // Uses the same "set:" group key as the set header row, so the two group together.
        return new DataPanelRow_VM(comments, showLastEditInfo, session)
        {
            GroupKey = "set:" + header.id,
            GroupCaption = SectionLayoutRules.SetCaption(header),
            IsCommentsRow = true,
            PlacementId = header.id,
        };
    }

    public DataPanelRow_VM(DataAttRow_VM dataAttRow, bool showLastEditInfo, ISessionContext session)
    {
        _session = session;

        var da = dataAttRow.da;
        // Every cell is built with id 0.
        var cell_id = 0;

        // These kinds become full-width cells and leave cell null, so drafts, changes and
        // sign-offs skip them.
        switch (da.C)
        {
            case DataAtt.DataTypes.AttachmentBlock:
                full_width_cell = new AttachmentCell_VM(da, da.DataRec, dataAttRow.isEditable, cell_id);
                break;

            case DataAtt.DataTypes.HyperlinkBlock:
                full_width_cell = new HyperlinkCell_VM(da, DataRowRules.HyperlinkBlockUrl(da), cell_id)
                {
                    DisplayText = DataRowRules.HyperlinkBlockText(da)
                };
                break;

            case DataAtt.DataTypes.ImageBlock:
                full_width_cell = new ImageCell_VM(da, da.DataRec, dataAttRow.isEditable, cell_id);
                break;

            case DataAtt.DataTypes.TextBlock:
                full_width_cell =
                    new ReadOnlyStringCell_VM(0, DataRowRules.TextBlockText(da));
                break;

            // A set row only carries the group caption; its members are separate rows.
            case DataAtt.DataTypes.SetHeader:
                IsGroupCaption = true;
                PlacementId = da.id;
                GroupKey = "set:" + da.id;
                GroupCaption = SectionLayoutRules.SetCaption(da);
                caption_text = SectionLayoutRules.CaptionFor(GroupCaption);
                full_width_cell = new ReadOnlyStringCell_VM(0, caption_text);
                break;

            default:

                switch (da.C)
                {
                    case DataAtt.DataTypes.Hyperlink:
                        cell = new HyperlinkCell_VM(da, da.DataRec, dataAttRow.isEditable, cell_id);
                        break;

                    case DataAtt.DataTypes.Date:
                        cell = new DateCell_VM(da, da.DataRec, dataAttRow.isEditable, cell_id);
                        break;

                    case DataAtt.DataTypes.PickList:
                    {
                        var items = DataRowRules.PicklistItems(da);
                        cell = new PicklistCell_VM(da, da.DataRec, dataAttRow.isEditable, cell_id, items);
                        break;
                    }

                    case DataAtt.DataTypes.Barcode:
                        cell = new BarcodeCell_VM(da, da.DataRec, dataAttRow.isEditable, cell_id);
                        break;

                    case DataAtt.DataTypes.Time:
                        cell = new TimeCell_VM(da, da.DataRec, dataAttRow.isEditable, cell_id);
                        break;

                    case DataAtt.DataTypes.GeoCoords:
                        cell = new GeoCell_VM(da, da.DataRec, dataAttRow.isEditable, cell_id);
                        break;

                    case DataRowRules.LegacyPassFailNA:
                        cell = new LegacyPassFailNACell_VM(da, da.DataRec, cell_id);
                        break;

                    default:
                        cell = new DataRec_VM(da, da.DataRec, dataAttRow.isEditable, cell_id);
                        break;
                }

                var label = SectionLayoutRules.LabelFor(da);
                cell.header_text = label.Header;
                cell.verbose_text = label.Verbose;

                cell.header_required = DataRowRules.IsRequired(da);

                // Last entered
                log_visible = false;
                // Always true at this point, because the switch above has assigned cell on every
                // path through this branch.
                if (cell is { } localCell)
                {
                    localCell.isEditable = dataAttRow.isEditable;
                    localCell.IsFullWidthCell = false;

                    // An idD of 0 or less means no saved record yet, so there is no last edit to
                    // show.
                    if (showLastEditInfo && localCell.da.DataRec is { } dataRec && dataRec.idD > 0)
                    {
                        log_visible = true;
                        log_value = DataRowRules.LastEditText(dataRec.LastModified_User, dataRec.LastModified_Date);
                    }
                }

                break;
        }

        // Set once after the switch so every full-width kind is flagged in one place.
        if (full_width_cell != null) full_width_cell.IsFullWidthCell = true;
    }

    public async Task Init(bool showDataSignoffs, List<ActivityAssignmentAndPlan>? plans,
        List<DataSignoff_VM>? existing_dataSignoffs, bool runInBackground)
    {
        // Sign-offs attach only to value rows; full-width rows have no record to sign.
        if (showDataSignoffs && cell != null)
        {
            this.AddSignOffs(plans, existing_dataSignoffs);
        }

        if (full_width_cell != null)
        {
            // In the background the cell's init is started and not awaited.
            if (runInBackground)
                full_width_cell.Init();
            else
                await full_width_cell.Init();
        }
    }

    private void AddSignOffs(List<ActivityAssignmentAndPlan>? plans, List<DataSignoff_VM>? existing_dataSignoffs)
    {
        // Cleared first so a repeated Init does not pile up duplicate sign-offs.
        SignOffs.Clear();

        // A row with no saved record passes 0, and a missing session passes team 0.
        var signoffs = DataRowRules.BuildSignoffs(cell!.da.DataRec?.idD ?? 0, plans, existing_dataSignoffs,
            _session?.TeamAEId ?? 0);

        foreach (var dso in signoffs)
        {
            SignOffs.Add(dso);
        }
    }

    public Tuple2_IntString? GetChange()
    {
        if (cell == null)
        {
            return null;
        }

        // Returns null both for a row with no cell and for one whose cell is unchanged.
        return cell.get_isChanged() ? cell.GetDataChange() : null;
    }

    public Tuple2_BoolInt? GetDataSignoff()
        => DataRowRules.ActiveSignoff(SignOffs);
}
