using System.Collections.Generic;

namespace Telbevex.Desktop.ProjectControl.ResourceRoleListView
{
   // Wire format for exporting/importing a tree of resource roles. Name and folder path only —
   // ids are intentionally NOT exported, since each server generates its own.
   public class ResourceRoleBundle
   {
      /// <summary>
      /// format and version have defaults and are written on export; import does not check them.
      /// </summary>
      public string format { get; set; } = "telbevex.ae.resourceRoles";
      public int version { get; set; } = 1;
      public string? source { get; set; }   // free-text, e.g. "ExampleProject wp 5"
      public string? notes { get; set; }
      public List<ResourceRoleJsonItem> items { get; set; } = new();
   }

   public class ResourceRoleJsonItem
   {
      public string name { get; set; } = "";
      /// <summary>
      /// Only backslash separates folders; empty segments are ignored on import.
      /// </summary>
      public string? folder { get; set; }   // '\\'-joined path relative to the export root; null/empty = root
      /// <summary>
      /// Rate and unit are nullable, so a missing value round-trips as null rather than 0.
      /// </summary>
      public double? rate { get; set; }
      public string? unitOfMeasure { get; set; }
   }
}
