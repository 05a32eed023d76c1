/*
 * Data shapes for the JSON file shared by export and import. A bundle holds descriptive fields and
 * a list of items, each with a name, an optional backslash-separated folder path and an optional
 * description.
 */
using System.Collections.Generic;

namespace Telbevex.Desktop.ProjectControl.WorkPackageTypeListView;

public class WorkPackageTypeBundle
{
    public string? source { get; set; }

    public string? notes { get; set; }

    /// <summary>
    /// These format and version defaults are written on export. The import code shown only reads
    /// items.
    /// </summary>
    public string format { get; set; } = "telbevex.ae.workPackageTypes";

    public int version { get; set; } = 1;

    public List<WorkPackageTypeJsonItem> items { get; set; } = new List<WorkPackageTypeJsonItem>();
}

public class WorkPackageTypeJsonItem
{
    public string? folder { get; set; }

    public string? description { get; set; }

    /// <summary>
    /// Defaults to "", so an item with no name in the file is skipped on import.
    /// </summary>
    public string name { get; set; } = "";
}
