/*
 * An empty record, so the list-models input carries no fields.
 */
namespace Telbevex.L4.Toolbox.AE.Tools.Model;

public sealed record ListModelsInput;
