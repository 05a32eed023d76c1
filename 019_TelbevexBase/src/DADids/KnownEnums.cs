/*
 * Gives names to fixed numbers for attribute data types, attribute ids, object sub types, object
 * types, a root id, a design-manager id and portal ids. The code only declares values and has no
 * behaviour. Each enum stands alone, so a number repeated across them, such as 9500 in ids and
 * v13_ids, is not linked by anything the compiler checks.
 */
namespace Telbevex.Base.DADids;

/// <summary>Attribute data types.</summary>
public enum Att_DataTypes {
   /// <summary>
   /// Numbers 6, 8 and 9 are skipped. Casting an unlisted number to this type still compiles and
   /// gives a value with no name.
   /// </summary>
   None = 0,
   String = 1,
   Date = 2,
   Numeric = 3,
   Boolean = 4,
   Hyperlink = 5,
   FixedValueList = 7,
   Spatial = 10,
   InstanceEquation = 51,
   FolderEquation = 61,
}

/// <summary>Known attribute ids.</summary>
public enum Att_ids {
   File_BinaryID = 2298,
   File_Compressed = 2433,
   File_Extension = 2294,
   File_Length = 2297,
   File_FileName = 2295,
   MapCoords_Coordinates = 2809,
}

/// <summary>Known object sub types.</summary>
public enum SubTypes {
   v12_DesignLayer = 1609,
   v13_DesignLayer = 1833,
   File_ComponentDocument = 1217,
   Folder_Attribute = 1766,
   Folder_Component = 1053,
   Folder_Connector = 1330,
   Folder_ConnectorFanout = 1434,
   Folder_ConnectorNode = 1466,
   Folder_Group = 1317,
   Folder_SavedLayout = 1819,
   v13_Folder_Organise = 1844,
   v13_Folder_Filtered = 1848,
   v13_GroupFolder_Filtered = 1444,
   Rel_Layers = 1415,
   View_Component = 1295,
   View_Connector = 1342,
   View_Documents = 1399,
   View_Group = 1278,
   v13_View_Organise = 1843,
   v13_View_SavedFilters = 1826,
   v13_View_SavedLayouts = 1823,
}

/// <summary>Known object types.</summary>
public enum Types {
   Activity = 91,
   Attribute = 27,
   Component = 9,
   Connection = 21,
   ConnectionPoint = 17,
   Connector = 10,
   Dashboard = 92,
   DatabaseRoot = 23,
   Document = 75,
   File = 38,
   Filter = 69,
   Folder = 14,
   FolderReport = 81,
   FolderReportSection = 82,
   Grouping = 67,
   Layer = 98,
   ReviewEvent = 88,
   PageSize = 83,
   Portal = 85,
   Team = 78,
   /// <summary>
   /// Query has the same number as Filter, 69, so the two compare equal, and turning 69 back into a
   /// name can return either one.
   /// </summary>
   Query = 69,
   RackLayout = 93,
   TopDownLayout = 94,
   Relation = 20,
   RelationInverse = 32,
   Route = 80,
   User = 16,
   UserGroup = 89,
   View = 59,
   Layout = 79,
   Feedback = 95,
}

/// <summary>Known ids.</summary>
public enum ids {
   Root = 10010,
   DesignManager_id = 9500,
}

/// <summary>Known portal ids (v12).</summary>
public enum v12_Portal_ids {
   Design = 10001,
   Construction = 9920,
   Publish = 9900,
   Operations = 9940,
   Review = 9960,
   Commissioning = 9965,
   Procurement = 9975,
}

/// <summary>Known ids (v13).</summary>
public enum v13_ids {
   DesignManager = 9500,
}
