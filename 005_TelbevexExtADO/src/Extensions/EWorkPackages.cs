/*
 * Creates work packages and files them under a view folder, and moves activities into a work
 * package within a project or team scope. Relations are written through ERel with the connection's
 * user id, or 0 when no user is set.
 */
using System;
using System.Collections.Generic;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using static Telbevex.Base.Objects.WorkPackage;
using Telbevex.Base.CompositeObjects;
using Telbevex.Ext.ADO.Connectivity;

namespace Telbevex.Ext.ADO.Extensions
{
    public static class EWorkPackages
    {
        public static WorkPackage CreateWorkPackage(DbConn dbAE, string d, int category, int proj_or_teamAE_id, int parent_folder_id)
        {
            // Remove leading backslash.
            if (d.StartsWith("\\")) {
                // Removes only one leading backslash: "\Design" becomes "Design" and "\\Design"
                // becomes "\Design".
                d = d.Remove(0, 1);
            }

            var objWorkPackage = new WorkPackage
            {
                B = (Category)category,
                ParentId = proj_or_teamAE_id,
                D = d
            };

            var result = EObj.AddAndReturnIdAndSystemData_backendOnly(objWorkPackage, dbAE);
            // The id and system attributes returned by the insert are copied onto the object, so
            // the caller gets it as stored.
            objWorkPackage.id = result.Item1;
            objWorkPackage.SystemAtts = result.Item2;

            // Add to the links table.
            var wbsViewFolderLink = new Rel_WBSViewFolders
            {
                idP = parent_folder_id,
                idC = objWorkPackage.id
            };

            ERel.Add_backendOnly(wbsViewFolderLink, dbAE, dbAE.User?.id ?? 0);

            return objWorkPackage;
        }

        public static void AddActivitiesToWorkPackage(DbConn dbAE, List<int> activity_ids, int targetWorkPackage_id, int proj_or_team_id)
        {
            int user_id = dbAE.User?.id ?? 0;
            var tier = new Rel_WorkPackage_ActivityInstance
            {
                rtB = proj_or_team_id
            };
            foreach (int aiId in activity_ids)
            {
                tier.idC = aiId;
                // The relation template is reused for every activity, and its rtB limits the
                // parent lookup to the given project or team.
                Tier1 parent = ERel.GetParent_backendOnly(tier, dbAE);
                if (parent != null)
                {
                    // An activity already in the target is skipped, so a repeated id adds no
                    // second link. A link to another package is deleted before the new link is
                    // added, which moves the activity.
                    if (parent.o1.id == targetWorkPackage_id) {
                        continue;
                    }

                    ERel.Delete(dbAE, user_id, parent.rel0.id);
                }

                ERel.Add(dbAE, user_id, targetWorkPackage_id, aiId, (int)RelTypes.WorkPackage_ActivityInstance, proj_or_team_id, 0, 0);
            }
        }
    }
}
