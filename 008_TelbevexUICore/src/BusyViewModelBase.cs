/*
 * Holds bindable busy and progress state for a view, and each field-backed property raises change
 * notifications through SetProperty. The two Update_Busy_Status overloads set several of these
 * properties in one call: IsBusy, IsProgressVisible and the inverse IsEnabled move together. The
 * overload chosen decides whether progress is indeterminate or counted.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.AE;
using Telbevex.L4.Toolbox.Telbevex;

namespace Telbevex.UI.Core
{
    public class BusyViewModelBase : ObservableObject, IProgressHost, IBusyHost
    {
        private string _title = null;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private bool _isEnabled = false;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        private bool _isBusy = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private string _progressHeader = "";
        public string ProgressHeader
        {
            get { return _progressHeader; }
            set { SetProperty(ref _progressHeader, value); }
        }
        private string _progressCaption = null;
        public string ProgressCaption
        {
            get { return _progressCaption; }
            set { SetProperty(ref _progressCaption, value); }
        }

        private int _progressIncrementalMaximum = 0;
        public int ProgressIncrementalMaximum
        {
            get { return _progressIncrementalMaximum; }
            set { SetProperty(ref _progressIncrementalMaximum, value); }
        }

        private int _progressIncrementalValue = 0;
        public int ProgressIncrementalValue
        {
            get { return _progressIncrementalValue; }
            set { SetProperty(ref _progressIncrementalValue, value); }
        }

        /// <summary>
        /// Starts as true, which matches what the caption-only overload sets.
        /// </summary>
        private bool _progressIsIndeterminate = true;
        public bool ProgressIsIndeterminate
        {
            get { return _progressIsIndeterminate; }
            set { SetProperty(ref _progressIsIndeterminate, value); }
        }

        private bool _isProgressVisible = false;
        public bool IsProgressVisible
        {
            get { return _isProgressVisible; }
            set { SetProperty(ref _isProgressVisible, value); }
        }
        /// <summary>
        /// This is a plain auto-property, so setting it raises no PropertyChanged, unlike the other
        /// properties.
        /// </summary>
        public bool ProgressHideBackgroudBrush { get; set; }

        /// <summary>
        /// The caption defaults to "", so a call with only isBusy clears any earlier caption.
        /// Passing null explicitly keeps the previous caption.
        /// </summary>
        public virtual void Update_Busy_Status(bool isBusy, string caption = "")
        {
            ProgressIsIndeterminate = true;
            if (caption!=null)
                ProgressCaption = caption;
            IsProgressVisible = isBusy;
            IsBusy = isBusy;
            IsEnabled = !isBusy;
        }
        /// <summary>
        /// This overload shows counted progress. For example, (true, "Loading", 3, 10) shows 3 of
        /// 10 with the caption "Loading". A null caption keeps the old text, and value is not
        /// checked against max.
        /// </summary>
        public virtual void Update_Busy_Status(bool isBusy, string caption, int value, int max)
        {
            ProgressIsIndeterminate = false;
            if (caption != null)
                ProgressCaption = caption;
            IsProgressVisible = isBusy;
            IsBusy = isBusy;
            IsEnabled = !isBusy;
            // The maximum is assigned before the value, so listeners see the new range first.
            ProgressIncrementalMaximum = max;
            ProgressIncrementalValue = value;
        }
    }
}
