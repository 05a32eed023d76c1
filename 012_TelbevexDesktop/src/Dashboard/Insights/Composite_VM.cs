using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Telbevex.Base.ViewModels.Pivot;
using Telbevex.UI.Core;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;

namespace Telbevex.Desktop.Dashboard.Insights {
	public class Composite_VM {
		#region Declared variables

		public PivotCore_VM top_level_core { get; private set; } 
		public ActivitySubsetDefinition_VM subset { get; private set; }

		public List<CompositeResult_VM> results { get; set; }

		#endregion Declared variables

		#region Constructors

		public Composite_VM(ActivitySubsetDefinition_VM subset) {
			this.subset = subset;
		}

		#endregion Constructors


		#region Public Methods

		/// <summary>
		/// The iteration starts at 1 for a single scoped node and at 2 when there are several, so
		/// multiple roots get numbered ref indexes from the start.
		/// </summary>
		public async Task ProcessNodesIntoResults(Dispatcher dispatcher ) {
			int iteration = 1;
			if (subset.scopedNodes.Count > 1) {
				iteration++;
			}
			// Results are rebuilt on every call, in pre-order: each node is added before its
			// children.
			results = new List<CompositeResult_VM>();
			// A scoped output node, when present, replaces the whole scoped node list as the
			// single starting point.
			if ( subset.sso != null && subset.sso.OutputScopedNode != null ) {
				await ProcessNode(dispatcher,(PivotNodeWPF_VM)subset.sso.OutputScopedNode, "", 1, 1 );
			} else {
				int rootRefIndex = 1;
				foreach (PivotNodeWPF_VM pivotNode in subset.scopedNodes) {
					await ProcessNode(dispatcher,pivotNode, "", rootRefIndex++, iteration);
				}
			}
		}


		#endregion Public Methods

		async Task ProcessNode(Dispatcher dispatcher, PivotNodeWPF_VM parentNode, string parentRefIndex, int thisRefIndex, int iteration) {

			string thisRefIndexString = "";

			// Ref indexes work like this: iteration 1 gives "", iteration 2 gives "3", and deeper
			// levels give "parent.child", for example "2.3".
			if (iteration == 1) {
				// Level 1 is special - we want to include the root node
				thisRefIndexString = "";
			} else if (iteration == 2) {
				thisRefIndexString = $"{thisRefIndex}";
			} else {
				thisRefIndexString = $"{parentRefIndex}.{thisRefIndex}";
			}

			// Is this a leaf level or a branch level?
			bool isLeafLevel = false;
			int PivotTreeDepth = subset.core.pt.Levels.Count;
			int thisNodeDepth = parentNode.Level;
			// Only iteration 1 nodes above the last pivot level recurse, so recursion never goes
			// past iteration 2.
			if ( iteration < 2  &&  thisNodeDepth <= PivotTreeDepth - 1 ) {
				isLeafLevel = true;
			}

			// The result's isFinalDepth is the inverse of isLeafLevel, so recursed nodes are
			// marked as not final.
			CompositeResult_VM result_vm = new CompositeResult_VM(parentNode,(!isLeafLevel)) { ref_index = thisRefIndexString, iteration = iteration };
			results.Add(result_vm);

			if ( isLeafLevel ) {
				int childRefIndex = 1;
				object dummy = null;
				if (!parentNode.ChildrenLoaded || dummy == null) {
					// Reset the CE Tables
					parentNode.KeptTempTable = null;
					// The kept table is cleared and keeping is re-enabled before loading, so
					// LoadChildren fills a fresh table that the count fetch then reads.
					parentNode.KeepTempTable = true;

					// Load and refresh children
					await parentNode.LoadChildren(subset.core, dispatcher);

					// When the children and temp tables are loaded, fill up the state counts
					await parentNode.FetchStateCountsForNodeAndChildren( subset.core, parentNode.KeptTempTable, subset.filter.VisibleActivityStates, subset.core.GroupedActivityStates );
				}

				// Process children
				foreach (PivotNodeWPF_VM child in parentNode.Children) {
					// childRefIndex is 1-based and follows the order of Children.
					await ProcessNode(dispatcher,child, thisRefIndexString, childRefIndex, iteration + 1);
					++childRefIndex;
				}
			} else {
				// Reset the CE Tables
				parentNode.KeptTempTable = null;
				parentNode.KeepTempTable = true;

				// Load and refresh children
				await parentNode.LoadChildren(subset.core, dispatcher);

				// When the children and temp tables are loaded, fill up the state counts
				if ( parentNode.StateCount == null || parentNode.StateCount.Count == 0 ) {
					// Counts are fetched only when the node has none yet, so existing counts
					// survive a reload.
					await parentNode.FetchStateCountsForNodeAndChildren(subset.core, parentNode.KeptTempTable, subset.filter.VisibleActivityStates, subset.core.GroupedActivityStates);
				}
			}
		}


	} // End Composite_VM
} // End namespace Telbevex.Desktop.Dashboard.Insights
