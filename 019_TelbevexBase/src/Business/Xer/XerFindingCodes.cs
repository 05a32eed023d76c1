/*
 * Defines the fixed string codes that tag XER parse and mapping findings. Each code's value
 * repeats its constant's name exactly, so a stored or logged code can be matched against nameof of
 * the member. The class only declares values and has no behaviour.
 */
namespace Telbevex.Base.Business.Xer;

/// <summary>
/// Stable finding codes for XER parser and mapper output.
/// </summary>
public static class XerFindingCodes {
   /// <summary>
   /// These are const strings, so their values are compiled into every assembly that uses them, and
   /// changing one means rebuilding those callers as well as this one.
   /// </summary>
   public const string EncodingUtf8Bom = "EncodingUtf8Bom";
   public const string EncodingUtf8Detected = "EncodingUtf8Detected";
   public const string EncodingFallback = "EncodingFallback";
   public const string UnknownDirective = "UnknownDirective";
   public const string RaggedRows = "RaggedRows";
   public const string RowOutsideTable = "RowOutsideTable";
   public const string MissingEndMarker = "MissingEndMarker";
   public const string MissingHeader = "MissingHeader";
   public const string DuplicateTable = "DuplicateTable";
   public const string DuplicateFieldList = "DuplicateFieldList";
   public const string MissingTable = "MissingTable";
   public const string MultipleProjects = "MultipleProjects";
   public const string DuplicateTaskCode = "DuplicateTaskCode";
   public const string DanglingWbs = "DanglingWbs";
   public const string OrphanWbsNode = "OrphanWbsNode";
   public const string DanglingPredecessor = "DanglingPredecessor";
   public const string CycleDetected = "CycleDetected";
   public const string MissingCalendar = "MissingCalendar";
   public const string LoeExcluded = "LoeExcluded";
   public const string UnknownTaskType = "UnknownTaskType";
   public const string UnknownStatus = "UnknownStatus";
   public const string UnknownRelationType = "UnknownRelationType";
   public const string DateParseFailed = "DateParseFailed";
   public const string MissingField = "MissingField";
   public const string PercentTypeNotPhysical = "PercentTypeNotPhysical";
}
