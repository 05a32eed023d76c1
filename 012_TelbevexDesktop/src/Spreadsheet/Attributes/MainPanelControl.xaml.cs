/*
 * Attribute picker panel: when Apply is pressed it walks the checked nodes of the attribute tree
 * held in its DataContext and gathers the columns each node adds. Those columns are split into two
 * lists, world-data-source columns and all others, and passed to ApplyClicked handlers. The panel
 * stays disabled from the click until the handlers return.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Desktop.DesktopTreeMVVM.SpreadsheetAttributes;

namespace Telbevex.Desktop.Spreadsheet.Attributes
{
	public partial class MainPanelControl : UserControl
	{
		public MainPanelControl()
		{
			InitializeComponent();
			btnApply.Click += OnBtnApply_Click;
		}//eoc

		//--------------------------------
		public delegate void ApplyClickedEventHandler(object sender, ApplyClickedEventArgs e);
		public event ApplyClickedEventHandler ApplyClicked;

		//--------------------------------
		private void OnBtnApply_Click(object sender, RoutedEventArgs e)
		{
			this.IsEnabled = false;

			List<QueryAttributeBase> atts = new List<QueryAttributeBase>();
			List<QueryAttributeBase> reports = new List<QueryAttributeBase>();
			// DataContext must be an SSAttribsCore_VM whose root is an SSAttribsNode_VM; otherwise
			// the cast throws after the panel was disabled, and the re-enable below is never
			// reached.
			SSAttribsNode_VM tree_root_vm = (SSAttribsNode_VM) ( (SSAttribsCore_VM) this.DataContext ).TreeRoot_DataNode;
			List<SSAttribsNode_VM> checkedNodes = new List<SSAttribsNode_VM>();
			// The tree fills the list passed by ref with every checked node.
			tree_root_vm.GetCheckedNodes( ref checkedNodes );

			//	Collect by column key, first winner keeps its place and its role.
			//	This ONLY skips duplicates - everything actually ticked still comes through.
			var seen = new HashSet<string>();

			foreach ( var n in checkedNodes )
			{
				foreach ( var att in n.ColumnsToAdd() )
				{
					// HashSet.Add returns false for a key already held, so if two checked nodes
					// both add ColumnKey "X", only the first one's column is kept, in the list its
					// type picks.
					if ( !seen.Add( att.ColumnKey ) ) continue; //already collected
					if ( att.colType == QueryColumn.ColTypes.WorldDataSource )
						reports.Add( att );
					else
						atts.Add( att );
				}//next
			}//next

			// Handlers run synchronously here, before the panel is enabled again.
			ApplyClicked?.Invoke( this, new ApplyClickedEventArgs( atts, reports ) );

			this.IsEnabled = true;
		}//eom

	}//eoc
}//eons
