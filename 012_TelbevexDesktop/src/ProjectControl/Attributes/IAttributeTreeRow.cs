namespace Telbevex.Desktop.ProjectControl.Attributes
{
    // Contract a row control of the attribute-tree screen fulfills: it carries the node it shows.
    public interface IAttributeTreeRow
    {
        /// <summary>
        /// Nullable, because a row may not hold a node.
        /// </summary>
        AttributeTreeNode? Node { get; set; }
    }
}
