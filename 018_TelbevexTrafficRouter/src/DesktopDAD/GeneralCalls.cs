/*
 * Holds three pipeline calls that, like the export calls, null-check the pipeline, await
 * RefreshTokenIfNeeded and then branch on ConnMethod between the Web API client and the database
 * library. Only the Web API branches use Task.Run; the database branches run synchronously on the
 * caller's thread inside the async method. Results are a numeric status for membership updates, an
 * XObj list for layers and a three-part version tuple, with null or a negative code when the
 * connection method is neither handled value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.External;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.BaseCore;
using A2B = Telbevex.TrafficRouter.Base.A2B_Core;
using BaseObjects = Telbevex.Base.Objects;
using Ext2 = Telbevex.Ext.ADO.DADInterop;

namespace Telbevex.TrafficRouter.DesktopDAD
{
    public static class GeneralCalls
    {
        /// <summary>
        /// Updates scope memberships for the Current and then the Minilevel view subtype and
        /// reports the outcome as one integer: -2 if a Web API call throws, -1 if a database call
        /// throws, -3 for an unknown connection method.
        /// </summary>
        public static async Task<int> UpdateMemberships(PipelineDesktopDAD pipeline)
        {
            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            int score;

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:
                    try
                    {
                        var score2 = await Task.Run(() => pipeline.api.UpdateScopeMemberships_GETAsync(
                            pipeline.currentUser.id,
                            pipeline.teamTelbevex_id,
                            pipeline.proj_id,
                            unchecked((int)Ext2.EntireModel.enViewSubtype.Current)
                            ));
                        var score1 = await Task.Run(() => pipeline.api.UpdateScopeMemberships_GETAsync(
                            pipeline.currentUser.id,
                            pipeline.teamTelbevex_id,
                            pipeline.proj_id,
                            unchecked((int)Ext2.EntireModel.enViewSubtype.Minilevel)
                            ));
                        // The sum of the two server results; for example 3 from the Current call
                        // and 4 from the Minilevel call give 7.
                        score = score1 + score2;
                    }
                    catch (Exception)
                    {
                        // A failure in either call, including the Minilevel call after Current
                        // succeeded, discards any score and returns -2.
                        return -2;
                    }
                    break;

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    try
                    {
                        Ext2.EntireModel.UpdateScopeMemberships(pipeline.db, Ext2.EntireModel.enViewSubtype.Current);
                        Ext2.EntireModel.UpdateScopeMemberships(pipeline.db, Ext2.EntireModel.enViewSubtype.Minilevel);
                        // Database success is reported as the fixed value 1, whatever the two
                        // updates did.
                        score = 1;
                    }
                    catch (Exception)
                    {
                        return -1;
                    }
                    break;

                default:
                    score = -3;
                    break;
            }

            return score;
        }

        /// <summary>
        /// Returns the project's layers as XObj objects, converting the Web API reply through
        /// A2B_External.Go; the database branch reads them using only pipeline.proj_id. Null comes
        /// back for any other connection method.
        /// </summary>
        public static async Task<List<XObj>> GetLayers_v130(PipelineDesktopDAD pipeline)
        {
            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:
                    return A2B_External.Go(await Task.Run(() => pipeline.api.Layers_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id)));

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    return Ext2.Relations.GetLayers(pipeline.db, pipeline.proj_id);
            }
            return null;
        }

        /// <summary>
        /// Returns a number and two strings describing the backend; the Web API path takes them
        /// from the server's reply and returns null if that reply is null.
        /// </summary>
        public static async Task<Tuple3_IntStringString> GetVersionServerDatabase(PipelineDesktopDAD pipeline)
        {
            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:

                    try
                    {
                        var t3 = await Task.Run(() => pipeline.api.VersionServerDatabase_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id));
                        if (t3 is null) return null;

                        int i = t3.Item1.Value;
                        string s1 = t3.Item2;
                        string s2 = t3.Item3;

                        return new Tuple3_IntStringString(i, s1, s2);
                    }
                    catch (Exception ex)
                    {
                        throw (ex);
                    }

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    // The database path queries nothing: it returns the fixed number 3 with the
                    // server and database names from the connection parameters.
                    return new Tuple3_IntStringString(3, pipeline.db.Params.ServerName, pipeline.db.Params.DatabaseName);
            }
            return null;
        }
    }
}
