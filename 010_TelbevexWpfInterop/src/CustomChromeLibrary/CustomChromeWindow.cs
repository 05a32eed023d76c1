/*
 * A window base class exposing dependency properties that a chrome template can bind to: an icon
 * kind or image source, and overlay and progress visibility, both collapsed by default. When the
 * window state changes, the border thickness is adjusted for maximizing and a change notification
 * is raised for CaptionButtonMargin, a plain CLR property. The window implements
 * INotifyPropertyChanged so that this property can notify bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Material.Icons;
using Material.Icons.WPF;
using System.Windows.Interop;
using System.ComponentModel;

namespace CustomChromeLibrary
{
    public class CustomChromeWindow : Window, INotifyPropertyChanged
    {
        public CustomChromeWindow()
        {
        }



        /// <summary>
        /// The default icon is the MaterialIconKind member with the numeric value 401.
        /// </summary>
        public static readonly DependencyProperty WindowIconKindProperty =
          DependencyProperty.Register("WindowIconKind", typeof(MaterialIconKind), typeof(CustomChromeWindow), new PropertyMetadata((MaterialIconKind)401));
    

        public MaterialIconKind WindowIconKind
        {
            get { return (MaterialIconKind)GetValue(WindowIconKindProperty); }
            set { SetValue(WindowIconKindProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so no image is set unless one is assigned.
        /// </summary>
        public static readonly DependencyProperty WindowIconSourceProperty =
           DependencyProperty.Register("WindowIconSource", typeof(ImageSource), typeof(CustomChromeWindow), new PropertyMetadata(null));

        public ImageSource WindowIconSource
        {
            get { return (ImageSource)GetValue(WindowIconSourceProperty); }
            set { SetValue(WindowIconSourceProperty, value); }
        }


        public static readonly DependencyProperty OverlayVisibilityProperty =
           DependencyProperty.Register("OverlayVisibility", typeof(Visibility), typeof(CustomChromeWindow), new PropertyMetadata(Visibility.Collapsed));

        public Visibility OverlayVisibility
        {
            get { return (Visibility)GetValue(OverlayVisibilityProperty); }
            set { SetValue(OverlayVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ProgressVisibilityProperty =
          DependencyProperty.Register("ProgressVisibility", typeof(Visibility), typeof(CustomChromeWindow), new PropertyMetadata(Visibility.Collapsed));

        public Visibility ProgressVisibility
        {
            get { return (Visibility)GetValue(ProgressVisibilityProperty); }
            set { SetValue(ProgressVisibilityProperty, value); }
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // A maximized window gets an 8-pixel border on every side and any other state gets
            // none, so restoring from maximized resets it to 0.
            BorderThickness = this.WindowState == WindowState.Maximized ? new Thickness(8, 8, 8, 8) : new Thickness(0, 0, 0, 0);
            // Bindings re-read CaptionButtonMargin after each state change, although its getter
            // returns zero thickness in every state.
            OnPropertyChanged("CaptionButtonMargin");

        }

        public Thickness CaptionButtonMargin
        {
            get
            {
                return new Thickness(0, 0, 0, 0);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check covers the case where no binding has subscribed yet.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }

}
