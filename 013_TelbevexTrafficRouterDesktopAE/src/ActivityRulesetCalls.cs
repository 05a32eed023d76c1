/*
 * Routes activity ruleset operations either to the REST client or straight to the database, chosen
 * by pipeline.ConnMethod, and returns the same Telbevex.Base types on both paths. REST results
 * come back as generated client types and are mapped through the A2B converters. The ADO path
 * calls stored-procedure wrappers or entity helpers on pipeline.db. Four methods null-check the
 * pipeline and refresh the token before dispatching. CheckSignoffTeamsValidity and GetAppliesTo
 * instead run pipeline.PreCallChecks and record timing and any exception in a
 * TrafficRouterCallInfo rather than throwing. GetActivityRulesetsForExport does neither.
 */
#nullable enable

using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.Ext.ADO.SP;
using Telbevex.Ext.ADO.Extensions;
using System.Collections.Generic;
using System.Reflection;
using A2B = Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.Ext.ADO;
using Telbevex.TrafficRouter.Base;
using Telbevex.Base;
using Telbevex.Base.DataResults;

namespace Telbevex.TrafficRouter.DesktopAE
{
    public static class ActivityRulesetCalls
    {


        /// <summary>
        /// Both paths send the current user's id and template_id. Only the ADO path uses dadParams,
        /// and it passes fixed values of 0 for max_changes and true for hardcoded.
        /// </summary>
        public static async Task ResyncActivitiesWithTemplate(PipelineDesktopAE pipeline, Telbevex.Base.GenericParams dadParams, int template_id)
        {
			// This guard runs before the token refresh, so a null pipeline fails with
			// ArgumentNullException rather than a NullReferenceException on the first member
			// access.
			if ((pipeline) == null)
            {
                throw new ArgumentNullException();
            }



            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.RESTApi:
                    await Task.Run(() => pipeline.api.ResyncActivitiesWithTemplate_PUTAsync(
						pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, template_id));
                    break;
                case PipelineDesktopAE.ConnMethods.ADO:
					await Task.Run(() => spUpdateTemplateAtts.Go(pipeline.db, template_id: template_id, user_id: pipeline.currentUser.id, max_changes: 0, hardcoded: true, dadParams));
                    break;
                default:
                    // A ConnMethod other than RESTApi or ADO is rejected here rather than skipped.
                    throw new InvalidOperationException();
            }


        }



        /// <summary>
        /// Failures do not escape as exceptions: they are stored in callInfo and the tuple's list
        /// stays null, so callers must check the call info before trusting an empty or null result.
        /// </summary>
        public static async Task<Tuple<TrafficRouterCallInfo, List<spTeamsValidity_Row>?>> CheckSignoffTeamsValidity(PipelineDesktopAE pipeline, int ruleset_id)
        {
            List<spTeamsValidity_Row>? results = null;

            // The call info is named after the running method, with a fixed fallback name when
            // reflection returns no method.
            TrafficRouterCallInfo callInfo = new TrafficRouterCallInfo(MethodBase.GetCurrentMethod()?.Name ?? "ActivityRulesetCalls_notfound");
            try
            {
                await pipeline.PreCallChecks();
                switch (pipeline.ConnMethod)
                {
                    case PipelineDesktopAE.ConnMethods.RESTApi:
                        IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_DataResults_spTeamsValidity_Row> val = await Task.Run(() => pipeline.api.SignoffTeamsValidity_GETAsync(pipeline.currentUser.id, pipeline.proj_id, ruleset_id));
                        // Converts the generated REST rows into spTeamsValidity_Row, so both paths
                        // return the same list type.
                        results = A2B_DataResults.Go(val);
                        break;
                    case PipelineDesktopAE.ConnMethods.ADO:
                        results = await Task.Run(() => spRulesetSignoffTeamsValidity.Go(pipeline.db, ruleset_id));
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            }
            catch (Exception ex)
            {
                callInfo.SetException(ex);
            }
            finally
            {
                // Stop runs on success and on failure alike, so the recorded duration also covers
                // a failed attempt.
                callInfo.Stop();
            }

            // results is still null here if any step inside the try threw.
            return new Tuple<TrafficRouterCallInfo, List<spTeamsValidity_Row>?>(callInfo, results);

        }


  
        /// <summary>
        /// Does no null check or token refresh. On REST, each row's ruleset and template are
        /// converted one at a time, and the string Item1 is copied over unchanged.
        /// </summary>
        public static async Task<List<Telbevex.Base.CompositeObjects.Tuples.Tuple3_StringActivityRulesetActivityTemplate>> GetActivityRulesetsForExport(PipelineDesktopAE pipeline, int selectedParent_id)
        {

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.RESTApi:
                    IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tuples_Tuple3_StringActivityRulesetActivityTemplate> val = await Task.Run(() => pipeline.api.GetActivityRulesetsForExport_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, selectedParent_id));
                    List<Telbevex.Base.CompositeObjects.Tuples.Tuple3_StringActivityRulesetActivityTemplate> ret = new List<Telbevex.Base.CompositeObjects.Tuples.Tuple3_StringActivityRulesetActivityTemplate>();
					foreach (Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tuples_Tuple3_StringActivityRulesetActivityTemplate row in val)
					{
						Telbevex.Base.Objects.ActivityRuleset? arCall = A2B_Obj.Go(row.Item2);
						Telbevex.Base.Objects.ActivityTemplate? actCall = A2B_Obj.Go(row.Item3);
						// The null-forgiving operators assume both converters return an object for
						// every row; a null result would be stored in the tuple as is.
						ret.Add(new Telbevex.Base.CompositeObjects.Tuples.Tuple3_StringActivityRulesetActivityTemplate(row.Item1, arCall!, actCall!));
					}

					return ret;
                case PipelineDesktopAE.ConnMethods.ADO:
                    return await Task.Run(() => spExportActivityRulesets.Go(pipeline.db, selectedParent_id));
                default:
                    throw new InvalidOperationException();
            }
        }


        /// <summary>
        /// Returns null both when the call fails and when REST finds no matches, so null does not
        /// tell an error from an empty result. Any exception is kept only in callInfo, which this
        /// method does not return.
        /// </summary>
        public static async Task<List<Telbevex.Base.Rel.Rel>?> GetAppliesTo(PipelineDesktopAE pipeline, int ruleset_id)
        {
            TrafficRouterCallInfo callInfo = new(MethodBase.GetCurrentMethod()?.Name ?? "ActivityRulesetCalls_notfound");

            try
            {
                await pipeline.PreCallChecks();
                switch (pipeline.ConnMethod)
                {
                    case PipelineDesktopAE.ConnMethods.RESTApi:
                        // The ruleset id is sent as a string together with the literal 30. This
                        // call is awaited directly rather than wrapped in Task.Run.
                        IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Rel_Rel>? appliesTo = await pipeline.api.RelGetChildMatchesByIdps_GETAsync(pipeline.currentUser.id
                            , pipeline.proj_id
                            , pipeline.teamTelbevex_id
                            , 30
                            , ruleset_id.ToString());
                        // A null or empty REST result reaches break and then the final null
                        // return, not an empty list.
                        if (appliesTo != null && appliesTo.Count > 0)
                        {
                            return A2B_Rel.Go(appliesTo);

                        }
                        break;
                    case PipelineDesktopAE.ConnMethods.ADO:
                        Telbevex.Base.Rel.Rel_ActivityRuleset_AppliesToExternalObj appliesToParams = new Telbevex.Base.Rel.Rel_ActivityRuleset_AppliesToExternalObj();
                        appliesToParams.idP = ruleset_id;
                        // The ADO path runs synchronously on the calling thread, unlike the
                        // Task.Run calls elsewhere in this class.
                        return appliesToParams.GetMatches_backendOnly(pipeline.db);
                    default:
                        throw new InvalidOperationException();
                }
            }
            catch (Exception ex)
            {
                callInfo.SetException(ex);
            }
            finally
            {
                callInfo.Stop();
            }

            return null;
        }

        /// <summary>
        /// The REST result is converted and then has its E set to ruleset_id. The ADO helper's
        /// template is returned without that step.
        /// </summary>
        public static async Task<Telbevex.Base.Objects.ActivityTemplate?> GetTemplate(PipelineDesktopAE pipeline, int ruleset_id)
        {
            if ((pipeline) == null)
            {
                throw new ArgumentNullException();
            }



            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.RESTApi:

                    try
                    {
						Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_ActivityTemplate? tempCall = await Task.Run(() => pipeline.api.GetTemplate_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, ruleset_id));
						Telbevex.Base.Objects.ActivityTemplate template = A2B_Obj.Go(tempCall)!;
						// The converter result can still be null at runtime despite the
						// null-forgiving operator above, so E is set only when a template came
						// back.
						if(template != null) { template.E = ruleset_id; }
						return template;

					}
					catch (Exception ex)
                    {

                        throw ex;
                    }

                case PipelineDesktopAE.ConnMethods.ADO:
					return await Task.Run(() => EActivityRuleset.GetTemplate(pipeline.db, ruleset_id));

            }

            // Reached only when ConnMethod is neither RESTApi nor ADO.
            throw new InvalidOperationException();
        }





        /// <summary>
        /// There is no default case, so an unrecognised ConnMethod completes without updating
        /// anything.
        /// </summary>
        public static async Task UpdatePivotTablePlease(PipelineDesktopAE pipeline)
        {
			if ((pipeline) == null)
            {
                throw new ArgumentNullException();
            }



            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.RESTApi:
                    await Task.Run(() => pipeline.api.UpdatePivotTable_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id));
                    break;
                case PipelineDesktopAE.ConnMethods.ADO:
					await Task.Run(() => EActivityRuleset.UpdateRulesetsPivotTable(pipeline.db));
                    break;
            }
        }


        /// <summary>
        /// On REST, each event is converted one at a time into a new list. On ADO, the entity
        /// helper's list is returned directly.
        /// </summary>
        public static async Task<List<Telbevex.Base.Objects.UserDrivenEvent>> GetUserEventsForActivityRuleset(PipelineDesktopAE pipeline, int ar_id)
        {
			if ((pipeline) == null)
            {
                throw new ArgumentNullException();
            }



            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.RESTApi:
                    IList<Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_UserDrivenEvent> val = await Task.Run(() => pipeline.api.GetUserEventsForActivityRuleset_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, ar_id));
                    List<Telbevex.Base.Objects.UserDrivenEvent> ret = new List<Telbevex.Base.Objects.UserDrivenEvent>();
                    foreach (Telbevex.TrafficRouter.BaseCore.Telbevex_Base_Objects_UserDrivenEvent row in val)
                    {
                        ret.Add(A2B_Obj.Go(row)!);

                    }

                    return ret;
                case PipelineDesktopAE.ConnMethods.ADO:
					return await Task.Run(() => EUserDrivenEvent.GetUserEventsForActivityRuleset(pipeline.db, ar_id));
            }
            // Reached only when ConnMethod matches neither case above.
            throw new InvalidOperationException();
        }

    }
}
