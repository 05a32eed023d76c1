/*
 * Window that hosts the photo capture view model and ties the view model's lifetime to its own.
 * When a CapturePhoto_VM becomes the DataContext, the window subscribes to its CloseThisWindow
 * event and closes when that event fires. On closing, it detaches its handlers and calls the view
 * model's Close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telbevex.Base.External;

namespace Telbevex.Desktop.GeneralControls.Attachments
{
    /// <summary>
    /// Interaction logic for CapturePhotoWindow.xaml
    /// </summary>
    public partial class CapturePhotoWindow : Window
    {
        public CapturePhotoWindow()
        {
            InitializeComponent();

            this.DataContextChanged += CapturePhotoWindow_DataContextChanged;
            this.Closing += CapturePhotoWindow_Closing;
        }

        private void CapturePhotoWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Closing -= CapturePhotoWindow_Closing;

            if (DataContext is CapturePhoto_VM vm)
            {
                // Unsubscribing before vm.Close keeps the CloseThisWindow event raised by Close
                // from calling this.Close again while the window is already closing.
                vm.CloseThisWindow -= Vm_CloseThisWindow;
                vm.Close();
            }
        }

        private void CapturePhotoWindow_DataContextChanged(object? sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is not CapturePhoto_VM vm)
                return;

            vm.CloseThisWindow += Vm_CloseThisWindow;
        }

        private void Vm_CloseThisWindow(object? sender, EventArgs e)
        {
            this.Close();
        }
    }
}
