/*
 * Window showing one object's details across four tabs that load lazily. Init must finish first:
 * it fetches the object's wrapper, builds the context menu and gives the tabs and menu button a
 * shared DADTab_VM. Selecting a tab calls LoadCurrentTab, which uses each tab's Tag as a loaded
 * flag. It shows a busy status, fills that tab's controls from the wrapper, then sets the title
 * and marks the tab loaded. Refresh clears all four flags and reloads only the selected tab.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;
using Telbevex.TrafficRouter.DesktopDAD;
using Telbevex.Base.CompositeObjects;
using static Telbevex.Desktop.GeneralControls.SimSummarySectionEditor.ObjectEditorContext;
using static Telbevex.Desktop.GeneralControls.WorkHistory.WorkHistoryListView;
using Telbevex.Base.External;
using System.ComponentModel;
using Telbevex.Desktop.SimUiInterop.SimObjectDetails.ContextFunctions;
using Telbevex.Base.Objects;
using Telbevex.Base;
using System.Linq;
using static Telbevex.Desktop.SimUiInterop.SimObjectDetails.SimObjectDetailsWindow;
using System.Reflection.Emit;
using static Telbevex.Desktop.GeneralControls.SchemaControl.SchemaControlContext;
using System.Xml.Schema;
using Telbevex.WpfInterop;
using Telbevex.Desktop.SimUiInterop.Connections;
using CustomChromeLibrary;
using Telbevex.Desktop.SimUiInterop.Relationships;
using Telbevex.Desktop.SimUiInterop.Relationships.ContainerChildren;
using Telbevex.Desktop.GeneralControls.WorkHistory;
using System.Runtime.CompilerServices;

namespace Telbevex.Desktop.SimUiInterop.SimObjectDetails
{
    public partial class SimObjectDetailsWindow : CustomChromeWindow
    {
        /// <summary>
        /// DataContext for the window; the busy status shown while a tab loads is driven through
        /// it.
        /// </summary>
        SimObjectDetailsWindow_VM _prog_vm = new SimObjectDetailsWindow_VM();

        public SimObjectDetailsWindow()
        {
            InitializeComponent();
            DataContext = _prog_vm;

            btnMenu.Click += OnBtnMenu_Click;
            tabsLeft.SelectionChanged += OnTabsLeft_SelectionChanged;
        }

        /// <summary>
        /// Both fields are set by Init and read by every tab loader and by the menu button, so
        /// neither may be used before Init completes.
        /// </summary>
        XObj xo = null!;
        SimObjectWrapper? sw = null!;
        public async Task Init(XObj xo)
        {
            this.xo = xo;
            sw = await SingleObjectCalls.PopulateSimObjectWrapper(GeneralContext.pipeDAD, xo.id);
            _menu = new ContextFunctions.Menu(sw);

            // A single instance is shared by all four tabs and the menu button.
            var da = new DADTab_VM();
            tiSIMObjectDetails.DataContext = da;
            tiSIMObjectConnections.DataContext = da;
            tiSIMObjectRels.DataContext = da;
            tiWorkHistory.DataContext = da;
            btnMenu.DataContext = da;
        }


        async void LoadCurrentTab()
        {
            TabItem? ti = tabsLeft.SelectedItem as TabItem;
            if (ti == null)
                return;
            // A tab loads only when its Tag holds bool false. A null Tag, a non-bool Tag or true
            // all skip loading. The final dispatcher step sets true, so reselecting a loaded tab
            // does nothing.
            if (ti.Tag == null || ti.Tag is not bool || (bool)ti.Tag == true)
                return;
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                _prog_vm.Update_Busy_Status(true, "Loading...");
            }));


            // Work History Section
            if (ti == tiWorkHistory)
            {
                workHistory.InitAsync(xo.id);
            }

            // Object Summary Section
            if (ti == tiSIMObjectDetails)
            {
                var os_vm = new ObjectSummary_VM();
                os_vm.Init(sw);

                simSummary.DataContext = os_vm;
                simDataPanel.Init(sw.Obj, sw);
            }

            // Diagrams
            if (ti == tiSIMObjectConnections)
            {
                Diagrams_VM dvm = new Diagrams_VM(sw);

                if (dvm.hasContent)
                {
                    simConnections.DataContext = dvm;
                }
                else
                {
                    simConnections.Visibility = Visibility.Hidden;
                }
            }

            // Relationships
            if (ti == tiSIMObjectRels)
            {
                // simRels - Relationships items
                Rels_VM vm = new Rels_VM(sw);
                // Awaited before the DataContext is assigned, so the bound controls see fully
                // loaded relationships.
                await vm.InitAsync();
                simRels.DataContext = vm;
                simLayerLinks.DataContext = vm;

                simLayerLinks.AutoSizeAllColumns();

                ContainerChildren_VM cvm = new ContainerChildren_VM();
                foreach (XObj x in sw.Relationships.ContainedChildren)
                {
                    XObj? lay = null;

                    #region Layers
                    // Children with an E above zero and no LayerString get it from the cached
                    // layer whose id equals E. For example, E = 7 copies the D of cached layer 7.
                    // If no cached layer matches, LayerString becomes null.
                    if (x.E > 0)
                    {
                        if (x.LayerString == null || x.LayerString.Length == 0)
                        {
                            if (lay == null || lay.id != x.E)
                                lay = App.CurrentScopeContainer.CachedLayers
                                                .FirstOrDefault(l => (l.id == x.E));
                            x.LayerString = lay?.D;
                        }
                    }
                    #endregion

                    // Children with a B of 9 or 10 are sorted into the two lists. Any other value
                    // is skipped.
                    if (x.B == 9) // Component
                        cvm.ComponentItems.Add(x);
                    else if (x.B == 10)
                        cvm.ConnectorItems.Add(x);
                    else
                        continue;
                }

                simContainerChildren.DataContext = cvm;
            }

            ti.Focus();


            // Runs after all section loading: clears the busy status, shows the object's D as the
            // title and marks the tab loaded.
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                _prog_vm.Update_Busy_Status(false, "");
                txtTitle.Text = sw.Obj.D;
                ti.Tag = true;
            }));
        }

        /// <summary>
        /// The wrapper fetched in Init is not fetched again; tabs other than the selected one
        /// reload from it the next time they are selected.
        /// </summary>
        public async void Refresh()
        {
            tiSIMObjectConnections.Tag = false;
            tiSIMObjectDetails.Tag = false;
            tiSIMObjectRels.Tag = false;
            tiWorkHistory.Tag = false;

            LoadCurrentTab();
        }

        #region Context menus + actions
        ContextFunctions.Menu _menu = null!;
        /// <summary>
        /// Opens the menu only when PrepForPopupAsync accepts a one-item list holding this window's
        /// object. _menu is created in Init, so Init must run before this click.
        /// </summary>
        private async void OnBtnMenu_Click(object sender, RoutedEventArgs e)
        {
            if (await _menu.PrepForPopupAsync(new List<XObj>() { xo }) == false)
                return;
            _menu.IsOpen = true;
        }
        #endregion

        /// <summary>
        /// SelectionChanged is a routed event that bubbles from selectors nested inside the tabs
        /// too, so it can fire without a tab change. LoadCurrentTab then returns early for tabs
        /// already loaded.
        /// </summary>
        private void OnTabsLeft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadCurrentTab();
        }
    }

    /// <summary>
    /// Has no members of its own; Update_Busy_Status, called from the window, comes from Base_VM.
    /// </summary>
    public class SimObjectDetailsWindow_VM : Base_VM
    {

    }
    public class DADTab_VM
    {
        /// <summary>
        /// Always returns DarkRed for every tab bound to it.
        /// </summary>
        public SolidColorBrush LayerColor
        {
            get { return Brushes.DarkRed; }
        }
    }
}
