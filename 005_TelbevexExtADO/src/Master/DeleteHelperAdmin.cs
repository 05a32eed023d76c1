using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Deletions;

namespace Telbevex.Ext.ADO.Master
{
    /// <summary>
    /// Deletion checks for administrators. Clients, assets and projects refuse deletion while they
    /// have followed children, except users and connection exchange infos under a project.
    /// </summary>
    public class DeleteHelperAdmin : DeleteHelperBase
    {
        public DeleteHelperAdmin() { }

        protected override DeleteHelperBase GetNewDeleteHelper(Tier1 t1)
        {
            return new DeleteHelperAdmin() { t1 = t1 };
        }

        protected override bool PermissionCheck()
        {
            // Admins are always allowed to delete.
            return true;
        }

        public override bool TypeCheck(ObjTypes cast)
        {
            switch (cast)
            {
                case ObjTypes.Client:
                case ObjTypes.Asset:
                case ObjTypes.Project:
                case ObjTypes.Team:
                    return true;
                default:
                    return false;
            }
        }

        protected override bool FollowChildRelation(Rel rel)
        {
            // Connection info and catalog relations are never followed, so those children do not
            // block a delete. Any relation type not listed here throws.
            switch (rel.rtA)
            {
                case RelTypes.Child_Team:
                case RelTypes.Project_Team:
                case RelTypes.Parent_Client:
                    return true;
                case RelTypes.Child_DbConnInfo:
                case RelTypes.Catalog_App1:
                    return false;
                case RelTypes.Asset_Project:
                    return true;
                case RelTypes.ConnInfoActivityExchange_Project:
                    throw new Exception("Should never be trying to delete this relation.");
                default:
                    throw new Exception($"Unable to follow unsupported child relation for {this.t1.o1.D}.");
            }
        }

        /// <summary>
        /// Any followed child at all blocks deleting a client; the child type only picks the
        /// message.
        /// </summary>
        public void Delete_TestImmediateChildren_Client(DbConn db)
        {
            if (this.children == null || this.children.Count == 0)
            {
                return;
            }

            foreach (DeleteHelperAdmin justOneHelper in this.children)
            {
                if (this.FollowChildRelation(justOneHelper.t1.rel0) == true)
                {
                    // if we are to follow this relation, let the other helper run it's checks on it's own child recursively. Just check it's own object for errors.
                    switch (justOneHelper.t1.o1.A)
                    {
                        case ObjTypes.Asset:
                            throw new Exception($"{this.t1.o1.D} has assets that need to be deleted manually.");
                        case ObjTypes.Team:
                            throw new Exception($"{this.t1.o1.D} has teams that need to be deleted manually.");
                        default:
                            throw new Exception($"{this.t1.o1.D} has children that need to be deleted manually.");
                    }
                }
            }
        }

        public void Delete_TestImmediateChildren_Asset(DbConn db)
        {
            if (this.children == null || this.children.Count == 0)
            {
                return;
            }

            foreach (DeleteHelperAdmin justOneHelper in this.children)
            {
                if (this.FollowChildRelation(justOneHelper.t1.rel0) == true)
                {
                    // if we are to follow this relation, let the other helper run it's checks on it's own child recursively. Just check it's own object for errors.
                    switch (justOneHelper.t1.o1.A)
                    {
                        case ObjTypes.Project:
                            throw new Exception($"{this.t1.o1.D} has projects that need to be deleted manually.");
                        default:
                            throw new Exception($"{this.t1.o1.D} has children that need to be deleted manually.");
                    }
                }
            }
        }

        public void Delete_TestImmediateChildren_Project(DbConn db)
        {
            if (this.children == null || this.children.Count == 0)
            {
                return;
            }

            // Users linked to a project are skipped. ConnInfoExchange children are checked in
            // place and must have no children of their own. Any other followed child throws.
            foreach (DeleteHelperAdmin justOneHelper in this.children)
            {
                if (this.FollowChildRelation(justOneHelper.t1.rel0) == true)
                {
                    // if we are to follow this relation, let the other helper run it's checks on it's own child recursively. Just check it's own object for errors.
                    switch (justOneHelper.t1.o1.A)
                    {
                        case ObjTypes.User:
                            continue;
                        case ObjTypes.Team:
                            throw new Exception($"{this.t1.o1.D} has teams that need to be deleted manually.");
                        case ObjTypes.ConnInfoExchange:
                            justOneHelper.Delete_TestImmediateChildren(db);
                            break;
                        default:
                            throw new Exception($"{this.t1.o1.D} has children that need to be deleted manually.");
                    }
                }
            }
        }

        /// <summary>
        /// Teams and exchange connection infos must have no children. Object types not handled here
        /// are not supported.
        /// </summary>
        protected override void Delete_TestImmediateChildren(DbConn db)
        {
            switch (this.t1.o1.A)
            {
                case ObjTypes.Client:
                    this.Delete_TestImmediateChildren_Client(db);
                    break;
                case ObjTypes.Asset:
                    this.Delete_TestImmediateChildren_Asset(db);
                    break;
                case ObjTypes.Project:
                    this.Delete_TestImmediateChildren_Project(db);
                    break;
                case ObjTypes.Team:
                case ObjTypes.ConnInfoExchange:
                    base.Delete_TestImmediateChildren_ShouldHaveNoChildren();
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        protected override void Delete_TestSpecialConditions(DbConn db)
        {
            switch (this.t1.o1.A) // Because only orphaned Client-Type objects go through this deletion
            {
                case ObjTypes.Client:
                    // could continue to test here, but there's a low/non chance a client object would not
                    // have ended up in this state without an error (the child checks are all?/maybe too strict)
                    break;
                default:
                    break;
            }
        }
    }
}
