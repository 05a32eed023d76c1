using System.Collections.Generic;

namespace Telbevex.Base.Kedge
{
    /// Anchor data shared by every Kedge consumer.
    ///
    /// These are the fixed type ids and attribute ids, together with the names that go
    /// with them, stated once so that no consumer has to repeat them as literals.
    public static class KedgeAnchors
    {
        // -- what a folder's usobj stream or an object's blob stream holds -----------------

        public const int ThingFolderObjTypeId = 1;
        /// <summary>
        /// Object-type and relationship-type ids are separate spaces, so ThingRelTypeId and
        /// ThingFolderObjTypeId can both be 1.
        /// </summary>
        public const int SchemaThingObjTypeId = 2;
        public const int ThingRelTypeId = 1;
        public const int FolderBlobManifestAttId = 1;

        public const int ModelElementObjTypeId = 8;
        public const int ModelElementGlobalIdAttId = 141;
        public const int ModelElementFileAttId = 142;
        public const int ModelElementIfcClassAttId = 143;
        public const int ModelElementSourceAttId = 144;

        // -- the modelling relationships ---------------------------------------------------

        public const int ThingModelElementRelTypeId = 801;
        public const string ModelsFolderName = "Models";

        /// <summary>
        /// 801 is not in ModellingRelTypeIds: it binds a thing to a model element, not to another
        /// thing.
        /// </summary>
        public const int ThingMemberRelTypeId = 802;
        public const int ThingFlowsToRelTypeId = 803;
        public const int ThingPerformsRelTypeId = 804;

        /// Every relationship type that binds a thing to something of its own kind.
        public static readonly IReadOnlyList<int> ModellingRelTypeIds = new[]
        {
            ThingMemberRelTypeId,
            ThingFlowsToRelTypeId,
            ThingPerformsRelTypeId,
        };

        /// Same question, asked of one type id.
        public static bool IsModellingRelType(int rtA)
        {
            // Must name the same ids as ModellingRelTypeIds. These ids lie outside the domain
            // range, so IsThingEdge is false for them.
            return rtA == ThingMemberRelTypeId
                || rtA == ThingFlowsToRelTypeId
                || rtA == ThingPerformsRelTypeId;
        }

        /// Product-owned object-type and relationship-type id ranges for Kedge types.
        ///
        /// Consumer workload ids must avoid ThingFolder=1 and Thing=2, so every product
        /// installed into a shared Kedge database owns a known non-overlapping range.
        public const int DomainObjTypeIdBase = 4000;
        /// <summary>
        /// Both bounds are inclusive: 4000 to 5999 is 2000 object-type ids.
        /// </summary>
        public const int DomainObjTypeIdMax = 5999;
        /// <summary>
        /// The relationship range starts right after the object range, so the two never overlap and
        /// an id falls in at most one.
        /// </summary>
        public const int DomainRelTypeIdBase = 6000;
        public const int DomainRelTypeIdMax = 7999;

        // -- what Schema.Thing and everything generic asks about them ----------------------

        /// True when the object type id lies in the product-owned range.
        public static bool IsDomainObjType(int a)
        {
            // Inclusive at both ends; 3999 and 6000 are outside the range.
            return a >= DomainObjTypeIdBase && a <= DomainObjTypeIdMax;
        }

        /// True when the relationship type id lies in the product-owned range.
        public static bool IsDomainRelType(int rtA)
        {
            // Inclusive too: 6000 to 7999 is 2000 relationship-type ids.
            return rtA >= DomainRelTypeIdBase && rtA <= DomainRelTypeIdMax;
        }

        /// True for Thing=2 and every product-owned object type.
        public static bool IsThing(int a) { return a == SchemaThingObjTypeId || IsDomainObjType(a); }

        /// True for the thing relationship type and every product-owned relationship type.
        public static bool IsThingEdge(int rtA) { return rtA == ThingRelTypeId || IsDomainRelType(rtA); }
    }
}
