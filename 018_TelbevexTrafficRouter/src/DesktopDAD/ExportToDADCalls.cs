/*
 * Routes each export operation (adding files, reference files, activities, folder hierarchies,
 * blobs and import rows) to either a Web API client or a direct database library, chosen by the
 * pipeline's ConnMethod. Every method first rejects a null pipeline, then awaits
 * RefreshTokenIfNeeded, so the token step always runs before either backend path. Most Web API
 * calls take the pipeline's current user id, team id and project id ahead of the method's own
 * arguments, while database calls take pipeline.db. Every backend call is started through Task.Run
 * and awaited, and a connection method matching neither case yields 0, null, an untouched call
 * record or no action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.External;
using Telbevex.Base.Objects.Sim;
using Telbevex.Ext.ADO.DADInterop;
using Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.TrafficRouter.BaseCore;

namespace Telbevex.TrafficRouter.DesktopDAD
{
    public static class ExportToDADCalls
    {
        /// <summary>
        /// Returns the chosen backend's integer result; checkOnly is forwarded unchanged to both
        /// paths, so its meaning is decided there. Any connection method besides WebAPI and
        /// AppDbLib returns 0 without a backend call.
        /// </summary>
        new static public async Task<int> AddRefFile(PipelineDesktopDAD pipeline, int checkOnly, int file_id, int AE_Project_id, int Parent_id)
        {
            int r;

            if (pipeline is null) throw new ArgumentNullException();

            // Refreshing before the switch keeps the token step ahead of any backend call, and it
            // runs on the database path too.
            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:
                    // Task.Run given an async lambda returns a proxy task that unwraps the inner
                    // task, so r receives the API's integer rather than a nested task.
                    r = await Task.Run(() => pipeline.api.AddRefFile_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id, checkOnly, file_id, AE_Project_id, Parent_id));
                    break;

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    r = await Task.Run(() => SqlCalls.AddRefFile(pipeline.db, checkOnly, file_id, AE_Project_id, Parent_id));
                    break;

                default:
                    r = 0;
                    break;
            }
            return r;
        }

        /// <summary>
        /// Same routing as AddRefFile but also carries the binary id, compression flag, extension,
        /// length and original name; the database path uses the longer SqlCalls.AddRefFile
        /// overload, not a separately named method.
        /// </summary>
        new static public async Task<int> AddRefFileBinary(PipelineDesktopDAD pipeline, int checkOnly, int file_id, int AE_Project_id, int Parent_id, int binary_id, int isCompressed, string FileExtension, int Length, string OriginalName)
        {
            int r;

            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:
                    r = await Task.Run(() => pipeline.api.AddRefFileBinary_GETAsync(
                        pipeline.currentUser.id,
                        pipeline.teamTelbevex_id,
                        pipeline.proj_id,
                        checkOnly,
                        file_id,
                        AE_Project_id,
                        Parent_id,
                        binary_id,
                        isCompressed,
                        FileExtension,
                        Length,
                        OriginalName
                        ));
                    break;

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    r = await Task.Run(() => SqlCalls.AddRefFile(
                        pipeline.db,
                        checkOnly,
                        file_id,
                        AE_Project_id,
                        Parent_id,
                        binary_id,
                        isCompressed,
                        FileExtension,
                        Length,
                        OriginalName
                        ));
                    break;

                default:
                    r = 0;
                    break;
            }

            return r;
        }

        /// <summary>
        /// Records a file against an activity and a binary and returns the backend's integer
        /// result; an unknown connection method gives 0.
        /// </summary>
        new static public async Task<int> AddFile(PipelineDesktopDAD pipeline, int activity_id, int binary_id, int Length, string shortFilenameNoExtension)
        {
            int r;

            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:
                    // The catch only rethrows, so API failures still reach the caller of AddFile.
                    try
                    {
                        r = await Task.Run(() => pipeline.api.AddFile_GETAsync(
                            pipeline.currentUser.id,
                            pipeline.teamTelbevex_id,
                            pipeline.proj_id,
                            activity_id,
                            binary_id,
                            Length,
                            shortFilenameNoExtension));
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    break;

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    r = await Task.Run(() => SqlCalls.AddFile(
                        pipeline.db,
                        activity_id,
                        binary_id,
                        Length,
                        shortFilenameNoExtension));
                    break;

                default:
                    r = 0;
                    break;
            }

            return r;
        }

        /// <summary>
        /// Has no default branch and returns no result, so for an unknown connection method it
        /// finishes quietly after the token refresh, and callers cannot tell from the return
        /// whether a hierarchy was created.
        /// </summary>
        new static public async Task CreateFolderHiearchy(PipelineDesktopDAD pipeline, int view_id, string folderHierarchy)
        {
            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:
                    // Awaiting the call surfaces API failures as exceptions; nothing is read back
                    // from it.
                    await Task.Run(() => pipeline.api.CreateFolderHiearchy_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id, view_id, folderHierarchy));
                    break;

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    await Task.Run(() => Folder.CreateFromHierarchyString(pipeline.db, view_id, folderHierarchy));
                    break;
            }
        }

        /// <summary>
        /// Stores raw bytes and returns the integer the backend gives for them; on the database
        /// path the byte array goes directly to Files.InsertFileAsync.
        /// </summary>
        new static public async Task<int> InsertFileAsync(PipelineDesktopDAD pipeline, byte[] bytes)
        {
            int r;
            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:

                    // The await sits inside the using block so the stream stays open until the
                    // upload finishes; disposing it earlier would leave FileParameter reading a
                    // closed stream. A null array makes the MemoryStream constructor throw
                    // ArgumentNullException.
                    using (var ms = new System.IO.MemoryStream(bytes))
                    {
                        FileParameter f = new FileParameter(ms);

                        r = await Task.Run(() => pipeline.api.WriteBlob_POSTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, f));
                    }

                    break;

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    r = await Task.Run(() => Files.InsertFileAsync(pipeline.db, bytes));
                    break;

                default:
                    r = 0;
                    break;
            }

            return r;
        }

        new static public async Task<int> GetHierarchyId(PipelineDesktopDAD pipeline, int view_id, string folderHierarchy)
        {
            // Starting at 0 means any connection method other than the two handled ones returns 0.
            int r = 0;

            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:

                    r = await Task.Run(() => pipeline.api.GetFolderHierarchyId_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id, view_id, folderHierarchy));

                    break;

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    r = await Task.Run(() => Folder.GetHierarchyId(pipeline.db, view_id, folderHierarchy));
                    break;
            }

            return r;
        }

        /// <summary>
        /// Returns the reference files under parent_id as XObj objects. project_id reaches only the
        /// database path; the Web API call uses pipeline.proj_id instead. Null comes back for any
        /// other connection method.
        /// </summary>
        new static public async Task<List<XObj>> GetRefFiles(int parent_id, PipelineDesktopDAD pipeline, int project_id)
        {
            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:
                    try
                    {
                        // A2B_External.Go converts the API's reply into the XObj list this method
                        // returns.
                        return A2B_External.Go(await Task.Run(() => pipeline.api.RefFiles_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id, parent_id)));
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    return await Task.Run(() => Files.GetRefFiles(parent_id, pipeline.db, project_id));
            }
            return null;
        }

        /// <summary>
        /// All arguments pass unchanged to whichever backend is chosen, date included as a long;
        /// the result is that backend's integer, or 0 for an unknown connection method.
        /// </summary>
        new static public async Task<int> AddActivity(PipelineDesktopDAD pipeline, int xo_id, long date, string desc, string username, int ae_activity_id, int ae_master_id, int ae_project_id)
        {
            int r;
            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:
                    try
                    {
                        r = await Task.Run(() => pipeline.api.AddActivity_GETAsync(
                            pipeline.currentUser.id,
                            pipeline.teamTelbevex_id,
                            pipeline.proj_id,
                            xo_id,
                            date,
                            desc,
                            username,
                            ae_activity_id,
                            ae_master_id,
                            ae_project_id));
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    break;

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    r = await Task.Run(() => SqlCalls.AddActivity(
                        pipeline.db,
                        xo_id,
                        date,
                        desc,
                        username,
                        ae_activity_id,
                        ae_master_id,
                        ae_project_id));
                    break;

                default:
                    r = 0;
                    break;
            }

            return r;
        }

        /// <summary>
        /// Reports the outcome through a TrafficRouterCallInfo instead of a return code or, on the
        /// database path, an exception. The record is created up front named
        /// "ExportToDADCalls.InsertRow"; an unknown connection method returns it without Stop or
        /// SetException having been called.
        /// </summary>
        public static async Task<Telbevex.Base.TrafficRouterCallInfo> InsertRow(PipelineDesktopDAD pipeline, ExportToApiRow row)
        {
            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            Telbevex.Base.TrafficRouterCallInfo callInfo = new Telbevex.Base.TrafficRouterCallInfo(nameof(ExportToDADCalls) + "." + nameof(InsertRow));

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopDAD.ConnMethods.WebAPI:
                    // The Web API path sends the row as JSON and returns the call info built from
                    // the server's reply in place of the local record; exceptions here are not
                    // caught and reach the caller.
                    var json = row.SerializeToJson();

                    var tRouter = await Task.Run(() => pipeline.api.ExportToApiInsertRow_POSTAsync(json));

                    callInfo = A2B_TrafficRouterCallInfo.Go(tRouter);

                    return callInfo;

                case PipelineDesktopDAD.ConnMethods.AppDbLib:
                    // Database failures do not throw: the exception is stored with SetException,
                    // while success is marked by Stop, so callers must inspect the returned record
                    // to learn the outcome.
                    try
                    {
                        var r = await Task.Run(() => SqlCalls.InsertRow(pipeline.db, row));
                        callInfo.Stop();
                    }
                    catch (Exception ex)
                    {
                        callInfo.SetException(ex);
                    }
                    break;
            }

            return callInfo;
        }

        /// <summary>
        /// Has the backend process the listed import uids and returns one (int, int, string) tuple
        /// per result. A null or empty dad_uids sends "0" to the Web API, whereas the database path
        /// receives dad_uids as given, null included.
        /// </summary>
        public static async Task<List<Tuple3_IntIntString>> ProcessAndReturnImportResults(PipelineDesktopDAD pipeline, List<int> dad_uids = null)
        {
            if (pipeline is null) throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();

            try
            {
                switch (pipeline.ConnMethod)
                {
                    case PipelineDesktopDAD.ConnMethods.WebAPI:

                        string uids = "0";
                        // For example the list [12, 15] becomes "12,15", and a single uid 7
                        // becomes "7".
                        if (dad_uids != null && dad_uids.Count > 0) uids = string.Join(",", dad_uids);

                        var results = await Task.Run(() => pipeline.api.ProcessAndReturnImportResults_GETAsync(pipeline.currentUser.id, pipeline.teamTelbevex_id, pipeline.proj_id, uids));

                        // A null reply from the API yields null, not an empty list.
                        if (results == null) return null;

                        List<Tuple3_IntIntString> xObjs = new List<Tuple3_IntIntString>();

                        // Each API tuple is copied into the base Tuple3_IntIntString, reading its
                        // first two items through .Value.
                        foreach (Telbevex_Base_CompositeObjects_Tuples_Tuple3_IntIntString item in results)
                        {
                            int i0 = item.Item1.Value;
                            int i1 = item.Item2.Value;
                            string s0 = item.Item3;
                            xObjs.Add(new Tuple3_IntIntString(i0, i1, s0));
                        }
                        return xObjs;

                    case PipelineDesktopDAD.ConnMethods.AppDbLib:
                        return await Task.Run(() => SqlCalls.ProcessAndReturnImportResults(pipeline.db, dad_uids));
                }
            }
            catch (Exception ex)
            {
                // Failures inside the switch are wrapped with the uid list, e.g. "Error importing
                // DAD_UIDs 12,15." for [12, 15], keeping the original as the inner exception; a
                // null or empty list gives "Error importing DAD_UIDs .". The null check and token
                // refresh sit outside the try and are not wrapped.
                throw new Exception("Error importing DAD_UIDs " + (dad_uids == null ? "" : String.Join(",", dad_uids)) + ".", ex);
            }
            // Reached only for an unknown connection method.
            return null;
        }

    }
}
