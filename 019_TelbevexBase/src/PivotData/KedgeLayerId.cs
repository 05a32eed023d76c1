using System;

namespace Telbevex.Base.PivotData;

/// <summary>
/// Composes on-the-wire layerId values sent in Kedge projectTree's <c>pivotE[].layer_id</c>.
///
/// Layout:
/// <code>
///   a in 4000..5999 = first-class subtype: (a - 3999) * 1000 + b   (b up to 999; c ignored)
///   otherwise       = legacy: b * 10_000 + c   (b up to 214_747, c up to 9_999)
/// </code>
/// </summary>
public static class KedgeLayerId
{
    /// <summary>First verb id slot for a 1st-class subtype layer.</summary>
    public const int DomainObjTypeIdBase = 4000;

    /// <summary>Last verb id slot for a 1st-class subtype layer (inclusive).</summary>
    public const int DomainObjTypeIdMax = 5999;

    /// <summary>Largest valid 1st-class instance subtype id.</summary>
    public const int MaxFirstClassSubType = 999;

    /// <summary>Largest attribute-slot id encodable in a columnId's low 3 digits.</summary>
    public const int MaxAttId = 999;

    /// <summary>Largest legacy sub-type id (keeps b * 10_000 + c within the int range).</summary>
    public const int MaxLegacySubType = 214747;

    /// <summary>Largest legacy sub-sub-type id (c packs into 4 digits: 0..9999).</summary>
    public const int MaxLegacySubSubType = 9999;

    /// <summary>
    /// Compose a Kedge-side pivot layerId.
    /// 1st-class range: <c>a</c> in <c>4000..5999</c> gives <c>(a - 3999) * 1000 + b</c> (c ignored).
    /// Otherwise legacy: <c>b * 10_000 + c</c>.
    /// </summary>
    public static int For(int a, int b, int c)
    {
        // A value outside 4000..5999 falls back to the legacy layout, so a negative or zero a is
        // legal here and only b and c are checked.
        if (a < DomainObjTypeIdBase || a > DomainObjTypeIdMax)
        {
            // The b limit keeps b * 10000 + c inside int: 214747 * 10000 + 9999 = 2147479999, just
            // under int.MaxValue.
            if (b < 0 || b > MaxLegacySubType)
                throw new ArgumentOutOfRangeException(nameof(b),   b,
                    $"legacy sub-type must be 0..{MaxLegacySubType}");
            if (c < 0 || c > MaxLegacySubSubType)
                throw new ArgumentOutOfRangeException(nameof(c),   c,
                    $"legacy sub-sub-type must be 0..{MaxLegacySubSubType}");
            // Example: b = 12, c = 345 gives 120345; c takes the low four digits, so it must stay
            // below 10000 to avoid bleeding into b.
            return b * 10000 + c;
        }
        // c is not checked or used on this path, so callers may pass any value for it.
        if (b < 0 || b > MaxFirstClassSubType)
            throw new ArgumentOutOfRangeException(nameof(b), b,
                $"first-class sub-type must be 0..{MaxFirstClassSubType}");
        // a = 4000 maps to 1000 + b and a = 5999 to 2000000 + b; with b = 7 and a = 4002 the
        // result is 3007. b must stay below 1000 to keep the slots apart.
        return (a - DomainObjTypeIdBase + 1) * 1000 + b;
    }

    /// <summary>
    /// Compose a layerId for a catalog row that carries two ordinates: a first-class row id is
    /// passed as <c>a</c>, any other as the legacy <c>b</c>.
    /// </summary>
    public static int ForCatalogRow(int rowB, int rowC)
    {
        // The first ordinate decides the layout: inside 4000..5999 it becomes a and rowC becomes
        // the sub-type, otherwise rowB and rowC become the legacy b and c.
        if (rowB < DomainObjTypeIdBase || rowB > DomainObjTypeIdMax)
            return For(0, rowB, rowC);
        return For(rowB, rowC, 0);
    }

    /// <summary>
    /// Compose a Kedge attribute spine: <c>layerId * 1000 + attId</c>, 3-digit slot (attId 0..999).
    /// </summary>
    public static int ColumnId(int layerId, int attId)
    {
        // Only the slot is range-checked; layerId * 1000 is unchecked, so a legacy layerId above
        // about 2147483 overflows int silently in the default unchecked context.
        if (attId < 0 || attId > MaxAttId)
            throw new ArgumentOutOfRangeException(nameof(attId), attId,
                $"attribute slot must be 0..{MaxAttId}");
        // Example: layerId 3007 with attId 42 gives 3007042.
        return layerId * 1000 + attId;
    }
}
