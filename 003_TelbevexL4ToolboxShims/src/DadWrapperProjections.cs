/*
 * Converts generated ActivityExchange DTOs for DAD objects into the legacy object model: XObj
 * records, summary data attributes, blob files, wiring and block connection rows, the
 * relationships tab and a Kedge-side wrapper. BuildLegacyDadWrapper is the composite entry point.
 * It calls ToLegacyXObj, ToLegacyDataAtts, the connection and list converters and
 * ToLegacyRelationships, then has the wrapper refresh its location and type labels. Every list
 * converter returns an empty list rather than null for null input, so callers can assign the
 * result directly. RoundTripJson is a generic fallback that copies a DTO into a legacy type
 * through JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AeBlobFile = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Dad_LoadXObjFileOutput;
using AeContainedChildRow = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Dad_ContainedChildRow;
using AeDadWrapper = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Dad_PopulateDadObjectWrapperOutput;
using AeLinkedThingDto = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Controllers_AE_LinkedThingController_LinkedThingResponse;
using AeLinkedThingKedgeAtt = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_Api_ActivityExchange_Controllers_AE_LinkedThingController_LinkedThingKedgeAttDto;
using AeQuickSearchHit = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Dad_QuickSearchHit;
using AeRelationshipsItemRow = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Dad_RelationshipsItemRow;
using AeRelationshipsLayerRow = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Dad_RelationshipsLayerRow;
using AeXHighLevelConnRow = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Dad_XHighLevelConnRow;
using AeXLowLevelConnRow = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Dad_XLowLevelConnRow;
using AeXObjAttRow = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Dad_XObjAttRow;
using AeXObjDto = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Dad_GetXObjOutput;
using AeXObjRelationshipsDto = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L3_Operations_Dad_LoadXObjRelationshipsOutput;
using AeGenericObj = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L1_Objects_GenericObj;
using AeSystemAtt = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L1_Objects_SystemAtt;
using AeSystemAttDefinition = Telbevex.Api.ActivityExchange.Client.Generated.Telbevex_L1_Schema_Model_SystemAttDefinition;
using Converter = Newtonsoft.Json.JsonConvert;

namespace Telbevex.L4.Toolbox.Shims;

/// <summary>
/// Static projections from generated AE DAD DTOs to the legacy
/// <see cref="Telbevex.Base.CompositeObjects.DadObjectWrapper"/> shapes.
/// Each helper is a pure edge converter — no mutation, no I/O.
/// </summary>
public static class DadWrapperProjections
{
    // ─────────────────────────────────────────────────────────────────────
    //  DadObjectWrapper composite — pulls Obj + per-tab sections out of
    //  the AE PopulateDadObjectWrapper response envelope.
    // ─────────────────────────────────────────────────────────────────────

    public static Telbevex.Base.CompositeObjects.DadObjectWrapper? BuildLegacyDadWrapper(AeDadWrapper? src)
    {
        // A null envelope yields null, not an empty wrapper.
        if (src == null) return null;

        // Obj is projected first because the summary attributes and relationships below are keyed
        // by its id.
        var wrapper = new Telbevex.Base.CompositeObjects.DadObjectWrapper
        {
            Obj = ToLegacyXObj(src.Obj),
        };

        if (wrapper.Obj != null)
        {
            // Summary rows get the object's id as DataRec.idO. The existing SummaryAtts list is
            // cleared and refilled in place rather than replaced, so the list instance the XObj
            // already holds stays the one in use.
            var projected = ToLegacyDataAtts(src.SummaryAtts, wrapper.Obj.id);
            wrapper.Obj.SummaryAtts.Clear();
            wrapper.Obj.SummaryAtts.AddRange(projected);
        }

        // A null or empty GeoCoords leaves the wrapper's own value as it is.
        if (!string.IsNullOrEmpty(src.GeoCoords))
            wrapper.GeoCoords = src.GeoCoords;

        // These four assignments always set non-null lists, because each converter returns an
        // empty list for null input.
        wrapper.RefFiles = ToLegacyXObjs(src.RefFiles);
        wrapper.Wiring   = ToLegacyXLowLevelConns(src.Wiring);
        wrapper.Block    = ToLegacyXHighLevelConns(src.Block);
        wrapper.ConnPnts = ToLegacyXObjs(src.ConnPnts);

        // Relationships need the object's id, so they are skipped when Obj could not be projected,
        // even if the source carries them. In that case UpdateLocationTypeStrings is not called
        // either.
        if (src.Relationships != null && wrapper.Obj != null)
        {
            wrapper.Relationships = ToLegacyRelationships(src.Relationships, wrapper.Obj.id);
            // Category id 5 selects the DAD_v14 labels and every other value falls back to DAD_v13; the
            // same id 5 also keeps the tree flat in ToLegacyRelationships.
            var cat = src.Relationships.DadCategoryId == 5
                ? Telbevex.Base.Objects.DbConnInfo.Category.DAD_v14
                : Telbevex.Base.Objects.DbConnInfo.Category.DAD_v13;
            wrapper.UpdateLocationTypeStrings(cat);
        }

        return wrapper;
    }

    // ─────────────────────────────────────────────────────────────────────
    //  XObj scalar — load-path projection.  The label strings
    //  (OtherString / LocationString / TypeString) are not set here.
    // ─────────────────────────────────────────────────────────────────────

    public static Telbevex.Base.External.XObj? ToLegacyXObj(AeXObjDto? src)
    {
        // The type is always ObjTypes.DADXObj whatever the source says; E takes IdTeam here, whereas
        // the search-hit overload fills E from IdLayer.
        if (src == null) return null;
        // A null Description becomes an empty string. Project is copied, while the label strings
        // keep the XObj's defaults.
        return new Telbevex.Base.External.XObj
        {
            id          = src.Id,
            A           = Telbevex.Base.Objects.ObjTypes.DADXObj,
            B           = src.IdType,
            C           = src.IdSubType,
            D           = src.Description ?? string.Empty,
            E           = src.IdTeam,
            Project     = src.ProjectId,
        };
    }

    /// <summary>
    /// Quick-search hit projection.  AE's
    /// <see cref="AeQuickSearchHit"/> carries the label strings inline;
    /// legacy <see cref="Telbevex.Base.External.XObj"/> carries them as
    /// <c>OtherString</c> / <c>LocationString</c> / <c>TypeString</c> /
    /// <c>LayerString</c>.
    /// </summary>
    public static Telbevex.Base.External.XObj ToLegacyXObj(AeQuickSearchHit src) => new()
    {
        id            = src.Id,
        A             = Telbevex.Base.Objects.ObjTypes.DADXObj,
        B             = src.IdType,
        C             = src.IdSubType,
        D             = src.Description ?? string.Empty,
        E             = src.IdLayer,
        Project       = src.ProjectId,
        OtherString   = src.OtherString   ?? string.Empty,
        LocationString = src.Location     ?? string.Empty,
        TypeString    = src.Type          ?? string.Empty,
        LayerString   = src.Layer         ?? string.Empty,
    };

    /// <summary>
    /// Null elements project to null and are dropped, so the result can be shorter than the input.
    /// Null input gives an empty list.
    /// </summary>
    public static List<Telbevex.Base.External.XObj> ToLegacyXObjs(
        IEnumerable<AeXObjDto>? rows)
    {
        var result = new List<Telbevex.Base.External.XObj>();
        if (rows == null) return result;
        foreach (var o in rows)
        {
            var projected = ToLegacyXObj(o);
            if (projected != null) result.Add(projected);
        }
        return result;
    }

    // ─────────────────────────────────────────────────────────────────────
    //  BlobFile (file blob) — contents plus the file metadata written
    //  into the first five system attributes.
    // ─────────────────────────────────────────────────────────────────────

    public static Telbevex.Base.Objects.BlobFile? ToLegacyBlobFile(AeBlobFile? src)
    {
        // A response with Found false is treated like a missing one and gives null.
        if (src == null || !src.Found) return null;

        // Missing contents become a zero-length array, so Contents is never null on a returned
        // blob.
        var bf = new Telbevex.Base.Objects.BlobFile
        {
            id                = src.XObjId,
            AttachmentSequence = src.AttachmentSequence,
            Contents          = src.Contents ?? Array.Empty<byte>(),
        };

        // SAs — table id, size, original name, extension, compressed flag.
        var sas = bf.SystemAtts;
        // Indexes 0 to 4 assume a new BlobFile already exposes at least five SystemAtts. Each
        // DataRec reuses that attribute's own id as idA and the blob's id as idO.
        sas[0].DataRec = new Telbevex.Base.Objects.DataRec
        {
            idA = sas[0].id, idO = bf.id, dt = Telbevex.Base.Objects.DataAtt.DataTypes.Numeric,
            v = src.BlobTableId,
        };
        sas[1].DataRec = new Telbevex.Base.Objects.DataRec
        {
            idA = sas[1].id, idO = bf.id, dt = Telbevex.Base.Objects.DataAtt.DataTypes.Numeric,
            v = src.BlobSize,
        };
        sas[2].DataRec = new Telbevex.Base.Objects.DataRec
        {
            idA = sas[2].id, idO = bf.id, dt = Telbevex.Base.Objects.DataAtt.DataTypes.String,
            v = src.OriginalName,
        };
        sas[3].DataRec = new Telbevex.Base.Objects.DataRec
        {
            idA = sas[3].id, idO = bf.id, dt = Telbevex.Base.Objects.DataAtt.DataTypes.String,
            v = src.FileExtension,
        };
        // The integer IsCompressed maps to a boolean: 0 is false, and any other value, such as 1
        // or 2, is true.
        sas[4].DataRec = new Telbevex.Base.Objects.DataRec
        {
            idA = sas[4].id, idO = bf.id, dt = Telbevex.Base.Objects.DataAtt.DataTypes.Boolean,
            v = src.IsCompressed != 0,
        };

        return bf;
    }

    // ─────────────────────────────────────────────────────────────────────
    //  Connection edges — wiring / block.
    // ─────────────────────────────────────────────────────────────────────

    public static List<Telbevex.Base.External.XHighLevelConn> ToLegacyXHighLevelConns(
        IEnumerable<AeXHighLevelConnRow>? rows)
    {
        // Produces one legacy row per input row, in input order. Null descriptions become empty
        // strings, and ids, Position and Side are copied unchanged.
        var result = new List<Telbevex.Base.External.XHighLevelConn>();
        if (rows == null) return result;
        foreach (var r in rows)
        {
            result.Add(new Telbevex.Base.External.XHighLevelConn
            {
                Component_Description          = r.ComponentDescription ?? string.Empty,
                Component_id                   = r.ComponentId,
                Component_idSubType            = r.ComponentIdSubType,
                Connector_Description          = r.ConnectorDescription ?? string.Empty,
                Connector_id                   = r.ConnectorId,
                Connector_idSubType            = r.ConnectorIdSubType,
                HighLevelConnection_id         = r.HighLevelConnectionId,
                OppositeComponent_Description  = r.OppositeComponentDescription ?? string.Empty,
                OppositeComponent_id           = r.OppositeComponentId,
                Position                       = r.Position,
                Side                           = r.Side,
            });
        }
        return result;
    }

    /// <summary>
    /// Carries the same eleven fields as ToLegacyXHighLevelConns plus the low-level,
    /// connection-point and wire fields. Every string field defaults to empty when null.
    /// </summary>
    public static List<Telbevex.Base.External.XLowLevelConn> ToLegacyXLowLevelConns(
        IEnumerable<AeXLowLevelConnRow>? rows)
    {
        var result = new List<Telbevex.Base.External.XLowLevelConn>();
        if (rows == null) return result;
        foreach (var r in rows)
        {
            result.Add(new Telbevex.Base.External.XLowLevelConn
            {
                Component_Description              = r.ComponentDescription ?? string.Empty,
                Component_id                       = r.ComponentId,
                Component_idSubType                = r.ComponentIdSubType,
                Connector_Description              = r.ConnectorDescription ?? string.Empty,
                Connector_id                       = r.ConnectorId,
                Connector_idSubType                = r.ConnectorIdSubType,
                HighLevelConnection_id             = r.HighLevelConnectionId,
                OppositeComponent_Description      = r.OppositeComponentDescription ?? string.Empty,
                OppositeComponent_id               = r.OppositeComponentId,
                Position                           = r.Position,
                Side                               = r.Side,
                Component_LowLevel_id              = r.ComponentLowLevelId,
                Component_ConnPnt_Description      = r.ComponentConnPntDescription ?? string.Empty,
                Component_ConnPnt_HasGroupings     = r.ComponentConnPntHasGroupings,
                Component_ConnPnt_id               = r.ComponentConnPntId,
                ConnectorWire_id                   = r.ConnectorWireId,
                ConnectorWire_Description          = r.ConnectorWireDescription ?? string.Empty,
                ConnectorWire_Marker               = r.ConnectorWireMarker ?? string.Empty,
                ConnectorWire_isSingleWire         = r.ConnectorWireIsSingleWire,
                LowLevelConnection_id              = r.LowLevelConnectionId,
                OppositeComponent_ConnPnt_Description = r.OppositeComponentConnPntDescription ?? string.Empty,
                OppositeComponent_ConnPnt_id       = r.OppositeComponentConnPntId,
            });
        }
        return result;
    }

    // ─────────────────────────────────────────────────────────────────────
    //  Per-tab attribute projection.
    // ─────────────────────────────────────────────────────────────────────

    public static List<Telbevex.Base.Objects.DataAtt> ToLegacyDataAtts(
        IEnumerable<AeXObjAttRow>? rows,
        int xObjId)
    {
        // Each row becomes a DataAtt marked with the DAD object type. The integer DataType and
        // Category are cast straight to the legacy enums, so unknown numbers pass through as
        // unnamed enum values.
        var result = new List<Telbevex.Base.Objects.DataAtt>();
        if (rows == null) return result;
        foreach (var row in rows)
        {
            var da = new Telbevex.Base.Objects.DataAtt
            {
                id = row.AttId,
                B  = (int)Telbevex.Base.Objects.ObjTypes.DADXObj,
                C  = (Telbevex.Base.Objects.DataAtt.DataTypes)row.DataType,
                D  = row.Description ?? string.Empty,
                E  = (Telbevex.Base.Objects.DataAtt.Category)row.Category,
            };
            // The DataRec takes its attribute id and data type from the DataAtt, and its owner id
            // from xObjId, so the caller decides which object the values belong to. DataId becomes
            // idD.
            da.DataRec = new Telbevex.Base.Objects.DataRec
            {
                idA = row.AttId,
                idO = xObjId,
                idD = row.DataId,
                dt  = da.C,
                v   = row.Value,
            };
            result.Add(da);
        }
        return result;
    }

    /// <summary>
    /// Relationships tab composite deep-map.
    /// Three AE-side collections each project to their legacy shape;
    /// the tree branch then walks parent-by-id to populate children.
    /// </summary>
    public static Telbevex.Base.Objects.Dad.Relationships ToLegacyRelationships(
        AeXObjRelationshipsDto src, int objId)
    {
        // The relationships object is created with the owning object's id, and its three
        // collections are filled independently. A null or empty source collection leaves the
        // matching legacy collection untouched.
        var rel = new Telbevex.Base.Objects.Dad.Relationships(objId);

        // ContainedChildren — flat ICollection on DTO, just project each
        var contained = src.ContainedChildren;
        if (contained != null && contained.Count > 0)
        {
            foreach (AeContainedChildRow c in contained)
            {
                // Rows without an Obj are skipped. The row's location and type labels are written
                // onto the child afterwards, because ToLegacyXObj leaves them unset.
                if (c.Obj == null) continue;
                var child = ToLegacyXObj(c.Obj);
                if (child == null) continue;
                child.LocationString = c.LocationString ?? string.Empty;
                child.TypeString     = c.TypeString     ?? string.Empty;
                rel.ContainedChildren.Add(child);
            }
        }

        // LayerLinks — ICollection<RelationshipsLayerRow> with parallel Items/Locations/Types ICollections
        var layers = src.LayerLinks;
        if (layers != null && layers.Count > 0)
        {
            foreach (AeRelationshipsLayerRow layer in layers)
            {
                // Items, ItemLocations and ItemTypes are parallel lists matched by index, and the
                // item list alone sets how many entries are built.
                var legacyLayer = new Telbevex.Base.Objects.Dad.Relationships_Layer(layer.LayerId, layer.LayerName ?? string.Empty);
                var itemList   = layer.Items?.ToList()         ?? new List<AeRelationshipsItemRow>();
                var locationsList = layer.ItemLocations?.ToList() ?? new List<string>();
                var typesList     = layer.ItemTypes?.ToList()     ?? new List<string>();
                for (var idx = 0; idx < itemList.Count; idx++)
                {
                    var row    = itemList[idx];
                    // A shorter or null location or type list pads with empty strings. With three
                    // items and one location, the second and third items get an empty location.
                    var loc    = idx < locationsList.Count ? (locationsList[idx]  ?? string.Empty) : string.Empty;
                    var type   = idx < typesList.Count     ? (typesList[idx]      ?? string.Empty) : string.Empty;
                    var xObj   = MakeLegacyXObjForTreeRow(row);
                    legacyLayer.Items.Add(new Telbevex.Base.Objects.Dad.Relationships_Item(xObj, type, loc));
                }
                rel.LayerLinks.Add(legacyLayer);
            }
        }

        // TreeNodes — flat ICollection with IdParent.
        var nodes = src.TreeNodes;
        if (nodes != null && nodes.Count > 0)
        {
            // The first pass builds one Relationships_Item per row, keyed by XObjId, so the second
            // pass can find any parent regardless of row order.
            var byId = new Dictionary<int, Telbevex.Base.Objects.Dad.Relationships_Item>(nodes.Count);
            foreach (var r in nodes)
            {
                var xObj = MakeLegacyXObjForTreeRow(r);
                var item = new Telbevex.Base.Objects.Dad.Relationships_Item(xObj, string.Empty, string.Empty)
                {
                    Depth       = r.Depth,
                    HasChildren = r.HasChildren,
                    idParent    = r.IdParent,
                };
                // If two rows share an XObjId, the later row's item replaces the earlier one in
                // the map, and both rows then resolve to that same item.
                byId[xObj.id] = item;
            }

            // Category 5 keeps the flat list; otherwise nest by parent id.
            if (src.DadCategoryId == 5)
            {
                // Flat mode adds every node at the top level in source order, ignoring IdParent,
                // although each item still records its idParent and depth.
                foreach (var row in nodes)
                    rel.TreeNodes.Add(byId[row.XObjId]);
            }
            else
            {
                foreach (var row in nodes)
                {
                    // A node goes under its parent when IdParent is non-zero and that parent is
                    // among the rows; otherwise it becomes a root. Example: rows A (parent 0), B
                    // (parent A) and C (parent 99, absent) give roots A and C, with B in
                    // A.ChildNodes.
                    var item = byId[row.XObjId];
                    if (row.IdParent == 0 || !byId.TryGetValue(row.IdParent, out var parent))
                    {
                        rel.TreeNodes.Add(item);
                        continue;
                    }
                    // ChildNodes is created on the first child only, so items that receive no
                    // children get no collection from this code.
                    parent.ChildNodes ??= new System.Collections.ObjectModel.ObservableCollection<Telbevex.Base.Objects.Dad.Relationships_Item>();
                    parent.ChildNodes.Add(item);
                }
            }
        }

        return rel;
    }

    /// <summary>
    /// Tree and layer rows take E from IdTeam, as the load-path overload does. They carry no
    /// Project or label strings.
    /// </summary>
    private static Telbevex.Base.External.XObj MakeLegacyXObjForTreeRow(AeRelationshipsItemRow row) => new()
    {
        id    = row.XObjId,
        A     = Telbevex.Base.Objects.ObjTypes.DADXObj,
        B     = row.IdType,
        C     = row.IdSubType,
        D     = row.Description ?? string.Empty,
        E     = row.IdTeam,
    };

    // ─────────────────────────────────────────────────────────────────────
    //  Kedge-side DadObjectWrapper.
    // ─────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Project a <see cref="AeLinkedThingDto"/> to a legacy
    /// <see cref="Telbevex.Base.CompositeObjects.DadObjectWrapper"/>:
    /// builds an <see cref="Telbevex.Base.External.XObj"/> from the
    /// <c>Thing</c> envelope, then walks <c>SystemAtts</c> and
    /// <c>KedgeAtts</c> to project summary-section
    /// <see cref="Telbevex.Base.Objects.DataAtt"/> rows with sequential ids.
    /// </summary>
    public static Telbevex.Base.CompositeObjects.DadObjectWrapper? BuildKedgeWrapper(AeLinkedThingDto? resp)
    {
        // Both a null response and a null Thing give null.
        AeGenericObj? th = resp?.Thing;
        if (th == null) return null;

        // Unlike the other XObj builders, A is not set here. B to E come from the generic object's
        // fields of the same names.
        var obj = new Telbevex.Base.External.XObj
        {
            id  = th.Id,
            B   = th.B,
            C   = th.C,
            D   = th.D ?? string.Empty,
            E   = th.E,
        };

        // Sequential attribute ids, starting at 1.
        int seqId = 1;

        // System attributes — skip the blob manifest.
        if (resp!.SystemAtts != null)
        {
            // System attributes take ids 1, 2, … in order, and Kedge attributes continue from the
            // last one. With three system attributes, one of them the blob manifest, plus two
            // Kedge attributes, the ids are 1, 2, 3 and 4.
            foreach (AeSystemAtt kedgeSa in resp.SystemAtts)
            {
                AeSystemAttDefinition? def = kedgeSa.Definition;
                // Entries without a definition, and the manifest entry matched by name ignoring
                // case, are skipped and do not consume an id.
                if (def == null || string.Equals(def.Name, "blob-manifest", StringComparison.OrdinalIgnoreCase))
                    continue;

                // Every entry is stored as a string in the external summary section. It is
                // labelled by DisplayName when set, otherwise by Name.
                var da = new Telbevex.Base.Objects.DataAtt
                {
                    id = seqId++,
                    B  = (int)Telbevex.Base.Objects.ObjTypes.DADXObj,
                    C  = Telbevex.Base.Objects.DataAtt.DataTypes.String,
                    D  = string.IsNullOrEmpty(def.DisplayName) ? (def.Name ?? string.Empty) : def.DisplayName,
                    E  = Telbevex.Base.Objects.DataAtt.Category.ExternalSummary,
                };
                // idA keeps the definition's id rather than the sequential one. A missing DataRec
                // gives idD 0 and a null value.
                da.DataRec = new Telbevex.Base.Objects.DataRec
                {
                    idA = def.Id,
                    idO = obj.id,
                    idD = kedgeSa.DataRec?.RowId ?? 0,
                    dt  = da.C,
                    v   = kedgeSa.DataRec?.Value?.Raw,
                };
                obj.SummaryAtts.Add(da);
            }
        }

        // KEDGE attributes — skip the blob manifest.
        if (resp.KedgeAtts != null)
        {
            foreach (AeLinkedThingKedgeAtt k in resp.KedgeAtts)
            {
                // SchemaAttId is compared with the manifest name ignoring case, and skipped rows
                // do not consume an id.
                if (string.Equals(k.SchemaAttId, "blob-manifest", StringComparison.OrdinalIgnoreCase))
                    continue;

                var da = new Telbevex.Base.Objects.DataAtt
                {
                    id = seqId++,
                    B  = (int)Telbevex.Base.Objects.ObjTypes.DADXObj,
                    C  = Telbevex.Base.Objects.DataAtt.DataTypes.String,
                    D  = string.IsNullOrEmpty(k.Label) ? (k.SchemaAttId ?? string.Empty) : k.Label,
                    E  = Telbevex.Base.Objects.DataAtt.Category.ExternalSummary,
                };
                // Kedge attributes have no separate definition id, so idA reuses the sequential id
                // and idD is fixed at 0.
                da.DataRec = new Telbevex.Base.Objects.DataRec
                {
                    idA = da.id,
                    idO = obj.id,
                    idD = 0,
                    dt  = da.C,
                    v   = k.Value,
                };
                obj.SummaryAtts.Add(da);
            }
        }

        // Only Obj is set; the tab lists keep the wrapper's defaults.
        return new Telbevex.Base.CompositeObjects.DadObjectWrapper
        {
            Obj = obj,
        };
    }

    // ─────────────────────────────────────────────────────────────────────
    //  Item-form binding support
    // ─────────────────────────────────────────────────────────────────────

    /// <summary>
    /// JSON-bridges a generated AE DTO into a legacy type via Newtonsoft
    /// with a serialise + deserialise round-trip.  Returns null when
    /// the source is null.
    /// </summary>
    public static T? RoundTripJson<T>(object? source) where T : class
    {
        // The source is serialised to JSON and read back as T, so only members whose JSON names
        // line up with T are carried over. A Newtonsoft error in either step propagates to the
        // caller.
        if (source == null) return null;
        return Converter.DeserializeObject<T>(Converter.SerializeObject(source));
    }
}
