/*
 * Lists six selection contexts numbered one to six, so zero matches no named member.
 */
namespace Telbevex.Desktop.WorldUiInterop
{
    public enum AE_selection_context { RulesetScope = 1 , PivotTree_Attributes = 2 , PivotTree_View = 3 , AE_to_DAD_attribute_link = 4, AttributeSelfsourceLookup = 5, SelectFromHierarchy = 6 }
}
