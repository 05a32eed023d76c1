/*
 * Holds one insight result for a pivot node. The constructor builds a caption from the node's
 * ancestors. ProcessCharts loads the children and their state counts, then builds the pie and
 * horizontal bar view models. ProcessFinalDepth reloads the children as a final level and collects
 * their object ids. pie_vm, horiz_vm and ai_ids are set only by those methods, so read them after
 * awaiting the method.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Telbevex.Base.ViewModels.Pivot;
using Telbevex.UI.Core;
using Telbevex.Desktop.Dashboard.Insights.PieChart;
using Telbevex.Desktop.DesktopTreeMVVM.PivotWPF;
using Telbevex.Desktop.Spreadsheet.Editors;

namespace Telbevex.Desktop.Dashboard.Insights {
	public class CompositeResult_VM {
		#region Public Methods

		public List<int> ai_ids { get; set; }

		public int iteration { get; set; }

		public PivotNodeWPF_VM pn { get; private set; }

		public List<ColumnarRow> rows { get; set; }

		public string HeaderCaption { get; private set; }

		public string ref_index { get; set; }
		#endregion Public Methods


		#region Utility Properties

		public bool usePivotValue_for_Pie { get; set; }
		public bool isFinalDepth { get; set; }

		public HorizBar_VM horiz_vm { get; set; }
		public PieBase_VM pie_vm { get; set; }
		public Grid chartPage { get; set; }

		public CompositeResult_VM( PivotNodeWPF_VM pn, bool isFinalDepth ) {
			this.pn = pn;
			this.isFinalDepth = isFinalDepth;

			if (pn != null) {
				HeaderCaption = "";
				PivotNodeWPF_VM _pn = pn;
				// Walks up from the node, putting each ancestor's non-empty description in front,
				// and stops before the root. For example, C under B under root A gives "B - C". A
				// node with no parent keeps an empty caption, and a null node leaves it null.
				if (_pn.ParentNode != null) {
					do {
						if (HeaderCaption.Length == 0) {
							HeaderCaption = _pn.Description;
						} else {
							if (_pn.Description.Length > 0) {
								HeaderCaption = _pn.Description + " - " + HeaderCaption;
							}
						}
						_pn = (PivotNodeWPF_VM)_pn.ParentNode;
					} while (_pn.ParentNode != null);
				}
			}			
		}
		public async Task ProcessCharts(Dispatcher dispatcher) {

			// Returns before any chart is built, so for a childless node pie_vm and horiz_vm keep
			// their previous values, which are null on a fresh instance.
			if (!pn.HasChildren) {
				// Nothing to do
				return;
			}

			object dummy = null;
			if (!pn.IsLoaded || dummy == null) {
				// Reset the CE Tables
				pn.KeptTempTable = null;
				pn.KeepTempTable = true;

				// Load and refresh children
				await pn.LoadChildren(pn.Core, dispatcher);

				// When the children and temp tables are loaded, fill up the state counts
				if (!isFinalDepth) {
					await pn.FetchStateCountsForNodeAndChildren(pn.Core, pn.KeptTempTable, pn.Core.Filter.VisibleActivityStates, pn.Core.GroupedActivityStates);
				}
			}

			{
				// The state pie is always built because its grouped state counts also feed the bar
				// chart below, even when the pivot-value pie replaces it as pie_vm.
				Pie_ByStates_VM old_pie_vm = new Pie_ByStates_VM();
				old_pie_vm.stateCounts = PivotNode_VM.GetGroupedStateCounts(pn.StateCount, App.CurrentScopeContainer.GroupedActivityStates);
				await old_pie_vm.Refresh();

				if (usePivotValue_for_Pie && !isFinalDepth ) {
					var vm = new AllDashboards_VM();
					Pie_ByPivotValues_VM pie_vm = new Pie_ByPivotValues_VM( vm );
					pie_vm.pivotNodes = new List<PivotNode_VM>();
					foreach (PivotNode_VM node in pn.Children) {
						pie_vm.pivotNodes.Add(node);
					}
					await pie_vm.Refresh();
					this.pie_vm = pie_vm;
				} else {
					this.pie_vm = old_pie_vm;
				}


				horiz_vm = new HorizBar_VM();
				// Inserting each child at index 0 hands the bar chart the children in reverse
				// order: children X, Y, Z arrive as Z, Y, X.
				List<PivotNode_VM> backwards_child_nodes = new List<PivotNode_VM>();
				foreach (PivotNode_VM node in pn.Children) {
					backwards_child_nodes.Insert(0,node);
				}
				await horiz_vm.Refresh(dispatcher, old_pie_vm.stateCounts, backwards_child_nodes);
			}

		}

		public async Task ProcessFinalDepth( Dispatcher dispatcher ) {
			if ( rows == null ) {
				rows = new List<ColumnarRow>();
			}
			// The final-level flag is raised only around the reset and reload, then lowered again.
			// A node that is already final is only loaded if it is not loaded yet.
			if ( !pn.isFinalLevel ) {
				pn.isFinalLevel = true;
				await pn.ResetChildren(pn.Core, dispatcher, false);
				await pn.LoadChildren(pn.Core,dispatcher);
				pn.isFinalLevel = false;
			} else if ( !pn.IsLoaded ) {
				await pn.LoadChildren(pn.Core, dispatcher);
			}

			// Each call replaces the earlier list, with one id per loaded child in child order.
			ai_ids = new List<int>();
			foreach (PivotNode_VM child in pn.Children) {
				ai_ids.Add(child.Obj.id);
			}
		}


		#endregion Utility Properties

	} // End CompositeResult_VM
} // End namespace Telbevex.Desktop.Dashboard.Insights
