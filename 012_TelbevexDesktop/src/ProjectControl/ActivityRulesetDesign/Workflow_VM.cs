/*
 * Holds the category chosen for a custom activity type and drives a view with one option each for
 * planned, recurring and ad hoc, plus the visibility of each option. Setting any option flag to
 * true moves SelectedCategory to that option's category, so controls bound to the flags keep the
 * category in step. Init takes the stored category, checks the matching option and, for any
 * category other than None, collapses the other two options so only the stored one stays shown.
 */
using static Telbevex.Base.Objects.ActivityRuleset;
using Telbevex.WpfInterop;
using System.Windows;


namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    /// <summary>
    /// View model for choosing the category (planned, recurring or ad hoc) of a custom activity type
    /// </summary>



    public class Workflow_VM : Base_VM
    {
        /// <summary>
        /// Init writes this field directly without a change notification; the flag setter it then
        /// calls raises one through SelectedCategory.
        /// </summary>
        private Category _selectedCategory;
        public Category SelectedCategory
        {
            get => _selectedCategory;

            set
            {
                _selectedCategory = value;
                RaisePropertyChanged(nameof(SelectedCategory)); // INPC update
            }
        }

        private bool _isPlannedChecked;
        public bool IsPlannedChecked
        {
            get => _isPlannedChecked;
            set
            {
                _isPlannedChecked = value;

                RaisePropertyChanged(nameof(IsPlannedChecked));

                // Only a true value changes the category; setting the flag to false leaves
                // SelectedCategory as it was, and the other two flags are not cleared here.
                if (value) SelectedCategory = Category.Planned;
            }
        }

        private bool _isRecurringChecked;
        public bool IsRecurringChecked
        {
            get => _isRecurringChecked;
            set
            {
                _isRecurringChecked = value;

                RaisePropertyChanged(nameof(IsRecurringChecked));

                if (value) SelectedCategory = Category.Recurring;
            }
        }

        private bool _isAdHocChecked;
        public bool IsAdHocChecked
        {
            get => _isAdHocChecked;
            set
            {
                _isAdHocChecked = value;

                RaisePropertyChanged(nameof(IsAdHocChecked));

                if (value) SelectedCategory = Category.AdHoc;
            }
        }

        /// <summary>
        /// Visibility fields start at the enum default, Visibility.Visible, so all three options
        /// show until Init collapses some.
        /// </summary>
        private Visibility _plannedVisibility;
        public Visibility PlannedVisibility
        {
            get => _plannedVisibility;
            set
            {
                _plannedVisibility = value;
                RaisePropertyChanged(nameof(PlannedVisibility));
            }
        }

        private Visibility _recurringVisibility;
        public Visibility RecurringVisibility
        {
            get => _recurringVisibility;
            set
            {
                _recurringVisibility = value;
                RaisePropertyChanged(nameof(RecurringVisibility));
            }
        }

        private Visibility _adHocVisibility;
        public Visibility AdHocVisibility
        {
            get => _adHocVisibility;
            set
            {
                _adHocVisibility = value;
                RaisePropertyChanged(nameof(AdHocVisibility));
            }
        }


        /// <summary>
        /// Example: Init(Category.Recurring) sets the field, then IsRecurringChecked = true sets
        /// SelectedCategory to Recurring again with a notification, and Planned and AdHoc are then
        /// collapsed; Init(Category.None) checks nothing and leaves all three visible.
        /// </summary>
        public void Init(Category cat)
        {

            _selectedCategory = cat;

            switch (cat)
            {
                case Category.Planned:
                    IsPlannedChecked = true;
                    break;
                case Category.Recurring:
                    IsRecurringChecked = true;
                    break;
                case Category.AdHoc:
                    IsAdHocChecked = true;
                    break;
                default:
                    break;
            }

            if (cat != Category.None)
            {
                // These tests read the flag fields rather than cat, so an option whose flag is
                // already true from an earlier set also stays visible.
                if (!_isPlannedChecked) PlannedVisibility = Visibility.Collapsed;
                if (!_isRecurringChecked) RecurringVisibility = Visibility.Collapsed;
                if (!_isAdHocChecked) AdHocVisibility = Visibility.Collapsed;
            }

        }


      
    }
}
