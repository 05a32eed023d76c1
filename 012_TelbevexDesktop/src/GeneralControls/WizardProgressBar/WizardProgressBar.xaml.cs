/*
 * A step-indicator control and the converters its template binds to. WizardProgressBar is an
 * ItemsControl whose Progress dependency property is clamped to 0–100 and whose default style is
 * looked up by its own type. IsLastItemConverter reports whether an item container is the last
 * one. IsProgressedConverter compares an item's position, as a percentage of the bar's item count,
 * with the progress value to show or collapse an element. BaseWizard_VM holds a progress number
 * that raises change notification and a fixed list of five step labels.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Telbevex.Base;
using Telbevex.WpfInterop;


namespace Telbevex.Desktop.GeneralControls.WizardProgressBar
    {
    //--------------------------------------------------------------------
    //
    //--------------------------------------------------------------------
    class BaseWizard_VM : Base_VM
        {
        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        int m_progress;
        public int Progress
            {
            get { return m_progress; }
            set
                {
                // Notification is raised on every set, even when the value is unchanged; unlike
                // the control's own Progress, no clamping happens here.
                m_progress = value;
                RaisePropertyChanged("Progress");
                }
            }

        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public ObservableCollection<string> Steps { get; set; }

        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public BaseWizard_VM()
            {
            this.Steps = new ObservableCollection<string>();

            // Labels are added in display order; with five steps, index 4 is the last.
            Steps.Add("WELCOME");
            Steps.Add("PROFILE");
            Steps.Add("CREDENTIALS");
            Steps.Add("GROUPS");
            Steps.Add("FINISHED");
            }
        }


    //--------------------------------------------------------------------
    //
    //--------------------------------------------------------------------
    public class IsLastItemConverter : IValueConverter
        {
        public object Convert(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
            // value is expected to be the ContentPresenter that wraps an item; the owning
            // ItemsControl and the item's index are found from it.
            ContentPresenter cp = value as ContentPresenter;
            ItemsControl itc = ItemsControl.ItemsControlFromItemContainer(cp);
            int index = itc.ItemContainerGenerator.IndexFromContainer(cp);
            int max = itc.Items.Count;

            // Example: with five items, index 4 gives true and indexes 0 to 3 give false.
            return index == max - 1;
            }

        public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
            // Only one-way binding is supported.
            throw new NotSupportedException();
            }
        }

    //--------------------------------------------------------------------
    //
    //--------------------------------------------------------------------
    public class IsProgressedConverter : IMultiValueConverter
        {
        public object Convert(object[] values, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
            // values[0] must be the item's ContentPresenter and values[1] an int progress;
            // anything else, such as DependencyProperty.UnsetValue before the bindings resolve,
            // hides the element.
            if (!(values[0] is ContentPresenter) || !(values[1] is int))
                {
                return Visibility.Collapsed;
                }

            // parameter must be text that Convert.ToBoolean accepts, such as True or False; True
            // measures the item's end position instead of its start by adding one to the index.
            bool b = System.Convert.ToBoolean(parameter.ToString());
            ContentPresenter cp = values[0] as ContentPresenter;
            int progress = (int)values[1];
            ItemsControl itc = ItemsControl.ItemsControlFromItemContainer(cp);
            int index = itc.ItemContainerGenerator.IndexFromContainer(cp);

            if (b)
                index += 1;

            // The percentage divides by the item count of the WizardProgressBar that templates the
            // host, not by itc's own count.
            var wpb = itc.TemplatedParent as WizardProgressBar;
            // Example: five items, index 2 and parameter False give (int)(2/5*100) = 40, visible
            // once progress exceeds 40; parameter True gives 60. The cast truncates, so index 1 of
            // 3 yields 33.
            if ((int)((double)(index) / (double)(wpb.Items.Count) * 100) < progress)
                return Visibility.Visible;

            return Visibility.Collapsed;
            }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                System.Globalization.CultureInfo culture)
            {
            throw new NotSupportedException();
            }
        }

    //--------------------------------------------------------------------
    //
    //--------------------------------------------------------------------
    public class WizardProgressBar : ItemsControl
        {
        /// <summary>
        /// Registered in the static constructor with default 0 and CoerceProgress as its coercion
        /// callback.
        /// </summary>
        public static DependencyProperty ProgressProperty;

        //----------------------------------------------------------------
        // Method CoerceProgress
        //----------------------------------------------------------------
        static object CoerceProgress(DependencyObject target, object value)
            {
            int progress = (int)value;

            // Values outside 0–100 are pinned to the nearest bound: -5 becomes 0 and 150 becomes
            // 100.
            if (progress < 0)
                progress = 0;
            else if (progress > 100)
                progress = 100;

            return progress;
            }

        //----------------------------------------------------------------
        // Ctor
        //----------------------------------------------------------------
        static WizardProgressBar()
            {
            WizardProgressBar.ProgressProperty =
                        DependencyProperty.Register("Progress", typeof(int),
                        typeof(WizardProgressBar), new FrameworkPropertyMetadata(0, null,
                        new CoerceValueCallback(WizardProgressBar.CoerceProgress)));

            // Makes WPF look up the control's default style by the WizardProgressBar type instead
            // of by ItemsControl's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardProgressBar),
                        new FrameworkPropertyMetadata(typeof(WizardProgressBar)));
            }

        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public WizardProgressBar()
            {
            }

        //----------------------------------------------------------------
        //
        //----------------------------------------------------------------
        public int Progress
            {
            // Goes through the dependency property, so set values pass through CoerceProgress and
            // reading returns the coerced value.
            set { SetValue(ProgressProperty, value); }
            get { return (int)GetValue(ProgressProperty); }
            }
        }
    }
