/*
 * Generates a PDF preview of a ruleset before any activity exists. GenerateAsync creates an
 * activity instance and a ruleset, both with id 0, and loads the title-page logo for the stored
 * ruleset id. It fills the instance with copies of the template attributes that carry no values.
 * It builds read-only data sections and a status view model listing the chosen teams, then passes
 * all of them to ActivityExporter. The constructor only stores its inputs, so GenerateAsync builds
 * new view models on every call.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using Telbevex.Desktop.Exporting.Exporters;
using Telbevex.Desktop.Interop;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ActivityExportPreview = Telbevex.Desktop.Exporting.Exporters.ActivityExporter;
using Category = Telbevex.Base.Objects.ActivityRuleset.Category;
using PaginatedDataSections_VM = Telbevex.UI.Core.ActivityDetails.Data.PaginatedDataSections_VM;
using StatusViewModel = Telbevex.UI.Core.ActivityDetails.StatusViewModel;
using TeamAssignmentViewModel = Telbevex.UI.Core.ActivityDetails.TeamAssignmentViewModel;
namespace Telbevex.Desktop.Exporting.Preview;

/// <summary>
/// The fields are readonly and set once, and each GenerateAsync call creates its own document,
/// activity and view models from them.
/// </summary>
public class RulesetPreviewExporter
{
    private readonly string                 _rulesetName;
    private readonly Category               _category;
    private readonly List<DataAtt>          _templateAtts;
    private readonly List<Obj>              _executionTeams;
    private readonly List<Obj>              _signoffTeams;
    // The ruleset's id, used to resolve the title page's logo.
    private readonly int                    _rulesetId;


    /// <summary>
    /// rulesetId defaults to 0 and is passed as is to InitLogoForRulesetAsync.
    /// </summary>
    public RulesetPreviewExporter(
        string                 rulesetName,
        Category               category,
        List<DataAtt>          templateAtts,
        List<Obj>              executionTeams,
        List<Obj>              signoffTeams,
        int                    rulesetId = 0)
    {
        _rulesetId      = rulesetId;
        _rulesetName    = rulesetName;
        _category       = category;
        // Null lists become empty lists, so the Select and the team loops below never enumerate
        // null.
        _templateAtts   = templateAtts    ?? new();
        _executionTeams = executionTeams  ?? new();
        _signoffTeams   = signoffTeams    ?? new();
    }

    public async Task GenerateAsync()
    {
        // The ruleset name is passed through Helpers.GetValidFileName and prefixed "Preview_",
        // giving the file name without extension.
        string shortFilename = "Preview_" + Helpers.GetValidFileName(_rulesetName);

        // The exporter below receives this same options object, so the document and the exporter
        // share one set of options.
        PreviewExportOptions_VM exportOptions = new();

        ActivityDocumentForExport_VM afe = new(exportOptions);

        // Both objects get id 0 and the same category. The instance title gets a "(Preview) "
        // prefix and its state is PC_Created.
        ActivityInstance firstInstance   = new() { id = 0, D = "(Preview) " + _rulesetName, B = _category, C = ActivityInstance.State.PC_Created };
        ActivityRuleset  rulesetForCheck = new() { id = 0, D = _rulesetName, B = _category };

        // The title page's logo for this ruleset.
        await afe.InitLogoForRulesetAsync(_rulesetId);

        afe.rulesetName                 = _rulesetName;
        afe.shortFilenameNoExtension    = shortFilename;
        afe.ActivityRightPanel_Vis      = Visibility.Visible;

        afe.afl = new ActivityFullyLoaded
        {
            Activity              = firstInstance,
            ActivityRuleset       = rulesetForCheck,
            AssignedTeamMembers   = new List<User>(),
            DataSignoffs   = new List<DataSignoff_VM>()
        };

        // Copies of the template attributes without value records.
        firstInstance.InstanceAtts = _templateAtts
            .Select(EmptyCopy)
            .ToList();

        // Built after InstanceAtts is filled. The status view model wraps this instance and
        // ruleset in an ActivityFullyLoaded of its own.
        StatusViewModel fakeStatusVm = BuildPreviewStatusVm(firstInstance, rulesetForCheck);

        // The sections are built from afe.afl with IsEditable false, so the preview shows
        // read-only cells.
        PaginatedDataSections_VM sectionsVm = new(afe.afl, false, CoreServices.Session, CoreServices.Settings)
        {
            IsEditable = false
        };

        // initCellsInBackground is false, and this call is awaited before the export, so the
        // exporter gets sections that have finished this init step.
        await sectionsVm.Init_Step1_Set_UnPaginated_Sections(initCellsInBackground: false);

        // ActivityExportPreview is an alias for ActivityExporter. It receives the document, the
        // status view model and the sections built above.
        new ActivityExportPreview(exportOptions).ExportPreviewToPDF(afe, fakeStatusVm, sectionsVm);
    }

    // A clone that keeps the attribute's identity and shape but carries no value record.
    private static DataAtt EmptyCopy(DataAtt t) => new()
    {
        id          = t.id,
        B           = t.B,
        C           = t.C,
        D           = t.D,
        E           = t.E,
        SystemAtts  = t.SystemAtts,
        SetId       = t.SetId,
        SetName     = t.SetName,
        Slot        = t.Slot,
        ShadowOfId  = t.ShadowOfId,
        DataRec     = null
    };

    // Builds a StatusViewModel seeded with the chosen ruleset name and the selected teams
    // as its team assignments: execution teams, sign-off teams and Project Control for
    // the final approval.
    private StatusViewModel BuildPreviewStatusVm(
        ActivityInstance fakeAi,
        ActivityRuleset  fakeRuleset)
    {
        // Each row is a new TeamAssignmentViewModel with a team name, a role label and an empty
        // checkbox shown.
        TeamAssignmentViewModel NewRow(string teamName, string teamRole) => new(
            Tools.AE, Tools.Telbevex, CoreServices.Files, CoreServices.Session)
        {
            TeamName           = teamName,
            TeamRole           = teamRole,
            ShowEmptyCheckbox  = true
        };

        ActivityFullyLoaded fakeAfl = new()
        {
            Activity            = fakeAi,
            ActivityRuleset     = fakeRuleset,
            AssignedTeamMembers = new List<User>(),
            DataSignoffs        = new List<DataSignoff_VM>()
        };
        // The activity carries an empty, non-null Assignments list.
        fakeAi.Assignments = new List<ActivityAssignmentAndPlan>();
        // These flags show the ruleset label but not its link, and hide qualification
        // requirements, recurrence and per-member assignments.
        StatusViewModel fakeStatusVm  = new(fakeAfl, Tools.AE, Tools.Telbevex, CoreServices.Files, CoreServices.Session, CoreServices.Dialogs, CoreServices.Notifications, CoreServices.Navigator)
        {
            Ruleset_Name                 = _rulesetName,
            Status_Description1          = "(Preview)",
            Status_Description2          = "",
            IsRulesetLabelVisible        = true,
            IsRulesetLinkVisible         = false,
            AreQualificationRequirementsVisible = false,
            IsRecurringVisible           = false,
            ShowTeamMemberAssignments    = false
        };

        // Rows come in this order: execution teams, then sign-off teams, then Project Control. For
        // example, two execution teams and one sign-off team give four rows.
        var assignments = new List<TeamAssignmentViewModel>();
        foreach (Obj team in _executionTeams)
        {
            assignments.Add(NewRow(team.D, "Execution:"));
        }
        foreach (Obj team in _signoffTeams)
        {
            assignments.Add(NewRow(team.D, "Sign-Off:"));
        }
        // Project Control always gets the final approval row.
        assignments.Add(NewRow("Project Control", "Final Approval:"));
        fakeStatusVm.TeamAssignments = assignments;
        // The Project Control row is always appended, so this is always true.
        fakeStatusVm.AreTeamAssignmentsVisible = assignments.Count > 0;

        fakeStatusVm.IsVisible = true;
        fakeStatusVm.IsEnabled = true;

        return fakeStatusVm;
    }
}
