/*
 * Custom-chrome window that exposes its icon, caption content, overlay visibility and progress
 * visibility as dependency properties. A reference-counted overlay is raised and lowered through
 * PushOverlay and PopOverlay. A change of window state adjusts the border for the maximized state
 * and announces CaptionButtonMargin through the window's own PropertyChanged event.
 */
using Material.Icons;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace CustomChromeLibrary
{
    public class CustomChromeWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Counts PushOverlay calls not yet matched by a PopOverlay.
        /// </summary>
        private int _overlayDepth;

        static CustomChromeWindow()
        {
            // Points WPF at the default style keyed by CustomChromeWindow instead of the plain
            // Window style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomChromeWindow),
                new FrameworkPropertyMetadata(typeof(CustomChromeWindow)));
        }

        /// <summary>
        /// With no kind set, the window shows the Apps icon.
        /// </summary>
        public static readonly DependencyProperty WindowIconKindProperty =
            DependencyProperty.Register("WindowIconKind",
            typeof(MaterialIconKind),
            typeof(CustomChromeWindow),
            new PropertyMetadata(MaterialIconKind.Apps));

        public MaterialIconKind WindowIconKind
        {
            get { return (MaterialIconKind)GetValue(WindowIconKindProperty); }
            set { SetValue(WindowIconKindProperty, value); }
        }


        public static readonly DependencyProperty WindowIconSourceProperty =
            DependencyProperty.Register("WindowIconSource",
            typeof(ImageSource),
            typeof(CustomChromeWindow),
            new PropertyMetadata(null));

        public ImageSource WindowIconSource
        {
            get { return (ImageSource)GetValue(WindowIconSourceProperty); }
            set { SetValue(WindowIconSourceProperty, value); }
        }

        public static readonly DependencyProperty CaptionContentProperty =
            DependencyProperty.Register("CaptionContent",
            typeof(object),
            typeof(CustomChromeWindow),
            new PropertyMetadata(null));

        public object CaptionContent
        {
            get { return GetValue(CaptionContentProperty); }
            set { SetValue(CaptionContentProperty, value); }
        }

        public static readonly DependencyProperty OverlayVisibilityProperty =
            DependencyProperty.Register("OverlayVisibility",
            typeof(Visibility),
            typeof(CustomChromeWindow),
            new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// If this is set directly, the next PushOverlay or PopOverlay that crosses zero overwrites
        /// it.
        /// </summary>
        public Visibility OverlayVisibility
        {
            get { return (Visibility)GetValue(OverlayVisibilityProperty); }
            set { SetValue(OverlayVisibilityProperty, value); }
        }

        /// <summary>
        /// Shows the window chrome's modal overlay. Ref-counted so nested dialogs keep it visible until
        /// the outermost one closes. Call before <see cref="Window.ShowDialog"/>.
        /// </summary>
        public void PushOverlay()
        {
            // The post-increment compares the old depth, so only the first push shows the overlay.
            // Example: two pushes leave depth 2. The first pop leaves 1 and the overlay stays
            // visible; the second pop reaches 0 and collapses it.
            if (_overlayDepth++ == 0)
                OverlayVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Releases one overlay reference; hides the overlay once the last one is released.
        /// </summary>
        public void PopOverlay()
        {
            // The > 0 guard makes an unmatched pop a no-op, so the depth never goes negative.
            if (_overlayDepth > 0 && --_overlayDepth == 0)
                OverlayVisibility = Visibility.Collapsed;
        }

        public static readonly DependencyProperty ProgressVisibilityProperty =
            DependencyProperty.Register("ProgressVisibility",
            typeof(Visibility),
            typeof(CustomChromeWindow),
            new PropertyMetadata(Visibility.Collapsed));

        public Visibility ProgressVisibility
        {
            get { return (Visibility)GetValue(ProgressVisibilityProperty); }
            set { SetValue(ProgressVisibilityProperty, value); }
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            // A maximized window gets a uniform 8-unit border; any other state resets it to zero.
            BorderThickness = WindowState == WindowState.Maximized ? new Thickness(8) : new Thickness();
            // CaptionButtonMargin is a computed CLR property, so its change has to be announced by
            // hand for bindings to re-read it.
            OnPropertyChanged("CaptionButtonMargin");
        }

        public Thickness CaptionButtonMargin
        {
            get
            {
                // Every side is zero, so the returned margin is the same in every window state.
                Thickness t = new Thickness();
                t.Top = 0;
                t.Right = 0;
                t.Bottom = 0;
                t.Left = 0;
                return t;
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Raised here only for CaptionButtonMargin; the dependency properties notify through WPF's
        /// property system instead.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion

    }
}
