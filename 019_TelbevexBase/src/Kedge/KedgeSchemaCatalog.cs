using System.Collections.Generic;
using Telbevex.Base.Objects;

namespace Telbevex.Base.Kedge;

// =====================================================================================
//  THE CATALOG
//
//  Object-type and attribute ids of the schema, and the encodings of types and owners.
// =====================================================================================
public static class KedgeSchemaCatalog
{
    // ---------------- anchor obj-type ids ----------------
    public const int ObjTypeThing  = 4;   // Thing Type
    public const int ObjTypeDat    = 5;   // Dat          (Attribute)
    public const int ObjTypeRel    = 6;   // Rel          (Relationship Type)
    public const int ObjTypeSchema = 7;   // Schema label (Layer)

    // ---------------- Thing Type obj attributes (att 61-65) ------
    public const int ObjDescription      = 61;
    public const int ObjIcon             = 62;
    public const int ObjSummaryAttIds    = 63;
    public const int ObjDisplayOrder     = 64;
    public const int ObjRole             = 65;

    // ---------------- Dat obj attributes (att 81-88) ----------
    public const int DatDataType         = 81;
    public const int DatRequired         = 82;
    public const int DatDisplayOrder     = 83;
    public const int DatIsFilePath       = 84;
    public const int DatIsSummary        = 85;
    public const int DatGroup            = 86;
    public const int DatDescription      = 87;
    public const int DatPickListValues   = 88;

    // ---------------- Rel obj attributes (att 101-107) -------
    public const int RelDescription      = 101;
    public const int RelParentTypeId     = 102;
    public const int RelChildTypeId      = 103;
    public const int RelOutboundLabel    = 104;
    public const int RelInboundLabel     = 105;
    public const int RelIcon             = 106;
    public const int RelDisplayOrder     = 107;

    // ---------------- Schema label obj attributes (att 121-125) -
    public const int SchemaSlug          = 121;
    public const int SchemaVersion       = 122;
    public const int SchemaDescription   = 123;
    public const int SchemaPublishedOn   = 124;
    public const int SchemaPublishedBy   = 125;

    // ---------------- schema fallbacks ----------------------------------
    public const string UnnamedSchema  = "(resolved)";   // label used when the schema row has no name
    public const int    UnnamedSchemaVersion = 1;        // fallback when SchemaVersion att (122) is absent/0/negative

    // Domain object types keep the row's encoding; any other is shifted to (C, E, 0).
    public static (int A, int B, int C) EncodeThing(int rowB, int rowC, int rowE)
        => KedgeAnchors.IsDomainObjType(rowB) ? (rowB, rowC, rowE) : (rowC, rowE, 0);

    /// <summary>
    /// A non-domain row is shifted to (2, B, C), and the row's E is dropped. For example the row
    /// (40, 9, 0) gives (2, 40, 9).
    /// </summary>
    public static (int Bnk, int Bid, int C) DecodeThing(int rowB, int rowC, int rowE)
        => KedgeAnchors.IsDomainObjType(rowB) ? (rowB, rowC, rowE) : (2, rowB, rowC);

    /// <summary>
    /// This is the inverse shape of DecodeRel for non-domain types: (1, b, c) encodes to (b, c, 0),
    /// and decoding that gives (1, b, c) again.
    /// </summary>
    public static (int A, int B, int C) EncodeRel(int rtA, int rtB, int rtC)
        => KedgeAnchors.IsDomainRelType(rtA) ? (rtA, rtB, rtC) : (rtB, rtC, 0);

    /// <summary>
    /// A non-domain rel row decodes to (1, B, C), with the bank fixed at 1 where thing types use 2.
    /// </summary>
    public static (int Bnk, int Bid, int C) DecodeRel(int rowB, int rowC, int rowE)
        => KedgeAnchors.IsDomainRelType(rowB) ? (rowB, rowC, rowE) : (1, rowB, rowC);

    // The owner key for a Thing, encoded as (ownerType, ownerId).
    public static (int OwnerType, int OwnerId) EncodeAttOwner(ResolvedThingType owner, int subTypeScope = 0)
        => owner.IsFirstClass ? (owner.A, subTypeScope) : (owner.B, owner.C);

    // The Dat's basic attributes (81-87), plus the pick-list values (88) when present.
    public static IReadOnlyList<(int AttId, DataAtt.DataTypes Type, string Value)> EncodeDatPayload(ResolvedDataAtt a)
    {
        // The list is sized for 8 entries because the pick-list row may be appended. Null group
        // and description are written as empty text, which Str reads back as null.
        var payload = new List<(int, DataAtt.DataTypes, string)>(8)
        {
            (DatDataType,       DataAtt.DataTypes.Numeric, ((int)a.DataType).ToString()),
            (DatRequired,       DataAtt.DataTypes.Boolean, a.Required ? "1" : "0"),
            (DatDisplayOrder,   DataAtt.DataTypes.Numeric, a.Order.ToString()),
            (DatIsFilePath,     DataAtt.DataTypes.Boolean, a.IsFilePath ? "1" : "0"),
            (DatIsSummary,      DataAtt.DataTypes.Boolean, a.IsSummary ? "1" : "0"),
            (DatGroup,          DataAtt.DataTypes.String,  a.Group ?? ""),
            (DatDescription,    DataAtt.DataTypes.String,  a.Description ?? ""),
        };
        // Empty pick-lists are left out altogether, so reading them back gives null in both the
        // empty and the absent case.
        if (!string.IsNullOrEmpty(a.PickListValues))
            payload.Add((DatPickListValues, DataAtt.DataTypes.String, a.PickListValues));
        return payload;
    }

    /// <summary>
    /// For a domain owner, C of 0 matches every subtype of that type, while a non-zero C must equal
    /// the thing's B. A non-domain owner must match B and C exactly.
    /// </summary>
    public static bool AttOwnerMatches(ResolvedThingType thing, int rowB, int rowC)
        => KedgeAnchors.IsDomainObjType(rowB)
            ? rowB == thing.A && (rowC == 0 || rowC == thing.B)
            : rowB == thing.B && rowC == thing.C;
}
