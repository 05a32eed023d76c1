/*
 * Delete rules for rack, user qualification and DeviceRmkAUI objects, built on DeleteHelperBase.
 * Only ContainsRackItem, Positions and Slots child relations are followed; any other child
 * relation throws and stops the delete. User qualifications and DeviceRmkAUI objects can be
 * deleted only when they have no followed children. A rack's followed children are handed to their
 * own helpers, which apply the same per-type tests.
 */
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using System;

namespace Telbevex.Ext.ADO.Deletions
{
    public class DeleteHelperMaster : DeleteHelperBase
    {
        /// <summary>
        /// Children and parents are wrapped in the same helper type, so the same rules apply
        /// throughout the tree and the loop cast in Delete_TestImmediateChildren holds.
        /// </summary>
        protected override DeleteHelperBase GetNewDeleteHelper(Telbevex.Base.CompositeObjects.Tier1 t1)
        {
            return new DeleteHelperMaster() { t1 = t1 };
        }
        protected override bool PermissionCheck()
        {
            return true;
        }
        /// <summary>
        /// Decides whether DeleteObj proceeds at all. Other types are skipped without error.
        /// </summary>
        public override bool TypeCheck(ObjTypes a)
        {
            if (a == ObjTypes.UserQualification || a == ObjTypes.Rack || a == ObjTypes.DeviceRmkAUI)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true for the three followed relation types and never returns false. Any other
        /// type throws with the parent's description.
        /// </summary>
        protected override bool FollowChildRelation(
            Telbevex.Base.Rel.Rel rel)
        {
            Telbevex.Base.Rel.RelTypes rt = (Telbevex.Base.Rel.RelTypes)rel.rtA;

            if (rt == Telbevex.Base.Rel.RelTypes.ContainsRackItem || rt == Telbevex.Base.Rel.RelTypes.Positions || rt == Telbevex.Base.Rel.RelTypes.Slots)
            {
                return true;
            }
            throw new Exception("Unable to follow unsupported child relation for " + t1.o1.D + ".");
        }
        /// <summary>
        /// Allows only UserQualification children; any other child throws.
        /// </summary>
        private void TestChild_UserQualification(DbConn db, DeleteHelperMaster child_helper)
        {
            if (child_helper.t1.o1.A != ObjTypes.UserQualification)
            {
                throw new Exception(t1.o1.D + " has children that need to be deleted manually.");
            }
        }
        /// <summary>
        /// Types outside this switch throw NotSupportedException. A followed child of any other
        /// type therefore stops the delete when its own Delete runs.
        /// </summary>
        protected override void Delete_TestImmediateChildren(DbConn db)
        {
            switch (t1.o1.A)
            {
                case ObjTypes.Rack:
                    if (children != null && children.Count > 0)
                    {
                        foreach (DeleteHelperMaster child_helper in children)
                        {
                            if (FollowChildRelation(child_helper.t1.rel0))
                            {
                                if (t1.o1.A == ObjTypes.UserQualification)
                                {
                                    TestChild_UserQualification(db, child_helper);
                                }
                            }
                        }
                    }
                    break;

                // These types may be deleted only when no child is reached through a followed
                // relation.
                case ObjTypes.UserQualification:
                case ObjTypes.DeviceRmkAUI:
                    Delete_TestImmediateChildren_ShouldHaveNoChildren();
                    return;

                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// These types have no extra parent-based conditions.
        /// </summary>
        protected override void Delete_TestSpecialConditions(DbConn db)
        {
        }
    }
}
