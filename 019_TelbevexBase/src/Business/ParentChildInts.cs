/*
 * Turns a list of integers into a single chain of nodes, where each value becomes the only child
 * of the value before it and the first value is the root.
 */
using System.Collections.Generic;

namespace Telbevex.Base.Business
{
    public class ParentChildInts
    {
        public int id { get; set; }

        public List<ParentChildInts> children { get; set; }

        public ParentChildInts() { }

        public ParentChildInts(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// Returns null for a null or empty list. For [3, 7, 9] it builds 3 with child 7 with child
        /// 9, and the last node's children stays null rather than an empty list.
        /// </summary>
        public static ParentChildInts From_ids(List<int> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return null;
            }

            ParentChildInts root = null;
            ParentChildInts current = null;

            foreach (var id in ids)
            {
                if (root == null)
                {
                    root = new ParentChildInts(id);
                    current = root;
                }
                else
                {
                    current.children = new List<ParentChildInts>();
                    current.children.Add(new ParentChildInts(id));
                    // Moving current down keeps each new value attached to the deepest node.
                    current = current.children[0];
                }
            }

            return root;
        }
    }
}
