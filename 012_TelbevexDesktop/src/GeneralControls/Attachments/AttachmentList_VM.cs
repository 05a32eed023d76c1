/*
 * Holds the attachment list's selection and edit state and derives the flags its buttons bind to.
 * IsPresentation overrides the other flags: while it is true, CanEdit, IsFileSelected and
 * CanRemove all read false, whatever their stored values. Every setter calls
 * RefreshButtonBindings, which raises change notifications for all five public properties, so
 * setting any one of them refreshes every binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.GeneralControls.Attachments
{
    public class AttachmentList_VM: Base_VM
    {
        private bool _CanEdit{get;set;}
        private bool _IsFileSelected{get;set;}
        private bool _IsPresentation{get;set;}

        private Base.AttachmentFileObject _selectedFile;

        public bool CanEdit
        {
            get{return _CanEdit&&!IsPresentation;}
            set
            {
                _CanEdit=value;
                RefreshButtonBindings();
            }

        }
        public bool CanRemove
        {
            // For example, with CanEdit and a selection both set but IsPresentation true,
            // CanRemove reads false.
            get{return CanEdit&&IsFileSelected&&!IsPresentation;}
        }
        public bool IsFileSelected
        {
            get{return _IsFileSelected&&!IsPresentation;}
            set
            {
                _IsFileSelected=value;

                RefreshButtonBindings();
            }
        }

        public bool IsPresentation
        {
            get{return _IsPresentation;}
            set
            {
                _IsPresentation=value;
                RefreshButtonBindings();        
            }
        }

        public Base.AttachmentFileObject SelectedFile
        {
            get{return _selectedFile;}
            set
            {
                _selectedFile=value;
                this.IsFileSelected= value!=null;
                RefreshButtonBindings(); 
            }
        }

        private void RefreshButtonBindings()
        {
            RaisePropertyChanged(nameof(IsPresentation));
            RaisePropertyChanged(nameof(CanEdit));
            RaisePropertyChanged(nameof(IsFileSelected));
            RaisePropertyChanged(nameof(CanRemove));
            RaisePropertyChanged(nameof(SelectedFile));
        }
    }
}
