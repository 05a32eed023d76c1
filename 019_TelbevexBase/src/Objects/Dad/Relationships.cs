using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telbevex.Base.External;

namespace Telbevex.Base.Objects.Dad
{
    /// <summary>
    /// The relationships of one world object: the members of its saved layout, the objects linked
    /// to it grouped by layer, and the folder tree it sits in.
    /// </summary>
    public class Relationships
    {
        public int ObjId { get; set; }

        public List<XObj> ContainedChildren { get; set; } = new List<XObj>();

        public List<Relationships_Layer> LayerLinks { get; set; } = new List<Relationships_Layer>();

        /// <summary>
        /// Either the roots of a nested tree (children in ChildNodes) or one flat list where each
        /// node names its parent in idParent.
        /// </summary>
        public List<Relationships_Item> TreeNodes { get; set; } = new List<Relationships_Item>();

        public Relationships(int objId)
        {
            ObjId = objId;
        }
    }

    /// <summary>
    /// The objects linked to an object on one layer.
    /// </summary>
    public class Relationships_Layer
    {
        public int Layer_id { get; set; }
        public string Layer_Name { get; set; }
        public List<Relationships_Item> Items { get; set; } = new List<Relationships_Item>();

        public Relationships_Layer(int id, string name)
        {
            Layer_id = id;
            Layer_Name = name;
        }
    }

    /// <summary>
    /// One related object, with its type and location hierarchies as text, and its place in the
    /// folder tree.
    /// </summary>
    public class Relationships_Item
    {
        /// <summary>Separator between the names of a hierarchy, e.g. "Site \ Building \ Pump 4".</summary>
        public const string HierarchySeparator = " \\ ";

        public XObj xobj { get; set; }
        public string Type { get; set; }
        public string Location { get; set; }
        public string IconName { get; set; }
        public int Depth { get; set; }
        public bool HasChildren { get; set; }
        public int idParent { get; set; }

        /// <summary>Null for a node that has no children, or in the flat shape.</summary>
        public ObservableCollection<Relationships_Item> ChildNodes { get; set; }

        /// <summary>The object's name.</summary>
        public string D => xobj?.D;

        public Relationships_Item(XObj xobj, string type, string location)
        {
            this.xobj = xobj;
            Type = type;
            Location = location;
            IconName = xobj == null ? null : XObj.GetIconName(DbConnInfo.Category.DAD_v14, xobj.B, xobj.C);
        }

        /// <summary>
        /// v13 (nested shape): this node's name, then its first child's, and so on down, stopping
        /// at the object itself (objId) or at a node without children.
        /// </summary>
        public string GetHierarchyOfFirstChildNodes_v13(int objId)
        {
            var names = new List<string>();
            var node = this;
            // The depth cap stops a ChildNodes chain that loops back on itself.
            for (int depth = 0; node != null && depth < 64; depth++)
            {
                names.Add(node.D);
                if (node.xobj?.id == objId) break;
                node = node.ChildNodes != null && node.ChildNodes.Count > 0 ? node.ChildNodes[0] : null;
            }
            return string.Join(HierarchySeparator, names);
        }

        /// <summary>
        /// v14 (flat shape): the names below this node, following the first node in treeNodes
        /// whose idParent is the current node's id, down to a node with none.
        /// </summary>
        public string GetHierarchyOfFirstChildNodes_v14(List<Relationships_Item> treeNodes)
        {
            var names = new List<string>();
            var node = this;
            for (int depth = 0; depth < 64; depth++)
            {
                int id = node.xobj?.id ?? 0;
                if (id == 0) break;
                node = treeNodes?.Find(n => n.idParent == id);
                if (node == null) break;
                names.Add(node.D);
            }
            return string.Join(HierarchySeparator, names);
        }
    }
}
