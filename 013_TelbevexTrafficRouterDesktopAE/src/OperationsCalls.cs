/*
 * Supports an operations dashboard built around a temporary table whose name is passed in as
 * tempTableRef_noHashes. BuildSidecarAsync records the sidecar table for the pipeline and builds
 * it, and the two getters return KPI and aging-bucket rows for the same temp-table reference. Each
 * method awaits a token refresh, then calls either the middle-tier API or a stored-procedure
 * wrapper in Ext.ADO.Pivot, and throws InvalidOperationException for any other connection method.
 */
using System.Collections.Generic;
using Telbevex.Base.Objects;
using Telbevex.Base.ObjWrappers;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base.DataResults;
using Telbevex.Base.DataResults.Objects;
using Telbevex.Base.Constants;
using Telbevex.Base.DataResults.Common;
using Telbevex.Base;
using System;
using Telbevex.Base.DataResults.Operations;
using Tuple = System.Tuple;
using Telbevex.Ext.ADO.Pivot;
using System.Threading.Tasks;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.Base.A2B_AEO;


namespace Telbevex.TrafficRouter.DesktopAE
{
    public static class OperationsCalls 
    {
        /// <summary>
        /// The table name plus "_OpsDD" is added to pipeline.active_temp_tables before dispatch,
        /// together with the procedure name and a description, so it is recorded even if the build
        /// then throws. The middle tier gets the id of Proj_orTeamAE, or 0 when it is null, and
        /// uses pipeline.proj_id. The direct path uses the proj_id argument and passes an id only
        /// when the object is a Team, otherwise 0.
        /// </summary>
        public static async Task BuildSidecarAsync(PipelineDesktopAE pipeline, string tempTableRef_noHashes, int proj_id, Obj Proj_orTeamAE)
         {
			if (pipeline is null)
			{
				throw new ArgumentNullException();
			}

			await pipeline.RefreshTokenIfNeeded();

            pipeline.active_temp_tables.Add(tempTableRef_noHashes+"_OpsDD", "spPivot_Stage3_Ops_BuildSidecar_DueDates","Operations dashboard sidecar");
			switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.MiddleTierServer:
					await System.Threading.Tasks.Task.Run(() => pipeline.api.Operations_BuildSidecar_GETAsync(pipeline.currentUser.id, pipeline.proj_id,pipeline.teamTelbevex_id,  tempTableRef_noHashes, Proj_orTeamAE?.id ?? 0));

					break;
				case PipelineBase.ConnMethods.LowLevelDirectADO:
					await System.Threading.Tasks.Task.Run(() => Ext.ADO.Pivot.spPivot_Stage3_Ops_BuildSidecar_DueDates.Go(pipeline.db, tempTableRef_noHashes, proj_id, (Proj_orTeamAE is Team t) ? t.id : 0));
					break;
				default:
					throw new InvalidOperationException();
			}

        }

        public static async Task<spOps_Kpis_Row?> GetKpisAsync(PipelineDesktopAE pipeline, string tempTableRef_noHashes)
        {
			if (pipeline is null)
			{
				throw new ArgumentNullException();
			}
             
			await pipeline.RefreshTokenIfNeeded();
			switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.MiddleTierServer:
                    // The API call is awaited directly rather than through Task.Run, and
                    // A2B_DataResults.Go converts the response into the row type.
                    var x = await pipeline.api.Operations_GetKpis_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, tempTableRef_noHashes);
                    var y = A2B_DataResults.Go(x);
                    return y;
				case PipelineBase.ConnMethods.LowLevelDirectADO:
					return await System.Threading.Tasks.Task.Run(() => spPivot_Stage3_Ops_GetKpis.Go(pipeline.db, tempTableRef_noHashes));
				default:
					throw new InvalidOperationException();
			}

		}
		public static async Task<List<spOps_AgingBucket_Row>?> GetAgingBucketsAsync(PipelineDesktopAE pipeline, string tempTableRef_noHashes)
		{
			if (pipeline is null)
			{
				throw new ArgumentNullException();
			}
             
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.MiddleTierServer:
                    // Converted the same way as the KPI call; the direct path runs the
                    // aging-bucket procedure wrapper on pipeline.db.
                    var x = await pipeline.api.Operations_GetAgingBuckets_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, tempTableRef_noHashes);
					var y = A2B_DataResults.Go(x);
					return y;
				case PipelineBase.ConnMethods.LowLevelDirectADO:
					return await System.Threading.Tasks.Task.Run(() => spPivot_Stage3_Ops_GetAgingBuckets.Go(pipeline.db, tempTableRef_noHashes));
				default:
					throw new InvalidOperationException();
			}
		}


	}
}
