/*
 * Base for a route that fetches one value of type T from either the database or the web API,
 * chosen by the pipeline's ConnMethod. A subclass supplies GetFromAdoAsync and GetFromApiAsync and
 * may override Resilience. Go runs the chosen fetch on the thread pool through
 * RouteResiliencePipeline.ExecuteAsync, recording timestamps and any exception in callinfo.
 */
using Telbevex.Base;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.Resilience;
using Telbevex.TrafficRouter.BaseADO;
using Telbevex.TrafficRouter.BaseCore;

namespace Telbevex.TrafficRouter.DesktopAE
{
    using System.Threading.Tasks;

    public abstract class BaseDesktopAERoute<T>
    {
        protected PipelineDesktopAE pipeline;
        /// <summary>
        /// Named after the concrete subclass type; on the API path it is replaced by the object
        /// RefreshTokenIfNeeded returns.
        /// </summary>
        public TrafficRouterCallInfo callinfo;

        public abstract Task<T> GetFromAdoAsync();
        public abstract Task<T> GetFromApiAsync();

        /// <summary>Override in subclasses that need resilience.</summary>
        protected virtual RouteResilience Resilience => null;

        public BaseDesktopAERoute(PipelineDesktopAE pipeline)
        {
            if (pipeline == null)
                throw new System.ArgumentNullException(nameof(pipeline));
            this.pipeline = pipeline;
            this.callinfo = new TrafficRouterCallInfo(this.GetType().Name);
        }

        public async Task<T> Go()
        {
            return await Task.Run(() => Go_InBackground());
        }

        public virtual async Task<T> Go_InBackground()
        {
            // Stays default(T) when ConnMethod matches neither case or the fetch throws; callinfo
            // then holds any exception.
            T obj2 = default;
            try
            {
                switch (pipeline.ConnMethod)
                {
                    case PipelineBase.ConnMethods.Directly2DB:
                        {
                            obj2 = await RouteResiliencePipeline.ExecuteAsync(
                                Resilience, GetFromAdoAsync, callinfo, "ADO");
                            callinfo.AddTimestamp("ADO queried.");
                            break;
                        }

                    case PipelineBase.ConnMethods.WebAPI:
                        {
                            // Only the API path refreshes the token.
                            callinfo = await pipeline.RefreshTokenIfNeeded(callinfo);
                            obj2 = await RouteResiliencePipeline.ExecuteAsync(
                                Resilience, GetFromApiAsync, callinfo, "API");
                            callinfo.AddTimestamp("API queried.");
                            break;
                        }
                }
            }
            catch (System.Exception ex)
            {
                // The exception is stored rather than rethrown, so Go returns default(T) instead
                // of faulting.
                callinfo.SetException(ex);
            }
            return obj2;
        }
    }
}
