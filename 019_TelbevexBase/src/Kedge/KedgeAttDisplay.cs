namespace Telbevex.Base.Kedge
{
    /// <summary>
    /// Display representation of a single thing attribute.
    /// Self-sufficient: carries all information needed for rendering.
    /// </summary>
    /// <param name="Label"> Attribute label.</param>
    /// <param name="Value"> Attribute value.</param>
    /// <param name="Type"> Emitted R4 type suffix.</param>
    /// <param name="IsFilePath"> Whether value should render as a file link.</param>
    /// <param name="IsSummary"> Whether attribute is summary.</param>
    /// <param name="Group"> Display group name.</param>
    /// <param name="Order"> Display order within group.</param>
    /// <param name="SchemaAttId"> Schema attribute identifier.</param>
    /// <param name="RawValue"> Raw unformatted value.</param>
    /// <param name="PickListValues"> Allowed pick-list values.</param>
    public sealed record KedgeAttDisplay(string Label, string Value, string Type, bool IsFilePath, bool IsSummary, string Group, int Order, string? SchemaAttId = null, string? RawValue = null, string? PickListValues = null);
}
