/*
 * Delete rules for team-level folders, tool groups and pivot tree objects. Like the project
 * helper, it is built on DeleteHelperBase, but it covers a smaller set of types and relations.
 * Design and virtual activity children are only unlinked. Tree-group, file,
 * installed-activity-ref, pivot-level and ray-match children are deleted along with their parent,
 * and every other relation throws. Per-type whitelists then decide which followed children are
 * allowed.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using System;

namespace Telbevex.Ext.ADO.Deletions
{
    public class DeleteHelperTeam : DeleteHelperBase
    {
        /// <summary>
        /// Keeps the whole tree typed as DeleteHelperTeam, so the loop cast in
        /// Delete_TestImmediateChildren succeeds.
        /// </summary>
        protected override DeleteHelperBase GetNewDeleteHelper(Telbevex.Base.CompositeObjects.Tier1 t1)
        {
            return new DeleteHelperTeam() { t1 = t1 };
        }
        protected override bool PermissionCheck()
        {
            return true;
        }
        /// <summary>
        /// Only these types start a delete from DeleteObj. When starting from DeleteObj,
        /// UserQualification, Tool and ToolParam are handled below only as children.
        /// </summary>
        public override bool TypeCheck(ObjTypes a)
        {
            switch (a)
            {
                case ObjTypes.Folder:
                case ObjTypes.ToolGroup:
                case ObjTypes.PivotTree:
                case ObjTypes.PivotTreeLevelConst:
                case ObjTypes.PivotTreeSavedScope:
                case ObjTypes.PivotTreeLevel_Component:
                    return true;
                default:
                    break;
            }
            return false;
        }
        /// <summary>
        /// Unlike the project helper, this does not list Contains, Uses, PivotTreeScope,
        /// ContainsInstalledActivity or the PivotTreeLevel_Component relation, so each of these
        /// throws here.
        /// </summary>
        protected override bool FollowChildRelation(Telbevex.Base.Rel.Rel rel)
        {
            switch ((RelTypes)rel.rtA)
            {
                case RelTypes.ContainsDesignActivity:
                case RelTypes.ContainsVirtualActivity:
                    return false;

                case RelTypes.ContainsTreeGroup:
                case RelTypes.ContainsIndividualFile:
                case RelTypes.ContainsOutlookFile:
                case RelTypes.ContainsInstalledActivityRef:
                case RelTypes.PivotTreeLevelConst:
                case RelTypes.PivotTreeLevelExpr:
                case RelTypes.PivotTreeLevelAngleRange:
                case RelTypes.PivotTreeLevelNumericRange:
                case RelTypes.RayMatches:
                    return true;
                default:
                    throw new Exception("Unable to follow unsupported child relation for " + t1.o1.D + ".");
            }

        }
        /// <summary>
        /// A folder may hold only folders and tool groups through followed relations.
        /// </summary>
        private void TestChild_Folder(DbConn db, DeleteHelperTeam child_helper)
        {
            switch (child_helper.t1.o1.A)
            {
                case ObjTypes.Folder:
                case ObjTypes.ToolGroup:
                    return;
                default:
                    throw new Exception(t1.o1.D + " has children that need to be deleted manually.");
            }
        }
        /// <summary>
        /// The followed children allowed under a pivot tree: tools, level constants, saved scopes
        /// and level components.
        /// </summary>
        private void TestChild_PivotTree(DbConn db, DeleteHelperTeam child_helper)
        {
            switch (child_helper.t1.o1.A)
            {
                case ObjTypes.Tool:
                case ObjTypes.PivotTreeLevelConst:
                case ObjTypes.PivotTreeSavedScope:
                case ObjTypes.PivotTreeLevel_Component:
                    return;
                default:
                    throw new Exception(t1.o1.D + " has children that need to be deleted manually.");
            }
        }
        /// <summary>
        /// Applies to PivotTreeLevelConst: only ToolParam children pass.
        /// </summary>
        private void TestChild_PivotTreeLevel(DbConn db, DeleteHelperTeam child_helper)
        {
            if (child_helper.t1.o1.A != ObjTypes.ToolParam)
            {
                throw new Exception(t1.o1.D + " has children that need to be deleted manually.");
            }
        }
        /// <summary>
        /// A saved scope may hold only PivotTreeLevelUnits and PivotTreeLevel_Component children.
        /// </summary>
        private void TestChild_PivotTreeSavedScope(DbConn db, DeleteHelperTeam child_helper)
        {
            switch (child_helper.t1.o1.A)
            {
                case ObjTypes.PivotTreeLevelUnits:
                case ObjTypes.PivotTreeLevel_Component:
                    return;
                default:
                    throw new Exception(t1.o1.D + " has children that need to be deleted manually.");
            }
        }
        /// <summary>
        /// Folder, PivotTree, PivotTreeLevelConst and PivotTreeSavedScope check each followed child
        /// against their whitelist. Tool falls to the default branch, so its followed children
        /// pass. Leaf types must have no followed children, and any other type throws
        /// NotSupportedException.
        /// </summary>
        protected override void Delete_TestImmediateChildren(
            DbConn db)
        {
            switch (t1.o1.A)
            {
                case ObjTypes.Folder:
                case ObjTypes.Tool:
                case ObjTypes.PivotTree:
                case ObjTypes.PivotTreeLevelConst:
                case ObjTypes.PivotTreeSavedScope:

                    if (children != null && children.Count > 0)
                    {
                        foreach (DeleteHelperTeam child_helper in children)
                        {
                            if (FollowChildRelation(child_helper.t1.rel0))
                            {
                                switch (t1.o1.A)
                                {
                                    case ObjTypes.Folder:
                                        TestChild_Folder(db, child_helper);
                                        break;
                                    case ObjTypes.PivotTree:
                                        TestChild_PivotTree(db, child_helper);
                                        break;
                                    case ObjTypes.PivotTreeLevelConst:
                                        TestChild_PivotTreeLevel(db, child_helper);
                                        break;
                                    case ObjTypes.PivotTreeSavedScope:
                                        TestChild_PivotTreeSavedScope(db, child_helper);
                                        break;
                                    default:
                                        break;
                                }
                            }

                        }
                    }

                    break;

                case ObjTypes.UserQualification:
                case ObjTypes.ToolGroup:
                case ObjTypes.ToolParam:
                case ObjTypes.PivotTreeLevel_Component:
                    Delete_TestImmediateChildren_ShouldHaveNoChildren();
                    break;

                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Team objects have no parent-based conditions.
        /// </summary>
        protected override void Delete_TestSpecialConditions(DbConn db)
        {
        }
    }
}
