/*
 * View model for the spreadsheet-attribute tree that holds the query results, attribute rows and
 * column lists, and creates an expanded SSAttribsNode_VM root in its constructor. Setting Filter
 * raises the change notification and then passes the text to that root. Right-clicks go through a
 * single context menu that is built the first time it is needed.
 */
using System.Collections.Generic;

using Telbevex.Base.DataResults.SpreadsheetQuery;
using Telbevex.Base.Objects;
using Telbevex.Base.ViewModels;

using Telbevex.Desktop.ContextFunctions;

namespace Telbevex.Desktop.DesktopTreeMVVM.SpreadsheetAttributes
{
    public class SSAttribsCore_VM : WpfInterop.Tree.WpfCore_VM
    {
        public QueryResults Qr { get; set; }

        public List<WorldAttributeRow> Eqj_AttributeRows { get; set; }

        public bool IsKedge { get; set; }
        public List<QueryAttributeBase> SelectedAttribs { get; set; }
        public List<QueryColumn> SpreadsheetColumns { get; set; }
        public bool OffersExecutionTeamStatus { get; set; }

        public List<SheetTypeForm> TypeForms { get; set; } = new List<SheetTypeForm>();


        private string _Filter;
        public string Filter
        {
            get { return _Filter; }
            set
            {
                // The field is stored before ApplyFilter runs because ApplyFilter reads the Filter
                // property rather than the incoming value.
                _Filter = value;
                RaisePropertyChanged("Filter");
                ApplyFilter();
            }
        }

        public SSAttribsCore_VM()
        {
            CachedImages = new CachedImages();

            CustomNodeTemplateSelector =
                new SSAttribsTreeNodeTemplateSelector();

            TreeRoot_DataNode = new SSAttribsNode_VM()
            {
                IsExpanded = true,
                IsRootNode = true
            };
        }

        /// <summary>
        /// One menu instance is created on the first right-click and reused; each click only
        /// changes its node field before preparing the popup.
        /// </summary>
        SSAttribsContextMenu _menu = null;
        public async override void RaiseNodeRightClicked(GenericNode_VM node)
        {
            if (_menu == null)
                _menu = new SSAttribsContextMenu(this);

            _menu.node = node;
            if (await _menu.PrepForPopupAsync(new List<Obj>()))
                _menu.IsOpen = true;
        }

        public void ApplyFilter()
        {
            // If the root is not an SSAttribsNode_VM, the as-cast yields null and the filter is
            // not applied.
            var xnode = TreeRoot_DataNode as SSAttribsNode_VM;
            xnode?.ApplyFilter(Filter);
        }
    }
}
