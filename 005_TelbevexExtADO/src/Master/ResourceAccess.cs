/*
 * Decides whether an Azure Active Directory user, identified by object id, may use a described
 * resource, and returns that answer together with the matching User. CanAccessResource looks the
 * user up and then dispatches on ResourceType. Only TelbevexMaster is actually checked, through
 * the user's Root-to-user relations; AE_Project, AE_Team and None leave access false.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;

namespace Telbevex.Ext.ADO.Master
{
    public static class ResourceAccess
    {
        public async static Task<Tuple<bool, User>> CanAccessResource(DbConn dbTelbevex, ResourceAccessDescription resource, string user_object_id)
        {
            bool hasAccess = false;

            // Missing input returns (false, null) before any database lookup.
            if (resource == null || user_object_id == null || user_object_id.Length == 0)
            {
                return new Tuple<bool, User>(hasAccess, null);
            }

            User user = EUser.GetCloudUserByAzureActiveDirectory_idKey(dbTelbevex, user_object_id);
            if (user == null)
            {
                return new Tuple<bool, User>(hasAccess, null);
            }

            switch (resource.ResourceType)
            {
                case ResourceAccessDescription.ResourceTypes.TelbevexMaster:
                    // currently, the users only right is to access the telbevex master, may open up more later on...
                    hasAccess = await CanAccess_TelbevexMaster(dbTelbevex, user);
                    break;
                case ResourceAccessDescription.ResourceTypes.AE_Project:
                    break;
                case ResourceAccessDescription.ResourceTypes.AE_Team:
                    break;
            }

            // A found user is returned even when access is denied, so callers must test Item1
            // rather than rely on a non-null Item2.
            return new Tuple<bool, User>(hasAccess, user);
        }

        async static Task<bool> CanAccess_TelbevexMaster(DbConn dbTelbevex, User user)
        {
            Rel_Root_User objRel = new Rel_Root_User();
            objRel.idC = user.id;
            // Finds the Root-to-user relations whose child is this user. Access needs one relation
            // that is both Approved and has the EditAndApproveAndConfigure role. An approved
            // relation with a lesser role, or a relation with that role but another status, is not
            // enough.
            var rels = ERel.GetMatches_backendOnly(objRel, dbTelbevex);
            foreach (Rel_Root_User rel in rels)
            {
                if (rel.rtB == Rel_Parent_User.enStatus.Approved
                    && rel.rtC == Rel_Parent_User.enRole.EditAndApproveAndConfigure)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public class ResourceAccessDescription
    {
        public ResourceTypes ResourceType { get; set; }
        public int ResourceId { get; set; }
        public AccessLevels AccessLevel { get; set; }

        public ResourceAccessDescription() { }

        public enum AccessLevels
        {
            Read = 1,
            Edit = 2
        }

        public enum ResourceTypes
        {
            None = 0,
            TelbevexMaster = 1,
            AE_Project = 2,
            AE_Team = 3,
        }
    }
}
