/*
 * Delete rules for project-level objects such as folders, activities, attributes and pivot trees.
 * TypeCheck lists the types DeleteObj will act on. FollowChildRelation sorts child relations into
 * two groups. Contains, Uses and the design and solver variants are only unlinked; the others also
 * delete their children. Delete_TestImmediateChildren applies a per-type whitelist of allowed
 * followed children. Attributes get an extra parent check that refuses the delete while an owning
 * activity template has its own parent through a Uses relation.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Ext.ADO.Connectivity;
using Telbevex.Ext.ADO.Extensions;
using System;
using System.Collections.Generic;

namespace Telbevex.Ext.ADO.Deletions
{
    public class DeleteHelperProject : DeleteHelperBase
    {
        /// <summary>
        /// Every helper in the tree is a DeleteHelperProject, so the casts in the
        /// Delete_TestImmediateChildren loop hold.
        /// </summary>
        protected override DeleteHelperBase GetNewDeleteHelper(Telbevex.Base.CompositeObjects.Tier1 t1)
        {
            return new DeleteHelperProject() { t1 = t1 };
        }
        protected override bool PermissionCheck()
        {
            return true;
        }
        /// <summary>
        /// Only these types can start a delete through DeleteObj. When starting from DeleteObj,
        /// Tool and ToolParam appear in the tests below only as children reached from another
        /// object.
        /// </summary>
        public override bool TypeCheck(ObjTypes a)
        {
            switch (a)
            {
                case ObjTypes.Attribute:
                case ObjTypes.Folder:
                case ObjTypes.ActivityTemplate:
                case ObjTypes.ActivityInstance:
                case ObjTypes.ActivityRuleset:
                case ObjTypes.UserQualification:
                case ObjTypes.ToolGroup:
                case ObjTypes.PivotTree:
                case ObjTypes.PivotTreeLevelConst:
                case ObjTypes.PivotTreeSavedScope:
                case ObjTypes.PivotTreeLevelUnits:
                case ObjTypes.PivotTreeLevel_Component:
                    return true;
                default:
                    break;
            }
            return false;
        }
        /// <summary>
        /// False means the child is only unlinked in Delete and keeps existing. True means it is
        /// prepared and deleted along with its parent. Generates throws outright, and any unlisted
        /// type throws with the parent's description and rtA appended.
        /// </summary>
        protected override bool FollowChildRelation(Telbevex.Base.Rel.Rel rel)
        {
            switch ((RelTypes)rel.rtA)
            {
                case RelTypes.Contains:
                case RelTypes.Contains_SRel:
                case RelTypes.Contains_RayBased:
                case RelTypes.Uses:
                case RelTypes.ContainsDesignInput:
                case RelTypes.ContainsDesignOutput:
                case RelTypes.ContainsSolverInput:
                case RelTypes.ContainsSolverOutput:
                case RelTypes.ContainsDesignActivity:
                case RelTypes.ContainsVirtualActivity:
                case RelTypes.ContainsDesignActivityRef:
                    return false;

                case RelTypes.ContainsDocument:
                case RelTypes.ContainsAttachment:
                case RelTypes.ContainsLink:
                case RelTypes.ContainsParam:
                case RelTypes.ContainsSolution:
                case RelTypes.ContainsTreeGroup:
                case RelTypes.ContainsDesignCategory:
                case RelTypes.ContainsReport:
                case RelTypes.ContainsIndividualFile:
                case RelTypes.ContainsOutlookFile:
                case RelTypes.ContainsInstalledActivity:
                case RelTypes.PivotTreeScope:
                case RelTypes.PivotTreeLevelConst:
                case RelTypes.PivotTreeLevelExpr:
                case RelTypes.PivotTreeLevelAngleRange:
                case RelTypes.PivotTreeLevelNumericRange:
                case RelTypes.PivotTreeLevel_Component:
                case RelTypes.RayMatches:
                    return true;

                case RelTypes.Generates:
                    throw new Exception("Should never be trying to delete this relation.");

                default:
                    throw new Exception("Unable to follow unsupported child relation for " + t1.o1.D + ". " + rel.rtA.ToString());
            }

        }
        /// <summary>
        /// An activity instance may hold only tools as followed children.
        /// </summary>
        private void TestChild_ActivityInstance(DbConn db, DeleteHelperProject child_helper)
        {
            if (child_helper.t1.o1.A != ObjTypes.Tool)
            {
                throw new Exception(t1.o1.D + " has children that need to be deleted manually.");
            }
        }
        /// <summary>
        /// Any followed child of an activity template blocks its delete.
        /// </summary>
        private void TestChild_ActivityTemplate(DbConn db, DeleteHelperProject child_helper)
        {
            throw new Exception(t1.o1.D + " has children that need to be deleted manually.");
        }
        /// <summary>
        /// Templates and tools under a ruleset are allowed. Activity instances throw a separate
        /// message that names activities, and anything else throws the general message.
        /// </summary>
        private void TestChild_ActivityRuleset(DbConn db, DeleteHelperProject child_helper)
        {
            switch (child_helper.t1.o1.A)
            {
                case ObjTypes.ActivityInstance:
                    throw new Exception(t1.o1.D + " has activities that need to be deleted manually.");
                case ObjTypes.ActivityTemplate:
                case ObjTypes.Tool:
                    return;
                default:
                    throw new Exception(t1.o1.D + " has children that need to be deleted manually.");
            }
        }
        /// <summary>
        /// A folder may contain folders, rulesets and tool groups through followed relations. Any
        /// other followed child blocks the delete.
        /// </summary>
        private void TestChild_Folder(DbConn db, DeleteHelperProject child_helper)
        {
            switch (child_helper.t1.o1.A)
            {
                case ObjTypes.Folder:
                case ObjTypes.ActivityRuleset:
                case ObjTypes.ToolGroup:
                    return;
                default:
                    throw new Exception(t1.o1.D + " has children that need to be deleted manually.");
            }
        }
        /// <summary>
        /// The followed children allowed under a pivot tree.
        /// </summary>
        private void TestChild_PivotTree(DbConn db, DeleteHelperProject child_helper)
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
        private void TestChild_PivotTreeLevel(DbConn db, DeleteHelperProject child_helper)
        {
            if (child_helper.t1.o1.A != ObjTypes.ToolParam)
            {
                throw new Exception(t1.o1.D + " has children that need to be deleted manually.");
            }
        }
        /// <summary>
        /// A saved scope may hold only PivotTreeLevelUnits and PivotTreeLevel_Component children.
        /// </summary>
        private void TestChild_PivotTreeSavedScope(DbConn db, DeleteHelperProject child_helper)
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
        /// Runs before anything is removed for this object. For container types, each followed
        /// child is checked against the parent type's whitelist. Tool has no whitelist branch, so
        /// its followed children pass unchecked. Leaf types must have no followed children. Any
        /// other type throws NotSupportedException, which a followed child of an unexpected type
        /// triggers when its own Delete runs.
        /// </summary>
        protected override void Delete_TestImmediateChildren(
            DbConn db)
        {
            switch (t1.o1.A)
            {
                case ObjTypes.Folder:
                case ObjTypes.ActivityTemplate:
                case ObjTypes.ActivityInstance:
                case ObjTypes.ActivityRuleset:
                case ObjTypes.Tool:
                case ObjTypes.PivotTree:
                case ObjTypes.PivotTreeLevelConst:
                case ObjTypes.PivotTreeSavedScope:

                    if (children != null && children.Count > 0)
                    {
                        foreach (DeleteHelperProject child_helper in children)
                        {
                            if (FollowChildRelation(child_helper.t1.rel0))
                            {
                                switch (t1.o1.A)
                                {
                                    case ObjTypes.ActivityInstance:
                                        TestChild_ActivityInstance(db, child_helper);
                                        break;
                                    case ObjTypes.ActivityTemplate:
                                        TestChild_ActivityTemplate(db, child_helper);
                                        break;
                                    case ObjTypes.ActivityRuleset:
                                        TestChild_ActivityRuleset(db, child_helper);
                                        break;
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

                case ObjTypes.Attribute:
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
        /// Only attributes have extra checks, against the parents collected for the object being
        /// deleted (the root or a followed child).
        /// </summary>
        protected override void Delete_TestSpecialConditions(DbConn db)
        {
            // Skips the checks for a helper whose parent list was never collected.
            if (parents == null)
            {
                return;
            }
            switch (t1.o1.A)
            {
                case ObjTypes.Attribute:
                    foreach (var parent_helper in parents)
                    {
                        TestSpecialConditions_DataAtt_ParentTest(db, parent_helper);
                    }
                    break;
            }
        }
        /// <summary>
        /// A parent that is a report attribute definition needs no check, and neither does any
        /// parent type other than an activity template. For an activity template, any parent of
        /// that template through a Uses relation blocks the delete.
        /// </summary>
        private void TestSpecialConditions_DataAtt_ParentTest(DbConn db, DeleteHelperBase parent_helper)
        {
            var parent = parent_helper.t1.o1;

            switch (parent.A)
            {
                case ObjTypes.ReportAttDefinition:
                    break;
                case ObjTypes.ActivityTemplate:
                    // If the template has one or more Uses parents, the first one,
                    // parentTestMatches[0], is named in the message.
                    var parentTestMatches = db.GetParentMatches(new List<int> { parent.id }, (int)RelTypes.Uses);

                    if (parentTestMatches != null && parentTestMatches.Count > 0)
                    {
                        throw new Exception("'" + t1.o1.D + "' is currently assigned to ruleset: '" + parentTestMatches[0].o1.D + "' which is blocking its deletion.\r\nRemove it from this ruleset and try again.");
                    }
                    break;

            }
        }
    }
}
