/*
 * Base view model that publishes title, enabled, busy and progress state to WPF bindings through
 * PropertyChanged. Each notifying setter raises the event by literal name through
 * RaisePropertyChanged. The two Update_Busy_Status overloads set the progress and busy properties
 * together: one shows an indeterminate indicator, the other shows a value out of a maximum.
 * Setting ProgressVisibility also keeps IsProgressVisible in step.
 */
using Telbevex.L4.Toolbox.Core;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;


namespace Telbevex.WpfInterop
{
    public class Base_VM : INotifyPropertyChanged, IProgressHost, IBusyHost
    {
        public event PropertyChangedEventHandler PropertyChanged;
        #region VisualInterface
        public SolidColorBrush LayerColor { get { return Brushes.DodgerBlue; } }

        private string _Title;
        public string Title { get { return _Title; } set { _Title = value; RaisePropertyChanged("Title"); } }

        private bool _IsEnabled;
        /// <summary>
        /// Only IsEnabled, IsBusy and IsProgressVisible skip notification when the value is
        /// unchanged; the other setters raise on every assignment. IsEnabled starts false.
        /// </summary>
        public bool IsEnabled { get { return _IsEnabled; } set { if (value != _IsEnabled) { _IsEnabled = value; RaisePropertyChanged("IsEnabled"); } } }

        /// <summary>
        /// A plain auto-property, so changing it raises no PropertyChanged.
        /// </summary>
        public bool ProgressHideBackgroudBrush { get; set; }

        private string _ProgressHeader;
        public string ProgressHeader { get { return _ProgressHeader; } set { _ProgressHeader = value; RaisePropertyChanged("ProgressHeader"); } }

        private string _ProgressCaption;
        public string ProgressCaption { get { return _ProgressCaption; } set { _ProgressCaption = value; RaisePropertyChanged("ProgressCaption"); } }

        private int _ProgressIncrementalMaximum;
        public int ProgressIncrementalMaximum { get { return _ProgressIncrementalMaximum; } set { _ProgressIncrementalMaximum = value; RaisePropertyChanged("ProgressIncrementalMaximum"); } }

        private int _ProgressIncrementalValue;
        public int ProgressIncrementalValue { get { return _ProgressIncrementalValue; } set { _ProgressIncrementalValue = value; RaisePropertyChanged("ProgressIncrementalValue"); } }

        private bool _ProgressIsIndeterminate = true;
        public bool ProgressIsIndeterminate { get { return _ProgressIsIndeterminate; } set { _ProgressIsIndeterminate = value; RaisePropertyChanged("ProgressIsIndeterminate"); } }


        private Visibility _ProgressVisibility = Visibility.Collapsed;
        /// <summary>
        /// Visible maps IsProgressVisible to true; Collapsed or Hidden map it to false.
        /// </summary>
        public Visibility ProgressVisibility { get { return _ProgressVisibility; } set { _ProgressVisibility = value; RaisePropertyChanged("ProgressVisibility"); IsProgressVisible = (value == Visibility.Visible); } }

        private bool _IsProgressVisible;
        public bool IsProgressVisible { get { return _IsProgressVisible; } private set { if (value != _IsProgressVisible) { _IsProgressVisible = value; RaisePropertyChanged("IsProgressVisible"); } } }

        /// <summary>
        /// With no argument, CallerMemberName fills in the calling member's name; the properties
        /// here pass the name explicitly. Returns without doing anything when no handler is
        /// attached.
        /// </summary>
        protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
        {
            if (this.PropertyChanged == null) { return; }
            this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


        private bool _IsBusy;
        public bool IsBusy { get { return _IsBusy; } set { if (value != _IsBusy) { _IsBusy = value; RaisePropertyChanged("IsBusy"); } } }

        #endregion

        #region Busy_Service
        /// <summary>
        /// caption defaults to an empty string, which clears the caption; passing null leaves the
        /// current caption in place. Busy shows the indicator and disables the view; not busy hides
        /// it and re-enables the view.
        /// </summary>
        public virtual void Update_Busy_Status(bool isBusy, string caption= "")
        {
            ProgressIsIndeterminate = true;
            if (caption != null)
                ProgressCaption = caption;

            if (isBusy)
                ProgressVisibility = Visibility.Visible;
            else
                ProgressVisibility = Visibility.Collapsed;

            IsBusy = isBusy;
            IsEnabled = !isBusy;
        }

        /// <summary>
        /// Example: (true, "Loading", 3, 10) turns off indeterminate mode, shows the indicator,
        /// sets IsBusy true and IsEnabled false, then sets the maximum to 10 and the value to 3.
        /// </summary>
        public virtual void Update_Busy_Status(bool isBusy, string caption, int value, int max)
        {
            ProgressIsIndeterminate = false;
            if (caption != null)
                ProgressCaption = caption;

            if (isBusy)
                ProgressVisibility = Visibility.Visible;
            else
                ProgressVisibility = Visibility.Collapsed;

            IsBusy = isBusy;
            IsEnabled = !isBusy;
            // The maximum is assigned before the value, so listeners see the new range before the
            // new position.
            ProgressIncrementalMaximum = max;
            ProgressIncrementalValue = value;
        }
        #endregion


        #region ViewHandler

        public virtual void RefreshClicked()
        {
        }
        #endregion

    }
}
