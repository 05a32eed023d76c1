using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using Telbevex.Desktop.DesktopTreeMVVM.WBS;
using Telbevex.WpfInterop.Tree;

namespace Telbevex.Desktop.WBS.ProofCard
{
	public partial class WorkPackageProofCard
	{

		/// <summary>
		/// Entry point from the WBS panel — builds the card's VM from the WP node
		/// and its rollup data, then binds it as DataContext.
		/// </summary>
		public void Init(WBSNode_VM wpNode)
		{
			// Anything that is not a work package node leaves the card unchanged and keeps the
			// existing DataContext.
			if (wpNode?.Obj is not WorkPackage wp)
			{
				return;
			}

			// Task group = the container directly above this WP in the tree.
			string taskGroup = "";
			string taskGroupName = "";
			ObjNode_VM parent = wpNode.ParentNode as ObjNode_VM;
			if (parent != null)
			{
				// The path is built from the parent, so it names the container above the package,
				// joined with " / ".
				taskGroup = string.Join(" / ", parent.GetParentHierarchy(new List<string>()));
				taskGroupName = parent.Description ?? "";
			}

			// Built after the path is worked out; a node without a parent gets empty group
			// strings.
			DataContext = new WorkPackageProofCard_VM(wp, wpNode.Rollup, taskGroup, taskGroupName);
		}
	}
}
