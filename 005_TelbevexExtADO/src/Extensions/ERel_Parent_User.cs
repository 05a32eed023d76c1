using Telbevex.Base.Rel;
using Telbevex.Base.Objects;
using Telbevex.Base.CompositeObjects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Base.Notifications;
using Telbevex.Ext.ADO.Notifications;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class ERel_Parent_User
    {
        /// <summary>
        /// Get a RelParentUserExtended object from a DataRow. This is used to convert the data from the database into a RelParentUserExtended object.
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static RelParentUserExtended GetExtendedObjFromRow(DataRow dr, string prefix = "")
        {
            // The cast assumes the row describes a RelParentUserExtended; any other object type
            // throws InvalidCastException.
            var thisObj = (RelParentUserExtended)EObj.GetNewObjFromDataRow(null, dr, prefix);
            EObj.PopulateSystemDataRecs_with_idD(thisObj, dr);
            return thisObj;
        }

        /// <summary>
        /// This function is used to process a first access request for a relationship between a parent and a user.
        /// </summary>
        /// <param name="relUGU"></param>
        /// <param name="dbTelbevex"></param>
        /// <param name="user"></param>
        /// <param name="parent"></param>
        /// <param name="shortMessage"></param>
        /// <returns></returns>
        public static async Task ProcessFirstAccessRequestAsync(this Rel_Parent_User relUGU, DbConn dbTelbevex, User user, Obj parent, string shortMessage)
        {
            /// save the access event request to dbTelbevex
            relUGU.AddUserAccessEvent(dbTelbevex, user.id, shortMessage);
            // if this is a team user rel, we need to set the status to pending for our use
            /// in the team only
            if (relUGU.rtA == RelTypes.Team_User && parent is Team thisTeam)
            {
                // we need to set the status to pending, if this is a team user rel
                relUGU.rtB = Rel_Parent_User.enStatus.RequestPending;
                // For team relations a first request always starts as pending with the subscriber
                // role, whatever was set before.
                relUGU.rtC = Rel_Parent_User.enRole.ViewOnly;
                // update the rel in the database
                ERel.UpdateRel_BCSeq_backendOnly(relUGU, dbTelbevex);
            }
            // The event is saved before the notification is sent, so a failed send still leaves
            // the request recorded.
            await SendNotificationOfUserAccessRequestAsync(dbTelbevex, user, parent, shortMessage);
        }
        
        /// <summary>
        /// This function is used to process access requests for a relationship between a parent and a user.
        /// Approved and blocked relationships are left untouched.
        /// </summary>
        /// <param name="relUGU"></param>
        /// <param name="dbTelbevex"></param>
        /// <param name="user"></param>
        /// <param name="parent"></param>
        /// <param name="shortMessage"></param>
        /// <returns></returns>
        public static async Task ProcessSubsequentAccessRequestAsync(this Rel_Parent_User relUGU, DbConn dbTelbevex, User user, Obj parent, string shortMessage)
        {
            // Only removed, rejected or canceled relations are reset to pending; any other status
            // not listed falls through unchanged but still logs an event and notifies.
            switch (relUGU.rtB)
            {
                case Rel_Parent_User.enStatus.NoStatus:
                case Rel_Parent_User.enStatus.Denied:
                case Rel_Parent_User.enStatus.New:
                    // set the status back to pending
                    relUGU.rtB = Rel_Parent_User.enStatus.RequestPending;
                    relUGU.rtC = Rel_Parent_User.enRole.ViewOnly;
                    // update the rel in the database
                    ERel.UpdateRel_BCSeq_backendOnly(relUGU, dbTelbevex);
                    break;
                case Rel_Parent_User.enStatus.Approved:
                case Rel_Parent_User.enStatus.DeniedAndBlocked:
                    // Approved or blocked members get no event and no notification, so repeated
                    // requests from them are silent.
                    return;
                default:
                    break;
            }
            /// save the access event request to dbTelbevex
            relUGU.AddUserAccessEvent(dbTelbevex, user.id, shortMessage);
            await SendNotificationOfUserAccessRequestAsync(dbTelbevex, user, parent, shortMessage);
        }

        /// <summary>
        /// This function is used to add a user access event to the database. This is used to track when a user has requested access to a parent object.
        /// </summary>
        /// <param name="relUGU"></param>
        /// <param name="dbTelbevex"></param>
        /// <param name="user_id"></param>
        /// <param name="shortMessage"></param>
        static void AddUserAccessEvent(this Rel_Parent_User relUGU, DbConn dbTelbevex, int user_id, string shortMessage)
        {
            // Any failure is swallowed, so callers cannot tell whether the event was saved and the
            // notification still goes out.
            try
            {
                // save the access event request to dbTelbevex
                UserAccessEvent AccessEvent = new UserAccessEvent();
                // we need to add the access event to get the id and sdr for the access event
                var rtn = EObj.AddAndReturnIdAndSystemData_backendOnly(AccessEvent, dbTelbevex);
                // The id and system attribute records must be known before the message, date and
                // link can be written.
                AccessEvent.id = rtn.Item1;
                AccessEvent.SystemAtts = rtn.Item2;
                // short message
                if (shortMessage != null && shortMessage.Length > 0)
                {
                    // SystemAtts[0] holds the short message and SystemAtts[1] the request date; an
                    // empty or null message leaves the first unset.
                    EDat.Update_backendOnly(AccessEvent.SystemAtts[0].DataRec, dbTelbevex, shortMessage, user_id);
                }
                // update the request date in the database to the Azure server time.
                DateTime thisDate = (DateTime)dbTelbevex.ExSc("select getutcdate();", 30);
                EDat.UpdateDate_backendOnly(dbTelbevex, AccessEvent.SystemAtts[1].DataRec.idD, thisDate, user_id);
                // add a rel between the access request and the relationship
                var thisSql = $"insert into tblRelToObj (rel_id, obj_id) values ({relUGU.id}, {AccessEvent.id});";
                dbTelbevex.ExNq(thisSql);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Sends a push notification when a user requests access to a team or project.
        /// The parent's administrators (CustodianAdmin, Director) receive the notification.
        /// </summary>
        static async Task SendNotificationOfUserAccessRequestAsync(
            DbConn dbTelbevex,
            User user,
            Obj parent,
            string shortMessage)
        {
            // With notification hubs disabled this returns before any database work.
            if (!NotificationHubConfig.IsEnabled)
                return;

            try
            {
                var relType = Rel_Parent_User.GetRelTypeForParent(parent.A);
                if (relType == null)
                    return;

                // Re-reads the relation between parent and requester so its id can be put in the
                // payload for the responder.
                var relUGU = ERel.GetNewRel(dbTelbevex, parent.id, user.id, (int)relType.Value, 0, 0);
                if (relUGU == null)
                    return;

                var targetUserIds = new List<int>();

                if (parent is Team thisTeam)
                {
                    // Only approved members with the Director or CustodianAdmin role receive the
                    // notification.
                    var w = new Rel_Team_User
                    {
                        idP = parent.id,
                        rtB = Rel_Parent_User.enStatus.Approved,
                    };

                    foreach (var rel in ERel.GetMatches_backendOnly(w, dbTelbevex))
                    {
                        var role = (Rel_Parent_User.enRole)rel.rtC;

                        if (role == Rel_Parent_User.enRole.EditAndApprove || role == Rel_Parent_User.enRole.EditAndApproveAndConfigure)
                            targetUserIds.Add(rel.idC);
                    }
                }
                else if (parent is Project thisProject)
                {
                    var w = new Rel_Project_User
                    {
                        idP = parent.id,
                        rtB = Rel_Parent_User.enStatus.Approved,
                    };

                    foreach (var rel in ERel.GetMatches_backendOnly(w, dbTelbevex))
                    {
                        var role = (Rel_Parent_User.enRole)rel.rtC;

                        if (role == Rel_Parent_User.enRole.EditAndApprove || role == Rel_Parent_User.enRole.EditAndApproveAndConfigure)
                            targetUserIds.Add(rel.idC);
                    }
                }

                // With no administrators there is nobody to notify, so no push service is created.
                if (targetUserIds.Count == 0)
                    return;

                // Any parent that is not a Team is labelled "Project", and the same label is used
                // when the parent has no name.
                var parentTypeName = parent is Team ? "Team" : "Project";

                var pushService = new PushNotificationService(
                    NotificationHubConfig.ConnectionString,
                    NotificationHubConfig.HubName,
                    dbTelbevex);

                var requestingUserName = user.D ?? "A user";
                var parentName = parent.D ?? parentTypeName;

                var notification = new PushNotificationPayload
                {
                    NotificationType = NotificationType.AccessRequestReceived,
                    Title = "New Access Request",
                    Body = $"{requestingUserName} has requested access to {parentTypeName.ToLower()} \"{parentName}\"",
                    RelId = relUGU.id,
                };

                await pushService.SendNotificationAsync(null, targetUserIds, notification, "access request");
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Gets all pending access requests for teams and projects where the authenticated user is a CustodianAdmin or Director.
        /// </summary>
        /// <param name="dbTelbevex">Database connection</param>
        /// <param name="authd_user_id">ID of the authenticated user making the request</param>
        /// <returns>List of PendingAccessRequest objects</returns>
        public static List<PendingAccessRequest> GetPendingAccessRequests(DbConn dbTelbevex, int authd_user_id)
        {
            var pendingRequests = new List<PendingAccessRequest>();

            /// Handle team notifications
            {
                var rt = new Rel_Team_User();
                rt.idC = authd_user_id;
                rt.rtB = Rel_Parent_User.enStatus.Approved;
                // Starts from every approved team membership of the caller and keeps only those
                // where the caller is Director or CustodianAdmin.
                foreach (var rel in ERel.GetMatches_backendOnly(rt, dbTelbevex))
                {
                    var role = (Rel_Parent_User.enRole)rel.rtC;

                    if (role != Rel_Parent_User.enRole.EditAndApprove && role != Rel_Parent_User.enRole.EditAndApproveAndConfigure)
                        continue; // skip if user is not a director or custodian admin for the team

                    /// At this point, the rel is a directorship or custodian admin for the team.
                    var trel = new Rel_Team_User();
                    trel.idP = rel.idP;
                    trel.rtB = Rel_Parent_User.enStatus.RequestPending;
                    var trels = ERel.GetMatches_backendOnly(trel, dbTelbevex);
                    if (trels.Count != 0)
                    {
                        var teamObj = EObj.GetNewObj(dbTelbevex, rel.idP);
                        // Only the first client, asset and project row for the team is shown on
                        // each request; a team with none gives empty names.
                        var cap = teamObj is Team team ? team.GetClientAssetProjectsForTeam(dbTelbevex) : null;
                        var capFirst = cap?.FirstOrDefault();
                        foreach (var tr in trels)
                        {
                            // The cast throws if tr.idC points to an object that is not a User; a
                            // missing object is skipped.
                            var requestingUser = (User?)EObj.GetNewObj(dbTelbevex, tr.idC);
                            if (requestingUser != null)
                            {
                                // System data records must be loaded before GetEmail can find the
                                // address.
                                EObj.LoadAndPopulateSystemDataRecs_backendOnly(requestingUser, dbTelbevex);
                                pendingRequests.Add(new PendingAccessRequest
                                    {
                                        RelId = tr.id,
                                        RequestingUserId = requestingUser.id,
                                        RequestingUserName = requestingUser.D ?? "",
                                        RequestingUserEmail = requestingUser.GetEmail() ?? "",
                                        ParentId = rel.idP,
                                        ParentName = teamObj?.D ?? "",
                                        ParentType = "Team",
                                        CurrentStatus = tr.rtB,
                                        CurrentRole = tr.rtC,
                                        ClientName = capFirst?.client?.D ?? "",
                                        AssetName = capFirst?.asset?.D ?? "",
                                        ProjectName = capFirst?.project?.D ?? "",
                                        TeamName = teamObj?.D ?? ""
                                    });
                            }
                        }
                    }
                }
            }

            /// Handle projects pending notifications
            {
                var rp = new Rel_Project_User();
                rp.idC = authd_user_id;
                rp.rtB = Rel_Parent_User.enStatus.Approved;

                // Same steps as the team block, but the client and asset come from the project
                // itself and TeamName stays empty.
                foreach (var rel in ERel.GetMatches_backendOnly(rp, dbTelbevex))
                {
                    var role = (Rel_Parent_User.enRole)rel.rtC;
                    if (role == Rel_Parent_User.enRole.EditAndApprove || role == Rel_Parent_User.enRole.EditAndApproveAndConfigure)
                    {
                        var prp = new Rel_Project_User();
                        prp.idP = rel.idP;
                        prp.rtB = Rel_Parent_User.enStatus.RequestPending;
                        var parels = ERel.GetMatches_backendOnly(prp, dbTelbevex);
                        if (parels.Count != 0)
                        {
                            var projectObj = (Project?)EObj.GetNewObj(dbTelbevex, rel.idP);
                            ClientAssetProject? cap = null;
                            if (projectObj != null)
                            {
                                cap = EClientAssetProjectTeamUser.GetCapFromProj(dbTelbevex, projectObj);
                            }
                            foreach (var pr in parels)
                            {
                                var requestingUser = (User?)EObj.GetNewObj(dbTelbevex, pr.idC);
                                if (requestingUser != null)
                                {
                                    EObj.LoadAndPopulateSystemDataRecs_backendOnly(requestingUser, dbTelbevex);
                                    pendingRequests.Add(new PendingAccessRequest
                                        {
                                            RelId = pr.id,
                                            RequestingUserId = requestingUser.id,
                                            RequestingUserName = requestingUser.D ?? "",
                                            RequestingUserEmail = requestingUser.GetEmail() ?? "",
                                            ParentId = rel.idP,
                                            ParentName = projectObj?.D ?? "",
                                            ParentType = "Project",
                                            CurrentStatus = pr.rtB,
                                            CurrentRole = pr.rtC,
                                            ClientName = cap?.client?.D ?? "",
                                            AssetName = cap?.asset?.D ?? "",
                                            ProjectName = projectObj?.D ?? "",
                                            TeamName = ""
                                        });
                                }
                            }
                        }
                    }
                }
            }

            return pendingRequests;
        }

        /// <summary>
        /// Responds to an access request by updating the relationship status.
        /// Only CustodianAdmin or Director users can respond.
        /// </summary>
        public static RespondToAccessRequestResponse RespondToAccessRequest(DbConn dbTelbevex, int authd_user_id, int relId, int newStatus, int newRole)
        {
            // 1. Find the relationship
            var rel = ERel.GetNewRel(dbTelbevex, relId);
            if (rel == null)
                throw new ArgumentException($"Relationship {relId} not found.");
            // Only a pending request can be answered; approved, refused or blocked memberships are not changed here.
            if (rel.rtB != (int)Rel_Parent_User.enStatus.RequestPending)
                throw new ArgumentException($"Relationship {relId} is not a pending access request.");

            // 2. Find the parent object
            var parent = EObj.GetNewObj(dbTelbevex, rel.idP);
            if (parent == null)
                throw new ArgumentException("Parent object not found.");

            // 3. Check if authenticated user has review rights (CustodianAdmin or Director)
            var userRel = (Rel_Parent_User)ERel.GetNewRel(dbTelbevex, rel.idP, authd_user_id, (int)rel.rtA, 0, 0); //  serching using rtA because we need to find the rel between auth user and Parent
            // The caller must be an approved member; a pending or blocked admin cannot respond.
            if (userRel == null || userRel.rtB != Rel_Parent_User.enStatus.Approved)
                throw new UnauthorizedAccessException("You do not have access to respond to this request.");

            if (userRel.rtC == Rel_Parent_User.enRole.EditAndApprove || userRel.rtC == Rel_Parent_User.enRole.EditAndApproveAndConfigure)
            {
                /// Auth user has the required role to respond to access requests.
                rel.rtB = newStatus;
                rel.rtC = newRole;
                ERel.UpdateRel_BCSeq_backendOnly(rel, dbTelbevex);
                return new RespondToAccessRequestResponse
                {
                    Success = true,
                    NewStatus = newStatus,
                    NewRole = newRole
                };
            }
            throw new UnauthorizedAccessException("You do not have the required role to respond to access requests.");
        }
    }
}
