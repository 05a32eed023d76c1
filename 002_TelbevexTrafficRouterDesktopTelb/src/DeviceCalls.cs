/*
 * Lists and removes the current user's device registrations. Both operations find the user's
 * devices through the RelDeviceRegistration_User relationship, using RelCalls and ObjCalls over
 * HTTP or the ERel and EObj helpers against pipeline.db. Listing keeps only objects whose status
 * is Active and maps each one to a DeviceRegistration through ConvertToDeviceRegistration.
 * Deleting first confirms that the relationship between the user and the given registration
 * exists, throwing UnauthorizedAccessException if it does not, and only then calls
 * ObjCalls.PrepareForDeleteAsync. Both methods require pipeline.currentUser to be set.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.TrafficRouter.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Telbevex.TrafficRouter.Base.A2B_Core.A2B_Obj;
using static Telbevex.TrafficRouter.Base.A2B_Core.A2B_Composite;
using static Telbevex.TrafficRouter.Base.A2B_Core.A2B_Rel;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Base.Rel;

namespace Telbevex.TrafficRouter.DesktopTelbevex
{
    public static class DeviceCalls
    {
        #region GetRegisteredDevicesAsync

        /// <summary>
        /// Get all active device registrations for the current user
        /// </summary>
        public static async Task<List<DeviceRegistration>> GetRegisteredDevicesAsync(PipelineDesktopTelbevex pipeline)
        {
            if (pipeline == null)
                throw new ArgumentNullException();

            // Checked before the token refresh is attempted, so a missing user fails without any
            // further work.
            if (pipeline.currentUser == null)
                throw new InvalidOperationException("No current user.");

            await pipeline.RefreshTokenIfNeeded();
            // The id is read once after the refresh and reused for every lookup below.
            int userId = pipeline.currentUser.id;

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                    // HTTP connection: Need to load relationships and convert to DeviceRegistration
                    var rels = await RelCalls.GetChildMatches(pipeline, RelTypes.RelDeviceRegistration_User, new List<int> { userId });
                    var result = new List<DeviceRegistration>();
                    // A null result from GetChildMatches yields an empty list rather than null.
                    if (rels != null)
                    {
                        // Objects are loaded one at a time, with one awaited call per
                        // relationship, so the cost grows with the number of registrations.
                        foreach (var rel in rels)
                        {
                            // The catch drops only the failing object and the loop carries on, so
                            // one bad registration does not fail the whole list.
                            try
                            {
                                var obj = await ObjCalls.LoadObjAsync(pipeline, rel.idC);
                                // Only Active objects are converted; null results and objects with
                                // other statuses are left out.
                                if (obj != null && obj.E == Telbevex.Base.Objects.Obj.enStatus.Active)
                                {
                                    result.Add(ConvertToDeviceRegistration(obj));
                                }
                            }
                            catch
                            {
                                // Skip objects that fail to load
                            }
                        }
                    }
                    return result;

                case PipelineBase.ConnMethods.Db:
                    // Database connection: Use the extension directly
                    return await Task.Run(() =>
                    {
                        var captusList = ERel.GetChildMatches(pipeline.db, new List<int> { userId },
                            new List<int> { (int)RelTypes.RelDeviceRegistration_User }, null, null,
                            new List<int> { 633 }, null);

                        var devices = new List<DeviceRegistration>();
                        foreach (var captu in captusList)
                        {
                            if (captu.o1.E == Telbevex.Base.Objects.Obj.enStatus.Active)
                            {
                                // System data recs are loaded onto o1 before conversion, since
                                // ConvertToDeviceRegistration copies obj.SystemAtts as it stands
                                // at that moment.
                                EObj.LoadAndPopulateSystemDataRecs_backendOnly(captu.o1, pipeline.db);
                                var deviceReg = ConvertToDeviceRegistration(captu.o1);
                                devices.Add(deviceReg);
                            }
                        }
                        return devices;
                    });
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Copies id, D and SystemAtts across and casts B and C to the registration's enum types.
        /// Both callers pass only Active objects, so IsActive is always true in their results.
        /// </summary>
        private static DeviceRegistration ConvertToDeviceRegistration(Obj obj)
        {
            return new DeviceRegistration
            {
                id = obj.id,
                B = (DeviceRegistration.PlatformType)obj.B,
                C = (DeviceRegistration.NotificationPreferenceFlags)obj.C,
                D = obj.D,
                IsActive = (obj.E == Telbevex.Base.Objects.Obj.enStatus.Active),
                SystemAtts = obj.SystemAtts
            };
        }
        #endregion

        #region DeleteDeviceRegistrationAsync

        /// <summary>
        /// Delete a device registration by its ID
        /// This method verifies the device registration belongs to current user before deleting
        /// </summary>
        public static async Task DeleteDeviceRegistrationAsync(PipelineDesktopTelbevex pipeline, int deviceRegistrationId)
        {
            if (pipeline == null)
                throw new ArgumentNullException();

            if (pipeline.currentUser == null)
                throw new InvalidOperationException("No current user.");

            await pipeline.RefreshTokenIfNeeded();
            int userId = pipeline.currentUser.id;

            switch (pipeline.ConnMethod)
            {
                case PipelineBase.ConnMethods.Http:
                    // HTTP connection: verify device registration belongs to user first, then prepare it for deletion
                    var devices = await RelCalls.GetChildMatches(pipeline, RelTypes.RelDeviceRegistration_User, new List<int> { userId });
                    // A null device list from GetChildMatches leaves userDevice null, which leads
                    // to the UnauthorizedAccessException.
                    var userDevice = devices?.FirstOrDefault(d => d.idC == deviceRegistrationId);
                    if (userDevice == null)
                    {
                        throw new UnauthorizedAccessException("This device registration does not belong to the current user.");
                    }

                    await ObjCalls.PrepareForDeleteAsync(pipeline, deviceRegistrationId);
                    break;

                case PipelineBase.ConnMethods.Db:
                    // Database connection: verify device registration belongs to user, then prepare it for deletion
                    await Task.Run(() =>
                    {
                        // Use GetNewRel which returns the relationship if it exists, null if not
                        var rel = ERel.GetNewRel(pipeline.db, userId, deviceRegistrationId,
                            (int)RelTypes.RelDeviceRegistration_User, 0, 0);

                        if (rel == null)
                        {
                            throw new UnauthorizedAccessException("This device registration does not belong to the current user.");
                        }
                    });

                    // An exception thrown inside Task.Run propagates through the await above, so
                    // this call is reached only when the relationship exists.
                    await ObjCalls.PrepareForDeleteAsync(pipeline, deviceRegistrationId);
                    break;

                // An unknown ConnMethod throws here before any ownership check or deletion step.
                default:
                    throw new InvalidOperationException();
            }
        }
        #endregion
    }

}
