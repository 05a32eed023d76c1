/*
 * Input naming a layer id and the view subtypes to request.
 */
namespace Telbevex.L4.Toolbox.Dad.Tools.Layers;

public sealed record GetViewsForLayerInput(int LayerId, IReadOnlyList<int> ViewSubTypes);
