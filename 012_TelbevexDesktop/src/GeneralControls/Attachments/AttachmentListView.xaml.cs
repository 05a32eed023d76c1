/*
 * Code-behind for a list control that shows attachments and lets the user add, open, remove or
 * photograph files. The control owns the _files collection that the list view displays. Its
 * DataContext is an AttachmentList_VM, which holds the selection and the edit permission. One of
 * the Init methods must run first, because they create _files. Attaching, AddFile, removal and
 * drops all change _files and raise SomethingChangedEvent so the owner can react.
 */
using Telbevex.WpfInterop;
using CommunityToolkit.Mvvm.ComponentModel;
using CustomChromeLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Telbevex.Desktop.GeneralControls.Attachments
{
    public partial class AttachmentListView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Stays null until an Init method runs, so adding or removing files needs an Init call
        /// first.
        /// </summary>
        public ObservableCollection<Telbevex.Base.AttachmentFileObject> _files {get;set;}

        /// <summary>
        /// Raised after changes made to _files through this control; the sender and the arguments
        /// depend on the caller, and AddFile passes null arguments.
        /// </summary>
        public event EventHandler? SomethingChangedEvent;

        public AttachmentListView()
        {
            InitializeComponent();

            this.btnAttach.Click += OnBtnAttach_Click;
            this.btnOpen.Click += OnBtnOpen_Click;
            this.btnRemove.Click += OnBtnRemove_Click;
            this.btnPhoto.Click += OnBtnPhoto_Click;

            this.lvw.SelectionChanged+=OnLvw_SelectionChanged;

            this.DataContext=new AttachmentList_VM();
        }

        /// <summary>
        /// Prepares an empty list that is editable unless isReadOnly is true; the busy status is
        /// set around the setup so bound views can show progress.
        /// </summary>
        public void Init_NoObj(bool isReadOnly=false)
        {

            var _vm = (AttachmentList_VM)this.DataContext;
            _vm.Update_Busy_Status(true,"Initialising...");

                spButtons.IsEnabled = true;
                
                _vm.CanEdit=!isReadOnly;

                _files=new ObservableCollection<Telbevex.Base.AttachmentFileObject>();
                lvw.ItemsSource=_files;

            _vm.Update_Busy_Status(false,"");

        }

        /// <summary>
        /// Fills a read-only list from the wrapper's RefFiles. When there are none, the whole
        /// control collapses and the list view keeps its previous source.
        /// </summary>
        public void Init_SimObj(Telbevex.Base.CompositeObjects.DadObjectWrapper o)
        {

            var _vm = (AttachmentList_VM)this.DataContext;
            _vm.Update_Busy_Status(true,"Initialising...");

                spButtons.IsEnabled = true;
                
                _vm.CanEdit=false;

                _files=new ObservableCollection<Telbevex.Base.AttachmentFileObject>();

                foreach(var refFile in o.RefFiles)
                {
                    var fileObj= new AttachmentFileObject_FromWorld(refFile);
                    _files.Add(fileObj);
                }

                if(_files.Count ==0)
                {
                    this.Visibility=Visibility.Collapsed;
                }
                else
                {
                    lvw.ItemsSource=_files;
                }

            _vm.Update_Busy_Status(false,"");

        }

        /// <summary>
        /// Called by CapturePhoto_VM with the path of an accepted photo; the display name is the
        /// file-name part of that path.
        /// </summary>
        public void AddFile(string filename)
        {
            var fileObj= new AttachmentFileObject_FromFileSystem(filename,System.IO.Path.GetFileName(filename));
            _files.Add(fileObj);

            this.SomethingChangedEvent?.Invoke(this, null);
        }


        /// <summary>
        /// Opens the capture window as a modal dialog and passes this control to its view model, so
        /// an accepted photo comes back through AddFile.
        /// </summary>
        private async void OnBtnPhoto_Click(object sender,RoutedEventArgs e)
        {
            try
            {
                CapturePhoto_VM? photoCapture;

                photoCapture = new CapturePhoto_VM(this);
                
                var cpw = new CapturePhotoWindow
                {
                    WindowStartupLocation =  WindowStartupLocation.CenterScreen,
                    WindowState = WindowState.Normal,
                    WindowStyle = WindowStyle.ToolWindow,
                    DataContext = photoCapture

                };


                CustomChromeLibrary.ModalDialog.Show(cpw, null);
            }
            catch(Exception ex)
            {
                Display.Notify("Error",ex.Message,Display2.Category.Error);
            }

        }

        private void OnBtnRemove_Click(object sender, RoutedEventArgs e)
        {
            var _vm = (AttachmentList_VM)this.DataContext;
            // With no selection nothing is removed, and the event is not raised.
            if(_vm.SelectedFile!=null)
            {
                _files.Remove(_vm.SelectedFile);

                this.SomethingChangedEvent?.Invoke(sender,e);
            }
        }

        private async void OnBtnOpen_Click(object sender, RoutedEventArgs e)
        {
            var _vm = (AttachmentList_VM)this.DataContext;

            await AppWorkflows.FileOperations.OpenFileButCheckIfItExistAndPromptUser(_vm.SelectedFile);
        }

        private void OnBtnAttach_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty result leaves the list alone. Otherwise the event fires once per
            // added file, so attaching three files raises it three times.
            var files = Telbevex.Desktop.AppWorkflows.AttachAFileToSomething.AskForFiles();
            if (files == null || files.Count == 0) return;

            foreach(var selectedInfo in files)
            {
                _files.Add(selectedInfo);
                this.SomethingChangedEvent?.Invoke(sender,e);
            }
        }

        private void OnLvw_SelectionChanged(object sender,SelectionChangedEventArgs e)
        {
            var _vm = (AttachmentList_VM)this.DataContext;

            // Clears SelectedFile when nothing is selected or the item is not an attachment, which
            // makes CanRemove false.
            if(lvw.SelectedIndex<0||lvw.SelectedItem==null||lvw.SelectedItem is Telbevex.Base.AttachmentFileObject==false)
            {
                _vm.SelectedFile=null;
                return;
            }
            else
            {
                _vm.SelectedFile=(Telbevex.Base.AttachmentFileObject)lvw.SelectedItem;
            }
        }


        private void lvw_DragOver(object sender, DragEventArgs e)
        {
            var _vm = (AttachmentList_VM)this.DataContext;
            // Drops are refused in read-only mode, and only file-drop data is accepted, shown as a
            // copy.
            if(_vm.CanEdit==false)
            {
                e.Effects= DragDropEffects.None;
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;
        }

        private void lvw_Drop(object sender, DragEventArgs e)
        {
            var _vm = (AttachmentList_VM)this.DataContext;
            if(_vm.CanEdit==false)
            {
                return;
            }

            // Every dropped path is added before the event is raised once; a drop without
            // file-drop data shows an error notification instead.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var filenames = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (filenames != null)
                {
                    foreach (var filename in filenames)
                    {
                        var fileObj= new AttachmentFileObject_FromFileSystem(filename,System.IO.Path.GetFileName(filename));
                        _files.Add(fileObj);
                    }

                    this.SomethingChangedEvent?.Invoke(sender, e);


                }
                return;
            }
            else
            {
                Display.Notify("Invalid dropped object", "Unable to determine what was dropped.", Display2.Category.Error);
                return;
            }
        }


    }
}
