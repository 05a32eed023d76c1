/*
 * Fetches data about single objects for the desktop client from one of two back ends, chosen on
 * each call by the pipeline's connection method. The WebApi case calls the web API through
 * pipeline.api, scoped by the current user, team and project ids. The Simple case queries the
 * database through DADInterop with pipeline.db. Every method first rejects a null pipeline and
 * awaits RefreshTokenIfNeeded, so the token check runs before either branch. Most web results go
 * through the A2B_Core Go converters, and list arguments are sent to the API as comma-joined
 * strings. A connection method that matches neither case falls through to a default of null, zero
 * or an empty list.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.MiscObjects;
using Telbevex.TrafficRouter.BaseCore;
using Telbevex.Ext.ADO;
using Telbevex.Ext.ADO.DADInterop;
using Telbevex.Ext.ADO.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using External = Telbevex.Base.External;


namespace Telbevex.TrafficRouter.DesktopDAD
{
    public static class SingleObjectCalls
    {

		/// <summary>
		/// Returns pairs of (long date text, description). The web branch returns null when the API
		/// returns null. The database branch never returns an empty list: when it finds no rows, it
		/// adds one placeholder entry dated from ticks.
		/// </summary>
		public static async Task<List<Tuple<string, string>>> GetHistorySince(PipelineDesktopDAD pipeline, int id, long ticks)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            List<Tuple<string, string>> results = new List<Tuple<string, string>>();

			switch (pipeline.ConnMethod)
			{

				case PipelineBase.ConnMethods.WebApi:
					try
					{
						// Task.Run with an async lambda unwraps the inner task, so awaiting it
						// gives the API's result, not a nested Task.
						var result_js = await Task.Run(() => pipeline.api.HistorySince_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id, id, ticks));
						if (result_js == null)
						{
                            return null;
                        }
						// Each API item's Item1 and Item2 are copied into a new Tuple<string,
						// string>, so the caller gets plain tuples whatever item type the API
						// returns.
						foreach (var item in result_js)
						{
							var left = item.Item1;
							var right = item.Item2;
							string tuple_Item1 = left;
							string tuple_Item2 = right;
							results.Add(new Tuple<string, string>(tuple_Item1, tuple_Item2));
						}
					}
					catch (Exception e)
					{
						throw e;
					}
					return results;
				case PipelineBase.ConnMethods.Simple:
						var result_ds = await Task.Run(() => DADInterop.History.GetHistorySince(pipeline.db, id, ticks));

						if (result_ds.Rows.Count == 0)
						{
							// return empty history. This is probably a new one.
							DateTime d = new DateTime(ticks);
							// ticks must be within the DateTime range or the DateTime constructor
							// throws ArgumentOutOfRangeException. ToLongDateString follows the
							// current culture and drops the time of day.
							results.Add(new Tuple<string, string>(d.ToLongDateString(), "Unknown history since last timestamp."));
						}
						else
						{
							foreach (DataRow r in result_ds.Rows)
							{
								// Column 0 must hold a DateTime and column 1 a string. A DBNull in
								// either cast throws InvalidCastException. Only the date part of
								// the time reaches the result.
								var time = (DateTime)r[0];
                                results.Add(new Tuple<string, string>(time.ToLongDateString(), (string)r[1]));
							}
						}
						return results;
			}
			return results;
		}


		/// <summary>
		/// Returns nothing; instead it replaces the contents of xo.SummaryAtts. xo must be
		/// non-null, because both its id and its SummaryAtts are read.
		/// </summary>
		public static async Task LoadSummaryData(PipelineDesktopDAD pipeline, External.XObj xo)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            List<Telbevex.Base.Objects.DataAtt> dataattributes = null;
			switch (pipeline.ConnMethod)
			{

				case PipelineBase.ConnMethods.WebApi:
					try
					{
						// The raw API response is converted into DataAtt objects by A2B_Obj.Go
						// before it is assigned.
						dataattributes = TrafficRouter.Base.A2B_Core.A2B_Obj.Go(await Task.Run(() => pipeline.api.LoadSummaryData_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id, xo.id)));
					}
					catch (Exception e)
					{
						throw e;
					}
					break;
				case PipelineBase.ConnMethods.Simple:
					dataattributes = await Task.Run(() => DADInterop.Data.LoadSummaryData(xo.id, pipeline.db));
					break;
			}
            // The clear runs even when the fetch gives null, so the object ends up with no summary
            // attributes rather than stale ones. If the fetch throws, this line is never reached
            // and the old attributes stay.
            xo.SummaryAtts.Clear();
			if (dataattributes != null)
			{
				xo.SummaryAtts.AddRange(dataattributes);
			}
		}



		public static async Task<SimObjectWrapper> PopulateSimObjectWrapper(PipelineDesktopDAD pipeline, int xo_id)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

                switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.WebApi:
					try
					{
						var result = await Task.Run(() => pipeline.api.PopulateSimObjectWrapper_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id, xo_id));
						// A2B_Composite.Go turns the API response into the SimObjectWrapper. The
						// database branch builds that wrapper directly, scoped by proj_id.
						return TrafficRouter.Base.A2B_Core.A2B_Composite.Go(result);
					}
					catch (Exception e)
					{
						throw e;
					}

				case PipelineBase.ConnMethods.Simple:
					return await Task.Run(() => DADInterop.Obj.PopulateSimObjectWrapper(pipeline.db, xo_id, pipeline.proj_id));
			}
			return null;
		}


		public static async Task<List<External.XObj>> GetViewsForLayer(PipelineDesktopDAD pipeline, int layer_id, System.Collections.Generic.List<int> view_subtypes)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.WebApi:
					try
					{
						// string.Join throws ArgumentNullException on a null list, so
						// view_subtypes must be non-null on this branch. For example, [2, 5] is
						// sent as "2,5".
						var result = await Task.Run(() => pipeline.api.ViewsForLayer_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id, layer_id, string.Join(",", view_subtypes)));
						return TrafficRouter.Base.A2B_Core.A2B_External.Go(result);
					}
					catch (Exception e)
					{
						throw e;
					}

				case PipelineBase.ConnMethods.Simple:
					return await Task.Run(() => DADInterop.Obj.GetViewsForLayer(pipeline.db, layer_id, view_subtypes, pipeline.proj_id, 0));
			}
			return null;
		}


		public static async Task<External.XObj> GetNewObjAsync(PipelineDesktopDAD pipeline, int xo_id)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

                switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.WebApi:
					var result = await Task.Run(() => pipeline.api.NewObj_GETAsync(pipeline.currentUser.id,
						pipeline.teamTelbevex_id, pipeline.proj_id, xo_id));
					// A null result or an Id of zero or less is treated as "no such object" and
					// returns null. This branch has no try/catch, so API exceptions propagate
					// straight to the caller.
					if (result == null || result.Id <= 0)
					{
						return null;
					}
					return TrafficRouter.Base.A2B_Core.A2B_External.Go(result);

				case PipelineBase.ConnMethods.Simple:
					return await Task.Run(() => DADInterop.Obj.GetNewObj(pipeline.db, xo_id, pipeline.proj_id));
			}
			return null;
		}


		public static async Task<List<Tuple2_IntXObj>> SearchAsync(PipelineDesktopDAD pipeline, List<int> layers, string searchString, List<int> types)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.WebApi:
					try
					{
						// A null layer or type list becomes an empty string instead of failing.
						// For example, layers [3, 7] becomes "3,7". The database branch receives
						// the lists unchanged, nulls included.
						string layers_string = "";
						if (layers != null)
						{
							layers_string = String.Join(",", layers);
						}
						string types_string = "";
						if (types != null)
						{
							types_string = String.Join(",", types);
						}
						var result = await Task.Run(() => pipeline.api.Search_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id,
							pipeline.proj_id, layers_string, searchString, types_string));
						if (result == null)
						{
							return null;
						}
						List<Tuple2_IntXObj> list = new List<Tuple2_IntXObj>();
						foreach (var item in result)
						{
							// Each result pairs an integer, cast from Item1, with an object
							// converted from Item2 by A2B_External.Go. Together they form a
							// Tuple2_IntXObj.
							int tmp = (int)item.Item1;
							External.XObj tmp2 = A2B_Core.A2B_External.Go(item.Item2);
							list.Add(new Tuple2_IntXObj(tmp, tmp2));
						}
						return list;
					}
					catch (Exception e)
					{
						throw e;
					}

				case PipelineBase.ConnMethods.Simple:
					return await Task.Run(() => DADInterop.Obj.Search(pipeline.db, pipeline.proj_id, layers, searchString, types));
			}
			return null;
		}


		/// <summary>
		/// Returns the view id from the API or from DADInterop.Folder. Returns 0 only when the
		/// connection method matches neither case.
		/// </summary>
		public static async Task<int> GetViewId(PipelineDesktopDAD pipeline, int xo_id)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.WebApi:
                    try
                    {
						return await Task.Run(() => pipeline.api.ViewId_GETAsync(pipeline.currentUser.id,
                            pipeline.teamTelbevex_id, pipeline.proj_id, xo_id));
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }

                    case PipelineBase.ConnMethods.Simple:
					return await Task.Run(() => DADInterop.Folder.GetViewId(pipeline.db, xo_id));
			}
			return 0;
		}


		/// <summary>
		/// The two branches read different ids. The web call uses xo_id and ignores id, while the
		/// database call uses id and ignores xo_id. Callers that mean the same object must pass it
		/// in both.
		/// </summary>
		public static async Task<Telbevex.Base.DataResults.DAD.ObjectHierarchyDetails> GetHierarchy(PipelineDesktopDAD pipeline, int id, System.Collections.Generic.List<int> relation_ids, int xo_id, bool includeSelf)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.WebApi:
					// A null relation_ids is sent as an empty string. A list such as [1, 4] is
					// sent as "1,4". The database branch gets the list itself.
					string relation_ids_string = "";
					if (relation_ids != null)
					{
						relation_ids_string = String.Join(",", relation_ids);

					}
					var result = await Task.Run(() => pipeline.api.Hierarchy_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id,
						pipeline.proj_id, xo_id, relation_ids_string, includeSelf));
					return TrafficRouter.Base.A2B_Core.A2B_External.Go(result);

				case PipelineBase.ConnMethods.Simple:
					return await Task.Run(() => DADInterop.Obj.GetHierarchy(pipeline.db, id, relation_ids, includeSelf));
			}
			return null;
		}



		/// <summary>
		/// maxResultCount limits only the database branch. The web call sends just the search
		/// string, so any cap on its results is left to the API.
		/// </summary>
		public static async Task<List<External.XObj>> SimpleNameQuickSearch(PipelineDesktopDAD pipeline, string searchString, int maxResultCount)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.WebApi:
					var result = await Task.Run(() => pipeline.api.QuickSearch_GETAsync(pipeline.currentUser.id,
						pipeline.teamTelbevex_id, pipeline.proj_id, searchString));
					return TrafficRouter.Base.A2B_Core.A2B_External.Go(result);

				case PipelineBase.ConnMethods.Simple:
					return await Task.Run(() => DADInterop.QuickSearch.Go(pipeline.db, searchString, maxResultCount));
			}
			return null;
		}


		public static async Task<List<External.XObj>> GetNewObjs(PipelineDesktopDAD pipeline, List<int> scopeParams)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.WebApi:
					try
					{
						// A null scopeParams becomes an empty string for the API. The database
						// branch passes the list as it is, together with proj_id.
						string scopeParams_string = "";
						if (scopeParams != null)
						{
							scopeParams_string = String.Join(",", scopeParams);
						}
						var result = await Task.Run(() => pipeline.api.NewObjs_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id,
							pipeline.proj_id, scopeParams_string));
						return TrafficRouter.Base.A2B_Core.A2B_External.Go(result);
					}
					catch (Exception e)
					{
						throw e;
					}

				case PipelineBase.ConnMethods.Simple:
					return await Task.Run(() => DADInterop.Obj.GetNewObjs(pipeline.db, scopeParams, pipeline.proj_id));

			}
			return null;
		}



		/// <summary>
		/// Fills xo.SystemAtts the same way LoadSummaryData fills SummaryAtts. It also returns the
		/// fetched list, which may be null even though SystemAtts has just been cleared.
		/// </summary>
		public static async Task<List<Telbevex.Base.Objects.DataAtt>> LoadSystemData(PipelineDesktopDAD pipeline, External.XObj xo)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            List<Telbevex.Base.Objects.DataAtt> dataAtts = null;
			switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.WebApi:
					try
					{
						dataAtts = TrafficRouter.Base.A2B_Core.A2B_Obj.Go(await Task.Run(() => pipeline.api.LoadSystemData_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, 
                            pipeline.proj_id, xo.id)));
					}
					catch (Exception e)
					{
						throw e;
					}
					break;
				case PipelineBase.ConnMethods.Simple:
					dataAtts = await Task.Run(() => DADInterop.Data.LoadSystemData(xo.id, pipeline.db));
					break;
			}
			
            // Clearing before the null check means a null fetch leaves SystemAtts empty. If the
            // fetch throws, the clear is skipped and the previous contents remain.
            xo.SystemAtts.Clear();
			if (dataAtts != null) {
				xo.SystemAtts.AddRange(dataAtts);
			}
			return dataAtts;
		}


		/// <summary>
		/// includeBinaryData is passed through to both back ends. The database branch delegates to
		/// the wrapper object's own LoadFileContents_External with pipeline.db, while the web
		/// branch sends only wrapper.id.
		/// </summary>
		public static async Task<Telbevex.Base.Objects.BlobFile> LoadFileContentsAsync_External(PipelineDesktopDAD pipeline, External.XObj wrapper, bool includeBinaryData)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.WebApi:
					try
					{
						var result = await Task.Run(() => pipeline.api.LoadFileContents_GETAsync(pipeline.currentUser.id,
							pipeline.teamTelbevex_id, pipeline.proj_id, wrapper.id, includeBinaryData));
						return TrafficRouter.Base.A2B_Core.A2B_Obj.Go(result);
					}
					catch (Exception e)
					{
						throw e;
					}
				case PipelineBase.ConnMethods.Simple:
					return await Task.Run(() => wrapper.LoadFileContents_External(pipeline.db, includeBinaryData));
			}
			return null;
		}


		public static async Task<DateTime?> GetLastModified(PipelineDesktopDAD pipeline, int xo_id)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.WebApi:
					try
					{
						var result = await Task.Run(() => pipeline.api.LastModified_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id,
							pipeline.proj_id, xo_id));
						// The API value is cast to DateTimeOffset, and .DateTime keeps its clock
						// time while dropping the offset. The resulting DateTime has an
						// Unspecified kind.
						return ((DateTimeOffset)result).DateTime;
					}
					catch (Exception e)
					{
						throw e;
					}
				case PipelineBase.ConnMethods.Simple:
					return await Task.Run(() => DADInterop.Obj.GetLastModified(pipeline.db, xo_id));

			}
			// Null here means only that the connection method matched neither case, not that the
			// object has no modification time.
			return null;
		}


		public static async Task<List<string>> GetSelfSourceLookupValues(PipelineDesktopDAD pipeline, int xo_id)
		{
			if (pipeline == null) { throw new ArgumentNullException(); }
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
			{
				case PipelineBase.ConnMethods.WebApi:
					var result = await Task.Run(() => pipeline.api.SelfSourceLookup_GETAsync(pipeline.currentUser.id,
						pipeline.teamTelbevex_id, pipeline.proj_id, xo_id));
					// Enumerable.ToList copies the API's sequence into a new List<string>,
					// matching the return type of the database branch.
					return System.Linq.Enumerable.ToList(result);
				case PipelineBase.ConnMethods.Simple:
					return await Task.Run(() => DADInterop.Obj.GetSelfSourceLookupValues(pipeline.db, xo_id));

			}
			return null;
		}

	}
}
