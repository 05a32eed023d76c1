/*
 * Provides user and team operations over two database connections: the main store, and a second
 * store, dbAE, whose users are found from main-store ids. Users are looked up by identity (Active
 * Directory, Azure B2C or SQL login). A missing user is created and linked under the root, and
 * every call then rewrites the display name and five system attribute records. Access requests
 * turn an activation code into a team or project and pass the parent-user relation through first
 * or repeat processing. Team options join e-mail subscriptions, built by matching each approved
 * team member to its user in the second store, with the pivot trees under the team or client.
 */
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.AECalls;
using Telbevex.Ext.ADO.Connectivity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using static Telbevex.Base.Rel.Rel_Parent_User;
using static Telbevex.Base.Rel.Rel_Email_Parent_User;
using static Telbevex.Ext.ADO.Extensions.ERel;
using static Telbevex.Ext.ADO.Helpers;
using Rel = Telbevex.Base.Rel.Rel;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Extensions;
using Newtonsoft.Json;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Business;
using Microsoft.Azure.NotificationHubs;
using static Telbevex.Base.Rel.Rel_Email_Parent_User.enAlertType;
using static Telbevex.Base.Rel.Rel_Email_Parent_User.enSubscriptionType;
using SendGrid.Helpers.Mail;

namespace Telbevex.Ext.ADO.Master
{
    /// <summary>
    /// Holds no state: every method takes its connections as arguments, so the methods can be
    /// called in any order.
    /// </summary>
    public static class UsersAndTeams
    {
        #region GetUsers

        /// <summary>
        /// Finds the Active Directory user for the current process identity or creates one. Either
        /// way it then rewrites the stored display name and system attributes from the environment,
        /// so an existing record is refreshed on each call.
        /// </summary>
        public static User GetOrCreateAndGetUser_ActiveDirectory(DbConn dbTelbevex, string displayName)
        {
            User me = new User();
            User userTelbevex = null;

            // The lookup runs on a blank User instance and goes by the environment identity, not
            // by displayName.
            userTelbevex = me.GetActiveDirectoryUser(dbTelbevex);

            if (userTelbevex == null)
            {
                // Creation links the new user under the root object, so the root must already be
                // loaded on the connection; an existing user skips this check.
                if (dbTelbevex.Root == null)
                    throw new Exception("Telbevex root not loaded.");

                userTelbevex = new User()
                {
                    B = User.AuthContexts.ActiveDirectory,
                    D = Environment.UserDomainName + "\\" + Environment.UserName,
                };
                // Item1 is the new object id and Item2 its system data records. The records are
                // copied onto the user because the updates below index into SystemAtts.
                var AddedObject = userTelbevex.AddAndReturnIdAndSystemData_backendOnly(dbTelbevex);

                userTelbevex.id = AddedObject.Item1;
                userTelbevex.SystemAtts = AddedObject.Item2;

                // Ties the new user to the root object, with the user's own id passed as the
                // acting user.
                Rel_Root_User rel = new Rel_Root_User
                {
                    idP = dbTelbevex.Root.id,
                    idC = userTelbevex.id
                };
                rel.Add_backendOnly(dbTelbevex, userTelbevex.id);
            }

            int userTelbevex_id = 0;

            if (userTelbevex != null)
                userTelbevex_id = userTelbevex.id;

            // Runs for both new and existing users, replacing the old description with
            // displayName.
            dbTelbevex.UpdateD(userTelbevex.id, userTelbevex.D, displayName);
            // The updates index SystemAtts 0 to 4, so the user must carry at least five system
            // records. Index 0 gets the user name and 1 the domain; email and both names are
            // cleared for this login type.
            userTelbevex.SystemAtts[0].DataRec.Update_backendOnly(dbTelbevex, Environment.UserName, userTelbevex_id);         //uid
            userTelbevex.SystemAtts[1].DataRec.Update_backendOnly(dbTelbevex, Environment.UserDomainName, userTelbevex_id);    //up
            userTelbevex.SystemAtts[4].DataRec.Update_backendOnly(dbTelbevex, "", userTelbevex_id);                            //email
            userTelbevex.SystemAtts[2].DataRec.Update_backendOnly(dbTelbevex, "", userTelbevex_id);                            //lastname
            userTelbevex.SystemAtts[3].DataRec.Update_backendOnly(dbTelbevex, "", userTelbevex_id);                            //firstname

            return userTelbevex;
        }

        /// <summary>
        /// Finds or creates the cloud user keyed by idKey and fills its display name and attributes
        /// from the identity claims passed in. Existing users are refreshed on every call, as in
        /// the Active Directory path.
        /// </summary>
        public static User GetOrCreateAndGetUser_AzureB2CWithMSAL(DbConn dbTelbevex, string idKey, string IdentityProvider, string DisplayName, string Email, string FamilyName, string GivenName)
        {
            User userTelbevex = null;

            userTelbevex = dbTelbevex.GetCloudUserByAzureActiveDirectory_idKey(idKey);

            //always checking to see if we have updated names
            if (DisplayName == null || DisplayName == "unknown" || DisplayName.Length == 0)
            {
                // Fallback order for a missing display name. For example, DisplayName "unknown"
                // with GivenName "Ann" and FamilyName "Lee" gives "Ann Lee". If either name is
                // null the e-mail is used instead, and if that is also null, idKey.
                if (FamilyName == null || GivenName == null)
                {
                    DisplayName = Email;
                }
                else
                {
                    DisplayName = GivenName + " " + FamilyName;
                }

                if (DisplayName == null) //defensive check just in case we have nulls
                {
                    DisplayName = idKey;
                }
            }

            // Only a missing user is created; the display name worked out above becomes its
            // initial description.
            if (userTelbevex == null)
            {
                userTelbevex = new User()
                {
                    B = User.AuthContexts.AzureCloud,
                    D = DisplayName,
                    //other attributes updated below for new and existing  users
                };
                var AddedObject = userTelbevex.AddAndReturnIdAndSystemData_backendOnly(dbTelbevex);

                userTelbevex.id = AddedObject.Item1;
                userTelbevex.SystemAtts = AddedObject.Item2;

                Rel_Root_User rel = new Rel_Root_User
                {
                    idP = dbTelbevex.Root.id,
                    idC = userTelbevex.id
                };
                rel.Add_backendOnly(dbTelbevex, userTelbevex.id);
            }

            int userTelbevex_id = 0;

            if (userTelbevex != null)
                userTelbevex_id = userTelbevex.id;

            // Here index 0 holds idKey and index 1 the identity provider. Unlike the other login
            // types, the e-mail and name slots take the claim values, which may be null.
            dbTelbevex.UpdateD(userTelbevex.id, userTelbevex.D, DisplayName);
            userTelbevex.SystemAtts[0].DataRec.Update_backendOnly(dbTelbevex, idKey, userTelbevex_id);
            userTelbevex.SystemAtts[1].DataRec.Update_backendOnly(dbTelbevex, IdentityProvider, userTelbevex_id);
            userTelbevex.SystemAtts[4].DataRec.Update_backendOnly(dbTelbevex, Email, userTelbevex_id);             //email
            userTelbevex.SystemAtts[2].DataRec.Update_backendOnly(dbTelbevex, FamilyName, userTelbevex_id);        //lastname
            userTelbevex.SystemAtts[3].DataRec.Update_backendOnly(dbTelbevex, GivenName, userTelbevex_id);         //firstname

            return userTelbevex;
        }

        /// <summary>
        /// Finds or creates the SQL-login user named username, then sets its description and uid
        /// slot to that name and clears the other attribute slots.
        /// </summary>
        public static User GetOrCreateAndGetUser_Sql(DbConn dbTelbevex, string username)
        {
            User userTelbevex = null;

            userTelbevex = dbTelbevex.GetSqlUser(username);

            if (userTelbevex == null)
            {
                userTelbevex = new User()
                {
                    B = User.AuthContexts.Sql,
                    D = username,
                };
                var AddedObject = userTelbevex.AddAndReturnIdAndSystemData_backendOnly(dbTelbevex);

                userTelbevex.id = AddedObject.Item1;
                userTelbevex.SystemAtts = AddedObject.Item2;

                Rel_Root_User rel = new Rel_Root_User
                {
                    idP = dbTelbevex.Root.id,
                    idC = userTelbevex.id
                };
                rel.Add_backendOnly(dbTelbevex, userTelbevex.id);
            }

            int userTelbevex_id = 0;

            if (userTelbevex != null)
                userTelbevex_id = userTelbevex.id;

            // A found user's description is overwritten with username on each call.
            dbTelbevex.UpdateD(userTelbevex.id, userTelbevex.D, username);
            userTelbevex.SystemAtts[0].DataRec.Update_backendOnly(dbTelbevex, username, userTelbevex_id);      //uid
            userTelbevex.SystemAtts[1].DataRec.Update_backendOnly(dbTelbevex, "", userTelbevex_id);            //domain
            userTelbevex.SystemAtts[4].DataRec.Update_backendOnly(dbTelbevex, "", userTelbevex_id);            //email
            userTelbevex.SystemAtts[2].DataRec.Update_backendOnly(dbTelbevex, "", userTelbevex_id);            //lastname
            userTelbevex.SystemAtts[3].DataRec.Update_backendOnly(dbTelbevex, "", userTelbevex_id);            //firstname

            return userTelbevex;
        }

        #endregion

        #region Access Requests

        ///FLOW: Tablet (User) - User - User
        //returns -1 when non-viable
        public static enStatus RequestAccess(DbConn dbTelbevex, int user_id, string activationCode, string shortMessage)
        {
            // Links a user to a team or project through an activation code and returns the
            // resulting relation status. The length of the code chooses the target: 8 characters
            // means a team, 10 means a project.
            Rel_Team_User rel = new Rel_Team_User();

            Obj team_proj = null;
            RelTypes parent_rt = 0;

            // Any other length leaves team_proj null, so the method returns status -1. A code that
            // finds nothing also returns -1.
            if (activationCode.Length == 8)
            {
                team_proj = dbTelbevex.GetTeamByActivationCode(activationCode);
                parent_rt = RelTypes.Team_User;
            }

            if (activationCode.Length == 10)
            {
                team_proj = dbTelbevex.GetProjectByActivationCode(activationCode);
                parent_rt = RelTypes.Project_User;
            }

            if (team_proj == null)
                return (enStatus)(-1);

            // The id must load as a User object. A failed load, a null result or another object
            // type all return -1 rather than throwing.
            User fromTablet = new User();
            try
            {
                fromTablet = (User)dbTelbevex.GetNewObj(user_id);

                if (fromTablet == null || fromTablet.A != ObjTypes.User)
                    return (enStatus)(-1);
            }
            catch (Exception ex)
            {
                return (enStatus)(-1);
            }

            // Looks for an existing relation with the team or project as parent and the user as
            // child, using the type chosen by the code length.
            Rel_Parent_User time2link = (Rel_Parent_User)dbTelbevex.GetNewRel(team_proj.id, user_id, (int)parent_rt);

            if (time2link == null)
            {
                // No relation yet: one is created with the user as the acting user and then
                // reloaded by its new id, so the first-request processing works on the stored
                // record.
                int rel_id = dbTelbevex.Add(user_id, team_proj.id, user_id, (int)parent_rt, 0, 0, 0);
                time2link = (Rel_Parent_User)dbTelbevex.GetNewRel(rel_id);
                // These calls block until the request handling has finished with the relation, so
                // the status returned below is read afterwards.
                time2link.ProcessFirstAccessRequestAsync(dbTelbevex, fromTablet, team_proj, shortMessage).GetAwaiter().GetResult();
            }
            else{
                // A relation already exists, so the request counts as a repeat and goes through
                // the subsequent-request processing.
                time2link.ProcessSubsequentAccessRequestAsync(dbTelbevex, fromTablet, team_proj, shortMessage).GetAwaiter().GetResult();
            }

            // rtB is the status after processing. The caller sees, for example, whether access is
            // now pending or approved.
            return time2link.rtB;

        }

        #endregion

        #region Tablet - Teams and Projects

        /// <summary>
        /// Runs the project-selection stored procedure for a user and turns each row into four
        /// objects plus the user's relation to the team or project. It returns null for a
        /// non-positive user id or an empty result, never an empty list.
        /// </summary>
        public static List<ClientAssetProjectTeamUser> GetProjectSelectionDetails(DbConn dbTelbevex, int user_id, int includePC)
        {
            if (user_id <= 0)
                return null;

            // Both values are ints, so the command text can only hold numbers.
            string sProc = $"exec spProjectSelection10 {user_id}, {includePC}";

            DataTable dt = dbTelbevex.ExDs(sProc, 30).Tables[0];

            if (dt.Rows.Count == 0)
                return null;

            var results = new List<ClientAssetProjectTeamUser>();
            ClientAssetProjectTeamUser captu = null;

            foreach (DataRow dr in dt.Rows)
            {
                captu = new ClientAssetProjectTeamUser();

                captu.o1 = dr.GetNewObjFromDataRow("o1");
                captu.o2 = dr.GetNewObjFromDataRow("o2");
                captu.o3 = dr.GetNewObjFromDataRow("o3");
                captu.o4 = dr.GetNewObjFromDataRow("o4");

                // An o4 id of -1 marks a row with no team object. The relation is then built as a
                // project-user relation, and Seq holds the project's pending access requests.
                // Otherwise it is a team-user relation with the team's count.
                if (captu.o4.id == -1)
                {
                    captu.rel4 =
                    new Rel_Project_User
                    {
                        id = (int)dr["parent_user_rel_id"],
                        rtB = (Rel_Parent_User.enStatus)(int)dr["team_status"],
                        rtC = (Rel_Parent_User.enRole)(int)dr["team_role"],
                        Seq = (int)dr["proj_pending_access_requests"]
                    };
                }
                else
                {
                    captu.rel4 =
                    new Rel_Team_User
                    {
                        id = (int)dr["parent_user_rel_id"],
                        rtB = (Rel_Parent_User.enStatus)(int)dr["team_status"],
                        rtC = (Rel_Parent_User.enRole)(int)dr["team_role"],
                        Seq = (int)dr["team_pending_access_requests"]
                    };
                }

                //lookup the prefered APIDetails for any Project access
                //customClient data is lost here
                if (captu.project != null && captu.project.B == 0)
                {
                    EClientAssetProjectTeamUser.AppendAlternateAPIDetails(dbTelbevex, captu.project);
                }

                results.Add(captu);
            }

            return results;
        }

        /// <summary>
        /// Same as the three-argument overload with includePC set to 1.
        /// </summary>
        public static List<ClientAssetProjectTeamUser> GetProjectSelectionDetails(DbConn dbTelbevex, int user_id)
        {
            int includePC = 1;

            return GetProjectSelectionDetails(dbTelbevex, user_id, includePC);
        }


        #endregion Tablet - Teams and Projects


        #region Delete My Account

        /// <summary>
        /// Builds an HTML message listing every child and parent relation of the user and e-mails
        /// it to the admin recipient through the notification service. The message shows each
        /// relation's id, types and ends, so the request can be acted on by hand.
        /// </summary>
        public static async Task DeleteMyAccount(DbConn dbTelbevex, int authdUser_id)
        {
            var to = new List<EmailAddress>();
            //Note: this email address has to match the address of the sendgrid account - otherwise the request gets blocked
            to.Add(new EmailAddress("admin@mailhost.example", "Site Admin (Portal)"));

            string msg = $"Request received to DELETE user '{authdUser_id}'";

            // Both lookups may return null or empty; their sections are left out of the message in
            // that case.
            List<Tier1> childMatches = dbTelbevex.GetChildMatches(authdUser_id, null, null, null);

            if (childMatches != null && childMatches.Count > 0)
            {
                msg += "<br>Child Relations";

                foreach (Tier1 item in childMatches)
                {
                    msg += $"<br><li>id: {item.rel0.id} - rtA: {item.rel0.rtA} - rtB: {item.rel0.rtB} - idP: {item.rel0.idP} - idC: {item.rel0.idC} </li>";
                }
            }

            List<Tier1> parentMatches = dbTelbevex.GetParentMatches(authdUser_id, null, null, null, null);

            if (parentMatches != null && parentMatches.Count > 0)
            {
                msg += "<br>Parent Relations";

                foreach (Tier1 item in parentMatches)
                {
                    msg += $"<br><li>id: {item.rel0.id} - rtA: {item.rel0.rtA} - rtB: {item.rel0.rtB} - idP: {item.rel0.idP} - idC: {item.rel0.idC} </li>";
                }
            }

            EmailAddress from = new EmailAddress("no-reply@mailhost.example", "Portal Service");

            await _ApiSecured.Notifications.SendNotificationAsync(null, from, to, "Portal: Delete My Account", /*htmlContent>=*/msg, /*plainTextContent>=*/msg);
        }
        #endregion


        #region Email Subscription Handling

        /// <summary>
        /// Returns the loaded users of a team's members whose relation status is 1. Each user id is
        /// kept once, even if the user has several matching relations.
        /// </summary>
        private static List<User> GetApprovedTeamUsers(DbConn dbTelbevex, int teamTelbevex_id)
        {
            var members = dbTelbevex.GetChildMatches(RelTypes.Team_User, new List<int> { teamTelbevex_id });

            List<int> userIDs = new List<int>();

            foreach (var member in members)
            {
                if (member.rtB == 1
                    &&
                    !userIDs.Contains(member.idC))
                    userIDs.Add(member.idC);
            }

            // userIDs may be empty when no member has status 1; the result then depends on the
            // loader's handling of an empty list.
            return _ApiSecured.UsersAndTeams.GetLoadedUsers(dbTelbevex, userIDs);
        }

        /// <summary>
        /// Gives one row per main-store user, pairing the user with their second-store user and
        /// their e-mail subscription relation for one alert type. A row is added even when no
        /// second-store user or no relation is found; those fields are then null.
        /// </summary>
        private static async Task<List<ParentEmailSubscriberRow>> GetSubRows_BackendOnly(DbConn dbTelbevex, DbConn dbAE, List<User> telbevex_users, int teamAE_id, int teamTelbevex_id, enAlertType alertType)
        {
            var teamAE_ids = new List<int>() { teamAE_id };
            var ot_60s = new List<int>() { 43 };
            var et_60s = new List<int>() { (int)alertType };
            var st_60s = new List<int>() { 0, 1, 2 };

            // Reads all subscription relations under the second-store team at once, filtered to
            // the given alert type and status 0, 1 or 2. Each user is then matched in memory
            // instead of by a query per user.
            var email_parent_users = dbAE.GetChildMatches(teamAE_ids, ot_60s, et_60s, st_60s, null, null);

            List<ParentEmailSubscriberRow> p = new List<ParentEmailSubscriberRow>();

            foreach (User telbevex_user in telbevex_users)
            {
                User aeUser = dbAE.GetAEUserFromTelbevexId(telbevex_user.id);
                Rel_Email_Parent_User rele = null;

                if (aeUser != null)
                {
                    // Takes the first relation whose child is this user. If a user has several for
                    // the alert type, only the first counts.
                    Tier1 tier1 = email_parent_users.FirstOrDefault(x => x.rel0.idC == aeUser.id);

                    if (tier1 != null)
                        rele = (Rel_Email_Parent_User)tier1.rel0;
                }

                p.Add(new ParentEmailSubscriberRow() { telbevexUser = telbevex_user, aeUser = aeUser, email_parent_user = rele, alertType = alertType });
            }

            return p;
        }

        /// <summary>
        /// Logs a dashboard load for the user, project and team. A null or empty deviceDetails
        /// skips the log entry entirely.
        /// </summary>
        public static async Task LogDashboardLoadingTo_Telbevex(DbConn dbTelbevex, Project proj, int teamTelbevex_id, User user, string deviceDetails, string versionInfo)
        {
            if (deviceDetails == null || deviceDetails.Length == 0)
                return;

            await LogAccess.LogTelbevexAccess(dbTelbevex, user.id, proj.id, teamTelbevex_id, deviceDetails, versionInfo, "");
        }

        /// <summary>
        /// Collects the team members subscribed by e-mail, either as Always or Optional, to
        /// status-change or new-activity alerts. Any failure yields an empty list rather than an
        /// exception.
        /// </summary>
        private static async Task<List<Tuple2_UserRel_Email_Parent_User>> GetTeamOptions_EmailSubs(DbConn dbTelbevex, DbConn dbAE, int teamTelbevex_id, Team teamAE)
        {
            var emailSubs = new List<Tuple2_UserRel_Email_Parent_User>();

            try
            {
                // A failure here reaches the outer catch, which empties the list.
                var allApprovedTeamUsers = GetApprovedTeamUsers(dbTelbevex, teamTelbevex_id);

                List<ParentEmailSubscriberRow> emailSubs_statuschange = null;
                List<ParentEmailSubscriberRow> emailSubs_raised = null;

                // Each alert type is fetched in its own try, so a failure for one type still keeps
                // the rows of the other.
                try { emailSubs_statuschange = await GetSubRows_BackendOnly(dbTelbevex, dbAE, allApprovedTeamUsers, teamAE.id, teamTelbevex_id, UpdatingActivities); } catch (Exception ex) { }
                try { emailSubs_raised = await GetSubRows_BackendOnly(dbTelbevex, dbAE, allApprovedTeamUsers, teamAE.id, teamTelbevex_id, RaisingAnActivity); } catch (Exception ex) { }

                var emailSubsAll = new List<ParentEmailSubscriberRow>();
                if (emailSubs_statuschange != null && emailSubs_statuschange.Count > 0)
                {
                    // The two lists are joined without merging, so a user subscribed to both alert
                    // types appears twice, once per relation.
                    emailSubsAll.AddRange(emailSubs_statuschange.ToArray());
                }

                if (emailSubs_raised != null && emailSubs_raised.Count > 0)
                {
                    emailSubsAll.AddRange(emailSubs_raised.ToArray());
                }

                foreach (ParentEmailSubscriberRow item in emailSubsAll)
                {
                    if (item.email_parent_user != null)
                    {
                        enSubscriptionType subscriptionType = item.email_parent_user.rtC;

                        // Rows with no relation, or with another subscription type, are left out.
                        if (subscriptionType == Always || subscriptionType == Optional)
                        {
                            emailSubs.Add(new Tuple2_UserRel_Email_Parent_User(item.telbevexUser, item.email_parent_user));
                        }
                    }
                }

                return emailSubs;
            }
            catch (Exception ex)
            {
                emailSubs.Clear();
            }

            return emailSubs;
        }

        #endregion

        /// <summary>
        /// Builds the options for a team or client from the second store: e-mail subscriptions for
        /// teams only, and the ids and descriptions of pivot trees under the object. A null object
        /// returns empty options; an object of another type returns before PivotTrees is set, so
        /// that list stays null.
        /// </summary>
        public static async Task<TeamOptions> GetTeamOptions(DbConn dbTelbevex, DbConn dbAE, int proj_or_teamTelbevex_id, Base.Objects.Obj proj_or_teamAE)
        {
            TeamOptions n = new TeamOptions();

            // Subscriptions need a team with a positive id; a client skips them but still gets
            // pivot trees below.
            if (proj_or_teamAE != null && proj_or_teamAE.A == Base.Objects.ObjTypes.Team && proj_or_teamAE.id > 0)
            {
                n.teamAE = (Team)proj_or_teamAE;
                n.EmailSubs = await GetTeamOptions_EmailSubs(dbTelbevex, dbAE, proj_or_teamTelbevex_id, n.teamAE);
            }

            if (proj_or_teamAE == null)
                return n;

            //determine the pivot tree parent rel type to search for
            RelTypes pivotTree_parent_rt;

            // The object type picks the relation type to search. A client is searched with the
            // project pivot-tree relation and a team with the team pivot-tree relation.
            if (proj_or_teamAE.A == Base.Objects.ObjTypes.Client)
                pivotTree_parent_rt = RelTypes.Project_PivotTree;
            else
            if (proj_or_teamAE.A == Base.Objects.ObjTypes.Team)
                pivotTree_parent_rt = RelTypes.Team_PivotTree;
            else 
                return n;
            
            n.PivotTrees = new List<Tuple2_IntString>();
            // Only children of the pivot-tree object type are read; o1 of each match is the tree
            // itself.
            foreach (Tier1 pivotTreeTier1 in dbAE.GetChildMatches(proj_or_teamAE.id, new List<int>() { (int)pivotTree_parent_rt }, new List<int>() { (int)ObjTypes.PivotTree }, null))
            {
                Base.Objects.PivotTree.PivotTree pivotTree = (Base.Objects.PivotTree.PivotTree)pivotTreeTier1.o1;
                n.PivotTrees.Add(new Tuple2_IntString(pivotTree.id, pivotTree.D));
            }

            return n;
        }


        #region Client / Project / Team

        /// <summary>
        /// Lists the teams under a client, each paired with its client relation and its relation to
        /// the given project. With onlyApproved, only teams whose project relation has status 1 are
        /// returned; without it, every client team is returned and the project relation may be
        /// null.
        /// </summary>
        public static List<Tuple3_TeamRel_Client_TeamRel_Project_Team> GetTeamsForClientProject(DbConn dbTelbevex, int client_id, int project_id, bool onlyApproved = true)
        {
            // Either child lookup returning null ends the method with null instead of an empty
            // list.
            List<Tier1> chdClientRel = dbTelbevex.GetChildMatches(new List<int>() { client_id }, new List<int>() { 7 }, null, null, new List<int>() { 607 }, new List<int>() { 1 });
            if (chdClientRel == null)
                return null;

            //account for archived Projects-Teams
            List<int> pstatus2search = new List<int>() { 1 };
            // A null status filter stops the project lookup from filtering on status, so archived
            // project-team relations are included.
            if (!onlyApproved)
                pstatus2search = null;

            List<Tier1> chdProjRel = dbTelbevex.GetChildMatches(new List<int>() { project_id }, new List<int>() { 60 }, pstatus2search, null, new List<int>() { 607 }, new List<int>() { 1 });
            if (chdProjRel == null)
                return null;

            var results = new List<Tuple3_TeamRel_Client_TeamRel_Project_Team>();
            Tier1 t2 = null;

            // Each client team is matched to the project's child with the same object id by a
            // linear scan. For example, client teams 5 and 9 with project children 9 and 12 pair
            // team 9 with child 9, while team 5 gets no project match.
            foreach (var t1 in chdClientRel)
            {
                t2 = null;

                foreach (var item in chdProjRel)
                {
                    if (item.o1.id == t1.o1.id)
                    {
                        t2 = item;
                        break;
                    }
                }

                Team team = (Team)t1.o1;

                // System records are loaded for each client team before the approval check,
                // including teams that end up filtered out.
                team.LoadAndPopulateSystemDataRecs_backendOnly(dbTelbevex);

                // The null-conditional gives a null project relation when no project match exists,
                // which can only happen with onlyApproved false.
                if (!onlyApproved || ((t2 != null && t2.rel0 != null && t2.rel0.rtB == 1)))
                    results.Add(new Tuple3_TeamRel_Client_TeamRel_Project_Team(
                        team,
                        (Rel_Client_Team)t1.rel0,
                        (Rel_Project_Team)t2?.rel0));
            }
            return results;
        }

        /// <summary>
        /// Returns each distinct user id and name in the access-log view for the project, ordered
        /// by name. It has no await, so it runs synchronously and returns a completed task.
        /// </summary>
        public static async Task<List<Tuple2_IntString>> GetUserNamesForProject(DbConn dbTelbevex, int project_id)
        {
            string sql = $"select distinct [user_id], [User] from vwAccessLog where [proj_id] = {project_id} order by [User]";

            DataTable dt = dbTelbevex.ExDt(sql, 30);

            var results = new List<Tuple2_IntString>();

            foreach (DataRow dr in dt.Rows)
            {
                results.Add(new Tuple2_IntString(Helpers.GetIntFromDataRow(dr, "user_id"), Helpers.GetStringFromDataRow(dr, "user")));
            }

            return results;
        }

        /// <summary>
        /// Returns the user's relation to a parent object, or null when the parent's object type
        /// has no user relation type. It also returns null when no such relation exists.
        /// </summary>
        public static async Task<Rel_Parent_User> GetUserRelWithParent(DbConn dbTelbevex, int parent_a, int parent_id, int user_id)
        {
            RelTypes? parent_rt = Rel_Parent_User.GetRelTypeForParent((ObjTypes)parent_a);

            if (!parent_rt.HasValue)
                return null;

            return (Rel_Parent_User)dbTelbevex.GetNewRel(parent_id, user_id, (int)parent_rt.Value);
        }

        #endregion

        #region SearchForUsers

        /// <summary>
        /// Searches the relations under idP of type rtA for user children matching query. Each
        /// match has its user's system records loaded before it is returned.
        /// </summary>
        public static async Task<List<Tier1>> SearchForUsers(DbConn dbTelbevex, int idP, int rtA, string query)
        {
            int expand_idP = 0; //no expansion
            int ifocOnly = 0;   //any relation

            string cOT = $"{(int)ObjTypes.User}";   //usersOnly
            string cET = "";
            string cST = "";

            string pOT = "";
            string pET = "";

            List<Tier1> results = new List<Tier1>();

            // Empty filter strings leave those filters unset, so only the child object type
            // restricts the results.
            var list0 = await AdminOnlyCalls.GetTier1(dbTelbevex, idP, expand_idP, rtA, ifocOnly, cOT, cET, cST, pOT, pET, query);

            // A null result from the search gives an empty list, so callers never receive null.
            if (list0 != null)
            {
                foreach (var item in list0)
                {
                    ((User)item.o1).LoadAndPopulateSystemDataRecs_backendOnly(dbTelbevex);

                    results.Add(item);
                }
            }

            return results;
        }

        #endregion


    }

}
