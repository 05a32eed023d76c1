/*
 * Shows a coloured notification card that removes itself. Init fills in the text, picks a
 * background by category and starts a 6000 ms timer. When that timer fires, a second 2200 ms timer
 * starts and the fade-out runs on the UI thread. When the second one fires, the control takes
 * itself out of the main window's notification panel and drops both timers. The card therefore
 * starts fading after 6 s and is gone about 8.2 s after Init.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telbevex.WpfInterop;
using Timer = System.Timers.Timer;

namespace Telbevex.Desktop
{
    /// <summary>
    /// Interaction logic for AppNotification.xaml
    /// </summary>
    public partial class AppNotification : UserControl, IDisposable
    {
        /// <summary>
        /// Both timers raise Elapsed on thread-pool threads, so each UI change they cause is sent
        /// through the application dispatcher.
        /// </summary>
        private Timer? _timer1 = null,
                          _timer2 = null;

        public AppNotification()
        {
            InitializeComponent();
        }

        public void Init(string caption,string content, Display2.Category category)
        {
            lblCaption.Content = caption;
            txtContent.Text = content;
            switch (category)
            {
                case Display2.Category.Info: Background = new SolidColorBrush(Colors.DarkGreen); break;
                case Display2.Category.Success: Background = new SolidColorBrush(Colors.DarkBlue); break;
                // Any category other than the four named ones gets dark grey; where the default
                // label sits among the cases does not affect matching.
                default: Background = new SolidColorBrush(Colors.DarkGray); break;
                case Display2.Category.Error: Background = new SolidColorBrush(Colors.DarkRed); break;
                case Display2.Category.FunctionalityMissing: Background = new SolidColorBrush(Colors.DarkOrange); break;
            }
            _timer1 = new Timer();
            _timer1.Interval = 6000;
            _timer1.Elapsed += OnTimer1_Elapsed;
            _timer1.Start();
        }

        private void Fade()
        {
            Display2.AnimateOpacity(this,1,0,2);
        }

        private void Remove()
        {
            if (Application.Current.MainWindow is not MainDesktopWindow app) return;
            app.spNotifications.Children.Remove(this);
            _timer1?.Dispose();
            _timer1 = default;
            _timer2?.Dispose();
            _timer2 = default;
        }

        private void OnTimer1_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // The second timer starts before this one is disposed. Disposing the sender then stops
            // the 6000 ms timer from firing again, since AutoReset defaults to true.
            _timer2 = new Timer();
            _timer2.Interval = 2200;
            if(_timer2 is not null) _timer2.Elapsed += OnTimer2_Elapsed;
            _timer2?.Start();
            ((Timer)sender!).Dispose();
            _timer1 = default;
            // Application.Current can be null during shutdown, and the fade is then skipped.
            if(Application.Current is null) return;
            Application.Current.Dispatcher.Invoke(new Display2.delEmpty(Fade));
            return;
        }

        private void OnTimer2_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            ((Timer)sender!).Dispose();
            _timer2 = default;
            if(Application.Current is null) return;
            Application.Current.Dispatcher.Invoke(new Display2.delEmpty(Remove));
            return;
        }

        void IDisposable.Dispose()
        {
            _timer1?.Dispose();
            _timer2?.Dispose();
        }
    }
}
