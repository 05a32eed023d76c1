/*
 * Fetches the tree rows under one parent view or folder of a layer, for a given context, through
 * either the remote API or the ADO layer, as selected by the pipeline's ConnMethod. The pipeline
 * is null-checked and its token refresh is awaited first. API rows are then mapped one by one to
 * local DADTree_Row objects by A2B_DataResults.Go, while the ADO branch returns its list directly.
 */
using Telbevex.ExceptionHandling;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;
using DAD_Interfaces.DataInterfaces;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Telbevex.Base;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.DataResults.DAD;
using Newtonsoft.Json;
using System.Threading.Tasks;
using static Telbevex.TrafficRouter.Base.PipelineBase;
using DADInterop.Client.Models;
using Telbevex.TrafficRouter.Base.S2S_Core;
using Telbevex.TrafficRouter.BaseCore;

namespace Telbevex.TrafficRouter.DesktopDAD
{
	/// <summary>
	/// Collection of traffic router calls
	/// </summary>
		public static class TreeCalls
		{

      //=====================================================================
      /// <summary>
      /// Calls the data acquisition layer and returns all the Tree rows available at that
      /// location for the current user. 
      /// Context would define things like DADEditor, Map to a project...
      /// </summary>
        public static async Task<List<DADTree_Row>> GetTreeRows(PipelineDesktopDAD pipeline,
			                    Contexts context,
								int layer_id, 
								int parent_view_or_Folder_id)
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
                            // The Contexts value is cast to int for the API call, and the current
                            // user's id is sent as well; the ADO call below takes the enum itself
                            // and no user id.
                            var results = await Task.Run( () => pipeline.api.
                               TreeRows_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id,
                                   (int)context, layer_id, parent_view_or_Folder_id));

                            List<DADTree_Row> newlist = new List< DADTree_Row >();
                            // A null API result gives an empty list, not null.
                            if (results != null)
                            {
												    foreach (var row in results)
                        {
                            newlist.Add(A2B_DataResults.Go(row));
                        }
                            }
							return (newlist);
                        }
						
						case ConnMethods.ADO:
                        {
							return (await Task.Run(() => Telbevex.Ext.ADO.DADInterop.TreeCalls.GetTreeRows(pipeline.db, context,
							  layer_id, parent_view_or_Folder_id)));

                        }
                    }

                // Reached only when ConnMethod matches neither case. This null differs from the
                // empty list that the API branch returns when there are no rows.
                return (null);
        }


		}
}
