/*
 * Reads and writes blob contents for the desktop client over either HTTP or a direct database
 * connection, picked from pipeline.ConnMethod after the token refresh. Reading returns the raw
 * bytes for a blob id without any cache. Writing uploads a FileAddition and returns the new blob
 * id produced by the chosen route.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Business;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.TrafficRouter.Base;
using System;
using System.IO;
using System.Threading.Tasks;
using Telbevex.Logging;
using Telbevex.TrafficRouter.BaseCore;



namespace Telbevex.TrafficRouter.DesktopTelbevex
{
    public static class BlobCalls
    {
        #region LoadFileContents_NoCache

        public static async Task<byte[]> LoadFileContents_NoCache (PipelineDesktopTelbevex pipeline, int blob_id)
        {
            if (pipeline == null)
                throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                    return await Task.Run(() => pipeline.api.BlobCallsLoadFileContents_GETAsync(pipeline.currentUser.id, 0, 0, blob_id));

                case PipelineBase.ConnMethods.Db:
                    return await Task.Run(() => EBlob.LoadFileContents_NoCacheAsync(pipeline.db, blob_id));
            }
            throw new InvalidOperationException();

        }

        #endregion

        #region WriteBlobAsync

        public static async Task<int> WriteBlobAsync(PipelineDesktopTelbevex pipeline, FileAddition file)
        {
            if (pipeline == null)
                throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();
            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                    // The stream wraps file.BinaryData and stays open until the awaited POST
                    // completes, because the return happens inside the using block; it is disposed
                    // only after blob_id is obtained.
                    using (var ms = new MemoryStream(file.BinaryData))
                    {
                        var fx = new Telbevex.TrafficRouter.BaseCore.FileParameter(ms);
                        int blob_id =  await Task.Run(() => pipeline.api.BlobCallsWrite_POSTAsync(pipeline.currentUser.id, file.Length, file.Filename, file.FileExtension, fx));
                        return blob_id;
                    }

                case PipelineBase.ConnMethods.Db:
                    // The Db route takes the size from BinaryData.Length as a long, while the HTTP
                    // route sends file.Length.
                    return await Task.Run(() => EBlob.WriteBlob(pipeline.db, pipeline.currentUser.id, file, (long)file.BinaryData.Length));
            }
            throw new InvalidOperationException();
        }

        #endregion
    }
}
