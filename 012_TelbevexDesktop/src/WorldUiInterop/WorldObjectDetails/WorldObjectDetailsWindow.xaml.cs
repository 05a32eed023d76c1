/*
 * Window showing the details of one external object across lazily loaded tabs. Init must complete
 * first: it loads the object's wrapper through a tool, builds the context menu from it and gives
 * the tab headers a shared view model. Each tab is filled the first time it is selected, with its
 * Tag acting as a loaded flag that Refresh clears to force reloading. The menu button opens the
 * context menu for the same object.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;
using Telbevex.Desktop.Interop;
using Telbevex.L4.Toolbox.Dad.Tools.Objects;
using Telbevex.WpfInterop;

using CustomChromeLibrary;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telbevex.Desktop.WorldUiInterop.WorldObjectDetails
{
    public partial class WorldObjectDetailsWindow : CustomChromeWindow
    {
        private          WorldObjectDetailsWindow_VM _prog_vm = new WorldObjectDetailsWindow_VM();
                   XObj           xo = null;
                   DadObjectWrapper sw = null;
        private          ContextFunctions.Menu _menu;

        public WorldObjectDetailsWindow() : base()
        {
            InitializeComponent();

            this.DataContext = _prog_vm;
            btnMenu.Click += OnBtnMenu_Click;

            tabsLeft.SelectionChanged += OnTabsLeft_SelectionChanged;
        }//end constructor 

        public async Task Init( XObj xo )
        { 
            this.xo = xo;

            var r = await GeneralContext.Tools.Execute(
                new PopulateDadWrapperTool(),
                new PopulateDadWrapperInput(xo.id)
                );

            // A failed load throws, preferring the user message, then the call info, then a fixed
            // text; a successful but null value falls back to an empty wrapper so the tab loads
            // have an object to read.
            if (!r.Success)
                throw new Exception(r.UserMessage ?? r.Callinfo?.ToString() ?? "Failed to load SIM object details.");

            sw    = r.Value ?? new DadObjectWrapper();
            _menu = new ContextFunctions.Menu(sw);

            // One DADTab_VM instance serves all four tab headers and the menu button; it only
            // exposes a fixed dark red brush.
            var dt = new DADTab_VM();
            tiWorldObjectDetails.DataContext = dt;
            tiWorldObjectConnections.DataContext = dt;
            tiWorldObjectRels.DataContext = dt;
            tiWorkHistory.DataContext = dt;
            btnMenu.DataContext = dt;
        }//end Init()

        async void LoadCurrentTab()
        {
            var ti = tabsLeft.SelectedItem as TabItem;

            if (ti == null)
                return;

            // Loads only when Tag is the boolean false: a null or non-bool Tag never loads, and
            // true means the tab is already filled.
            if (ti.Tag == null || !(ti.Tag is bool) || (bool)ti.Tag)
                return;

            // Busy status changes are queued at Background priority on the UI dispatcher, and the
            // await waits for that queued action to run before the tab's work starts.
            await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, 
                new Action(() => _prog_vm.Update_Busy_Status(true, "Loading...")));

            if (ti == tiWorkHistory)
            {
                workHistory.InitAsync(xo.id);
            }

            if (ti == tiWorldObjectDetails)
            {
                var os = new Telbevex.UI.Core.ActivityDetails.External.ObjectSummary_VM(GeneralContext.Tools, CoreServices.Files, CoreServices.Session, CoreServices.Navigator, CoreServices.Attachments);
                os.Init(sw);
                simSummary.DataContext = os;
                
                simDataPanel.Init( sw.Obj, sw );
            }

            if( ti == tiWorldObjectConnections )
            {
                var d = new Telbevex.UI.Core.ActivityDetails.External.Diagrams_VM(sw, false);

                // A diagram set without content hides the connections control instead of binding
                // it.
                if (d.hasContent )
                {
                    simConnections.DataContext = d;
                }
                else
                {
                    simConnections.Visibility = Visibility.Collapsed;
                }
            }


            if( ti == tiWorldObjectRels ) 
            {
                var vm = new Relationships.Rels_VM(this.sw, 0);
                await vm.InitAsync(false);

                simRels.DataContext       = vm;
                // The same relationships view model backs both the relationships view and the
                // layer-links grid, and the grid's columns are auto-sized after the data is bound.
                simLayerLinks.DataContext = vm;

                simLayerLinks.AutoSizeAllColumns();


                var comp = new Telbevex.UI.Core.ActivityDetails.External.ContainerChildren_VM(CoreServices.Spreadsheets);

                foreach ( var x in sw.Relationships.ContainedChildren )
                {
                    XObj layer = null;

                    // A child with a layer id E above zero and no layer text gets the display name
                    // of the matching cached layer; when no cached layer matches, LayerString is
                    // left as it was.
                    if( x.E > 0 )
                    {
                        if( x.LayerString == null || x.LayerString.Length == 0 )
                        {
                            if(layer == null || layer.id != x.E )
                            {
                                layer = App.CurrentScopeContainer.CachedLayers.FirstOrDefault( cached => cached.id == x.E );
                            }

                            if( layer != null )
                            {
                                x.LayerString = layer.D;
                            }
                        }
                    }


                    // Children are split by type into the component and connector lists of the
                    // container view model.
                    if( x.B == (int)Base.DADids.Types.Component )
                    {
                        comp.ComponentItems.Add( x );
                    }
                    else if( x.B == (int)Base.DADids.Types.Connector )
                    {
                        comp.ConnectorItems.Add( x );
                    }
                    else
                    {
                        // Any child whose B is neither 9 nor 10 is skipped.
                        continue;
                    }
                    
                }

                simContainerChildren.DataContext = comp;
            }

            ti.Focus();

            await Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    _prog_vm.Update_Busy_Status(false, "");

                    txtTitle.Text = sw.Obj.D;

                    // The title is set from the wrapper on every tab load, and Tag becomes true so
                    // later selections of this tab skip loading.
                    ti.Tag = true;
                }));

        }//end LoadCurrentTab()



        /// <summary>
        /// Resets every tab's loaded flag, then reloads only the currently selected tab; the others
        /// reload when next selected.
        /// </summary>
        public async void Refresh()
        {
            tiWorldObjectConnections.Tag    = false;
            tiWorldObjectDetails.Tag        = false;
            tiWorldObjectRels.Tag           = false;
            tiWorkHistory.Tag               = false;


            LoadCurrentTab();
        }

        private async void OnBtnMenu_Click( object sender, RoutedEventArgs e )
        {
            // The menu opens only when PrepForPopupAsync returns true for a list holding just this
            // window's object.
            if (await _menu.PrepForPopupAsync(new List<XObj>() { xo }))
                _menu.IsOpen = true;
        }

        private void OnTabsLeft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadCurrentTab();
        }
    }

    public class DADTab_VM
    {
        public SolidColorBrush  LayerColor    { get { return Brushes.DarkRed; } }
    }

    public class WorldObjectDetailsWindow_VM : Base_VM
    {

    } 
}
