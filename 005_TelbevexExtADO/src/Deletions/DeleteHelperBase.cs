/*
 * Defines the recursive delete walk shared by the typed delete helpers. PrepareForDelete builds a
 * tree of helpers. Children come from Rel_Temp.GetTier1_revised and parents from GetParentMatches,
 * each wrapped by the subclass's GetNewDeleteHelper. Delete then runs the subclass tests and
 * deletes followed children recursively. For children that are not followed, it removes only the
 * relation. It then removes the parent relations and finally deletes the object. Subclasses decide
 * which types qualify, which child relations are followed and which children block a delete; an
 * exception from any of these aborts the remaining steps.
 */
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using System;
using System.Collections.Generic;

namespace Telbevex.Ext.ADO.Deletions
{
    public abstract class DeleteHelperBase
    {
        /// <summary>
        /// Helpers for objects below t1.o1. Stays null unless PrepareForDelete_RelsDown finds at
        /// least one child row.
        /// </summary>
        public List<DeleteHelperBase> children { get; set; }
        /// <summary>
        /// Helpers for the relations linking t1.o1 to its parents. Set by PrepareForDelete_RelsUp,
        /// and an empty list when there are none.
        /// </summary>
        public List<DeleteHelperBase> parents { get; set; }
        public abstract bool TypeCheck(ObjTypes a);
        protected abstract bool PermissionCheck();
        protected abstract DeleteHelperBase GetNewDeleteHelper(Telbevex.Base.CompositeObjects.Tier1 t1);
        /// <summary>
        /// Holds the object being handled. For non-root helpers it also holds rel0, the relation
        /// that reached the object from its parent.
        /// </summary>
        public Telbevex.Base.CompositeObjects.Tier1 t1 { get; set; }
        protected abstract bool FollowChildRelation(Telbevex.Base.Rel.Rel rel);
        protected abstract void Delete_TestImmediateChildren(DbConn db);
        protected abstract void Delete_TestSpecialConditions(DbConn db);

        /// <summary>
        /// Loads the object and returns quietly if it no longer exists. Otherwise it deletes the
        /// object with a fresh helper of the subclass's own type, but only when TypeCheck accepts
        /// the type; other types are skipped without error. Any failure is rethrown, wrapped with
        /// the object's id and description.
        /// </summary>
        public async System.Threading.Tasks.Task DeleteObj(DbConn db, int id)
        {
            Telbevex.Base.Objects.Obj o1 = db.GetNewObj(id);

            if (o1 == null)
            {
                return; //already deleted
            }

            try
            {
                // Uses a new helper so that this instance's children, parents and t1 are left
                // untouched.
                DeleteHelperBase h = GetNewDeleteHelper(null);

                if (h.TypeCheck(o1.A))
                {
                    h.PrepareForDelete(o1, db); 
                    h.Delete(db);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error deleting object " + o1.id + " '" + o1.D + "'.", ex);
            }
        }

        public void PrepareForDelete(
            Obj o,
            DbConn db)
        {
            // Clears state from any earlier run so a helper can be reused.
            children = null;
            parents = null;
            t1 = null;

            this.TypeCheck(o.A);
            this.PermissionCheck();
            
            // The root Tier1 holds only the object and has no rel0, because it was not reached
            // through a relation.
            this.t1 = new Telbevex.Base.CompositeObjects.Tier1() { o1 = o };
            
            // Children are gathered before parents; the root and followed children collect their
            // parent links.
            PrepareForDelete_RelsDown(db);
            PrepareForDelete_RelsUp(db);
        }
        protected void PrepareForDelete_RelsDown(
            DbConn db)
        {
            var rel_temp = new Telbevex.Base.Rel.Rel_Temp();
            rel_temp.idP = t1.o1.id;

            // Each returned row describes one child object and the relation to it.
            var dt = rel_temp.GetTier1_revised(db, null, null, null);

            // With no rows, children stays null, which Delete and the child tests treat as having
            // no children.
            if (dt.Rows.Count == 0)
            {
                return;
            }
            children = new List<DeleteHelperBase>();
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                var t1 = EComposite.GetNewTier1FromDataRow(null, dr);
                children.Add(GetNewDeleteHelper(t1));
            }
            // Only followed children are expanded further. For the others, Delete removes only the
            // relation, so their own subtree is never loaded. FollowChildRelation may throw on an
            // unsupported relation type, which aborts preparation.
            foreach (var helper in children)
            {
                if (FollowChildRelation(helper.t1.rel0))
                {
                    helper.PrepareForDelete_RelsDown(db);
                    helper.PrepareForDelete_RelsUp(db);
                }
            }
        }
        protected void PrepareForDelete_RelsUp(
            DbConn db)
        {
            // Always replaced with a new list, so parents is non-null after this step runs.
            parents = new List<DeleteHelperBase>();

            var parentMatches = db.GetParentMatches(t1.o1.id, null, null, null, null);
            foreach (var dr in parentMatches)
            {
                parents.Add(GetNewDeleteHelper(dr));
            }
        }
        /// <summary>
        /// Throws if any child is reached through a followed relation. Children reached through
        /// unfollowed relations are allowed, because Delete only unlinks them.
        /// </summary>
        protected void Delete_TestImmediateChildren_ShouldHaveNoChildren()
        {
            if (children == null || children.Count == 0)
            {
                return;
            }
            foreach (var helper in children)
            {
                if (FollowChildRelation(helper.t1.rel0))
                {
                    throw new Exception(t1.o1.D + " has children that need to be deleted manually.");
                }
            }
        }
        /// <summary>
        /// Relies on PrepareForDelete having filled t1, children and parents. This object's tests
        /// run before any change is made. Children are handled before parent links, and the object
        /// itself goes last.
        /// </summary>
        public void Delete(
            DbConn db)
        {
            Delete_TestImmediateChildren(db);
            Delete_TestSpecialConditions(db);

            if (children != null)
            {
                foreach (var child_helper in children)
                {
                    if (FollowChildRelation(child_helper.t1.rel0))
                    {
                        child_helper.Delete(db);
                    }
                    else
                    {
                        ERel.Delete(db, db.User.id, child_helper.t1.rel0.id);
                    }
                }
            }
            if (parents != null)
            {
                foreach (var parent_helper in parents)
                {
                    // The root and followed children have parents filled in, so every link to
                    // an object being deleted is removed before the object itself.
                    ERel.Delete(db, db.User.id, parent_helper.t1.rel0.id);
                }
            }
            // The object is deleted only after all its child and parent relations are gone.
            t1.o1.Delete(db);
        }
    }
}
