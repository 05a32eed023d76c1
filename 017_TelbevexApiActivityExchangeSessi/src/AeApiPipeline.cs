/*
 * Immutable record that wraps a single PipelineActivityExchange, exposed as its Pipe property.
 */
using Telbevex.Base.Objects;

namespace Telbevex.Api.ActivityExchange.Session;

public sealed record AeApiPipeline(PipelineActivityExchange Pipe)
{
}
