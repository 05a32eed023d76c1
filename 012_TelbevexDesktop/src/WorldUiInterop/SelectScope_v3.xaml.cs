/*
 * Dialog for choosing a layer, then one of its views, then folders or attributes inside that view,
 * depending on the selection context. Init creates the view model and fills the layer combo.
 * Choosing a layer, including the automatic first choice, rebuilds radio buttons for that layer's
 * views, grouped by view class. Checking a button stores the layer and view pair and, in the
 * attribute or folder contexts, loads the matching picker. OK is enabled only once a usable choice
 * exists, and Results exposes the chosen objects.
 */
using Telbevex.Base.External;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Dad.Tools.Layers;
using CustomChromeLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telbevex.Desktop.WorldUiInterop
{
    /// <summary>
    /// Interaction logic for SelectScope_v3.xaml
    /// </summary>
    public partial class SelectScope_v3 : CustomChromeWindow
    {
        /// <summary>
        /// Nothing in the PivotTree_View path assigns Selection; in that context the result is the
        /// layer and view pair held in the view model.
        /// </summary>
        public List<Telbevex.Base.Objects.Obj> Results { get { return Selection; } }

        /// <summary>
        /// Cast to int, the values are tab indexes: SelectFolder is 0 and SelectAttribute is 1.
        /// </summary>
        public enum TabIndexes { SelectFolder, SelectAttribute }

        public SelectScope_v3()
        {
            this.InitializeComponent();
            this.btnCancel.Click += OnCancel_Click;
            this.btnOk.Click += OnOk_Click;
            this.cboLayers.SelectionChanged += OnCboLayers_SelectionChanged;
            // The attribute and folder pickers share one handler.
            this.selectAttributesForView.SelectionChanged += OnSelectForView_SelectionChanged;
            this.selectFoldersForView.SelectionChanged += OnSelectForView_SelectionChanged;

        }

        public List<Telbevex.Base.Objects.Obj> Selection { get; private set; }

        /// <summary>
        /// Returns null when nothing is selected or when the item is not an XObj.
        /// </summary>
        public Telbevex.Base.External.XObj SelectedLayer
        {
            get
            {
                if (this.cboLayers.SelectedItem is Telbevex.Base.External.XObj)
                    return (Telbevex.Base.External.XObj)this.cboLayers.SelectedItem;
                else
                    return null;
            }
        }
        public void Init(AE_selection_context context)
        {
            SelectForScope_VM vm = new SelectForScope_VM(context);
            // The DataContext is set before the combo is filled, so the selection change raised by
            // picking index 0 already finds the view model.
            this.DataContext = vm;


            this.cboLayers.ItemsSource = vm.layers;

            if (vm.layers.Count > 0)
            {
                // This raises SelectionChanged, which loads the first layer's view buttons. With
                // no layers, nothing is loaded.
                this.cboLayers.SelectedIndex = 0;
            }

            // This context only needs a view. The tabs and the right column are removed, and the
            // middle column takes the remaining width.
            if (vm.context == AE_selection_context.PivotTree_View)
            {
                this.tabs.Visibility = Visibility.Collapsed;
                this.Width = 650;
                this.colMiddle.Width = new GridLength(1, GridUnitType.Star);
                grdMain.ColumnDefinitions.Remove(colRight);
            }
        }


        #region Selection method

        /// <summary>
        /// Runs on each layer change. It empties every method group, asks the tool for this layer's
        /// views of the allowed classes, adds one radio button per view to the group for its class,
        /// and finally shows only the groups that received buttons.
        /// </summary>
        private async Task InitSelectionMethodsForLayer(int layer_id)
        {
            SelectForScope_VM vm = ((SelectForScope_VM)this.DataContext);
            vm.Update_Busy_Status(true, "Loading...");



            // Every child of grdMethods must be a GroupBox, or the cast in this loop throws.
            foreach (GroupBox gb in this.grdMethods.Children)
            {
                if (gb.Content is StackPanel)
                {
                    ((StackPanel)gb.Content).Children.Clear();
                }
            }
            #region GetButtons
            List<int> view_class_ids = new List<int> { (int)DefinedClasses.din_PIVOT_LAYER_VIEW_COMPONENT,
                (int)DefinedClasses.din_PIVOT_LAYER_VIEW_CONNECTORTYPE,
                (int)DefinedClasses.din_PIVOT_LAYER_VIEW_REFLIBRARY,
                (int)DefinedClasses.din_PIVOT_LAYER_VIEW_GROUPS,
                (int)DefinedClasses.din_PIVOT_LAYER_VIEW_ORGANISE };
            // RulesetScope offers organise views only.
            if (vm.context == AE_selection_context.RulesetScope)
            {
                view_class_ids = new List<int>() { (int)DefinedClasses.din_PIVOT_LAYER_VIEW_ORGANISE };
            }

            var getViews = await GeneralContext.Tools.Execute(new GetViewsForLayerTool(), new GetViewsForLayerInput(layer_id, view_class_ids));


            List<Telbevex.Base.External.XObj> views;
            // A failed call or a null value both count as no views, so every group ends up
            // collapsed.
            if (getViews.Success == false)
            {
                views = new List<Telbevex.Base.External.XObj>();
            }
            else
            {
                views = getViews.Value ?? new List<Telbevex.Base.External.XObj>();
            }


            foreach (Telbevex.Base.External.XObj view in views)
            {
                // The switch dispatches on the view's class id C. A view of any other class gets
                // no button.
                switch (view.C)
                {
                    case (int)Telbevex.Base.Objects.DefinedClasses.din_PIVOT_LAYER_VIEW_ORGANISE:
                        InitSelectionMethodForLayer_GetButton(this.spMethod_Organise, view, layer_id);
                        break;
                    case (int)Telbevex.Base.Objects.DefinedClasses.din_PIVOT_LAYER_VIEW_COMPONENT:
                        InitSelectionMethodForLayer_GetButton(this.spMethod_Component, view, layer_id);
                        break;
                    case (int)Telbevex.Base.Objects.DefinedClasses.din_PIVOT_LAYER_VIEW_CONNECTORTYPE:
                        InitSelectionMethodForLayer_GetButton(this.spMethod_ConnectorType, view, layer_id);
                        break;
                    case (int)Telbevex.Base.Objects.DefinedClasses.din_PIVOT_LAYER_VIEW_REFLIBRARY:
                        InitSelectionMethodForLayer_GetButton(this.spMethod_RefLibrary, view, layer_id);
                        break;
                    case (int)Telbevex.Base.Objects.DefinedClasses.din_PIVOT_LAYER_VIEW_GROUPS:
                        InitSelectionMethodForLayer_GetButton(this.spMethod_Groups, view, layer_id);
                        break;

                }
            }
            #endregion 

            // Checking the first organise button raises Checked, which loads that view's folders
            // without the user having to click.
            if (vm.context == AE_selection_context.RulesetScope && this.spMethod_Organise.Children.Count > 0)
            {
                ((RadioButton)this.spMethod_Organise.Children[0]).IsChecked = true;
            }

            foreach (GroupBox gb in this.grdMethods.Children)
            {
                if (gb.Content is StackPanel)
                {
                    if (((StackPanel)gb.Content).Children.Count > 0)
                    {
                        gb.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        gb.Visibility = Visibility.Collapsed;
                    }
                }
            }

            vm.Update_Busy_Status(false);
        }

        private void InitSelectionMethodForLayer_GetButton(StackPanel sp, Telbevex.Base.External.XObj view, int layer_id)
        {
            //find name of button
            string btn_name = view.D;

            RadioButton rb = new RadioButton();
            // The tag carries the layer id together with the view, so the Checked handler needs no
            // lookup. The GroupName is the layer id, so the buttons in all groups for one layer
            // are mutually exclusive.
            rb.Margin = new Thickness(10, 1, 10, 1);
            rb.Content = btn_name;
            rb.Tag = new Tuple<int, XObj>(layer_id, view);
            rb.Checked += OnMethodRadioButton_Checked;
            rb.GroupName = layer_id.ToString();
            sp.Children.Add(rb);
        }

        /// <summary>
        /// In PivotTree_View, storing the pair is enough, so OK is enabled at once. In every other
        /// context the old selection is cleared and OK stays disabled until the loaded picker
        /// reports a non-empty selection.
        /// </summary>
        private async void OnMethodRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            SelectForScope_VM vm = (SelectForScope_VM)this.DataContext;
            vm.selectedLayerView = (Tuple<int, XObj>)rb.Tag;

            if (vm.context == AE_selection_context.PivotTree_View)
            {
                btnOk.IsEnabled = true;
                return;
            }

            Selection = null;
            btnOk.IsEnabled = false;

            if (vm.context == AE_selection_context.PivotTree_Attributes ||
                vm.context == AE_selection_context.AE_to_DAD_attribute_link)
            {
                // The tab is chosen and shown before the tree loads, while the busy status covers
                // the wait.
                tabs.SelectedIndex = (int)TabIndexes.SelectAttribute;
                tabSelectAttribute.Visibility = Visibility.Visible;

                vm.Update_Busy_Status(true, "Loading attributes...");
                await selectAttributesForView.InitAsync(Base.DataResults.DAD.Contexts.Attributes, vm.selectedLayerView.Item1, vm.selectedLayerView.Item2);
                vm.Update_Busy_Status(false);
            }

            // No context belongs to both checks, so at most one picker is loaded per click.
            if (vm.context == AE_selection_context.RulesetScope ||
                vm.context == AE_selection_context.AttributeSelfsourceLookup
                )
            {
                tabs.SelectedIndex = (int)TabIndexes.SelectFolder;
                tabSelectFolder.Visibility = Visibility.Visible;

                vm.Update_Busy_Status(true, "Loading folders...");
                await selectFoldersForView.InitAsync(Base.DataResults.DAD.Contexts.FoldersOnlyForView, vm.selectedLayerView.Item1, vm.selectedLayerView.Item2);
                vm.Update_Busy_Status(false);
            }
        }



        /// <summary>
        /// The pair is cleared and both tabs are hidden first, so a view or picker from the
        /// previous layer cannot be confirmed with OK.
        /// </summary>
        private async void OnCboLayers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (SelectForScope_VM)DataContext;
            // Guards against selection changes raised before Init has set the view model.
            if (vm == null) return;
            vm.selectedLayerView = null;
            btnOk.IsEnabled = false;

            tabSelectAttribute.Visibility = Visibility.Collapsed;
            tabSelectFolder.Visibility = Visibility.Collapsed;

            // SelectedIndex is -1 when the combo selection is cleared, and then nothing is loaded.
            if (cboLayers.SelectedIndex >= 0)
            {
                await InitSelectionMethodsForLayer(SelectedLayer.id);
            }
        }

        #endregion



        #region SelectForView stuff
        private void OnSelectForView_SelectionChanged(object sender, EventArgs e)
        {
            //our first time round when we initialize the first layer, we get selection changed before vm is created
            if ((SelectForScope_VM)this.DataContext == null) return;
            SelectFoldersForView selectForView = (SelectFoldersForView)sender;

            Selection = selectForView.GetSelection();
            // OK starts disabled on every change and Cancel is enabled again.
            btnOk.IsEnabled = false;
            btnCancel.IsEnabled = true;

            // A null selection enables OK, an empty one disables it, and any other enables it. For
            // example, 0 items leaves OK disabled and 2 items enable it.
            if (Selection == null)
            {
                btnOk.IsEnabled = true;
                return;
            }

            if (Selection.Count == 0)
            {
                this.btnOk.IsEnabled = false;
                return;
            }
            btnOk.IsEnabled = true;
        }
        #endregion

        #region Dialog stuff

        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Set dialog result to false and close form
            this.DialogResult = false;
            // Closing with a false result tells the caller to ignore Selection.
            this.Close();
        }


        private void OnOk_Click(object sender, RoutedEventArgs e)
        {
            // Set dialog result to true and close form
            this.DialogResult = true;
            // The caller reads Results once the dialog returns true.
            this.Close();
        }
        #endregion

    }
}
