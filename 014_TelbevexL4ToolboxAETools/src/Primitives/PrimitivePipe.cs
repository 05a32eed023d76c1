/*
 * Maps a tool's ToolDbTarget to a pipeline taken from the context's service container, paired with
 * the generated API's DbTarget value that primitive tools send with each call. AE pairs with V6,
 * Telbevex with ActivityExchange, and Kedge with DB_NONE. Any other value throws
 * ArgumentOutOfRangeException, so a new ToolDbTarget member needs a case here before any primitive
 * tool can use it.
 */
using Telbevex.Api.ActivityExchange.Client.Generated;
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.L4.Toolbox.Core;

namespace Telbevex.L4.Toolbox.AE.Tools.Primitives;

internal static class PrimitivePipe
{
    public static (PipelineActivityExchange Pipe, Telbevex_Api_ActivityExchange_Infrastructure_DbTarget Target) Resolve(
        ToolContext ctx, ToolDbTarget target)
    {
        switch (target)
        {
            case ToolDbTarget.AE:
                // Services are looked up on every call, and nothing is cached in this class.
                return (ctx.Services.Get<AeApiPipeline>().Pipe,
                        Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.V6);
            // The Telbevex (master) case takes the pipeline service itself rather than the Pipe property of a
            // wrapper, as the other two cases do.
            case ToolDbTarget.Telbevex:
                return (ctx.Services.Get<PipelineActivityExchange>(),
                        Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.ActivityExchange);
            case ToolDbTarget.Kedge:
                return (ctx.Services.Get<DadApiPipeline>().Pipe,
                        Telbevex_Api_ActivityExchange_Infrastructure_DbTarget.DB_NONE);
            default:
                throw new ArgumentOutOfRangeException(
                    nameof(target), target,
                    $"Primitive DbTarget '{target}' not yet wired in PrimitivePipe.");
        }
    }
}
