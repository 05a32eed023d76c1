/*
 * A tree node whose children are the teams linked to the current client and project. LoadChildren
 * fetches team tuples, clears the existing children and adds a child only for tuples whose
 * relationship flag marks it active. Each child comes from NewChildNode, so it inherits
 * OnlyApproved and its parent link.
 */
using Telbevex.Base;
using Telbevex.Base.CompositeObjects.Tuples;
using Telbevex.Base.Objects;
using Telbevex.Base.Rel;
using Telbevex.Base.ViewModels;
using Telbevex.TrafficRouter.DesktopTelbevex;
using Telbevex.WpfInterop;
using Telbevex.WpfInterop.Tree;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Telbevex.Desktop.DesktopTreeMVVM.SelectTeams
{
    public class SelectTeamsNode_VM : ObjNode_VM
    {
        public bool OnlyApproved { get; set; }

        public SelectTeamsNode_VM()
        {
        }

        public async override Task LoadChildren(GenericCore_VM core, object dispatcher)
        {
            // A node without children returns at once, without touching the loading counter.
            if (HasChildren == false)
                return;

            try
            {
                // The counter goes up before the fetch and down in finally, so it returns to its
                // previous value even when the fetch or building a child throws.
                core.NumberOfLoadingNodes = core.NumberOfLoadingNodes + 1;

                List<Tuple3_TeamRel_Client_TeamRel_Project_Team> results = await ProjAndTeamCalls.GetTeamsForClientProject(GeneralContext.pipeTelbevex, App.CurrentScopeContainer.captu.client.id, App.CurrentScopeContainer.captu.project.id, OnlyApproved);

                // Existing children are cleared only after the fetch returns, and a reload
                // replaces the children rather than adding duplicates.
                await ResetChildren(core, dispatcher);

                // A null result leaves the node with no children but still marks them as loaded.
                if (results != null)
                {
                    foreach (var tuple in results)
                    {
                        // Only rtB equal to 1 is accepted; any other value skips the tuple.
                        if (tuple.Item3.rtB == 1) //ACTIVE RELATIONSHIP
                        {
                            SelectTeamsNode_VM node = (SelectTeamsNode_VM)NewChildNode(core);
                            node.InitFromObj((WpfCore_VM)core, tuple.Item1);
                            await AddChild(dispatcher, node);
                        }

                    }

                }

                ChildrenLoaded = true;

            }
            finally
            {
                core.NumberOfLoadingNodes = core.NumberOfLoadingNodes - 1;

            }
        }


        public override GenericNode_VM NewChildNode(GenericCore_VM core)
        {
            SelectTeamsNode_VM newChildNode = new SelectTeamsNode_VM();
            newChildNode.Description = "Loading...";
            newChildNode.OnlyApproved = OnlyApproved;
            newChildNode.ParentNode = this;
            return newChildNode;
        }

    }
}
