/*
 * Updates one string data value for the current user. It first rejects data attribute ids that
 * DataAtt does not allow to be edited at this level, then writes through HTTP or the database.
 */
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.TrafficRouter.Base;
using System;
using System.Threading.Tasks;

namespace Telbevex.TrafficRouter.DesktopTelbevex
{
    public static class DataRecCalls
    {

        #region UpdateString

        public static async Task UpdateString(PipelineDesktopTelbevex pipeline, int da_id, int rec_id, string newValue)
        {
            if (pipeline == null)
                throw new ArgumentNullException();

            await pipeline.RefreshTokenIfNeeded();
            
            // The check comes after the token refresh but before any write, so a rejected da_id
            // changes nothing.
            if (!DataAtt.CanBeEditedAtTelbevexLevel(da_id))
                throw new ArgumentOutOfRangeException("Unable to update data, invalid range.");

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                    await Task.Run(() => pipeline.api.ObjCallsUpdateData_PUTAsync(pipeline.currentUser.id, da_id, rec_id, newValue));
                    return;

                case PipelineBase.ConnMethods.Db:
                    await Task.Run(() => EDat.UpdateString(pipeline.db, rec_id, newValue, pipeline.currentUser.id));
                    return;
            }
        }
        #endregion

    }
}
