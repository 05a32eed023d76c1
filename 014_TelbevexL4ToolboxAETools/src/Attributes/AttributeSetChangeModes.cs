namespace Telbevex.L4.Toolbox.AE.Tools.Attributes;

/// <summary>
/// Attribute-set change mode constants.
/// </summary>
public static class AttributeSetChangeModes
{
    /// <summary>
    /// Values 1 to 4 identify the kind of change applied to an attribute set.
    /// </summary>
    public const int Add = 1;
    public const int Remove = 2;
    public const int Reorder = 3;
    public const int DeleteSet = 4;
}
