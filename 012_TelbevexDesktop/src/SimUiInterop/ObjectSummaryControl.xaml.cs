/*
 * Wires three buttons to actions on the ObjectSummary_VM held in DataContext. Two buttons open the
 * details of a connector's first or second component. The third opens a file attachment. Every
 * handler casts DataContext, so it must already be an ObjectSummary_VM when any button is clicked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Telbevex.WpfInterop;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.Desktop.GeneralControls.Attachments;

namespace Telbevex.Desktop.SimUiInterop
{
    /// <summary>
    /// Interaction logic for ObjectSummaryControl.xaml
    /// </summary>
    public partial class ObjectSummaryControl : UserControl
    {
        public ObjectSummaryControl()
        {
            InitializeComponent();

            btnComponent1.Click += BtnComponent1_Click;
            btnComponent2.Click += BtnComponent2_Click;
            btnOpenDocument.Click += BtnOpenDocument_Click;
        }

        /// <summary>
        /// When the object's C is 1819, the first entry of RefFiles is opened instead of the object
        /// itself. Nothing happens if that list is null or empty. The view model sets the same C
        /// value, together with B 14, as its saved-layout case. Both paths go through a call that
        /// checks the file exists and prompts the user.
        /// </summary>
        private async void BtnOpenDocument_Click(object sender, RoutedEventArgs e)
        {
            ObjectSummary_VM vm = (ObjectSummary_VM)DataContext;

            if (vm.sw.Obj.C == 1819 && (vm.sw.RefFiles == null || !vm.sw.RefFiles.Any()))
                return;

            if (vm.sw.Obj.C == 1819)
                await AppWorkflows.FileOperations.OpenFileButCheckIfItExistAndPromptUser(new AttachmentFileObject_FromExternal(vm.sw.RefFiles[0])); 
            else
                await AppWorkflows.FileOperations.OpenFileButCheckIfItExistAndPromptUser(new AttachmentFileObject_FromExternal(vm.sw.Obj));
        }

        /// <summary>
        /// Index 1 and index 2 pick the component ids that Init stored when the object had exactly
        /// two blocks.
        /// </summary>
        private void BtnComponent1_Click(object sender, RoutedEventArgs e)
        {
            ((ObjectSummary_VM)DataContext).OpenComponentDetails(1);
        }

        private void BtnComponent2_Click(object sender, RoutedEventArgs e)
        {
            ((ObjectSummary_VM)DataContext).OpenComponentDetails(2);
        }
    }
}
