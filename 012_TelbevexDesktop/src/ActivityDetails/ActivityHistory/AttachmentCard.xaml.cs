/*
 * Code-behind for a WPF user control with three boolean dependency properties, ShowRenameButton,
 * ShowDeleteButton and ShowMetadata, each false by default, that the control's markup or its host
 * can bind to. The constructor only loads the XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telbevex.Desktop.ActivityDetails.ActivityHistory
{
    public partial class AttachmentCard : UserControl
    {
        /// <summary>
        /// Because these are dependency properties, a parent can set them through bindings or
        /// styles. The CLR wrappers must only call GetValue and SetValue, since WPF sets bound
        /// values directly and skips the wrappers.
        /// </summary>
        public static readonly DependencyProperty ShowRenameButtonProperty =
            DependencyProperty.Register(
                nameof(ShowRenameButton),
                typeof(bool),
                typeof(AttachmentCard),
                new PropertyMetadata(false));

        public bool ShowRenameButton
        {
            get => (bool)GetValue(ShowRenameButtonProperty);
            set => SetValue(ShowRenameButtonProperty, value);
        }

        public static readonly DependencyProperty ShowDeleteButtonProperty =
            DependencyProperty.Register(
                nameof(ShowDeleteButton),
                typeof(bool),
                typeof(AttachmentCard),
                new PropertyMetadata(false));

        public bool ShowDeleteButton
        {
            get => (bool)GetValue(ShowDeleteButtonProperty);
            set => SetValue(ShowDeleteButtonProperty, value);
        }

        public static readonly DependencyProperty ShowMetadataProperty =
            DependencyProperty.Register(
                nameof(ShowMetadata),
                typeof(bool),
                typeof(AttachmentCard),
                new PropertyMetadata(false));

        public bool ShowMetadata
        {
            get => (bool)GetValue(ShowMetadataProperty);
            set => SetValue(ShowMetadataProperty, value);
        }

        public AttachmentCard()
        {
            InitializeComponent();
        }
    }
}
