/*
 * Imports pivot trees from one or more JSON files that the user selects. Each tree, level and
 * scope is created as a new server object together with its linking relations. Go loops over files
 * and trees. ImportPivotTree creates a tree and links it to the current project or team, and
 * ImportLevel and ImportScope create the nested objects with their sequences. CreateChangeLogEntry
 * records a created event for each tree. Notices returned by that event are gathered in the static
 * _notices list, which Go clears at the start and joins into the final summary.
 */
using Telbevex.Base;
using Telbevex.Base.JsonMapping;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Base.Rel;
using Telbevex.Desktop.GeneralControls;
using Telbevex.Desktop.GeneralControls.ConfigurePivotTree;
using Telbevex.WpfInterop;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView
{
    public static class ImportPivotTreesFromFile
    {
        /// <summary>
        /// Collects notices raised during import for the final summary message.
        /// </summary>
        private static readonly List<string> _notices = new List<string>();

        public static async Task Go(Base_VM progress)
        {
            // The list is cleared before the dialog opens, so even a cancelled import drops
            // notices from an earlier run.
            _notices.Clear();

            try
            {
                var dlg = new OpenFileDialog
                {
                    Filter = "Json Files (*.json)|*.json|All Files (*.*)|*.*",
                    Multiselect = true
                };

                // Cancelling the dialog ends without a message, and the finally block still resets
                // the busy state.
                if (dlg.ShowDialog() == true)
                {
                    progress.Update_Busy_Status(true, "Preparing for import...");
                    progress.ProgressHeader = "Importing Pivot Trees";

                    int fileIndex = 1;
                    int totalImported = 0;

                    foreach (var filePath in dlg.FileNames)
                    {
                        progress.ProgressCaption = $"Deserialising JSON file {fileIndex} of {dlg.FileNames.Length}...";

                        var simplePivotTrees = SimplePivotTrees.DeserializeFromPath(filePath);

                        // An empty file, or a null result from deserializing, shows a dialog and
                        // skips only that file. The loop then continues with the next one.
                        if (simplePivotTrees == null || simplePivotTrees.Count == 0)
                        {
                            Display2.MessageDialog("Nothing", "No pivot trees found in the source file.");
                            continue;
                        }

                        int count = 0;
                        foreach (var simplePt in simplePivotTrees)
                        {
                            progress.ProgressCaption = $"Importing {count + 1} of {simplePivotTrees.Count}: '{simplePt.Name}'...";

                            await ImportPivotTree(simplePt);

                            count++;
                            // The total is summed over all files for the summary. For example, two
                            // trees in one file and three in another report 5.
                            totalImported++;
                        }

                        fileIndex++;
                    }
                    Display2.MessageDialog("Complete", $"Import completed successfully. {totalImported} pivot tree(s) imported." +
    (_notices.Count > 0 ?
        Environment.NewLine + Environment.NewLine +
        string.Join(Environment.NewLine + Environment.NewLine, _notices) : string.Empty));
                }
            }
            catch (Exception ex)
            {
                // An exception in any tree stops the whole run with no summary. The code does not
                // remove trees that were already created.
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                progress.Update_Busy_Status(false);
            }
        }

        private static async Task ImportPivotTree(SimplePivotTree simplePt)
        {
            // Validate user access
            PivotTree.Category category;
            // Project access is checked first, so a role with both kinds of access gets a
            // project-category tree.
            if (TelbevexConstants.HasProjectAccess(App.CurrentRole))
            {
                category = PivotTree.Category.Project;
            }
            else if (TelbevexConstants.HasTeamAccess(App.CurrentRole))
            {
                category = PivotTree.Category.Team;
            }
            else
            {
                // This is thrown for a single tree, but the catch in Go ends the whole import.
                throw new Exception("You do not have access to create Pivot Trees.");
            }

            // Create new PivotTree object in-memory
            var pt = new PivotTree
            {
                B = category,
                D = simplePt.Name,
            };

            // Create in DB
            var systemObj = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)pt.A, (int)pt.B, pt.C, pt.D, pt.E);
            // The id and system attributes come back from the server. They must be set before the
            // description and visibility rows below can be written.
            pt.id = systemObj.id;
            pt.SystemAtts = systemObj.SystemAtts;

            // Set description
            if (!string.IsNullOrEmpty(simplePt.Description))
            {
                // Index 1 is the description row, matching the export. If the row is absent, the
                // description is not written.
                var descRow = pt.SystemAtts[1].DataRec;
                if (descRow != null)
                {
                    await Tools.AE.UpdateStringByRowIdAsync(descRow.idD, simplePt.Description);
                }
            }

            // Set visible to mobile device
            var visibleRow = pt.SystemAtts[0].DataRec;
            if (visibleRow != null)
            {
                // The boolean is stored through the string update as "1" or "0".
                await Tools.AE.UpdateStringByRowIdAsync(visibleRow.idD, simplePt.VisibleToMobileDevice ? "1" : "0");
            }

            // Create project/team relationship
            switch (category)
            {
                case PivotTree.Category.Project:
                    // Both relation kinds use Seq 9999 and the current project or team object as
                    // parent. Roles that match neither kind have already thrown above.
                    var projRel = new Rel_Project_PivotTree
                    {
                        idP = App.CurrentScopeContainer.GetProj_or_teamAE().id,
                        idC = pt.id,
                        Seq = 9999
                    };
                    await Tools.AE.CreateOrUpdateRelAsync(projRel);
                    break;

                case PivotTree.Category.Team:
                    var teamRel = new Rel_Team_PivotTree
                    {
                        idP = App.CurrentScopeContainer.GetProj_or_teamAE().id,
                        idC = pt.id,
                        Seq = 9999
                    };
                    await Tools.AE.CreateOrUpdateRelAsync(teamRel);
                    break;
            }

            // Create levels and scopes
            if (simplePt.Levels != null)
            {
                // Levels are created in ascending Sequence rather than file order, and each
                // level's Sequence also becomes its relation Seq in ImportLevel.
                foreach (var simpleLevel in simplePt.Levels.OrderBy(l => l.Sequence))
                {
                    await ImportLevel(pt.id, simpleLevel);
                }
            }

            // This runs after all levels exist, so a failure inside a level leaves the tree
            // without a change-log entry.
            await CreateChangeLogEntry(pt, simplePt);
        }

        /// <summary>
        /// Builds the event description from the level category names in Sequence order. For
        /// example, levels with Sequence 2 and 1 are listed as 1, 2. A number outside the enum
        /// prints as the number itself.
        /// </summary>
        private static async Task CreateChangeLogEntry(PivotTree pt, SimplePivotTree simplePt)
        {
            var levelCategoryNames = new List<string>();
            if (simplePt.Levels != null)
            {
                foreach (var level in simplePt.Levels.OrderBy(l => l.Sequence))
                {
                    var category = (PivotTreeLevel.Category)level.Category;
                    levelCategoryNames.Add(category.ToString());
                }
            }

            var description = "Pivot tree created via JSON import.";
            if (levelCategoryNames.Count > 0)
            {
                description += " Levels: " + string.Join(", ", levelCategoryNames) + ".";
            }

            var notice = await ConfigurePivotTree_VM.CreatePivotTreeUserDrivenEventAsync(
                pt,
                UserDrivenEvent.Category.PivotTreeCreated,
                description,
                "Imported from JSON file");

            // The same notice raised by several trees appears only once in the summary.
            if (!string.IsNullOrEmpty(notice) && !_notices.Contains(notice))
            {
                _notices.Add(notice);
            }
        }

        /// <summary>
        /// Creates the level, writes its hierarchy depths to system attribute 0 when given, and
        /// links it under the tree with the file's Sequence. It then imports the scopes, numbered
        /// from 1 in list order.
        /// </summary>
        private static async Task ImportLevel(int pivotTreeId, SimplePivotTreeLevel simpleLevel)
        {
            var level = new PivotTreeLevel
            {
                B = (PivotTreeLevel.Category)simpleLevel.Category
            };

            // Create in DB
            var systemObj = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)level.A, (int)level.B, level.C, level.D, level.E);
            level.id = systemObj.id;
            level.SystemAtts = systemObj.SystemAtts;

            // Set HierarchyDepths
            if (!string.IsNullOrEmpty(simpleLevel.HierarchyDepths))
            {
                var hierarchyRow = level.SystemAtts[0].DataRec;
                if (hierarchyRow != null)
                {
                    await Tools.AE.UpdateStringByRowIdAsync(hierarchyRow.idD, simpleLevel.HierarchyDepths);
                }
            }

            // Create rel between PivotTree and PivotTreeLevel
            var rel = new Rel_PivotTree_PivotTreeLevel
            {
                idP = pivotTreeId,
                idC = level.id,
                Seq = simpleLevel.Sequence
            };
            await Tools.AE.CreateOrUpdateRelAsync(rel);

            // Import scopes for this level
            if (simpleLevel.Scopes != null)
            {
                int scopeSeq = 1;
                foreach (var simpleScope in simpleLevel.Scopes)
                {
                    await ImportScope(level, simpleScope, scopeSeq);
                    scopeSeq++;
                }
            }
        }
    

        /// <summary>
        /// Creates the scope object, links it under the level, and adds one relation for each world
        /// object id. No system attributes are written for a scope.
        /// </summary>
        private static async Task ImportScope(PivotTreeLevel level, SimplePivotTreeLevelScope simpleScope, int sequence)
        {
            // Create in-memory scope
            var scope = new PivotTreeLevelScope
            {
                ScopeLayerId = simpleScope.ScopeLayerId,
            };

            // Create in DB
            var systemObj = await Tools.AE.CreateObjAndGetSystemAttsAsync((int)scope.A, scope.B, scope.C, scope.D, scope.E);
            scope.id = systemObj.id;

            // Create rel between level and scope
            var rel = new Rel_PivotTreeLevel_PivotTreeLevelScope
            {
                idP = level.id,
                idC = scope.id,
                Seq = sequence
            };
            await Tools.AE.CreateOrUpdateRelAsync(rel);

            // Add scope params (WorldObjectIds)
            if (simpleScope.WorldObjectIds != null)
            {
                foreach (var worldObjId in simpleScope.WorldObjectIds)
                {
                    var paramRel = new Rel_PivotTreeLevelScope_WorldObj
                    {
                        idP = scope.id
                    };

                    // For the two World_ categories the id goes into rtB and idC is 0. For
                    // AE_AttributeValue and all other categories it is stored as idC. For example,
                    // id 42 on a World_ViewHierarchy level gives idC 0 and rtB 42.
                    switch (level.B)
                    {
                        case PivotTreeLevel.Category.World_AttributeValue:
                        case PivotTreeLevel.Category.World_ViewHierarchy:
                            paramRel.idC = 0;
                            paramRel.rtB = worldObjId;
                            break;

                        case PivotTreeLevel.Category.AE_AttributeValue:
                            paramRel.idC = worldObjId;
                            break;

                        default:
                            paramRel.idC = worldObjId;
                            break;
                    }

                    await Tools.AE.CreateOrUpdateRelAsync(paramRel);
                }
            }
        }
    }
}
