/*
 * Every method here carries out one object operation in one of two ways, chosen by
 * pipeline.ConnMethod: through the remote API client (pipeline.api) or directly against the
 * database (pipeline.db). Each method first rejects a null pipeline and awaits
 * RefreshTokenIfNeeded before branching. API results pass through the A2B_Obj converters, so
 * callers receive the same Obj and DataAtt models on either path. Blocking calls are wrapped in
 * Task.Run so they run on the thread pool while the caller awaits.
 */
using Telbevex.Base.Objects;
using Telbevex.Ext.ADO.Extensions;
using Telbevex.Ext.ADO.Master;
using Telbevex.Ext.ADO.SP;
using Telbevex.TrafficRouter.Base;
using Telbevex.TrafficRouter.Base.A2B_Core;

namespace Telbevex.TrafficRouter.DesktopTelbevex;

public static class ObjCalls
{
    /// <summary>
    /// Loads the object with the given id. On the ADO path a missing id throws, and so does any
    /// type other than URL, Bookmark, TelbevexFile or Table. On the API path the result is
    /// converted by A2B_Obj.Go without that type check here.
    /// </summary>
    public static async Task<Obj> LoadObjAsync(PipelineDesktopTelbevex pipeline, int id)
    {
        if (pipeline is null)
        {
            throw new ArgumentNullException();
        }

        // This runs before the switch, so it happens for ADO connections as well as API ones.
        await pipeline.RefreshTokenIfNeeded();

        switch (pipeline.ConnMethod)
        {
            case PipelineBase.ConnMethods.API:
                return A2B_Obj.Go(await Task.Run(() => pipeline.api.ObjCallsGetNew_GETAsync(pipeline.currentUser.id, 0, 0, id)));
            
            case PipelineBase.ConnMethods.ADO:
                Obj o = EObj.GetNewObj(pipeline.db, id);
                if (o == null)
                {
                    throw new InvalidOperationException($"Requested object {id} not found in this resource.");
                }

                // The object's system data records are filled from the database before its type is
                // checked.
                EObj.LoadAndPopulateSystemDataRecs_backendOnly(o, pipeline.db);
                if (o.A is not (ObjTypes.URL or ObjTypes.Bookmark or ObjTypes.TelbevexFile or 
                        ObjTypes.Table))
                {
                    throw new InvalidOperationException("Invalid object type to be loaded from this resource.");
                }
                return o;
            
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Creates an object from a to e and returns it together with its new id and system attributes.
    /// The value a is cast to ObjTypes, so it must be a valid object type.
    /// </summary>
    public static async Task<Obj> CreateAndGetSystemAtts(PipelineDesktopTelbevex pipeline, int a, int b, int c,
        string d, int e)
    {
        if (pipeline is null)
        {
            throw new ArgumentNullException();
        }

        await pipeline.RefreshTokenIfNeeded();

        switch (pipeline.ConnMethod)
        {
            case PipelineBase.ConnMethods.API:
                return A2B_Obj.Go(await Task.Run(() =>
                    pipeline.api.ObjCallsCreateAndGetSystemAtts_PUTAsync(pipeline.currentUser.id, 0, 0, a, b, c, d, e)));

            case PipelineBase.ConnMethods.ADO:
                // The result's Item1 is the new id and Item2 the system attributes; both are read
                // below.
                var x = await Task.Run(() =>
                    EObj.AddAndReturnIdAndSystemData(pipeline.db, pipeline.currentUser.id, a, b, c, d, e));

                // ObjFromType picks the Obj form for the type, and B to E are copied from the
                // arguments rather than read back from the database.
                var o = Obj.ObjFromType((ObjTypes)a);
                o.id = x.Item1;
                o.B = b;
                o.C = c;
                o.D = d;
                o.E = e;
                o.SystemAtts = x.Item2;
                return o;
            
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Both paths store the records in o.SystemAtts and return them. When the API returns null, the
    /// method returns null and o.SystemAtts is left as it was.
    /// </summary>
    public static async Task<List<DataAtt>?> GetSystemDataRecs(PipelineDesktopTelbevex pipeline, Obj o)
    {
        if (pipeline is null)
        {
            throw new ArgumentNullException();
        }

        await pipeline.RefreshTokenIfNeeded();

        switch (pipeline.ConnMethod)
        {
            case PipelineBase.ConnMethods.API:
                IList<TrafficRouter.BaseCore.Telbevex_Base_Objects_DataAtt>? lst1 =
                    await Task.Run(() => pipeline.api.ObjCallsGetSystemDataRecs_GETAsync(pipeline.currentUser.id,
                        0, 0, o.id, (int)o.A));    
                
                
                if (lst1 is not null)
                {
                    List<DataAtt> lst = new();
                    foreach (var x in lst1)
                    {
                        // GetDab converts each API record in turn, so the original order is kept.
                        lst.Add(A2B_Obj.GetDab(x));
                    }

                    o.SystemAtts = lst;
                    return lst;        
                }
                return null;
            
            case PipelineBase.ConnMethods.ADO:
                await Task.Run(() => EObj.LoadAndPopulateSystemDataRecs_backendOnly(o, pipeline.db));
                return o.SystemAtts;
            
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// On the ADO path this loads the object, then prepares it and deletes it, so the object is
    /// removed rather than only prepared. A connection method other than API or ADO does nothing
    /// here.
    /// </summary>
    public static async Task PrepareForDeleteAsync(PipelineDesktopTelbevex pipeline, int o_id)
    {
        if (pipeline is null)
        {
            throw new ArgumentNullException();
        }
        await pipeline.RefreshTokenIfNeeded();

        switch (pipeline.ConnMethod)
        {
            case PipelineBase.ConnMethods.API:
                await Task.Run(() => pipeline.api.ObjCallsPrepareForDelete_PUTAsync(pipeline.currentUser.id, 0, 0, o_id));
                break;
            
            case PipelineBase.ConnMethods.ADO:
                var dh = new Ext.ADO.Deletions.DeleteHelperMaster();
                var _obj = await Task.Run(() => EObj.GetNewObj(pipeline.db, o_id));
                // Both steps use one DeleteHelperMaster instance, prepare first and then delete.
                await Task.Run(() => dh.PrepareForDelete(_obj, pipeline.db)); 
                await Task.Run(() => dh.Delete(pipeline.db));
                break;
        }
    }

    /// <summary>
    /// Sets field C of object id to new_value. The ADO path goes through AdminOnlyCalls.ObjUpdateC.
    /// </summary>
    public static async Task UpdateC(PipelineDesktopTelbevex pipeline, int id, int new_value)
    {
        if (pipeline is null)
        {
            throw new ArgumentNullException();
        }
        await pipeline.RefreshTokenIfNeeded();

        switch (pipeline.ConnMethod)
        {
            case PipelineBase.ConnMethods.API:
                await Task.Run(() => pipeline.api.ObjCallsUpdateC_PUTAsync(pipeline.currentUser.id, id, new_value));
                break;
            
            case PipelineBase.ConnMethods.ADO:
                await Task.Run(() => AdminOnlyCalls.ObjUpdateC(pipeline.db, id, new_value));
                break;
            
            default:
                throw new InvalidOperationException();
        }
    }
}
