/*
 * Modal picker for qualification types: Init fills the list box with the supplied types, and OK
 * copies the selected items into SelectedQualificationTypes and sets DialogResult to true. Cancel
 * sets it to false and leaves the property untouched, which is null unless an earlier OK set it.
 * Call Init before showing the window, and read the property only after a true result.
 */
using System.Collections.Generic;
using System.Windows;
using Telbevex.Base.Objects;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    /// <summary>
    /// Interaction logic for SelectQualificationTypesWindow.xaml
    /// </summary>
    public partial class SelectQualificationTypesWindow : CustomChromeLibrary.CustomChromeWindow
    {
        public SelectQualificationTypesWindow()
        {
            // The owner is taken from the application's main window before the XAML content is
            // built.
            this.Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        public List<UserQualificationType> SelectedQualificationTypes { get; private set; }

        public void Init(List<UserQualificationType> availableTypes)
        {
            lbQualTypes.ItemsSource = availableTypes;
        }

        private void OnOk_Click(object sender, RoutedEventArgs e)
        {
            SelectedQualificationTypes = new List<UserQualificationType>();
            foreach (var item in lbQualTypes.SelectedItems)
            {
                // Selected items that are not qualification types are skipped.
                if (item is UserQualificationType qt)
                    SelectedQualificationTypes.Add(qt);
            }
            DialogResult = true;
        }

        private void OnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
