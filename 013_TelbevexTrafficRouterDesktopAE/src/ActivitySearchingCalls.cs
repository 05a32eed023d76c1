/*
 * Runs an activity text search through either the REST client or the spActivitySearch stored
 * procedure, chosen by pipeline.ConnMethod after a token refresh. Both paths return the matching
 * activity instances paired with an integer from the backend.
 */
#nullable enable

using Telbevex.Ext.ADO.SP;
using Telbevex.Base.CompositeObjects.Tuples;
using A2B = Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.Ext.ADO;

namespace Telbevex.TrafficRouter.DesktopAE
{
    public static class ActivitySearchingCalls
    {



        /// <summary>
        /// maxResults and tempTableRef pass through unchanged on both paths. VisibleActivityStates
        /// goes to the procedure as a list but is sent as text over REST.
        /// </summary>
        public static async Task<Tuple2_ListActivityInstanceInt> Search(
    PipelineDesktopAE pipeline,
    int Proj_or_TeamAE_id,
    List<int> VisibleActivityStates,
    String SearchText,
    int maxResults,
    string? tempTableRef)
        {
            if ((pipeline) == null)
            {
                throw new ArgumentNullException();
            }


            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.RESTApi:
                    //REST api
                    try
                    {
                        string visibileActivityStatesOp = "";
                        // A null state list becomes an empty string. Otherwise the states are
                        // comma-joined, so 1, 3 and 7 become "1,3,7".
                        if (VisibleActivityStates != null)
                        {
                            visibileActivityStatesOp = String.Join(",", VisibleActivityStates); 
                        }

                        Telbevex.TrafficRouter.BaseCore.Telbevex_Base_CompositeObjects_Tuples_Tuple2_ListActivityInstanceInt restApiResults =  await Task.Run(() => pipeline.api.Search_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, Proj_or_TeamAE_id, visibileActivityStatesOp, SearchText, maxResults, tempTableRef));

                        // Item2 is nullable in the REST type; casting it to int throws when it is
                        // null instead of yielding zero.
                        return new Tuple2_ListActivityInstanceInt(A2B.A2B_Obj.Go(restApiResults.Item1) , (int)restApiResults.Item2!);
					}
                    catch (Exception ex)
                    {

                        throw ex;
                    }

                case PipelineDesktopAE.ConnMethods.ADO:
                    
                    //Call the stored procedure
                    return await Task.Run(() => spActivitySearch.Go(pipeline.db, Proj_or_TeamAE_id, VisibleActivityStates, SearchText, maxResults, tempTableRef));

                    
                default:
                    throw new InvalidOperationException();
            }
            
        }





     

    }
}
