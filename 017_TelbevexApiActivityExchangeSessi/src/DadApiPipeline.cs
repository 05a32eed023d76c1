/*
 * Immutable record holding one PipelineActivityExchange as Pipe, adding no other members.
 */
namespace Telbevex.Api.ActivityExchange.Session;

public sealed record DadApiPipeline(PipelineActivityExchange Pipe)
{
}
