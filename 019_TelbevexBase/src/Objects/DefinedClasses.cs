namespace Telbevex.Base.Objects;

/// <summary>
/// The world (dad) classes of a layer's views, as the view objects carry them in C and as
/// GetViewsForLayer takes them as view subtypes.
/// </summary>
public enum DefinedClasses
{
    din_PIVOT_LAYER_VIEW_COMPONENT = 1295,
    din_PIVOT_LAYER_VIEW_CONNECTORTYPE = 1342,
    din_PIVOT_LAYER_VIEW_REFLIBRARY = 1399,
    din_PIVOT_LAYER_VIEW_GROUPS = 1278,
    din_PIVOT_LAYER_VIEW_ORGANISE = 1843,
}
