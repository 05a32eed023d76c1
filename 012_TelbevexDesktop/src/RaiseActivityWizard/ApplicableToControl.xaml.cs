/*
 * Lets the user say what a raised activity applies to: either a list of picked objects
 * (radOptionA) or free ad-hoc text (radOptionB). The constructor wires the radio, list, add-button
 * and text events, and every one of those handlers ends by raising ControlStatusChanged. A host
 * can therefore re-read IsStatusOk and GetResult after each edit. Init seeds the list before use,
 * and GetResult turns whichever radio is checked into an ApplicableTo_Result.
 */
using Telbevex.Base;
using Telbevex.Desktop.RaiseActivityWizard;
using Telbevex.Desktop.WorldUiInterop;
using Telbevex.WpfInterop;
using System;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Objects;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    /// <summary>
    /// Carries the chosen option code plus only the member that option fills: SelectedObjects for
    /// code 2, AdhocDescription for code 1; the other stays null.
    /// </summary>
    public class ApplicableTo_Result
    {
        /// <summary>
        /// 2 means the object list, 1 means ad-hoc text, and 0 (the int default) means neither
        /// radio was checked when GetResult ran.
        /// </summary>
        public int SelectedOption { get; set; }
        public string AdhocDescription { get; set; }
        public List<Obj> SelectedObjects { get; set; }
    }


    /// <summary>
    /// Interaction logic for ApplicableToControl.xaml
    /// </summary>
    public partial class ApplicableToControl : UserControl
    {
        /// <summary>
        /// Raised with null args and no data, so listeners must query IsStatusOk or GetResult
        /// themselves.
        /// </summary>
        public event EventHandler ControlStatusChanged;

        public ApplicableToControl()
        {
            InitializeComponent();
            this.radOptionA.Checked += OnRadApplicable_Checked;
            this.radOptionB.Checked += OnRadApplicable_Checked;
            this.lvwApplicableAssetItems.btnAddRow.Click += OnBtnApplicableAssetItems_Click;
            this.lvwApplicableAssetItems.Changed += OnLvwApplicableAssetItems_Changed;
            this.txtApplicableDescription.TextChanged += OnTxtApplicableDescription_TextChanged;
        }

        /// <summary>
        /// Copies the optional list into a new ObservableCollection, which stays empty for a null
        /// list, and initialises the list control with it through the UI dispatcher.
        /// </summary>
        public async Task Init(List<Obj> xos_list = null)
        {
            ObservableCollection<Obj> xos = new ObservableCollection<Obj>();
            if (xos_list != null)
            {
                foreach (var xo in xos_list)
                {
                    xos.Add(xo);
                }
            }
            Application.Current.Dispatcher.Invoke(() => {
                lvwApplicableAssetItems.Init(currentItems: xos
                                            , allowMultiple: true
                                            , emptyDescription: "No dad object(s) selected."
                                            , buttonOrientation: Orientation.Vertical
                );
            }
            );

            // when rasing multiple items from team activities, SetVisuals() may not be called before this point
            if (xos_list != null)
            {
                // Raised only when items were passed in, so a pre-filled list gets its status
                // evaluated.
                ControlStatusChanged?.Invoke(this, null);
            }
        }
        /// <summary>
        /// Always true when dad is disabled or no radio is checked. Otherwise the asset option
        /// needs at least one item (an empty list fails), and the ad-hoc option needs non-whitespace
        /// text.
        /// </summary>
        public bool IsStatusOk()
        {
            bool status_ok = true;
            if (GeneralContext.proj.IsDadEnabled())
            {
                if (radOptionA.IsChecked == true)
                {
                    if ((lvwApplicableAssetItems._currentItems == null || lvwApplicableAssetItems._currentItems.Count == 0))
                    {
                        status_ok = false;  // not ok
                    }
                }
                else if (radOptionB.IsChecked == true)
                {
                    if (txtApplicableDescription.Text.Trim().Length == 0)
                    {
                        status_ok = false;  // not ok
                    }
                }
            }
            return status_ok;
        }
        /// <summary>
        /// Reads the controls afresh on each call, testing radOptionA first; with neither radio
        /// checked the result keeps its defaults.
        /// </summary>
        public ApplicableTo_Result GetResult()
        {
            ApplicableTo_Result result = new ApplicableTo_Result();
            if (radOptionA.IsChecked == true)
            {
                result.SelectedOption = 2;
                // ToList takes a snapshot, so later edits in the list control do not alter this
                // result.
                result.SelectedObjects = lvwApplicableAssetItems._currentItems.ToList();
            } 
            else if (radOptionB.IsChecked == true)
            {
                result.SelectedOption = 1;
                result.AdhocDescription = txtApplicableDescription.Text.Trim();
            }
            return result;
        }

        #region "event handlers"
        /// <summary>
        /// Adds the picks only when the modal search returns true with at least one result; a
        /// cancelled dialog or an empty selection leaves the list as it is.
        /// </summary>
        private void OnBtnApplicableAssetItems_Click(object sender, RoutedEventArgs e)
        {
            // 2024-04-10: added try catch as click isn't handled in the UI if exception is raised 
            try
            {
                SearchForWorldObjectWindow dlg = new SearchForWorldObjectWindow();
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dlg.Init(true, true);
                if (CustomChromeLibrary.ModalDialog.Show(dlg, null) == true
                    && dlg.Results != null && dlg.Results.Count > 0)
                {
                    this.lvwApplicableAssetItems.AddIfNotAlready(dlg.Results.ToList());
                }
            }
            catch (Exception excp)
            {
                Display.Notify("Error", excp.Message, Telbevex.WpfInterop.Display2.Category.Error);
            }
            // Outside the try, so status is re-evaluated whether the dialog succeeded, was
            // cancelled or threw.
            ControlStatusChanged?.Invoke(this, null);
        }
        private void OnLvwApplicableAssetItems_Changed(object sender, EventArgs e)
        {
            ControlStatusChanged?.Invoke(this, null);
        }
        /// <summary>
        /// Both radios share this handler: disabling both inputs first and then enabling only the
        /// checked one means a switch from A to B, or back, never leaves the inactive input
        /// enabled.
        /// </summary>
        private void OnRadApplicable_Checked(object sender, RoutedEventArgs e)
        {
            lvwApplicableAssetItems.IsEnabled = false;
            txtApplicableDescription.IsEnabled = false;
            if (radOptionA.IsChecked == true)
            {
                lvwApplicableAssetItems.IsEnabled = true;
            }
            if (radOptionB.IsChecked == true)
            {
                txtApplicableDescription.IsEnabled = true;
            }
            ControlStatusChanged?.Invoke(this, null);
        }
        /// <summary>
        /// Every text change re-raises the status event because IsStatusOk depends on the trimmed
        /// text.
        /// </summary>
        private void OnTxtApplicableDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            ControlStatusChanged?.Invoke(this, null);
        }
        #endregion
    }
}
