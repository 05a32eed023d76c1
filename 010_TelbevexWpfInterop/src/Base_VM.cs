/*
 * A base view-model for WPF that raises PropertyChanged for its title, enabled flag and progress
 * overlay state, so bound views can show a busy indicator. The two Update_Busy_Status overloads
 * set these values together: indeterminate or determinate mode, the caption when one is given, the
 * overlay visibility, IsBusy, and IsEnabled as the inverse of IsBusy. IsBusy and IsEnabled raise a
 * notification only when their value changes; the other setters raise one on every assignment.
 * RefreshClicked is an empty virtual hook that subclasses can override.
 */
using System.ComponentModel;
using Telbevex.Base;
using Telbevex.Base.Cache;
using Telbevex.Base.Domain;
using Telbevex.Base.Objects;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

using System.Windows.Interop;
using System.Windows.Threading;
using System.Text.Json;

namespace Telbevex.WpfInterop
{
    public class Base_VM : INotifyPropertyChanged
    {
        private string _Title;
        public event PropertyChangedEventHandler PropertyChanged;

        public System.Windows.Media.SolidColorBrush LayerColor
        {
            // Each get returns the shared predefined DodgerBlue brush, so no change notification
            // is ever needed for this property.
            get { return System.Windows.Media.Brushes.DodgerBlue; }
        }
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// An auto-property with no PropertyChanged, so bindings see a new value only when they
        /// re-read it, not when it is set.
        /// </summary>
        public bool ProgressHideBackgroudBrush { get; set; }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                // The equality guard keeps repeated Update_Busy_Status calls with the same state
                // from raising redundant notifications.
                if (value != _IsEnabled)
                {
                    _IsEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        private string _ProgressHeader;
        public string ProgressHeader
        {
            get { return _ProgressHeader; }
            set
            {
                _ProgressHeader = value;
                RaisePropertyChanged("ProgressHeader");
            }
        }

        private string _ProgressCaption;
        public string ProgressCaption
        {
            get { return _ProgressCaption; }
            set
            {
                _ProgressCaption = value;
                RaisePropertyChanged("ProgressCaption");
            }
        }

        private int _ProgressIncrementalMaximum;
        public int ProgressIncrementalMaximum
        {
            get { return _ProgressIncrementalMaximum; }
            set
            {
                _ProgressIncrementalMaximum = value;
                RaisePropertyChanged("ProgressIncrementalMaximum");
            }
        }

        private int _ProgressIncrementalValue;
        public int ProgressIncrementalValue
        {
            get { return _ProgressIncrementalValue; }
            set
            {
                _ProgressIncrementalValue = value;
                RaisePropertyChanged("ProgressIncrementalValue");
            }
        }

        /// <summary>
        /// Starts indeterminate, which matches the mode the one-argument busy overload selects.
        /// </summary>
        private bool _ProgressIsIndeterminate = true;
        public bool ProgressIsIndeterminate
        {
            get { return _ProgressIsIndeterminate; }
            set
            {
                _ProgressIsIndeterminate = value;
                RaisePropertyChanged("ProgressIsIndeterminate");
            }
        }

        /// <summary>
        /// The overlay stays hidden until a busy update sets it to Visible.
        /// </summary>
        private Visibility _ProgressVisibility = Visibility.Collapsed;
        public Visibility ProgressVisibility
        {
            get { return _ProgressVisibility; }
            set
            {
                _ProgressVisibility = value;
                RaisePropertyChanged("ProgressVisibility");
            }
        }

        protected void RaisePropertyChanged(string propName)
        {
            // The event field is null when nothing has subscribed, so returning here avoids a
            // NullReferenceException.
            if (PropertyChanged == null)
            {
                return;

            }

            PropertyChanged(this, new PropertyChangedEventArgs(propName));

        }

        private bool _IsBusy;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                if (value != _IsBusy)
                {
                    _IsBusy = value;
                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        public virtual void Update_Busy_Status(bool isBusy, string caption = "")
        {
            ProgressIsIndeterminate = true;

            // Only null leaves the caption alone; the default empty string clears it, so
            // Update_Busy_Status(false) blanks any earlier caption.
            if (caption != null)
                ProgressCaption = caption;

            if (isBusy)
                ProgressVisibility = System.Windows.Visibility.Visible;
            else
                ProgressVisibility = System.Windows.Visibility.Collapsed;

            IsBusy = isBusy;
            IsEnabled = !isBusy;
        }
        public virtual void Update_Busy_Status(bool isBusy, string caption, int value, int max)
        {
            // Determinate mode: for example, value 3 and max 10 set ProgressIncrementalValue to 3
            // and ProgressIncrementalMaximum to 10.
            ProgressIsIndeterminate = false;

            if (caption != null)
                ProgressCaption = caption;

            if (isBusy)
                ProgressVisibility = System.Windows.Visibility.Visible;
            else
                ProgressVisibility = System.Windows.Visibility.Collapsed;

            IsBusy = isBusy;
            IsEnabled = !isBusy;
            // The maximum is raised before the value, so a bound RangeBase already has its new
            // upper bound when it coerces the new value.
            ProgressIncrementalMaximum = max;
            ProgressIncrementalValue = value;
        }
        public virtual void RefreshClicked()
        {

        }
    }

}
