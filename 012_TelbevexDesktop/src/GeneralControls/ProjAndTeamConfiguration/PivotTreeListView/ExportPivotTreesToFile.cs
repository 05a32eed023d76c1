/*
 * Exports chosen pivot trees to a JSON file that the user picks. For each selected tree it loads
 * the full tree with its levels and scopes from the server. It then flattens that tree into simple
 * level and scope objects. Only after all trees are loaded does it ask for a path and serialize
 * the whole collection. The passed view model shows busy status and captions throughout, and the
 * finally block clears the busy state on every path, including a cancelled dialog or an error.
 */
using Telbevex.Base;
using Telbevex.Base.JsonMapping;
using Telbevex.Base.Objects;
using Telbevex.Base.Objects.PivotTree;
using Telbevex.Desktop.GeneralControls;
using Telbevex.Desktop.GeneralControls.ConfigurePivotTree;
using Telbevex.WpfInterop;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.GeneralControls.ProjAndTeamConfiguration.PivotTreeListView
{
    public static class ExportPivotTreesToFile
    {
        public static async Task Go(Base_VM progress, List<Base.Objects.PivotTree.PivotTree> selectedPivotTrees)
        {
            try
            {
                progress.Update_Busy_Status(true, "Preparing for export...");
                progress.ProgressHeader = "Exporting Pivot Trees";

                var simplePivotTrees = new SimplePivotTrees();
                int count = 0;

                foreach (var pivotTree in selectedPivotTrees)
                {
                    // count is zero-based, so the first of three trees reads "Processing 1 of 3".
                    progress.ProgressCaption = $"Processing {count + 1} of {selectedPivotTrees.Count}: '{pivotTree.D}'";

                    // Load the full pivot tree with levels and scopes
                    var loadedTree = await Tools.AE.GetEntireLoadedPivotTreeAsync(pivotTree.id);

                    // System attribute 1 holds the description and attribute 0 the
                    // mobile-visibility flag. A missing DataRec yields an empty string or false.
                    var simpleTree = new SimplePivotTree
                    {
                        Name = loadedTree.D,
                        Category = ((int)loadedTree.B),
                        Description = loadedTree.SystemAtts[1].DataRec?.vString() ?? "",
                        VisibleToMobileDevice = loadedTree.SystemAtts[0].DataRec?.vBoolean() ?? false,
                        Levels = new List<SimplePivotTreeLevel>()
                    };

                    if (loadedTree.Levels != null)
                    {
                        // Levels are renumbered from 1 in the order they come, so the file records
                        // their position in the loaded list.
                        int level_sequence = 1;

                        foreach (var level in loadedTree.Levels)
                        {
                            var simpleLevel = new SimplePivotTreeLevel
                            {
                                Sequence = level_sequence++,
                                    Category = (int)level.B,
                                    HierarchyDepths = level.HierarchyDepths ?? "",
                                    Scopes = new List<SimplePivotTreeLevelScope>()
                            };

                            if (level.Scopes != null)
                            {
                                foreach (var scope in level.Scopes)
                                {

                                    // The scope's Params become WorldObjectIds, and a null list is
                                    // written as an empty one.
                                    var simpleScope = new SimplePivotTreeLevelScope
                                    {
                                        ScopeLayerId = scope.ScopeLayerId,
                                        WorldObjectIds = scope.Params ?? new List<int>()
                                    };

                                    simpleLevel.Scopes.Add(simpleScope);
                                }
                            }

                            simpleTree.Levels.Add(simpleLevel);
                        }
                    }

                    simplePivotTrees.Add(simpleTree);
                    count++;
                }

                // Ask user where to save the file
                var saveDlg = new SaveFileDialog
                {
                    Filter = "Json Files (*.json)|*.json|All Files (*.*)|*.*",
                    FileName = selectedPivotTrees.Count == 1
                        ? Base.Helpers.GetValidFileName(selectedPivotTrees[0].D) + ".json"
                        : "PivotTrees.json"
                };

                // A single tree suggests a file named after the tree, made file-safe; several
                // trees default to PivotTrees.json. Cancelling writes nothing and shows no
                // message, and the loaded data is discarded.
                if (saveDlg.ShowDialog() == true)
                {
                    simplePivotTrees.SerializeToPath(saveDlg.FileName);
                    Display.Notify("Success", $"Export to '{saveDlg.FileName}' was successful.", Display2.Category.Success);
                }
                
            }
            catch (Exception ex)
            {
                // An error while loading any tree stops the export before the dialog opens, so no
                // partial file is written.
                Display.Notify("Error", ex.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            finally
            {
                progress.Update_Busy_Status(false);
            }
        }
    }
}
