/*
 * Routes spreadsheet-query work on a temp table, named by tempTableRef, either to the remote API
 * or to a direct ADO database layer, depending on the pipeline's ConnMethod. Every method rejects
 * a null pipeline and then awaits RefreshTokenIfNeeded before choosing a back end. API results are
 * converted to local types through A2B_SpreadsheetQuery.Go. The ADO path builds a new QueryDAD_ADO
 * from the pipeline's db, project id and user id for each call. The caller's tempTableRef is
 * passed unchanged to whichever back end is selected.
 */
using Telbevex.ExceptionHandling;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults.DAD;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.PivotData;
using Telbevex.Ext.ADO.DataInterfaces;
using Newtonsoft.Json;
using Telbevex.TrafficRouter.BaseCore;
using System.Threading.Tasks;
using static Telbevex.TrafficRouter.Base.PipelineBase;

namespace Telbevex.TrafficRouter.DesktopDAD
{
	/// <summary>
	/// Collection of traffic router calls
	/// </summary>
				public static class SpreadSheetQueryDADCalls
				{
																//=====================================================================
				/// <summary>
				/// Calls the data acquisition layer and Builds Spreadsheet Query data (flat key format (Temp)), starting with a teamb2i_dadtreelink layer id
				/// </summary>
																public static async Task<int> BuildTable(PipelineDesktopDAD pipeline, string tempTableRef, List<int> ids)
				{
					
					// Each public method starts with this check, so a null pipeline fails before
					// any token refresh or back-end call.
					if (pipeline == null)
					{
						throw new ArgumentNullException();
					}




					// The refresh is awaited before the back end is chosen, so it runs on both the
					// API and ADO paths.
					await pipeline.RefreshTokenIfNeeded();

					try
					{

						switch (pipeline.ConnMethod)
						{
							case ConnMethods.API:
							{
							

		
								// The API path sends the ids in batches made by Helpers.SplitList
								// with 50 as its limit argument, and makes one GET per batch. The
								// ADO path below passes the whole list in one call.
								var smallerLists = Helpers.SplitList(ids, 50);

								int resultsTotal = 0;
								foreach (var smallList in smallerLists)
								{
									// Null or empty batches are skipped, so an empty ids list
									// makes no API call and returns 0.
									if (smallList is not null && smallList.Count > 0)
									{
										// Each batch is joined into one comma-separated string, so
										// ids 4, 9 and 12 become "4,9,12". The count from each
										// batch is added to resultsTotal.
										var results = await Task.Run(() => pipeline.api.SSBuildTable_GETAsync(pipeline.currentUser.id,
										pipeline.teamTelbevex_id, pipeline.proj_id, tempTableRef, string.Join(",", smallList)));
										resultsTotal += results;
									}
								}
								return (resultsTotal);
						}
							case ConnMethods.ADO:
							{
							var qj_ado = new QueryDAD_ADO(pipeline.db, pipeline.proj_id, pipeline.currentUser.id);
								return await Task.Run(() => qj_ado.BuildTable(tempTableRef, ids));
						}
					}
					}
					catch (Exception ex)
					{
						throw ex;
					}
					// Reached only when ConnMethod is neither API nor ADO; no work is done and 0
					// is returned.
					return (0);
		}

				//=====================================================================
				/// <summary>
				/// Calls the data acquisition layer and gets Spreadsheet Query data (flat key style) and chart pivot datasources.
				/// </summary>
																public static async Task<Tuple2_ListExternalAttributeRowPivotEs>
												GetEarlyAndFinalResults(PipelineDesktopDAD pipeline, string tempTableRef)
				{
																if (pipeline == null)
					{
						throw new ArgumentNullException();
					}

					await pipeline.RefreshTokenIfNeeded();

					switch (pipeline.ConnMethod)
					{
						case ConnMethods.API:
						{
							try
							{
									var result = await Task.Run(() =>
										pipeline.api.SSGetEarlyResults_GETAsync(pipeline.currentUser.id,
																		 pipeline.teamTelbevex_id, pipeline.proj_id, tempTableRef));
									// A null API result is returned as null rather than as an
									// empty tuple, so callers must check for it.
									if (result is null)
									{
										return (null);
									}

									//CONVERT TO LOCAL TYPES
									var newList = new List<ExternalAttributeRow>();
									// A null row list gives an empty newList, while Item2 is still
									// converted separately. The tuple can therefore pair no rows
									// with a pivot result.
									if (result.Item1 != null)
									{
										foreach (var item in result.Item1)
										{
											var newItem = A2B_SpreadsheetQuery.Go(item);
											newList.Add(newItem);
										}
									}
									PivotEs newPivotEs = (A2B_SpreadsheetQuery.Go(result.Item2));
									return (new Tuple2_ListExternalAttributeRowPivotEs(newList, newPivotEs));
								}

							catch (Exception ex)
							{
								throw ex;
							}
						}

						case ConnMethods.ADO:
						{
								var qj_ado = new QueryDAD_ADO(pipeline.db, pipeline.proj_id, pipeline.currentUser.id);
								return await Task.Run(() => qj_ado.GetEarlyAndFinalResults(tempTableRef));																									   
						}
					}

							// Reached only for an unmatched ConnMethod; callers get null, the same
							// as for a null API result.
							return (null);
	}

				//=====================================================================
				/// <summary>
				/// Calls the data acquisition layer and updates Spreadsheet Query data (temp key format) to new attributes
				/// structures you have to populate yourself
				/// </summary>
                public static async Task AddAndRemoveColumns(PipelineDesktopDAD pipeline, string tempTableRef, List<QueryAttributeBase> needToRemove, List<QueryAttributeBase> needToAdd)
				{
							if (pipeline == null)
					{
						throw new ArgumentNullException();
					}
					await pipeline.RefreshTokenIfNeeded();

					// Unlike the other methods, this one also rejects an empty reference, though
					// only after the token refresh above has run.
					if (tempTableRef == null || tempTableRef.Length == 0)
					{
						throw new ArgumentNullException("TempTableRef must be provided.");
					}

					switch (pipeline.ConnMethod)
					{
						case ConnMethods.API:
							{
								// The API path packs the user, team, project and temp table ids,
								// plus both column lists, into one JSON body sent by POST.
								var payload = new AddRemoveColsParameter();
								payload.untrusted_user_id = pipeline.currentUser.id;
								payload.proj_id = pipeline.proj_id;
								payload.teamTelbevex_id = pipeline.teamTelbevex_id;

								payload.tempTableRef = tempTableRef;


								// A null list leaves its payload field unset rather than empty.
								// Each attribute is reduced to the string returned by its
								// Serialise method.
								if (needToAdd != null)
								{
									payload.needToAdd = new List<string>();
									foreach (var needToAdd_item in needToAdd)
									{
										payload.needToAdd.Add(needToAdd_item.Serialise());
									}
								}

								if (needToRemove != null)
								{
									payload.needToRemove = new List<string>();
									foreach (var needToRemove_item in needToRemove)
									{
										payload.needToRemove.Add(needToRemove_item.Serialise());
									}
								}


								var json = payload.SerializeToJson();
								await Task.Run(() => pipeline.api.SSAddAndRemoveColumns_POSTAsync(json));
								break;
							}
						case ConnMethods.ADO:
							{
								// The ADO path receives the QueryAttributeBase objects themselves,
								// not their serialised strings.
								await new QueryDAD_ADO(pipeline.db, pipeline.proj_id, pipeline.currentUser.id).AddAndRemoveColumns(tempTableRef, needToRemove, needToAdd);
								break;
							}
					}

				}


				//=====================================================================
				/// <summary>
				/// Calls the data acquisition layer and gets Spreadsheet Query data (flat key style)
				/// </summary>
                public static async Task<PivotEs>
												GetFinalResults(PipelineDesktopDAD pipeline, string tempTableRef)
				{
																if (pipeline == null)
					{
						throw new ArgumentNullException();
					}

					await pipeline.RefreshTokenIfNeeded();

					switch (pipeline.ConnMethod)
					{
						case ConnMethods.API:
							{
								var result = await Task.Run(() =>
									pipeline.api.SSGetFinalResults_GETAsync(pipeline.currentUser.id,
																	 pipeline.teamTelbevex_id, pipeline.proj_id,
																	 tempTableRef));
								// A2B_SpreadsheetQuery.Go converts the API's result into the local
								// PivotEs that is returned.
								return ((A2B_SpreadsheetQuery.Go(result)));
							}
						case ConnMethods.ADO:
							{

								return await new QueryDAD_ADO(pipeline.db, pipeline.proj_id, pipeline.currentUser.id).Step9_GetFinalResultsAsync(tempTableRef);

							}

					}
							return (null);
	}


				//=====================================================================
				/// <summary>
				/// Calls the data acquisition layer and clears all the temp tables for the current user
				/// </summary>
                public static async Task DropTempTables(PipelineDesktopDAD pipeline, string tempTableRef)
				{
                    if (pipeline is null) throw new ArgumentNullException();
                    await pipeline.RefreshTokenIfNeeded();

					switch (pipeline.ConnMethod)
					{
						case ConnMethods.API:
							{
								try
								{
									await Task.Run(() => pipeline.api.SSDropTempTables_GETAsync(pipeline.currentUser.id,
																	 pipeline.teamTelbevex_id, pipeline.proj_id,
																	tempTableRef));
								}
								catch (Exception ex)
								{
									// API failures are written to the console and then rethrown
									// with a bare throw, which keeps the original stack trace.
									Console.WriteLine(ex);
									throw;
								}

								return;
							}
						case ConnMethods.ADO:
							{
								await Task.Run(() => new QueryDAD_ADO(pipeline.db, pipeline.proj_id, pipeline.currentUser.id).DropTempTables(tempTableRef));

								return;
							}
					}
					// The other methods return 0 or null for an unmatched ConnMethod; this one
					// raises InvalidOperationException instead.
					throw new InvalidOperationException();

				}

		}
}
