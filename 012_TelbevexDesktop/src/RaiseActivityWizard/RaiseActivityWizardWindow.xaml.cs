/*
 * Hosts the raise-activity wizard. It forwards Back and Next clicks to RaiseActivityWizard_VM and
 * feeds it results from the controls that are not data-bound: the applicable-to choice on each
 * change, and all results when the VM asks through its callback.
 */
using CustomChromeLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.RaiseActivityWizard
{
    /// <summary>
    /// Interaction logic for RaiseActivityWizardWindow.xaml
    /// </summary>
    public partial class RaiseActivityWizardWindow : CustomChromeWindow
    {

        public RaiseActivityWizardWindow()
        {
            InitializeComponent();
            this.btnBack.Click += OnBtnBack_Click;
            this.btnNext.Click += OnBtnNext_Click;
            this.applicableTo.ControlStatusChanged += SubControlStatusChanged_applicableTo;
        }

        /// <summary>
        /// DataContext is set before applicableTo.Init because Init can raise ControlStatusChanged,
        /// and that handler casts DataContext to the VM.
        /// </summary>
        public async Task Init(RaiseActivityWizard_VM vm, List<Obj> xos=null)
        {
            this.DataContext = vm;
            vm.CallbackGetNonMVVMResults += Vm_CallbackGetNonMVVMResults;
            vm.Finished += Vm_Finished;
            await this.applicableTo.Init(xos);
            // attachments UI stuff
            this.comments.Init();
        }

        private void Vm_Finished(object sender, EventArgs e)
        {
            this.Close();
        }


        #region UI code behind
        /// <summary>
        /// Answers the VM's request by storing the data-entry, applicable-to and comments results
        /// on it; the data-entry call is made for its side effect of setting vm_DataEntry.result.
        /// </summary>
        private void Vm_CallbackGetNonMVVMResults(object sender, EventArgs e)
        {
            RaiseActivityWizard_VM vm = (RaiseActivityWizard_VM)this.DataContext;
            vm.vm_DataEntry.GetResult();
            vm.applicableResult = this.applicableTo.GetResult();
            vm.commentsAndFilesResult = this.comments.GetForChangeSet();
        }
        #endregion
        private void SubControlStatusChanged_applicableTo(object sender, EventArgs e)
        {
            RaiseActivityWizard_VM vm = (RaiseActivityWizard_VM)this.DataContext;
            vm.applicableResult = this.applicableTo.GetResult();
            // The result is refreshed before EnableDisableShowHideTabs so tab state reflects the
            // latest choice.
            vm.EnableDisableShowHideTabs();
        }
        private void OnBtnBack_Click(object sender, RoutedEventArgs e)
        {
            RaiseActivityWizard_VM vm = (RaiseActivityWizard_VM)this.DataContext;
            vm.MoveBack();
        }

        private void OnBtnNext_Click(object sender, RoutedEventArgs e)
        {
            RaiseActivityWizard_VM vm = (RaiseActivityWizard_VM)this.DataContext;
            vm.MoveNext();
        }
    }
}
