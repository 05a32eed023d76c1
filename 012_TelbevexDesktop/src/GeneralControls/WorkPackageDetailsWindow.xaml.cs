/*
 * Code-behind for a custom-chrome window showing a work package's details. The constructor wires
 * the menu button, the refresh button and the left tab strip. The refresh button calls Refresh,
 * and a tab change calls LoadCurrentTab, which reads the selected tab's Tag as a bool.
 */
using Telbevex.Base.External;
using Telbevex.Desktop.ContextFunctions;
using Telbevex.WpfInterop;
using CustomChromeLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telbevex.Base.Objects;
using Telbevex.Base.DataResults.DAD;

namespace Telbevex.Desktop.GeneralControls
{
    public partial class WorkPackageDetailsWindow : CustomChromeWindow
    {
        public WorkPackageDetailsWindow()
        {
            InitializeComponent();

            // Handlers are attached after InitializeComponent, because the named XAML elements
            // exist only once it has run.
            this.btnMenu.Click += OnBtnMenu_Click;
            this.btnRefresh.Click += OnBtnRefresh_Click;
            this.tabsLeft.SelectionChanged += OnTabsLeft_SelectionChanged;
        }
        public void Init(int wp_id)
        {
        }

        private void OnBtnMenu_Click(object sender, RoutedEventArgs e)
        {
        }

        private void OnBtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// async void, so callers such as the selection handler cannot await it or observe its
        /// exceptions.
        /// </summary>
        private async void LoadCurrentTab()
        {
            TabItem ti = (TabItem)this.tabsLeft.SelectedItem;
            if (ti == null)
                return;

            // Tag is checked for both null and bool before it is unboxed, because unboxing a value
            // of another type would throw.
            if (ti.Tag != null && ti.Tag is bool)
            {
                bool wasLoaded = (bool)ti.Tag;
            }
        }

        public async void Refresh()
        {
        }

        private void OnTabsLeft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadCurrentTab();
        }
    }
}
