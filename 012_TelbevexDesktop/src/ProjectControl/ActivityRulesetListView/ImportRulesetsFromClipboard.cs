using Telbevex.Base.JsonMapping;
using Telbevex.WpfInterop;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetListView
{
   /// <summary>
   /// Imports activity types from a JSON clipboard export (copied via "Copy To
   /// Clipboard (Json)") into the open project. The clipboard text is validated as a
   /// SimpleActivityTypes export before any data is changed. Uses the same import pipeline as an
   /// exported .json file.
   /// </summary>
   public class ImportRulesetsFromClipboard : ImportRulesetsBase
   {
      public static async Task Go(Base_VM parent_vm)
      {
         string? rawJson = null;
         try
         {
            // Text is read as Unicode; clipboards without text leave rawJson null and lead to the
            // "Nothing to import" dialog.
            if (System.Windows.Clipboard.ContainsText())
            {
               rawJson = System.Windows.Clipboard.GetText(TextDataFormat.UnicodeText);
            }
         }
         catch (Exception)
         {
            // The clipboard can be momentarily locked by another application; treated the same as empty text.
         }

         SimpleActivityTypes? sats = null;
         if (!string.IsNullOrWhiteSpace(rawJson))
         {
            try
            {
               sats = SimpleActivityTypes.DeserializeFromJson(rawJson);
            }
            catch (Exception)
            {
               sats = null; // Not valid activity-type JSON; reported below.
            }
         }

         // Empty, invalid and zero-item clipboards all get the same dialog, and the project is
         // left unchanged.
         if (sats == null || sats.Count == 0)
         {
            Display2.MessageDialog("Nothing to import", "The clipboard does not hold an activity-type export. Use \"Copy To Clipboard (Json)\" in the source project, or copy the text of an exported .json file.");
            return;
         }

         try
         {
            await ImportRulesetsFromFile.ImportAsync(parent_vm, sats);
            Display2.MessageDialog("Complete", $"Imported {sats.Count} activity type(s) from the clipboard.");
         }
         catch (Exception ex)
         {
            Display.Notify("Error", ex.Message, Display2.Category.Error);
         }
         finally
         {
            // Busy status is cleared even when the import throws, since the import may have set
            // it.
            parent_vm.Update_Busy_Status(false);
         }
      }
   }
}
