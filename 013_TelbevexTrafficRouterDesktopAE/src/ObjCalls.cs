/*
 * Routes each object operation to one of two back ends, chosen by pipeline.ConnMethod: middle-tier
 * API calls on pipeline.api, whose responses are turned into local objects by A2B_Obj.Go or
 * A2B_Obj.GetDab, or direct database calls on pipeline.db. Every method first rejects a null
 * pipeline and then awaits RefreshTokenIfNeeded before it dispatches, so the token is current
 * before any API call. API calls also send the current user id, pipeline.proj_id and
 * pipeline.teamTelbevex_id, which the direct database calls do not take. Both back ends run inside
 * Task.Run. For a connection method not handled by a switch, most methods return null, false or
 * nothing, while GetMyActivitiesAsync throws InvalidOperationException.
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
using System.Linq;
using Tuple = System.Tuple;
using Telbevex.Ext.ADO.Pivot;
using Telbevex.TrafficRouter.Base.A2B_Core;

namespace Telbevex.TrafficRouter.DesktopAE
{
	public static class ObjCalls
	{
        /// <summary>
        /// Creates an object of the given type and returns it with its system attributes filled in.
        /// On the middle tier the server builds the object and A2B_Obj.Go converts the response. On
        /// the direct path the database returns only the new id and the system data, so the object
        /// is built locally and fields B to E are copied from the arguments.
        /// </summary>
        public static async System.Threading.Tasks.Task<Obj> CreateAndGetSystemAtts(PipelineDesktopAE pipeline, int oTypeAsInt, int B_parent, int C_rootParent, string D_name, int E_parMapOverride)
		{
			if (pipeline is null)
            {
				throw new ArgumentNullException();
			}
             
            await pipeline.RefreshTokenIfNeeded();
            Obj? oAdd = null;
			switch (pipeline.ConnMethod)
            {
				case PipelineBase.ConnMethods.MiddleTierServer:
					try
					{
						// A null name becomes an empty string only for the API call; the direct
						// database branch below passes D_name through unchanged, null included.
						if (D_name is null)
                        {
                            D_name = "";
                        }
                        var responseThing = A2B_Obj.Go(await System.Threading.Tasks.Task.Run(() => pipeline.api.CreateAndGetSystemAtts_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, oTypeAsInt, B_parent, C_rootParent, D_name, E_parMapOverride)));
						oAdd = responseThing;
					}
					catch (Exception ex)
					{
						throw ex;
					}
					break;
                case PipelineBase.ConnMethods.LowLevelDirectADO:
                
					// The result is a tuple: Item1 is the new object id and Item2 the system
					// attribute list, both assigned to the new object below.
					var result = await System.Threading.Tasks.Task.Run(() => pipeline.db.AddAndReturnIdAndSystemData(pipeline.currentUser.id, oTypeAsInt, B_parent, C_rootParent, D_name, E_parMapOverride));

					// ObjFromType creates the object for the cast ObjTypes value, so oTypeAsInt
					// must match a member of that enum.
					var nuovo = Obj.ObjFromType((ObjTypes)oTypeAsInt);
					nuovo.id = result.Item1;
					nuovo.B = B_parent;
					nuovo.C = C_rootParent;
					nuovo.D = D_name;
					nuovo.E = E_parMapOverride;
					nuovo.SystemAtts = result.Item2;

					return nuovo;

                default:
					break;
			}
		    // Holds the converted server object after the middle-tier branch, or null when the
		    // connection method matched no case.
		    return oAdd;
        }

        /// <summary>
        /// Convenience overload that unpacks the object's id, its type A cast to int, and B to E,
        /// then delegates to the full overload.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<DataAtt>?> GetSystemDataRecs(PipelineDesktopAE pipeline, Obj o)
		{
            return await GetSystemDataRecs(pipeline, o.id, (int) o.A, o.B, o.C, o.D, o.E);
		}

        /// <summary>
        /// The two paths use the arguments differently. The API call needs only id and type and
        /// returns records that are converted one by one. The direct path builds a throwaway object
        /// carrying id and B to E, lets it load its own records from pipeline.db, and returns its
        /// SystemAtts list.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<DataAtt>?> GetSystemDataRecs(PipelineDesktopAE pipeline, int id, int otypeAsInt, int B_parent, int C_rootParent, string D_name, int E_parMapOverride)
		{
			if (pipeline is null)
            {
				throw new ArgumentNullException();
			}
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.MiddleTierServer:
					try
					{
						var responseThing = await System.Threading.Tasks.Task.Run(() => pipeline.api.LoadAndPopulateSystemDataRecs_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, id, otypeAsInt));

						List<DataAtt> list = new List<DataAtt>();
						// Items are converted in the order the server sent them, so the list keeps
						// the response order.
						foreach (var responseItem in responseThing)
						{
							list.Add(A2B_Obj.GetDab(responseItem));
						}

						return list;

					}
					catch (Exception ex)
					{
						throw ex;
					}
				case PipelineBase.ConnMethods.LowLevelDirectADO:

					var o = Obj.ObjFromType((ObjTypes)otypeAsInt);
					o.id = id;
					o.B = B_parent;
					o.C = C_rootParent;
					o.D = D_name;
					o.E = E_parMapOverride;

					await System.Threading.Tasks.Task.Run(() => o.LoadAndPopulateSystemDataRecs_backendOnly(pipeline.db));
					return (o.SystemAtts);

				default:
					break;
			}
		    return null;
        }

        /// <summary>
        /// obj_id, rtA and category are passed unchanged to either back end; on the middle tier
        /// each returned item goes through GetDab, as in GetSystemDataRecs.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<DataAtt>?> GetDataAtts(PipelineDesktopAE pipeline, int obj_id, int rtA, int category)
		{
			if (pipeline is null)
            {
				throw new ArgumentNullException();
			}
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
	            case PipelineBase.ConnMethods.MiddleTierServer:
		            try
		            {
			            var responseThing = await System.Threading.Tasks.Task.Run(() => pipeline.api.GetDataAtts_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, obj_id, rtA, category));

			            List<DataAtt> list = new List<DataAtt>();
			            foreach (var responseItem in responseThing)
			            {
				            list.Add(A2B_Obj.GetDab(responseItem));
			            }

			            return (list);

		            }
		            catch (Exception ex)
		            {
			            throw ex;
		            }
	            case PipelineBase.ConnMethods.LowLevelDirectADO:
		            return await System.Threading.Tasks.Task.Run(() => pipeline.db.GetDataAtts(obj_id, rtA, category));
                default:
	                break;
            }
		    return null;
        }

		public static async System.Threading.Tasks.Task<Obj?> GetNewObj(PipelineDesktopAE pipeline, int id)
		{
			// The id check runs before the pipeline check, so a call with id 0 and a null pipeline
			// throws ArgumentOutOfRangeException, not ArgumentNullException.
			if (id == 0)
            {
				throw new ArgumentOutOfRangeException("id can not be 0");
			}
			if (pipeline is null)
            {
				throw new ArgumentNullException();
			}
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
	            case PipelineBase.ConnMethods.MiddleTierServer:
		            try
		            {
			            var responseThing = A2B_Obj.Go(await System.Threading.Tasks.Task.Run(() => pipeline.api.GetNewObj_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, id)));
			            return(responseThing);
				}
		            catch (Exception ex)
		            {
			            throw ex;
		            }
	            case PipelineBase.ConnMethods.LowLevelDirectADO:
                    return await System.Threading.Tasks.Task.Run(() => pipeline.db.GetNewObj(id));
                default:
	                break;
            }
		    return null;
        }

        public static async System.Threading.Tasks.Task<List<Obj>?> GetNewObjs(PipelineDesktopAE pipeline, List<int> ids)
        {
			if (pipeline is null)
			{
				throw new ArgumentNullException();
			}
             
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
			{
			case PipelineBase.ConnMethods.MiddleTierServer:
                    // The API takes the ids as one comma-separated string, so [3, 7, 12] is sent
                    // as "3,7,12" and a null list is sent as an empty string. The direct branch
                    // passes the list itself, null included.
                    var _ids = "";
                    if (ids is not null)
						_ids = string.Join(",", ids);
					try
					{
                        var x = await System.Threading.Tasks.Task.Run(() => pipeline.api.GetNewObjs_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, _ids));
                        var vv = A2B_Obj.Go(x);
                        return vv;
					}
					catch (Exception ex)
					{
						throw ex;
					}
				case PipelineBase.ConnMethods.LowLevelDirectADO:
                    return await System.Threading.Tasks.Task.Run(() => pipeline.db.GetNewObjs(ids));
				default:
					break;
			}
            return null;
        }

        /// <summary>
        /// Same routing and id encoding as GetNewObjs, but calls the endpoint and database method
        /// that also load each object's system attributes.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<Obj>?> GetNewObjs_IncludingSystemData_Slow(PipelineDesktopAE pipeline, List<int> ids)
        {
			if (pipeline is null)
			{
				throw new ArgumentNullException();
			}
             
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.MiddleTierServer:
					
					var _ids = "";
					if (ids is not null)
						_ids = string.Join(",", ids);
					try
					{
                        var x = await System.Threading.Tasks.Task.Run(() => pipeline.api.GetNewObjsAndSysAtts_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, _ids));
                        var vv = A2B_Obj.Go(x);
                        return vv;
					}
					catch (Exception ex)
					{
						throw ex;
					}
				case PipelineBase.ConnMethods.LowLevelDirectADO:
                    return await System.Threading.Tasks.Task.Run(() => pipeline.db.GetNewObjs_IncludingSystemData_Slow(ids));
				default:
					break;
			}

            return null;

		}

		/// <summary>
		/// Both the old and the new value of D are passed to either back end; the method returns
		/// nothing, so the caller gets no result back from this call.
		/// </summary>
		public static async System.Threading.Tasks.Task UpdateD(PipelineDesktopAE pipeline, int obj_id, string oldValue, string newValue)
		{
			if (pipeline is null)
            {
				throw new ArgumentNullException();
			}
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
	            case PipelineBase.ConnMethods.MiddleTierServer:
		            try
		            {
			            await System.Threading.Tasks.Task.Run(() => pipeline.api.UpdateD_PUTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, obj_id, oldValue, newValue));
		            }
		            catch (Exception ex)
		            {
			            throw ex;
		            }
		            break;
	            case PipelineBase.ConnMethods.LowLevelDirectADO:
                    await System.Threading.Tasks.Task.Run(() => pipeline.db.UpdateD(obj_id, oldValue, newValue));
		            break;
                default:
	                break;
            }
		}

        /// <summary>
        /// letter and new_value are handed unchanged to pipeline.db.UpdateX; the middle-tier case
        /// makes no call.
        /// </summary>
        public static async System.Threading.Tasks.Task UpdateX(PipelineDesktopAE pipeline, string letter, int id, int new_value)
		{
			if (pipeline is null)
            {
				throw new ArgumentNullException();
			}
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.MiddleTierServer:
                    break;
                case PipelineBase.ConnMethods.LowLevelDirectADO:
                    await System.Threading.Tasks.Task.Run(() => pipeline.db.UpdateX(letter, id, new_value));
                    break;
                default:
	                break;
            }
        }

        /// <summary>
        /// On the direct path the result is the bool from pipeline.db.UpdateX_FromValueToValue with
        /// the expected original value and the new value; a connection method not matched by the
        /// switch yields false.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> UpdateX_FromValueToValue(PipelineDesktopAE pipeline, string letter, int obj_id, int origValue, int newValue)
		{
			if (pipeline is null)
			{
				throw new ArgumentNullException();
			}
             
			await pipeline.RefreshTokenIfNeeded();
			switch (pipeline.ConnMethod)
			{
                case PipelineBase.ConnMethods.MiddleTierServer:
                    return true;
                case PipelineBase.ConnMethods.LowLevelDirectADO:
                    return await System.Threading.Tasks.Task.Run(() => pipeline.db.UpdateX_FromValueToValue(letter, obj_id, origValue, newValue));
                default:
	                break;
			}
            return false;
		}

        /// <summary>
        /// This switch has no default case, so a connection method other than the two listed falls
        /// through to the null return. The API result is copied into a List with ToList.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<int>?> GetUdeFromMainResult(PipelineDesktopAE pipeline, int batch_id, string record_desc)
		{
			if (pipeline is null)
			{
				throw new ArgumentNullException();
			}
             
			await pipeline.RefreshTokenIfNeeded();
			switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.MiddleTierServer:
                    var result = await System.Threading.Tasks.Task.Run(() => pipeline.api.GetUdeFromMainResult_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, batch_id, record_desc));
                    return (result.ToList());
                case PipelineBase.ConnMethods.LowLevelDirectADO:
                    return await System.Threading.Tasks.Task.Run(() => pipeline.db.GetUdeFromMainResult(batch_id, record_desc));
			}
            return null;
		}

        /// <summary>
        /// The middle tier receives the layer ids as a comma-separated string, for example [4, 9]
        /// as "4,9", and empty when the list is null. The direct call gets the list itself and the
        /// current user id as an explicit argument.
        /// </summary>
        public static async System.Threading.Tasks.Task CreateDefaultPivotTreeAsync(PipelineDesktopAE pipeline, int parent_id, string d, List<int> layer_ids)
		{
			if (pipeline is null)
            {
				throw new ArgumentNullException();
			}
            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
	            case PipelineBase.ConnMethods.MiddleTierServer:
                 
                    var layers = "";

					if (layer_ids is not null)
                    {
						layers = string.Join(",", layer_ids);
					}
					await System.Threading.Tasks.Task.Run(() => pipeline.api.CreateDefaultPivotTree_POSTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, parent_id, d, layers));
					
		            break;
	            case PipelineBase.ConnMethods.LowLevelDirectADO:
					await System.Threading.Tasks.Task.Run(() => pipeline.db.CreateDefaultPivotTreeAsync(parent_id, d, layer_ids, pipeline.currentUser.id));
		            break;
                default:
	                break;
            }

		}

        /// <summary>
        /// Unlike most methods here, an unhandled connection method throws
        /// InvalidOperationException instead of returning null.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ActivityInstance>?> GetMyActivitiesAsync(PipelineDesktopAE pipeline, int xo_id)
        {
			if (pipeline is null)
            {
				throw new ArgumentNullException();
            } 

            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
	            case PipelineBase.ConnMethods.MiddleTierServer:
		            var result = await System.Threading.Tasks.Task.Run(() => pipeline.api.GetMyActivitiesAsync_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, xo_id));
					var e = new List<ActivityInstance>();
                    // Each API item is converted separately with A2B_Obj.Go into an
                    // ActivityInstance, keeping the response order.
                    foreach(var item in result)
                    {
						var x = A2B_Obj.Go(item);
						e.Add(x);
					}
					return e;
	            case PipelineBase.ConnMethods.LowLevelDirectADO:
					return await System.Threading.Tasks.Task.Run(() => pipeline.db.GetMyActivitiesAsync(xo_id));
	            default:
		            throw new InvalidOperationException();
            }
            
        }
    }
}
