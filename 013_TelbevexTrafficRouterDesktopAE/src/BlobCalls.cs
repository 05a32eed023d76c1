/*
 * Handles blob files: removing a file from a user-driven event, reading a file's bytes without the
 * cache, and uploading new bytes. Each method checks the pipeline, refreshes the token, and then
 * goes to the REST client or to the EUserDrivenEvent and EBlob database helpers according to
 * pipeline.ConnMethod. None of the switches has a default case, so an unknown connection method
 * gives no action, null, or zero respectively.
 */
#nullable enable

using Telbevex.Ext.ADO.SP;
using System.IO;
using A2B = Telbevex.TrafficRouter.Base.A2B_Core;
using Telbevex.Ext.ADO;
using Telbevex.Ext.ADO.Extensions;
using Microsoft.Rest;
using Telbevex.Base.Business;

namespace Telbevex.TrafficRouter.DesktopAE
{
    public static class BlobCalls
    {
        


        /// <summary>
        /// teamAE_id is used only on the ADO path. The REST call takes the team from
        /// pipeline.teamTelbevex_id.
        /// </summary>
        public static async Task DeleteFromUserDrivenEvent(PipelineDesktopAE pipeline, int teamAE_id, int ude_id, int bf_id)
        {
			if ((pipeline) == null)
            {
                throw new ArgumentNullException();
            }


            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.RESTApi:
                    await Task.Run(() => pipeline.api.DeleteBlobFileFromUserDrivenEvent_POSTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id,ude_id, bf_id ));
                    break;
                case PipelineDesktopAE.ConnMethods.ADO:
					// The current user's id is passed explicitly as user_id, matching the user id
					// the REST call sends as its first argument.
					await Task.Run(() => EUserDrivenEvent.DeleteBlobFileFromFromUserDrivenEvent(pipeline.db, teamAE_id, user_id: pipeline.currentUser.id, ude_id, bf_id));
					break;

            }
        }

        /// <summary>
        /// Returns whatever the chosen backend produces; null comes from this method itself only
        /// when ConnMethod matches neither case.
        /// </summary>
        public static async Task<byte[]?> LoadFileContents_NoCache(PipelineDesktopAE pipeline, int bf_id)
        {

			if ((pipeline) == null)
            {
                throw new ArgumentNullException();
            }



            await pipeline.RefreshTokenIfNeeded();

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.RESTApi:
                    return await Task.Run(() => pipeline.api.LoadFileContents_NoCache_GETAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, bf_id));
                case PipelineDesktopAE.ConnMethods.ADO:
					return await Task.Run(() => EBlob.LoadFileContents_NoCacheAsync(pipeline.db, bf_id));

            }

            return null;
        }

        /// <summary>
        /// Returns the id of the new blob, or 0 when ConnMethod is neither RESTApi nor ADO.
        /// </summary>
        public static async Task<int> WriteBlobAsync(PipelineDesktopAE pipeline, FileAddition file)
        {
            if ((pipeline) == null)
            {
                throw new ArgumentNullException();
            }

            
            await pipeline.RefreshTokenIfNeeded();

            int id = 0;
            // This is the byte array's own length, used only by the ADO write. The REST call sends
            // file.Length cast to int instead.
            var totalFileSize = file.BinaryData.LongLength;

            switch (pipeline.ConnMethod)
            {
                case PipelineDesktopAE.ConnMethods.RESTApi:
                    // The bytes are wrapped in a stream for the FileParameter. The using block
                    // disposes the stream only after the awaited upload has finished.
                    using (var ms = new MemoryStream(file.BinaryData))
                    {
                        var fileParameter = new TrafficRouter.BaseCore.FileParameter(ms);
                        id  = await Task.Run(() => pipeline.api.WriteBlob_POSTAsync(pipeline.currentUser.id, pipeline.proj_id, pipeline.teamTelbevex_id, (int)file.Length, file.Filename, file.FileExtension, fileParameter ));
                    }
                    break;
                case PipelineDesktopAE.ConnMethods.ADO:
                    id = await Task.Run(() => EBlob.WriteBlob(pipeline.db, pipeline.currentUser.id, file, totalFileSize));
                    break;
            }

            return id;
        }
    }
}
