using System;
using System.Threading.Tasks;
using Telbevex.Base.CompositeObjects;

namespace Telbevex.Base.ViewModels.LinkedData;

/// <summary>
/// Two-tier resolution for the Linked tab wrapper. The DAD read is tried first
/// for a DAD-shaped object when a reader is available; Kedge is the fallback
/// when that read fails or returns nothing.
/// </summary>
public static class LinkedObjectWrapperLoad
{
    /// <param name="isDadShape">Whether the object has the DAD server shape.</param>
    /// <param name="hasDadReader">Whether a DAD reader is available.</param>
    /// <param name="readDad">Reads the wrapper through the DAD path.</param>
    /// <param name="readKedge">Reads the wrapper through Kedge.</param>
    public static async Task<DadObjectWrapper?> ResolveAsync(
        bool isDadShape,
        bool hasDadReader,
        Func<Task<DadObjectWrapper?>> readDad,
        Func<Task<DadObjectWrapper?>> readKedge)
    {
        DadObjectWrapper? sw = null;
        if (isDadShape && hasDadReader)
        {
            // The DAD read runs only when both flags are true; otherwise Kedge is tried directly.
            try
            {
                sw = await readDad().ConfigureAwait(false);
            }
            catch (Exception)
            {
                sw = null;
            }
        }

        // A wrapper without an Obj is treated like no result and triggers the Kedge read.
        if (sw == null || sw.Obj == null)
        {
            sw = await readKedge().ConfigureAwait(false);
        }

        // Callers get either null or a wrapper whose Obj is set.
        if (sw == null || sw.Obj == null)
        {
            return null;
        }

        return sw;
    }
}
