/*
 * Turns a selected pivot node into its chain of ancestors and then into readable path text.
 * GetScopedToNodesHierarchy walks up from the node; GetScopedToNodesStringArray turns each node
 * into a path line; GetScopeToNodesString joins those lines into one string. The topmost node, the
 * one with no parent, is never part of a chain or a path.
 */
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;
using Telbevex.Base.ViewModels.Pivot;
using Telbevex.UI.Core.Toolsets;
using Telbevex.WpfInterop.BaseContextFunctions;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using Button = System.Windows.Controls.Button;
using Environment = System.Environment;

namespace Telbevex.Desktop.MainInterface.CurrentContext
{
    public static class HelperClasses
    {
        public static List<PivotNode_VM> GetScopedToNodesHierarchy(PivotNode_VM scopedNode)
        {
            var scopedToNodes = new List<PivotNode_VM>();

            if(scopedNode == null)
                return scopedToNodes;

            // The starting node is always kept, even when it is the root itself. In that case its
            // parent is null, the loop never runs, and the result is just [root].
            scopedToNodes.Insert(0, scopedNode);

            PivotNode_VM userObjVM = (PivotNode_VM)scopedNode.ParentNode;
            // Stopping when the parent has no parent leaves the root out. For R -> A -> B, scoped
            // to B, this gives [A, B].
            while (userObjVM != null && userObjVM.ParentNode != null)
            {
                scopedToNodes.Insert(0, userObjVM);
                userObjVM = (PivotNode_VM)userObjVM.ParentNode;
            }

            return scopedToNodes;
        }

        public static List<string> GetScopedToNodesStringArray(List<PivotNode_VM> scopedToNodes)
        {
            var ScopedToNodesStringArray = new List<string>();

            if(scopedToNodes == null)
                return ScopedToNodesStringArray;

            foreach(var input in scopedToNodes)
            {
                var scopedStrArray = new List<string>();
                scopedStrArray.Add(input.Description);

                var parentNode = (PivotNode_VM)input.ParentNode;

                if(parentNode != null)
                {
                    // The same rule applies here, so the root's Description is never added. Under
                    // R -> A -> B, node B becomes " - A - B".
                    while(parentNode.ParentNode != null)
                    {
                        scopedStrArray.Insert(0, parentNode.Description);
                        parentNode = (PivotNode_VM)parentNode.ParentNode;
                    }
                }

                ScopedToNodesStringArray.Add(" - " + string.Join(" - ", scopedStrArray));
            }

            return ScopedToNodesStringArray;
        }


        public static string GetScopeToNodesString(List<string> ScopedToNodesStringArray)
        {
            // A single line is returned as it is. An empty list joins to "".
            if(ScopedToNodesStringArray.Count == 1)
                return ScopedToNodesStringArray[0];
            return String.Join(Environment.NewLine, ScopedToNodesStringArray) ?? "";
        }

    }
        
        
}
