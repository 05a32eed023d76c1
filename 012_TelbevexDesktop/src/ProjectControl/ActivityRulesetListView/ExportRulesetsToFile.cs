/*
 * Exports the activity rulesets under a chosen parent to one Excel sheet, to one JSON file per
 * ruleset in the temp directory, or to a single JSON block on the clipboard. Go loads the rulesets
 * with their paths and templates and batch-loads system data records, first for the rulesets and
 * then for every template attribute. It reads attribute folder paths only for the JSON outputs,
 * then dispatches to WriteToJson or WriteToExcel. The busy status on the parent view model is set
 * at the start and cleared in Go's finally block, whether or not the export fails.
 */
using Telbevex.Base;
using Telbevex.Base.Business;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.JsonMapping;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Desktop.ProjectControl.Attributes;

using Telbevex.Desktop.Spreadsheet;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;



namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView
{
   public static class ExportRulesetsToFile
   {
      /// <summary>
      /// Supported output destinations for a ruleset export.
      /// </summary>
      public enum OutputFormats { Excel, Json, Clipboard }

      /// <summary>
      /// Exports the selected activity rulesets ("Excel", "Json", or "Clipboard").
      /// </summary>
      /// <param name="outputFormat">Destination format.</param>
      public static async Task Go(OutputFormats outputFormat, Base_VM parent_vm, int selectedParent_id)
      {
         try
         {
            parent_vm.Update_Busy_Status(true, "Preparing for export...");

            // Each tuple carries the folder path (Item1), the ruleset (Item2) and its template
            // (Item3); the writers below read all three.
            List<Tuple3_StringActivityRulesetActivityTemplate> rulesets = await Tools.AE.GetActivityRulesetsForExportAsync(selectedParent_id);

            // Getting all of the system attributes as a single call
            List<Obj> rulesetList = rulesets
               .Where(t => t.Item2 != null)
               .Select(t => (Obj)t.Item2)
               .ToList();

            // One batched call covers every non-null ruleset; both writers later read SystemAtts
            // DataRec values of these objects.
            await Tools.AE.GetSystemDataRecsManyAsync(rulesetList);

            // Now, getting the template attributes of each ruleset
            foreach (var t in rulesets)
            {
               if (t.Item3 != null)
               {
                  // Attributes are fetched only when the template has none or an empty list, so
                  // templates that already carry attributes are not reloaded.
                  if (t.Item3.TemplateAtts == null || t.Item3.TemplateAtts.Count == 0)
                  {
                     ActivityTemplate activityTemplate = t.Item3;
                     List<DataAtt> dataAtts = await Tools.AE.GetObjDataAttsAsync(t.Item3.id, (int)RelTypes.ActivityTemplate_Attribute, (int)DataAtt.Category.ActivityTemplate);
                     activityTemplate.TemplateAtts = dataAtts;
                  }

                  // Also fill the set-level attribute information.
                  if (GeneralContext.projAE != null)
                     await AttributeSets.FillAsync(GeneralContext.projAE.id, t.Item3.TemplateAtts);
               }
            }

            // Flattens the attributes of every template into one list so their system data records
            // load in the single call below; rulesets without a template or attribute list add
            // nothing.
            List<Obj?> combinedAttList = rulesets
               .Where(t => t.Item3?.TemplateAtts != null) // ensure Item3 is not null and TemplateAtts is not null
               .SelectMany(t => t.Item3!.TemplateAtts!)   // non-null-forgiving because we filtered it
               .Cast<Obj?>()
               .ToList();

            await Tools.AE.GetSystemDataRecsManyAsync(combinedAttList);

            // Load folder paths only when a target folder path is wanted. A failed folder read must not abort export.
            AttributeFolderTree folders = new AttributeFolderTree(0);
            // Only the JSON and clipboard outputs use folder paths. A failed read falls back to an
            // empty tree rooted at 0, so the PathOf lookups in WriteToJson still run against that
            // tree.
            if (outputFormat != OutputFormats.Excel && GeneralContext.projAE != null)
            {
               try { folders = await AttributeFolders.ReadAsync(GeneralContext.projAE.id); }
               catch (Exception) { folders = new AttributeFolderTree(0); }
            }

            // There is no default branch, so any other enum value returns without writing
            // anything.
            switch (outputFormat)
            {
               case OutputFormats.Excel:
                  await WriteToExcel(rulesets);
                  break;

               case OutputFormats.Json:
                  await WriteToJson(rulesets, parent_vm, false, folders);
                  break;

               case OutputFormats.Clipboard:
                  await WriteToJson(rulesets, parent_vm, true, folders);
                  break;
            }

         }
         catch (Exception ex)
         {
            // Failures in loading or writing are shown as a notification and not rethrown, so
            // callers never see the exception.
            Display.Notify("Error", ex.Message, Display2.Category.Error);
         }
         finally
         {
            parent_vm.Update_Busy_Status(false);
         }
      }

      /// <summary>
      /// In file mode sats holds only the current ruleset: it is serialized to its own file and
      /// then cleared. In clipboard mode it accumulates every ruleset and is serialized once, after
      /// the loop.
      /// </summary>
      private static async Task WriteToJson(List<Tuple3_StringActivityRulesetActivityTemplate> rulesets, Base_VM parent_vm, bool toClipboard, AttributeFolderTree folders)
      {
         SimpleActivityTypes sats = new SimpleActivityTypes();
         int rowCount = 0;

         foreach (Tuple3_StringActivityRulesetActivityTemplate row in rulesets)
         {
            ActivityRuleset rs = row.Item2;
            // rowCount is zero-based here, so the first of five rulesets shows "Processing 0 of
            // 5".
            parent_vm.Update_Busy_Status(true, $"Processing {rowCount} of {rulesets.Count}: '{rs.D}'", rowCount, rulesets.Count);
            // PivotTag comes from system attribute index 4 and is an empty string when that
            // attribute has no data record.
            SimpleActivityType sat = new SimpleActivityType
            {
               FullPath = row.Item1,
               Verb = rs.Verb,
               WorkflowType = (int)rs.B,
               PivotTag = rs.SystemAtts[4].DataRec?.vString() ?? string.Empty,
               Attributes = new List<SimpleAttribute>(),
               External_ids = new List<int>()
            };

            // The rtB value of each applies-to relation becomes an external id; a null result
            // keeps the empty list set above.
            List<Rel>? external_href_objects = await Tools.AE.GetActivityRulesetAppliesToAsync(rs.id);
            if (external_href_objects != null)
            {
               sat.External_ids = external_href_objects.Select(x => x.rtB).ToList();
            }


            ActivityTemplate template = row.Item3;
            foreach (DataAtt ta in template.TemplateAtts!)
            {
               // Category reads system attribute index 3 and Verbose reads index 0; each is empty
               // when there is no data record.
               SimpleAttribute sa = new SimpleAttribute
               {
                  Name = ta.D,
                  DataType = (int)ta.C,
                  Category = ta.SystemAtts[3].DataRec?.vString() ?? string.Empty,
                  Verbose = ta.SystemAtts[0].DataRec?.vString() ?? string.Empty
               };

               // Type-specific properties are only set for the matching data type, and only
               // within their valid range.
               switch (ta.C)
               {
                  case DataAtt.DataTypes.PickList:
                     sa.PickListItems = ta.SystemAtts[2].DataRec?.vString() ?? string.Empty;
                     break;

                  case DataAtt.DataTypes.SectionHeader:
                     if (ta.IsExcludedFromPdf())
                        sa.ExcludeFromPdf = true;

                     int columns = ta.SectionColumns();
                     // Only values 1 to 3 are written; a column count of 0 or 4, for example,
                     // leaves Columns unset.
                     if (columns >= 1 && columns <= 3)
                        sa.Columns = columns;
                     break;

                  case DataAtt.DataTypes.SetHeader:
                     // Slot is written only above 1, so slot 0 or 1 is left out of the export.
                     if (ta.Slot > 1)
                        sa.Slot = ta.Slot;

                     if (ta.HasComments())
                        sa.Comments = true;
                     break;

                  case DataAtt.DataTypes.AttachmentBlock:
                  case DataAtt.DataTypes.ImageBlock:
                     List<Rel>? Rels = await Tools.AE.GetRelChildMatchesAsync((int)RelTypes.Attribute_BlobFile, new List<int> { ta.id });
                     // File contents are loaded only when exactly one blob relation exists; zero
                     // or several relations leave LocalFilename unset.
                     if (Rels != null && Rels.Count == 1 && Rels[0] != null)
                     {
                        BlobFile tempTags = (BlobFile)await Tools.AE.GetObjAsync(Rels[0].idC);
                        sa.LocalFilename = await Telbevex.Desktop.AppWorkflows.FileOperations.LoadFileContents_AE_TryCache(tempTags, false);
                     }

                     break;
               }

               // Attribute set + placement apply to non-structural attributes.
               if (ta.C != DataAtt.DataTypes.SectionHeader && (ta.C < DataAtt.DataTypes.TextBlock || ta.C > DataAtt.DataTypes.HyperlinkBlock))
               {
                  // Reached only for attributes that are not section headers and whose type value
                  // lies outside the TextBlock to HyperlinkBlock range.
                  if (!string.IsNullOrWhiteSpace(ta.SetName))
                     sa.AttributeSet = ta.SetName;

                  // Per-set (sticky) placement wins over the per-attribute folder path.
                  if (ta.SetId != null && ta.SetId > 0)
                     sa.SetFolderPath = folders.PathOf((int)ta.SetId);
                  else if (ta.C != DataAtt.DataTypes.SetHeader)
                     sa.FolderPath = folders.PathOf(ta.id);
               }

               sat.Attributes.Add(sa);
            }

            sats.Add(sat);

            if (!toClipboard)
            {
               // The ruleset name is passed through GetValidFileName, then joined as tempDir + "\"
               // + name + ".json".
               string cleanedFilename = Telbevex.Base.Helpers.GetValidFileName(rs.D)!;
               sats.SerializeToPath(GeneralContext.dbAE_tempDir + @"\" + cleanedFilename + ".json");
               // Clearing here keeps the next file limited to the next ruleset.
               sats.Clear();
            }

            rowCount++;
         }

         if (toClipboard)
         {
            // The clipboard receives one JSON document holding every ruleset, and the message
            // reports the accumulated count.
            System.Windows.Clipboard.SetText(sats.SerializeToJson());
            Display.Notify("Copied", $"{sats.Count} activity type(s) copied to the clipboard as JSON. Paste them into another project with \"Paste From Clipboard (Json)\".", Display2.Category.Success);
         }
         else
         {
            Display.Notify("Success", $"Export to '{GeneralContext.dbAE_tempDir}' was successful.", Display2.Category.Success);
         }
      }

      private static async Task WriteToExcel(List<Tuple3_StringActivityRulesetActivityTemplate> rulesets)
      {
         int row = 0;

         var wb = new XlsxWorkbook();

         try
         {
            // Use the sheet for all writes
            var ws = wb.AddSheet("Export");

            try
            {
               row = 0;
               foreach (Tuple3_StringActivityRulesetActivityTemplate obj in rulesets)
               {
                  // The applies-to relations are fetched per ruleset inside the loop, one call for
                  // each row.
                  List<Rel>? external_objects = await Tools.AE.GetActivityRulesetAppliesToAsync(obj.Item2.id);
                  // A null relation list becomes an empty list, so xo_ids is never null when
                  // passed on and the id cell gets an empty joined string.
                  List<int>? xo_ids = external_objects == null ? new List<int>() : external_objects.Select(x => x.rtB).ToList();

                  ExportToExcel_Row(ws, row, obj, xo_ids);
                  row++;
               }
            }
            catch (Exception ex)
            {
               // Reports the zero-based index of the row that failed and returns without saving;
               // the outer finally still disposes the workbook.
               Display.Notify("Error", $"Error writing content. Row: {row}. {ex.Message}", Display2.Category.Error);
               return;
            }

            // Save once, after all writes are complete
            try
            {
               // Saving happens only after every row was written without error.
               wb.Save();
            }
            catch (Exception ex)
            {
               Display.Notify("Error", "Error exporting content to Excel. " + ex.Message, Display2.Category.Error);
            }
         }
         finally
         {
            // Dispose the workbook when done - ensures the saved file is unlocked.
            wb.Dispose();
         }
      }

      /// <summary>
      /// Writes one ruleset per row: columns 0 to 5 hold id, B as int, C, D, E and the path,
      /// followed by one column per system attribute, then the joined template attributes, then the
      /// joined applies-to ids. With five system attributes, for example, those fill columns 6 to
      /// 10, the attributes go in 11 and the ids in 12.
      /// </summary>
      private static void ExportToExcel_Row(XlsxSheet ws, int row, Tuple3_StringActivityRulesetActivityTemplate obj, List<int>? xo_ids)
      {
         ActivityRuleset rs = obj.Item2;

         int column = 0;
         ws.Set(row, column, rs.id); column++;
         ws.Set(row, column, (int)rs.B); column++;
         ws.Set(row, column, rs.C); column++;
         ws.Set(row, column, rs.D); column++;
         ws.Set(row, column, rs.E); column++;
         ws.Set(row, column, obj.Item1); // Path

         foreach (DataAtt sa in rs.SystemAtts)
         {
            column++;
            ws.Set(row, column, sa.DataRec?.v ?? string.Empty);
         }

         // Output Template Atts
         ActivityTemplate template = obj.Item3;

         List<string> attributes = new List<string>();
         foreach (DataAtt att in template.TemplateAtts!)
         {
            // Each attribute is encoded as "type~name", for example data type 3 named "Depth"
            // gives "3~Depth"; the entries are then joined with "|".
            attributes.Add($"{(int)att.C}~{att.D}");
         }

         column++;
         ws.Set(row, column, string.Join("|", attributes));

         // External (applies-to) ids
         column++;
         // A null list leaves the last cell unwritten; WriteToExcel always passes a list, though
         // it may be empty.
         if (xo_ids != null)
            ws.Set(row, column, string.Join(", ", xo_ids));
      }
   }


}
