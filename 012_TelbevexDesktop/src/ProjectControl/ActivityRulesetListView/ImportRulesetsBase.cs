using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Toolsets;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView
{
   public class ImportRulesetsBase
   {
      private const int ViewFolderCategoryCode = 606;

      // Walks/creates the View-Folder hierarchy for an activity ruleset's FullPath (second path segment onward).
      // Folders are linked with Rel_RulesetViewFolders.
      protected static async Task<int> Step2_GetDeepestParentOfFolderPath(List<string> path, int index, int current_idP)
      {
         // Zero is returned only if the path yields no folder; a found or created folder always
         // replaces it.
         int next_idP = 0;
         bool found = false;

         // Looking down the tree to see if the folder exists already. If exists, we will use it.
         foreach (Tier1 t1item in await Tools.AE.GetRelChildMatchesAsTier1Async(current_idP, new List<int> { (int)RelTypes.RulesetViewFolders }, new List<int> { ViewFolderCategoryCode }))
         {
            // Matching is by exact, case-sensitive name; the first child with that name is reused.
            if (t1item.o1.D == path[index])
            {
               next_idP = t1item.o1.id;
               found = true;
               break;
            }
         }

         if (!found)
         {
            // If not found, we will create it.

            Folder folder = new Folder
            {
               B = Folder.Category.ProjectControl_ActivityRuleset,
               D = path[index]
            };

            // The new folder gets its id and system attributes from the created object before
            // being linked under current_idP.
            Obj objNew = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)folder.A, (int)folder.B, folder.C, folder.D, folder.E);
            folder.id = objNew.id;

            folder.SystemAtts = objNew.SystemAtts;

            next_idP = folder.id;

            Rel_RulesetViewFolders rel = new Rel_RulesetViewFolders
            {
               idP = current_idP,
               idC = next_idP
            };

            await Tools.AE.CreateRelAsync(rel);
         }

         // Recursion stops at the second-to-last segment, so the last segment (the ruleset itself)
         // never becomes a folder. For a path of 4 segments, indexes up to 2 are walked.
         if (index < (path.Count - 2))
         {
            // There are still more folders to create
            return await Step2_GetDeepestParentOfFolderPath(path, index + 1, next_idP);
         }
         else
         {
            // That's it
            return next_idP;
         }
      }
   }
}
