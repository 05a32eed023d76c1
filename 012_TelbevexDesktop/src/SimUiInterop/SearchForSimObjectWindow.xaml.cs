/*
 * Dialog window hosting a SearchForSimObject control. Ok copies the control's SelectedResults into
 * Results and sets DialogResult to true, while Cancel sets it to false. Init must be called before
 * showing the window, to set the title and pass the options on to the control.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using CustomChromeLibrary;

using Telbevex.Base.External;
using Telbevex.WpfInterop;
using Telbevex.TrafficRouter.DesktopDAD;


namespace Telbevex.Desktop.SimUiInterop
{
    /// <summary>
    /// Interaction logic for SearchForSimObjectWindow.xaml
    /// </summary>
    public partial class SearchForSimObjectWindow : CustomChromeWindow
    {
        
        #region Constructor

        public SearchForSimObjectWindow()
        {
            InitializeComponent();

            // These attach to the inner buttons directly, alongside the control's own event
            // forwarding.
            this.search.btnCancel.Click += OnBtnCancel_Click;
            this.search.btnOk.Click += OnBtnOk_Click;
        }

        #endregion //Constructor


        #region Public Methods

        public List<XObj> Results { get; private set; }
        
        public void Init(bool allowMultiple, bool canCancel)
        {
            this.Title = "Search for dad Object(s)...";
            this.search.Init(allowMultiple, canCancel);
        }

        #endregion //Public Methods

        #region Handlers

        private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnBtnOk_Click(object sender, RoutedEventArgs e)
        {
            // May be null when nothing was selected or when building the selection failed.
            Results = search.SelectedResults;
            this.DialogResult = true;
        }
        #endregion //Handlers
    }
}
