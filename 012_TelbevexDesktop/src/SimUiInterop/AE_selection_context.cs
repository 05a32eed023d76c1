namespace Telbevex.Desktop.SimUiInterop
{
    /// <summary>
    /// Explicit values start at 1, so the default value 0 is not a named member.
    /// </summary>
    public enum AE_selection_context
    {
        RulesetScope = 1,
        PivotTree_Attributes = 2,
        PivotTree_View = 3,
        AE_to_DAD_attribute_link = 4,
        AttributeSelfsourceLookup = 5, //added to support AE, topic=Self Source Lookup
        SelectFromHierarchy = 6 //this references other hierarchies, such as at Project or Product selection (for someone based in Org X and Team Y to only show attributes from that)
    }
}
