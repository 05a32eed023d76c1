using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Base.Business;
using Telbevex.Base.Business.Xer;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.DataResults;
using Telbevex.Base.DataResults.Evms;
using Telbevex.Base.DataResults.Operations;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;
using Telbevex.L4.Toolbox.AE.Tools.Activities;
using Telbevex.L4.Toolbox.AE.Tools.Attributes;
using Telbevex.L4.Toolbox.AE.Tools.Dashboards;
using Telbevex.L4.Toolbox.AE.Tools.Model;
using Telbevex.L4.Toolbox.AE.Tools.Pivot;
using Telbevex.L4.Toolbox.AE.Tools.Projects;
using Telbevex.L4.Toolbox.AE.Tools.Relationships;
using Telbevex.L4.Toolbox.AE.Tools.Scopes;
using Telbevex.L4.Toolbox.AE.Tools.Search;
using Telbevex.L4.Toolbox.AE.Tools.Spreadsheet;
using Telbevex.L4.Toolbox.AE.Tools.Teams;
using Telbevex.L4.Toolbox.AE.Tools.Templates;
using Telbevex.L4.Toolbox.AE.Tools.UserEvents;
using Telbevex.L4.Toolbox.AE.Tools.Wbs;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.UI.Core.Toolsets;

/// <summary>
/// Operations of the ActivityExchange server: relationships, activity instances and
/// templates, user-driven events, attributes, WBS and resources, models, the pivot tree,
/// search, dashboards, the spreadsheet, and team/scope lookups. Each call runs one AE tool
/// through the dispatcher.
/// </summary>
public sealed class AeToolset : DomainTools
{
	/// <summary>
	/// Read through a delegate on every call that needs it, so GetInboxesAsync and
	/// LoadOpsDashboardAsync follow whichever project is current at call time rather than the one
	/// current at construction.
	/// </summary>
	private readonly Func<int> _projectId;


	/// <summary>
	/// Both arguments are factories, not values; every operation in this toolset targets
	/// ToolDbTarget.AE, as fixed in the base constructor call.
	/// </summary>
	public AeToolset(Func<ToolDispatcher> dispatcher, Func<int> currentProjectId)
	    : base(dispatcher, ToolDbTarget.AE)
	{
		_projectId = currentProjectId;
	}


	// ---- relationships ----

	/// <summary>
	/// The parent object a child belongs to under relationship (rtA, rtB).
	/// </summary>
	public async Task<Tier1?> GetRelParentAsync(int rtA, int rtB, int idP, int idC)
	{
		var result =
			await D.Execute<GetRelParentInput, Tier1>(new GetRelParentTool(),
			                                          new GetRelParentInput(rtA, rtB, idP, idC));
		return result.Value;
	}


	/// <summary>
	/// Among idCs, the parent matches under rtA. Empty when none match.
	/// </summary>
	public async Task<List<Tier1>> GetRelParentMatchesAsync(List<int> idCs, int rtA)
	{
		var result =
			await D.Execute<GetRelParentMatchesInput, List<Tier1>>(new GetRelParentMatchesTool(),
			                                                       new GetRelParentMatchesInput(idCs, rtA));
		return result.Value ?? new List<Tier1>();
	}


	/// <summary>
	/// The distinct user-category values used by children of parentId under rtA.
	/// Empty when no category is in use.
	/// </summary>
	public async Task<List<string>> GetDistinctUserCategoryValuesAsync(RelTypes rtA, int parentId)
	{
		var result =
			await D.Execute<GetDistinctUserCategoryValuesInput, List<string>>(new GetDistinctUserCategoryValuesTool(),
			                                                                  new GetDistinctUserCategoryValuesInput(rtA, parentId));
		return result.Value ?? new List<string>();
	}


	/// <summary>
	/// Relationship rows for many rel keys, as RelParentUserExtended rows.
	/// </summary>
	public async Task<List<RelParentUserExtended>> FindExtendedObjectsForTelbevexRelationsAsync(
		List<Tuple3_IntIntInt> keys)
	{
		var result =
			await D.Execute<ExtendedObjectsForTelbevexRelationsInput, List<RelParentUserExtended>>(
				new FindExtendedObjectsForTelbevexRelationsTool(),
					new ExtendedObjectsForTelbevexRelationsInput(keys));
		return result.Value ?? new List<RelParentUserExtended>();
	}


	/// <summary>
	/// Like FindExtendedObjectsForTelbevexRelationsAsync, but ensures the objects are loaded first.
	/// </summary>
	public async Task<List<RelParentUserExtended>> EnsureExtendedObjectsForTelbevexRelationsAsync(
		List<Tuple3_IntIntInt> keys)
	{
		var result =
			await D.Execute<ExtendedObjectsForTelbevexRelationsInput, List<RelParentUserExtended>>(
				new EnsureExtendedObjectsForTelbevexRelationsTool(),
				new ExtendedObjectsForTelbevexRelationsInput(keys));
		return result.Value ?? new List<RelParentUserExtended>();
	}


	/// <summary>
	/// Generic id-set full-object loader.
	/// </summary>
	public async Task<List<Obj>> GetObjsIncludingSystemDataSlowAsync(List<int> ids)
	{
		var result =
			await D.Execute<GetObjsIncludingSystemDataSlowInput, List<Obj>>(
				new GetObjsIncludingSystemDataSlowTool(),
				new GetObjsIncludingSystemDataSlowInput(ids));
		return result.Value ?? new List<Obj>();
	}


	// ---- activity instances ----

	/// <summary>Whether the object may be deleted, with the user message when it may not.</summary>
	public async Task<Tuple<bool, string>> PrepareObjForDeleteAsync(int o_id, int role)
	{
		var result =
			await D.Execute<PrepareForDeleteInput, Tuple2_BoolString>(new PrepareForDeleteTool(),
			                                                          new PrepareForDeleteInput(o_id, role),
			                                                          null, true);

		// When the tool returns no value, the answer is "may not delete" with the server's
		// message, or an empty string when there is none, so callers never receive null.
		return result.Value is { } value ? value : new Tuple<bool, string>(false, result.UserMessage ?? string.Empty);
	}


	// ---- activity attributes ----

	/// <summary>The attribute catalogue; empty when the call failed.</summary>
	public async Task<List<Tuple5_ObjObjIntIntInt>> GetAttributes2Async()
	{
		// Collapses the failure case of TryGetAttributes2Async into an empty list; callers that
		// must tell "failed" from "no attributes" should call TryGetAttributes2Async instead.
		return await TryGetAttributes2Async() ?? new List<Tuple5_ObjObjIntIntInt>();
	}


	/// <summary>The attribute catalogue; null when the call failed.</summary>
	public async Task<List<Tuple5_ObjObjIntIntInt>?> TryGetAttributes2Async()
	{
		var result =
			await D.Execute<GetAttributes2Input, List<Tuple5_ObjObjIntIntInt>>(new GetAttributes2Tool(),
			                                                                   new GetAttributes2Input());
		// A failed call yields null here, while a successful call with no value yields an empty
		// list; this distinction is the point of the Try variant.
		if (!result.Success)
		{
			return null;
		}

		return result.Value ?? new List<Tuple5_ObjObjIntIntInt>();
	}


	public async Task<List<DataAtt>> GetEmailAttributesAsync(int proj_or_teamAE_id)
	{
		var result =
			await D.Execute<GetEmailAttributesInput, List<DataAtt>>(new GetEmailAttributesTool(),
			                                                        new GetEmailAttributesInput(proj_or_teamAE_id));
		return result.Value ?? new List<DataAtt>();
	}


	public async Task<List<Tier1>> GetLinkedPicklistAttributesAsync()
	{
		var result =
			await D.Execute<GetLinkedPicklistAttributesInput, List<Tier1>>(new GetLinkedPicklistAttributesTool(),
			                                                               new GetLinkedPicklistAttributesInput());
		return result.Value ?? new List<Tier1>();
	}


	// ---- user-driven events ----

	public async Task<UserDrivenEvent> CreateUserDrivenEventInstanceAsync(int category, int teamAE_id, int stateBefore,
	                                                                      int stateAfter, string systemComment,
	                                                                      string userComment)
	{
		var result =
			await D.Execute<CreateUserDrivenEventInstanceInput, UserDrivenEvent>(
				new CreateUserDrivenEventInstanceTool(),
				new CreateUserDrivenEventInstanceInput(category, teamAE_id, stateBefore, stateAfter,
					systemComment, userComment));
		return result.Value;
	}


	/// <summary>
	/// Creates the event and returns the server's message alongside it when the call succeeded.
	/// </summary>
	public async Task<(UserDrivenEvent Event, string? Notice)> CreateUserDrivenEventInstanceWithNoticeAsync(
		int category, int teamAE_id, int stateBefore, int stateAfter, string systemComment, string userComment)
	{
		var result =
			await D.Execute<CreateUserDrivenEventInstanceInput, UserDrivenEvent>(
				new CreateUserDrivenEventInstanceTool(),
				new CreateUserDrivenEventInstanceInput(category, teamAE_id, stateBefore, stateAfter,
					systemComment, userComment));
		// The notice is only passed through on success; on failure it is null even when the server
		// sent a message, and the event may then be null despite the non-nullable signature.
		return (result.Value, result.Success ? result.UserMessage : null);
	}


	public async Task<List<UserDrivenEvent>> GetUserEventsForActivityAsync(int ai_id, int teamAE_id,
	                                                                       bool loadInvolvedActivities)
	{
		var result =
			await D.Execute<LoadActivityUserEventsInput, List<UserDrivenEvent>>(new LoadActivityUserEventsTool(),
			                                                                    new LoadActivityUserEventsInput(
				                                                                    ai_id, teamAE_id,
				                                                                    loadInvolvedActivities));
		return result.Value ?? new List<UserDrivenEvent>();
	}


	public async Task<List<UserDrivenEvent>> GetUserEventsForActivityRulesetAsync(int ar_id)
	{
		var result =
			await D.Execute<GetRulesetUserEventsInput, List<UserDrivenEvent>>(new GetRulesetUserEventsTool(),
			                                                                  new GetRulesetUserEventsInput(ar_id));
		return result.Value ?? new List<UserDrivenEvent>();
	}


	public async Task<List<UserDrivenEvent>> GetUserEventsForPivotTreeAsync(int pt_id)
	{
		var result =
			await D.Execute<GetPivotTreeUserEventsInput, List<UserDrivenEvent>>(new GetPivotTreeUserEventsTool(),
			                                                                    new GetPivotTreeUserEventsInput(pt_id));
		return result.Value ?? new List<UserDrivenEvent>();
	}


	public async Task<bool> DeleteBlobFromUdeAsync(int teamAE_id, int ude_id, int bf_id)
	{
		return (await D.Execute<DeleteBlobFromUdeInput, bool>(new DeleteBlobFromUdeTool(),
		                                              new DeleteBlobFromUdeInput(teamAE_id, ude_id, bf_id))).Success;
	}


	// ---- activity instances and templates ----

	public async Task<ActivityTemplate> GetActivityTemplateAsync(int ruleset_id)
	{
		var result =
			await D.Execute<GetActivityTemplateInput, ActivityTemplate>(new GetActivityTemplateTool(),
			                                                            new GetActivityTemplateInput(ruleset_id));
		return result.Value;
	}


	public async Task<int> GetActivityLinkedThingIdAsync(int ai_id)
	{
		var result =
			await D.Execute<GetActivityLinkedThingIdInput, int>(new GetActivityLinkedThingIdTool(),
			                                                    new GetActivityLinkedThingIdInput(ai_id));
		return result.Value;
	}


	/// <summary>
	/// Ticks of the activity instance's last modification, or null when not found.
	/// </summary>
	public async Task<long?> GetActivityLastModifiedTicksAsync(int ai_id)
	{
		var result =
			await D.Execute<GetActivityLastModifiedTicksInput, long?>(new GetActivityLastModifiedTicksTool(),
			                                                          new GetActivityLastModifiedTicksInput(ai_id));
		return result.Value;
	}


	/// <summary>
	/// Sets the due date yy/mm/dd on the given activities. Returns the count updated.
	/// </summary>
	public async Task<int> SetActivityDueDateAsync(List<int> activityIds, int projOrTeamAE_id, int yy, int mm, int dd)
	{
		var result =
			await D.Execute<SetActivityDueDateInput, int>(new SetActivityDueDateTool(),
			                                              new SetActivityDueDateInput(activityIds, projOrTeamAE_id,
				                                              yy, mm, dd));
		return result.Value;
	}


	/// <summary>
	/// Derive due dates for the activities under scope. scopeObjIds is the ids of folders
	/// and/or activity instances; overwrite=false only fills rows without a due date.
	/// </summary>
	public async Task<DeriveActivityDueDatesResult> DeriveActivityDueDatesAsync(List<int> scopeObjIds,
	                                                                             int projOrTeamAE_id, bool overwrite)
	{
		var result =
			await D.Execute<DeriveActivityDueDatesInput, DeriveActivityDueDatesResult>(
				new DeriveActivityDueDatesTool(),
				new DeriveActivityDueDatesInput(scopeObjIds, projOrTeamAE_id, overwrite));
		return result.Value;
	}


	public async Task<int> UpdateActivityLinkedThingAsync(int ai_id, string rulesetVerb, int ai_C, string ai_D,
	                                                      int xo_id, string xo_D, string xo_custom, int teamAE_id, bool isNewActivity)
	{
		var result =
			await D.Execute<UpdateActivityLinkedThingInput, int>(new UpdateActivityLinkedThingTool(),
			                                                     new UpdateActivityLinkedThingInput(
				                                                     ai_id, rulesetVerb, ai_C, ai_D,
				                                                     xo_id, xo_D, xo_custom,
				                                                     teamAE_id, isNewActivity));
		return result.Value;
	}


	/// <summary>
	/// Blob summaries for activity instances.
	/// </summary>
	public async Task<List<BlobFile>> GetBlobsForActivitiesAsync(List<int> activityIds)
	{
		var result =
			await D.Execute<GetBlobsForActivitiesInput, List<BlobFile>>(new GetBlobsForActivitiesTool(),
			                                                            new GetBlobsForActivitiesInput(activityIds));
		return result.Value ?? new List<BlobFile>();
	}


	/// <summary>
	/// The activity instances linked to one XObj. Empty when nothing is linked.
	/// </summary>
	public async Task<List<ActivityInstance>> GetActivitiesForXObjAsync(int xo_id)
	{
		var result =
			await D.Execute<GetActivitiesForXObjInput, List<ActivityInstance>>(new GetActivitiesForXObjTool(),
			                                                                   new GetActivitiesForXObjInput(xo_id));
		return result.Value ?? new List<ActivityInstance>();
	}


	/// <summary>
	/// The project's activity instances carrying an alert. Empty when none are alerting.
	/// </summary>
	public async Task<List<ActivityInstance>> GetActivitiesWithAlertsAsync()
	{
		var result =
			await D.Execute<GetActivitiesWithAlertsInput, List<ActivityInstance>>(new GetActivitiesWithAlertsTool(),
			                                                                      new GetActivitiesWithAlertsInput());
		// Null when the search failed (its error is already shown), so the caller clears nothing.
		return result.Success ? result.Value ?? new List<ActivityInstance>() : null;
	}


	/// <summary>
	/// Refreshes the rulesets pivot table.
	/// </summary>
	public async Task ResyncRulesetsPivotTableAsync()
	{
		// The result is awaited but ignored, so a failed refresh is silent to the caller.
		await D.Execute<RefreshPivotTableInput, bool>(new RefreshPivotTableTool(),
		                                              new RefreshPivotTableInput());
	}


	// ---- templates and signoff ----

	/// <summary>
	/// Bring the activity instances under this template back in line with it.
	/// </summary>
	public async Task ResyncActivitiesWithTemplateAsync(int templateId)
	{
		await D.Execute<ResyncActivitiesWithTemplateInput, bool>(new ResyncActivitiesWithTemplateTool(),
		                                                         new ResyncActivitiesWithTemplateInput(templateId));
	}


	/// <summary>
	/// The signoff teams of this ruleset that are out of sync. Empty when none are.
	/// </summary>
	public async Task<List<spTeamsValidity_Row>> CheckSignoffTeamsValidityAsync(int rulesetId)
	{
		var result =
			await D.Execute<CheckSignoffTeamsValidityInput, List<spTeamsValidity_Row>>(
				new CheckSignoffTeamsValidityTool(),
				new CheckSignoffTeamsValidityInput(rulesetId));
		return result.Value ?? new List<spTeamsValidity_Row>();
	}


	/// <summary>
	/// Export payload for a template library tree: one row per ruleset, paired with its template.
	/// </summary>
	public async Task<List<Tuple3_StringActivityRulesetActivityTemplate>> GetActivityRulesetsForExportAsync(
		int parentId)
	{
		var result =
			await D.Execute<GetActivityRulesetsForExportInput, List<Tuple3_StringActivityRulesetActivityTemplate>>(
				new GetActivityRulesetsForExportTool(),
				new GetActivityRulesetsForExportInput(parentId));
		return result.Value ?? new List<Tuple3_StringActivityRulesetActivityTemplate>();
	}


	/// <summary>
	/// Project-side ad-hoc template offer list.
	/// </summary>
	public async Task<List<ActivityTemplate>> GetAvailableAdhocTemplatesForProjectAsync()
	{
		var result =
			await D.Execute<GetAvailableAdhocTemplatesForProjectInput, List<ActivityTemplate>>(
				new GetAvailableAdhocTemplatesForProjectTool(), new GetAvailableAdhocTemplatesForProjectInput());
		return result.Value ?? new List<ActivityTemplate>();
	}


	/// <summary>
	/// Team-side ad-hoc template offer list.
	/// </summary>
	public async Task<List<ActivityTemplate>> GetAvailableAdhocTemplatesForTeamAsync(int teamTelbevexId)
	{
		var result =
			await D.Execute<GetAvailableAdhocTemplatesForTeamInput, List<ActivityTemplate>>(
				new GetAvailableAdhocTemplatesForTeamTool(), new GetAvailableAdhocTemplatesForTeamInput(teamTelbevexId));
		return result.Value ?? new List<ActivityTemplate>();
	}


	// ---- WBS ----

	/// <summary>
	/// Create a WorkPackageType under the given parent. Returns its id.
	/// </summary>
	public async Task<int> CreateWorkPackageTypeAsync(string name, string description,
	                                                  int projectId, int parentId)
	{
		var result =
			await D.Execute<CreateWorkPackageTypeInput, int>(new CreateWorkPackageTypeTool(),
			                                                 new CreateWorkPackageTypeInput(name, description,
				                                                 projectId, parentId));
		return result.Value;
	}


	/// <summary>
	/// Load work packages by id.
	/// </summary>
	public async Task<List<WorkPackage>> GetLoadedWorkPackagesAsync(List<int> ids)
	{
		var result =
			await D.Execute<GetLoadedWorkPackagesInput, List<WorkPackage>>(
				new GetLoadedWorkPackagesTool(),
				new GetLoadedWorkPackagesInput(ids));
		return result.Value ?? new List<WorkPackage>();
	}


	/// <summary>
	/// P6 schedule import of the caller's plan. When dryRun is true nothing is written.
	/// </summary>
	public async Task<ImportP6ScheduleResult> ImportP6ScheduleAsync(XerWbsImportPlan plan, bool dryRun)
	{
		// The two trailing flags are passed as false for the P6 import, model generation and model
		// removal only; every other call uses the dispatcher's defaults.
		var result =
			await D.Execute<ImportP6ScheduleInput, ImportP6ScheduleResult>(new ImportP6ScheduleTool(),
			                                                               new ImportP6ScheduleInput(plan, dryRun),
			                                                               null, false, false);
		return result.Value;
	}


	// ---- models ----

	public async Task<GenerateModelResult> GenerateModelAsync(Telbevex_L3_Operations_AE_Model_GenerateModelPlan plan,
	                                                          bool dryRun, bool replace)
	{
		var result =
			await D.Execute<GenerateModelInput, GenerateModelResult>(new GenerateModelTool(),
			                                                         new GenerateModelInput(plan, dryRun, replace),
			                                                         null, false, false);
		return result.Value;
	}


	public async Task<ModelListResult> ListModelsAsync()
	{
		var result =
			await D.Execute<ListModelsInput, ModelListResult>(new ListModelsTool(), new ListModelsInput());
		return result.Value;
	}


	public async Task<ModelOverlayResult> GetModelOverlayAsync(int blobFileObjId, long? asAtTicks = null)
	{
		var result =
			await D.Execute<ModelOverlayInput, ModelOverlayResult>(new ModelOverlayTool(),
			                                                       new ModelOverlayInput(blobFileObjId, asAtTicks));
		return result.Value;
	}


	public async Task<RemoveModelResult> RemoveModelAsync(int blobFileObjId)
	{
		var result =
			await D.Execute<RemoveModelInput, RemoveModelResult>(new RemoveModelTool(),
			                                                     new RemoveModelInput(blobFileObjId),
			                                                     null, false, false);
		return result.Value;
	}


	// ---- WBS folders ----

	public async Task<List<WbsFolderRollup>> GetWbsFolderRollupsAsync(int rootId, string? scopeTable = null)
	{
		var result =
			await D.Execute<GetWbsFolderRollupsInput, List<WbsFolderRollup>>(new GetWbsFolderRollupsTool(),
			                                                                 new GetWbsFolderRollupsInput(rootId,
				                                                                 scopeTable));
		return result.Value ?? new List<WbsFolderRollup>();
	}


	public async Task<WbsFolderChildren> GetWbsFolderChildrenAsync(int folderId, bool recursive = false,
	                                                               bool includeStateTimes = false,
	                                                               string? scopeTable = null)
	{
		var result =
			await D.Execute<GetWbsFolderChildrenInput, WbsFolderChildren>(new GetWbsFolderChildrenTool(),
			                                                              new GetWbsFolderChildrenInput(folderId,
				                                                              recursive, includeStateTimes,
				                                                              scopeTable));
		return result.Value;
	}


	public async Task<WbsWorkPackageActivities> GetWbsWorkPackageActivitiesAsync(int workPackageId, int maxRows)
	{
		var result =
			await D.Execute<GetWbsWorkPackageActivitiesInput, WbsWorkPackageActivities>(
				new GetWbsWorkPackageActivitiesTool(),
				new GetWbsWorkPackageActivitiesInput(workPackageId, maxRows));
		return result.Value;
	}


	public async Task<List<int>> GetWbsWorkPackageActivityIdsAsync(int workPackageId,
	                                                               IReadOnlyList<int>? states = null)
	{
		var result =
			await D.Execute<GetWbsWorkPackageActivityIdsInput, List<int>>(new GetWbsWorkPackageActivityIdsTool(),
			                                                              new GetWbsWorkPackageActivityIdsInput(
				                                                              workPackageId, states));
		return result.Value ?? new List<int>();
	}


	// ---- resources ----

	/// <summary>
	/// Create a resource role (labor/material/subcontractor classification). Returns its id.
	/// </summary>
	public async Task<int> CreateResourceRoleAsync(string name, double? rate, string? unitOfMeasure,
	                                               int projectId, int parentId)
	{
		var result =
			await D.Execute<CreateResourceRoleInput, int>(new CreateResourceRoleTool(),
			                                              new CreateResourceRoleInput(name, rate,
				                                              unitOfMeasure, projectId, parentId));
		return result.Value;
	}


	public async Task<List<ResourceRole>> GetProjectResourceRolesAsync(int projectId)
	{
		var result =
			await D.Execute<GetProjectResourceRolesInput, List<ResourceRole>>(
				new GetProjectResourceRolesTool(),
				new GetProjectResourceRolesInput(projectId));
		return result.Value ?? new List<ResourceRole>();
	}


	/// <summary>
	/// Resource assignments authored under a ruleset.
	/// </summary>
	public async Task<List<ResourceAssignmentRow>> ListResourceAssignmentsAsync(int rulesetId)
	{
		var result =
			await D.Execute<ListResourceAssignmentsInput, List<ResourceAssignmentRow>>(
				new ListResourceAssignmentsTool(),
				new ListResourceAssignmentsInput(rulesetId));
		return result.Value ?? new List<ResourceAssignmentRow>();
	}


	public async Task<(int assignmentId, int relId)> CreateResourceAssignmentAsync(
		int rulesetId, int roleId, double? estimatedHoursPerUnit, string? unitLabel, int seq,
		string? estimatingFormula = null)
	{
		var result =
			await D.Execute<CreateResourceAssignmentInput, CreateResourceAssignmentResult>(
				new CreateResourceAssignmentTool(),
				new CreateResourceAssignmentInput(rulesetId, roleId, estimatedHoursPerUnit,
					unitLabel, seq, estimatingFormula));
		// A missing result maps both ids to 0, so callers should treat 0 as "not created" rather
		// than as a real id.
		return (result.Value?.AssignmentId ?? 0, result.Value?.RelId ?? 0);
	}


	public async Task DeleteResourceAssignmentAsync(int relId, int assignmentId)
	{
		await D.Execute<DeleteResourceAssignmentInput, bool>(new DeleteResourceAssignmentTool(),
		                                                     new DeleteResourceAssignmentInput(relId,
			                                                     assignmentId));
	}


	/// <summary>
	/// Instance-level resource assignments under one activity instance.
	/// </summary>
	public async Task<List<InstanceResourceAssignmentRow>> ListInstanceResourceAssignmentsAsync(int activityInstanceId)
	{
		var result =
			await D.Execute<ListInstanceResourceAssignmentsInput, List<InstanceResourceAssignmentRow>>(
				new ListInstanceResourceAssignmentsTool(),
				new ListInstanceResourceAssignmentsInput(activityInstanceId));
		return result.Value ?? new List<InstanceResourceAssignmentRow>();
	}


	public async Task<(int assignmentId, int relId)> CreateInstanceResourceAssignmentAsync(
		int activityInstanceId, int roleId, double estimatedHours, int seq)
	{
		var result =
			await D.Execute<CreateInstanceResourceAssignmentInput, CreateInstanceResourceAssignmentResult>(
				new CreateInstanceResourceAssignmentTool(),
				new CreateInstanceResourceAssignmentInput(activityInstanceId, roleId, estimatedHours,
					seq));
		// Same convention as CreateResourceAssignmentAsync: 0 for either id means no result came
		// back.
		return (result.Value?.AssignmentId ?? 0, result.Value?.RelId ?? 0);
	}


	/// <summary>
	/// Book actual hours on an activity instance.
	/// </summary>
	public async Task<int> BookActualHoursAsync(int activityInstanceId,
	                                            IReadOnlyList<BookActualHoursLineInput> lines,
	                                            double totalHours)
	{
		var result =
			await D.Execute<BookActualHoursToolInput, int>(
				new BookActualHoursTool(),
				new BookActualHoursToolInput(activityInstanceId, lines, totalHours));
		return result.Value;
	}


	/// <summary>
	/// Load the EVMS dashboard over a temp table. The message is null on success, the
	/// server's reason otherwise.
	/// </summary>
	public async Task<(EvmsDashboardData Data, string? UserMessage)> LoadEvmsDashboardAsync(string tempTableRef,
	                                                                                        int maxDrillRows = 500)
	{
		var result =
			await D.Execute<LoadEvmsDashboardInput, EvmsDashboardData>(new LoadEvmsDashboardTool(),
			                                                           new LoadEvmsDashboardInput(tempTableRef,
				                                                           maxDrillRows, true));
		// The message falls back from the server's user message to the call info text and finally
		// to a fixed sentence, so a failed load always carries a non-null message.
		var message = !result.Success
			              ? result.UserMessage ?? result.Callinfo?.ToString() ?? "The dashboard load failed."
			              : null;
		// Data is returned even on failure and may then be null; callers should check the message
		// first.
		return (result.Value, message);
	}


	/// <summary>
	/// Load the activity-type tree.
	/// </summary>
	public async Task<List<ActivityTypeTreeNode>> GetActivityTypeTreeAsync()
	{
		var result =
			await D.Execute<GetActivityTypeTreeInput, List<ActivityTypeTreeNode>>(new GetActivityTypeTreeTool(),
			                                                                      new GetActivityTypeTreeInput());
		// Unlike most list reads here, this returns the raw value without an empty-list fallback,
		// so it may be null.
		return result.Value;
	}


	/// <summary>
	/// Build the pivot temp table for this filter and return its name.
	/// </summary>
	public async Task<string?> BuildPivotTableAsync(PivotTreeFilter filter)
	{
		// Discards the failure message; a failed build returns an empty string rather than null,
		// because TryBuildPivotTableAsync substitutes string.Empty.
		return (await TryBuildPivotTableAsync(filter)).TableRef;
	}


	/// <summary>
	/// The build's outcome — a successful call with a non-blank table is success; otherwise
	/// it is a build failure. The message is null on success, the server's reason otherwise.
	/// </summary>
	public async Task<(string? TableRef, string? UserMessage)> TryBuildPivotTableAsync(PivotTreeFilter filter)
	{
		var result =
			await D.Execute<BuildPivotTreeTempTableInput, string>(
				new BuildPivotTreeTempTableTool(),
				new BuildPivotTreeTempTableInput(filter));
		// A missing value becomes an empty string so the blank-table check below works without a
		// null test.
		var tableRef = result.Value ?? string.Empty;

		// Success needs both a successful call and a non-empty table name; a successful call that
		// names no table is still reported as a failure, with the fallback message when the server
		// gave none.
		return result.Success && tableRef.Length > 0
			       ? (tableRef, null)
			       : (tableRef, result.UserMessage ?? result.Callinfo?.ToString() ?? "The server could not build the activity list.");
	}


	/// <summary>
	/// A page of activities from a pivot temp table.
	/// </summary>
	public async Task<List<spPivot_Activities2_Row>> GetPivotActivitiesAsync(string tempTableRef,
	                                                                         int maxResults)
	{
		var page = await GetPivotActivitiesPageAsync(tempTableRef, maxResults);
		// The page itself may be null, so both the page and its list are guarded.
		return page?.Activities ?? new List<spPivot_Activities2_Row>();
	}


	public async Task<PivotActivitiesPage> GetPivotActivitiesPageAsync(string tempTableRef, int maxResults)
	{
		var result =
			await D.Execute<GetPivotActivitiesInput, PivotActivitiesPage>(
				new GetPivotActivitiesTool(),
				new GetPivotActivitiesInput(tempTableRef, maxResults));
		return result.Value;
	}


	/// <summary>
	/// The folders of one level from a pivot temp table.
	/// </summary>
	public async Task<List<spPivot_Folders2_Row>> GetPivotFoldersAsync(string tempTableRef,
	                                                                   int level,
	                                                                   int isFinalLevel,
	                                                                   int sortOnPivotTree)
	{
		var result =
			await D.Execute<GetPivotFoldersInput, List<spPivot_Folders2_Row>>(new GetPivotFoldersTool(),
			                                                                  new GetPivotFoldersInput(
				                                                                  tempTableRef, level,
				                                                                  isFinalLevel,
				                                                                  sortOnPivotTree));
		return result.Value ?? new List<spPivot_Folders2_Row>();
	}


	/// <summary>
	/// Activity-state counts for the visible states, against the pivot temp table.
	/// </summary>
	public async Task<List<spPivot_GetStateCounts_Row>> GetPivotStateCountsAsync(
		string?                  tempTableRef,
		IReadOnlyList<int> visibleActivityStates)
	{
		var result =
			await D.Execute<GetPivotStateCountsInput, List<spPivot_GetStateCounts_Row>>(
				new GetPivotStateCountsTool(),
				new GetPivotStateCountsInput(tempTableRef, visibleActivityStates));
		return result.Value ?? new List<spPivot_GetStateCounts_Row>();
	}


	/// <summary>
	/// Refresh the saved scope's state count.
	/// </summary>
	public async Task<List<int>> RefreshSavedScopeStateCountAsync(int savedScopeId)
	{
		var result =
			await D.Execute<RefreshSavedScopeStateCountInput, List<int>>(new RefreshSavedScopeStateCountTool(),
			                                                             new RefreshSavedScopeStateCountInput(
				                                                             savedScopeId));
		return result.Value ?? new List<int>();
	}


	// ---- pivot tree ----

	/// <summary>
	/// The full pivot tree.
	/// </summary>
	public async Task<PivotTree?> GetEntireLoadedPivotTreeAsync(int pt_id)
	{
		var result =
			await D.Execute<LoadFullPivotTreeInput, PivotTree>(new LoadFullPivotTreeTool(),
			                                                   new LoadFullPivotTreeInput(pt_id));
		return result.Value;
	}


	/// <summary>
	/// Save as Default: create the default pivot tree with the given layers.
	/// </summary>
	public async Task CreateDefaultPivotTreeAsync(int parent_id, string d, List<int> layer_ids)
	{
		await D.Execute<CreateDefaultPivotTreeInput, bool>(new CreateDefaultPivotTreeTool(),
		                                                   new CreateDefaultPivotTreeInput(parent_id, d, layer_ids));
	}


	/// <summary>
	/// Rebuild the project-wide pivot cache table.
	/// </summary>
	public async Task RebuildProjectPivotCacheAsync()
	{
		await D.Execute<BuildProjectPivotTableInput, bool>(new BuildProjectPivotTableTool(),
		                                                   new BuildProjectPivotTableInput());
	}


	// ---- activity search ----

	/// <summary>
	/// Search over activities, capped at maxResults. Throws when the search fails.
	/// </summary>
	public async Task<Tuple2_ListActivityInstanceInt> SearchActivitiesAsync(
		int projOrTeamAE_id, IReadOnlyList<int> visibleActivityStates,
		string? searchText, int maxResults)
	{
		var result =
			await D.Execute<SearchActivitiesInput, Tuple2_ListActivityInstanceInt>(new SearchActivitiesTool(),
			                                                                       new SearchActivitiesInput(
				                                                                       projOrTeamAE_id,
				                                                                       visibleActivityStates,
				                                                                       searchText,
				                                                                       maxResults));
		if (!result.Success)
		{
			// Searches throw rather than return empty, so an empty result always means "no
			// matches", never "search failed".
			throw new Exception(result.UserMessage ?? result.Callinfo?.ToString() ?? "Activity search failed.");
		}

		// A successful call without a value is treated as zero matches with a total of 0.
		return result.Value ?? new Tuple2_ListActivityInstanceInt(new List<ActivityInstance>(), 0);
	}


	/// <summary>
	/// Search that writes the matches to a temp table and returns its name. Throws when the
	/// search fails.
	/// </summary>
	public async Task<string> SearchActivitiesToTempTableAsync(
		int projOrTeamAE_id, IReadOnlyList<int> visibleActivityStates,
		string? searchText)
	{
		var result =
			await D.Execute<SearchActivitiesToTempTableInput, string>(
				new SearchActivitiesToTempTableTool(),
				new SearchActivitiesToTempTableInput(
					projOrTeamAE_id, visibleActivityStates, searchText));
		if (!result.Success)
		{
			throw new Exception(result.UserMessage ?? result.Callinfo?.ToString() ?? "Activity search failed.");
		}

		// A successful call without a table name returns an empty string; callers must not pass it
		// on as a real table.
		return result.Value ?? string.Empty;
	}


	// ---- dashboard inboxes ----

	/// <summary>
	/// Load the inbox activities for the dashboard of the current project.
	/// </summary>
	public async Task<List<spGetInboxes_Inbox>> GetInboxesAsync(
		int teamAE_id, bool limitToTeam, bool limitToUser,
		List<int> visibleActivityStates, string? tempTableRef,
		int alertIndex, int maxCount)
	{
		var result =
			await D.Execute<LoadInboxesInput, List<spGetInboxes_Inbox>>(new LoadInboxesTool(),
			                                                            new LoadInboxesInput(_projectId(),
				                                                            teamAE_id, limitToTeam,
				                                                            limitToUser,
				                                                            visibleActivityStates,
				                                                            tempTableRef, alertIndex, maxCount));
		return result.Value ?? new List<spGetInboxes_Inbox>();
	}


	/// <summary>
	/// Load the dashboard's recent user-driven event feed.
	/// </summary>
	public async Task<List<RecentUdeFeedItem>> GetRecentUdeFeedAsync(string? tempTableRef, int teamAE_id, int maxCount,
	                                                                 bool filterToActionable = false)
	{
		var result =
			await D.Execute<LoadRecentUdeFeedInput, List<RecentUdeFeedItem>>(new LoadRecentUdeFeedTool(),
			                                                                 new LoadRecentUdeFeedInput(tempTableRef,
				                                                                 maxCount, teamAE_id,
				                                                                 filterToActionable));
		return result.Value ?? new List<RecentUdeFeedItem>();
	}


	/// <summary>
	/// Mark the given user-driven events as read by the current user. Returns the count marked.
	/// </summary>
	public async Task<int> MarkFeedReadAsync(IReadOnlyList<long> udeIds)
	{
		var result =
			await D.Execute<MarkFeedReadInput, int>(new MarkFeedReadTool(),
			                                        new MarkFeedReadInput(udeIds));
		return result.Value;
	}


	// ---- temp-table lifecycle ----

	/// <summary>
	/// Drop an earlier-built temp table.
	/// </summary>
	public async Task DropTempTableAsync(string? tempTableRef)
	{
		// The second argument is a fixed caller tag sent with every drop from this toolset.
		await D.Execute<DropTempTableInput, bool>(new DropTempTableTool(),
		                                          new DropTempTableInput(tempTableRef, "Tools.AE"));
	}


	// ---- operations (workload) dashboard ----

	/// <summary>
	/// One round trip computing the operations-dashboard reads — KPI row, aging buckets,
	/// forecast months and forecast diagnostics. Throws when the load fails.
	/// </summary>
	public async Task
		<(spOps_Kpis_Row kpis, List<spOps_AgingBucket_Row> aging, List<spOps_ForecastMonth_Row> forecast,
			spOps_ForecastDiagnostics_Row? diag)>
		LoadOpsDashboardAsync(string? tempTableRef, int teamAeId)
	{
		// The scope is the project when teamAeId == 0, otherwise the team.
		Obj scope = teamAeId == 0 ? new Project() : new Team
		{
			id = teamAeId
		};

		// The scope object built above is sent along with the current project id; a teamAeId of 0
		// selects the whole project.
		var result =
			await D.Execute<LoadOperationsDashboardInput, OperationsDashboardData>(
				new LoadOperationsDashboardTool(),
				new LoadOperationsDashboardInput(tempTableRef, _projectId(), scope));

		if (!result.Success)
		{
			// Failure throws, so the defaults below apply only when a successful call returned no
			// data or partial data.
			throw new Exception(result.UserMessage ?? result.Callinfo?.ToString() ?? "Loading the Operations dashboard failed.");
		}

		var data = result.Value;
		// Missing parts become an empty KPI row and empty lists; only the diagnostics row stays
		// nullable, so callers must handle its absence.
		return (data?.Kpis ?? new spOps_Kpis_Row(),
		        data?.Aging ?? new List<spOps_AgingBucket_Row>(),
		        data?.Forecast ?? new List<spOps_ForecastMonth_Row>(),
		        data?.ForecastDiagnostics);
	}


	// ---- spreadsheet ----

	/// <summary>
	/// Materialize the source activities into a fresh spreadsheet temp table and return its name.
	/// </summary>
	public async Task<string> BuildSpreadsheetTempTableAsync(int teamAeId, string sourceActivityTable)
	{
		var result =
			await D.Execute<BuildSpreadsheetTempTableInput, string>(new BuildSpreadsheetTempTableTool(),
			                                                        new BuildSpreadsheetTempTableInput(teamAeId,
				                                                        sourceActivityTable));
		// A missing name becomes an empty string, so a failed build is not told apart from a blank
		// one here.
		return result.Value ?? string.Empty;
	}


	/// <summary>
	/// The DataAtt columns available for the spreadsheet.
	/// </summary>
	public async Task<List<DataAtt>> FindAllAvailableSpreadsheetDataAttsAsync(string tempTableRef)
	{
		var result =
			await D.Execute<FindAllAvailableSpreadsheetDataAttsInput, List<DataAtt>>(
				new FindAllAvailableSpreadsheetDataAttsTool(),
				new FindAllAvailableSpreadsheetDataAttsInput(tempTableRef));
		return result.Value ?? new List<DataAtt>();
	}


	/// <summary>
	/// The rulesets with planned rows on tempTableRef.
	/// </summary>
	public async Task<List<ActivityRuleset>> FindAllPertinentSpreadsheetPlannedRulesetsAsync(string tempTableRef)
	{
		var result =
			await D.Execute<FindAllPertinentSpreadsheetPlannedRulesetsInput, List<ActivityRuleset>>(
				new FindAllPertinentSpreadsheetPlannedRulesetsTool(),
				new FindAllPertinentSpreadsheetPlannedRulesetsInput(tempTableRef));
		return result.Value ?? new List<ActivityRuleset>();
	}


	/// <summary>
	/// Evaluates the spreadsheet query over tempTableRef. Throws when the load fails.
	/// </summary>
	public async Task<QueryResults> LoadSpreadsheetFinalResultsAsync(List<QueryAttributeBase> qabs, string tempTableRef)
	{
		var result =
			await D.Execute<LoadSpreadsheetFinalResultsInput, QueryResults>(
				new LoadSpreadsheetFinalResultsTool(),
				new LoadSpreadsheetFinalResultsInput(qabs, tempTableRef));

		if (!result.Success)
		{
			// Same throw-on-failure rule as the search and operations dashboard loads.
			throw new Exception(result.UserMessage ?? result.Callinfo?.ToString() ?? "Loading the spreadsheet results failed.");
		}

		// A successful call without a value gives an empty QueryResults instead of null.
		return result.Value ?? new QueryResults();
	}


	/// <summary>
	/// Add a GeneralData column to tempTableRef.
	/// </summary>
	public async Task AddSpreadsheetGeneralDataColumnAsync(int proj_id, int teamAeId, string tempTableRef, int gd_id)
	{
		// The column add methods ignore the tool's bool result, so failures are not reported to
		// the caller.
		await D.Execute<AddSpreadsheetGeneralDataColumnInput, bool>(
			new AddSpreadsheetGeneralDataColumnTool(),
			new AddSpreadsheetGeneralDataColumnInput(proj_id, teamAeId, tempTableRef, gd_id));
	}


	/// <summary>
	/// Add a planned-ruleset column to tempTableRef.
	/// </summary>
	public async Task AddSpreadsheetPlannedColumnAsync(string tempTableRef, int rs_id)
	{
		await D.Execute<AddSpreadsheetPlannedColumnInput, bool>(
			new AddSpreadsheetPlannedColumnTool(),
			new AddSpreadsheetPlannedColumnInput(tempTableRef, rs_id));
	}


	/// <summary>
	/// Add a template attribute column to tempTableRef.
	/// </summary>
	public async Task AddSpreadsheetTemplateAttributeDataColumnAsync(string tempTableRef, int da_id)
	{
		await D.Execute<AddSpreadsheetTemplateAttributeDataColumnInput, bool>(
			new AddSpreadsheetTemplateAttributeDataColumnTool(),
			new AddSpreadsheetTemplateAttributeDataColumnInput(tempTableRef, da_id));
	}


	/// <summary>
	/// Remove a single column from tempTableRef.
	/// </summary>
	public async Task RemoveSpreadsheetColumnAsync(string tempTableRef, int colType, int param1)
	{
		// colType and param1 together identify the column to remove, passed through unchanged.
		await D.Execute<RemoveSpreadsheetColumnInput, bool>(
			new RemoveSpreadsheetColumnTool(),
			new RemoveSpreadsheetColumnInput(tempTableRef, colType, param1));
	}


	// ---- org-chart / hierarchy ----

	/// <summary>
	/// The project AE object for the caller's session.
	/// </summary>
	public async Task<Project> GetProjAEAsync()
	{
		var result =
			await D.Execute<GetProjectAEInput, Project>(new GetProjectAETool(), new GetProjectAEInput());
		// No fallback: a failed call returns whatever the result carries, possibly null despite
		// the non-nullable type.
		return result.Value;
	}


	/// <summary>
	/// The project-team/scope hierarchy under parentId; the context selects the level.
	/// </summary>
	public async Task<List<Tier1>> GetScopesTreeAsync(int parentId, int context)
	{
		var result =
			await D.Execute<GetScopesTreeInput, List<Tier1>>(new GetScopesTreeTool(),
			                                                 new GetScopesTreeInput(parentId, context));
		return result.Value ?? new List<Tier1>();
	}


	/// <summary>
	/// The Team AE for a Telbevex team.
	/// </summary>
	public async Task<Team> GetTeamAEFromTeamTelbevexAsync(int teamTelbevexId, int teamTelbevexB, string teamTelbevexD)
	{
		var result =
			await D.Execute<GetTeamAEFromTelbevexInput, Team>(new GetTeamAEFromTelbevexTool(),
			                                             new GetTeamAEFromTelbevexInput(teamTelbevexId,
				                                                                     teamTelbevexB,
				                                                                     teamTelbevexD));
		// Returns the raw value; may be null when no Team AE is found or the call fails.
		return result.Value;
	}


	/// <summary>
	/// Every Team AE row for that Telbevex team.
	/// </summary>
	public async Task<List<Team>> GetTeamAEsFromTeamTelbevexAsync(int teamTelbevexId, int teamTelbevexB, string teamTelbevexD)
	{
		var result =
			await D.Execute<ListTeamAEsForTelbevexInput, List<Team>>(
				new ListTeamAEsForTelbevexTool(),
				new ListTeamAEsForTelbevexInput(teamTelbevexId, teamTelbevexB, teamTelbevexD));
		// Unlike the single-team lookup above, this always returns a list, empty when nothing
		// matches.
		return result.Value ?? new List<Team>();
	}


	/// <summary>
	/// Update the cached AE user state for the given people.
	/// </summary>
	public async Task UpdateCachedAEUsersAsync(List<int> telbevexIds)
	{
		await D.Execute<UpdateCachedAEUsersInput, bool>(new UpdateCachedAEUsersTool(),
		                                                new UpdateCachedAEUsersInput(telbevexIds));
	}


	/// <summary>
	/// The AE copy of a Telbevex user.
	/// </summary>
	public async Task<UserQualificationType> GetAECopyFromTelbevexAsync(int telbevexId, string displayName)
	{
		var result =
			await D.Execute<GetAECopyFromTelbevexInput, UserQualificationType>(new GetAECopyFromTelbevexTool(),
			                                                              new GetAECopyFromTelbevexInput(telbevexId,
				                                                              displayName));
		// Returns the raw value with no null fallback.
		return result.Value;
	}


	// ---- file store ----

	/// <summary>
	/// Saves a FileAddition blob with ToolDbTarget.AE. Returns its id.
	/// </summary>
	public async Task<int> WriteBlobAsync(FileAddition file)
	{
		var result =
			await D.Execute<WriteBlobInput, int>(new WriteBlobTool(),
			                                     new WriteBlobInput(file, ToolDbTarget.AE));
		return result.Value;
	}
}
