using System;

namespace Telbevex.Base.DataResults.SpreadsheetQuery;

/// <summary>
/// Bitmask of options for a spreadsheet's PDF output.
/// </summary>
[Flags]
public enum SpreadsheetPdfOption {
   /// <summary>
   /// Each member must be a distinct single bit so options can be combined. Every expression here
   /// evaluates to its commented hex value.
   /// </summary>
   Hyperlink1                 = 1 << 0,  // 0x0001
   Hyperlink2                 = 1 << 1,  // 0x0002
   IncludeCoverPage           = 1 << 2,  // 0x0004
   IncludeSpreadsheetRows     = 1 << 3,  // 0x0008
   IncludePageNumbers         = 1 << 4,  // 0x0010
   /// <summary>
   /// 64 - 32 is 0x20, which is bit 5.
   /// </summary>
   IncludeAttachmentImages    = 64 - 32, // 0x0020
   PivotTree_None             = 1 << 6,  // 0x0040
   PivotTree_ByStates         = 1 << 7,  // 0x0080
   /// <summary>
   /// 0b1000_0000 shifted left once is 0x100, which is bit 8.
   /// </summary>
   PivotTree_ByValues         = 0b1000_0000 << 1,  // 0x0100
   IncludeAttributeLegend     = 512,     // 0x0200
}
