/*
 * Hosts the attribute consolidation window and its view model. The window is owned by the
 * application's main window. The view model delegates its Init to the find_vm list model it holds.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System;
using Material.Icons;
using Telbevex.Base;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.AE.Tools;
using Telbevex.L4.Toolbox.Core;
using Telbevex.UI.Core;
using Telbevex.UI.Core.Toolsets;
using Telbevex.Desktop.AppWorkflows;
using Telbevex.Desktop.ProjectControl.Attributes;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.ProjectControl.AttributeConsolidation
{
    public partial class AttributeConsolidationWindow : CustomChromeLibrary.CustomChromeWindow
    {
        #region Construction

        public AttributeConsolidationWindow()
        {
            // Owner is set before InitializeComponent, so the window is tied to the main window
            // from the start.
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }
        #endregion Construction

        #region Form Events and Handlers
        private void ColHeader_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion Form Events and Handlers
    }

    public class AttributeConsolidation_VM : Base_VM
    {

        public AttributeListExtended_VM find_vm { get; set; }

        public AttributeConsolidation_VM()
        {
        }

        public async Task Init()
        {
            // find_vm must be assigned before Init is called, or this line throws a
            // NullReferenceException.
            await find_vm.Init();
        }

    }
}
