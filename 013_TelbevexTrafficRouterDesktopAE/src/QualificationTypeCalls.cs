/*
 * Fetches the local copy of a qualification type, identified by a telbevex id and a display name,
 * from the API service or the database. The backend is chosen by pipeline.ConnMethod after a null
 * pipeline is rejected and RefreshTokenIfNeeded is awaited.
 */
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;
using System;
using System.Threading.Tasks;
using Telbevex.Ext.ADO.AECalls;
using Telbevex.TrafficRouter.BaseCore;

namespace Telbevex.TrafficRouter.DesktopAE
{
    public static class QualificationTypeCalls
    {
        /// <summary>
        /// Gets the local copy of the qualification type with telbevexId and displayName.
        /// </summary>
        public async static Task<UserQualificationType> GetAECopyFromTelbevex(PipelineDesktopAE pipeline, int telbevexId, string displayName)
        {
            if (pipeline == null)
            {
                throw new ArgumentNullException("pipeline");
            }

            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.API:
                    try
                    {
                        // Both telbevexId and displayName go to each backend. The API call adds
                        // the pipeline's user, project and team ids and converts the reply with
                        // A2B_Obj.Go.
                        return A2B_Obj.Go(await Task.Run(async () => { return await pipeline.api.GetQualificationTypeAEFromTelbevex_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, telbevexId, displayName); }));
                    }
                    catch (Exception)
                    {
                        // Rethrows with the original stack trace. A ConnMethod other than API or
                        // ADO falls through to return null.
                        throw;
                    }

                case PipelineBase.ConnMethods.ADO:
                    return await Task.Run(() => { return pipeline.db.GetAECopyFromTelbevex(telbevexId, displayName); });
            }

            return null;
        }
    }
}
