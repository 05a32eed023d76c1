/*
 * Code-behind for a XAML-defined control: it registers two bool dependency properties, read and
 * written through CLR wrappers over GetValue and SetValue.
 */
using System.Windows;
namespace Telbevex.Desktop.ActivityDetails.ActivityHistory;

/// <summary>
/// Attachment row with optional rename and delete buttons.
/// </summary>
public partial class AttachmentRow
{
    /// <summary>
    /// Defaults to false, so rename stays off unless a caller sets it.
    /// </summary>
    public static readonly DependencyProperty ShowRenameButtonProperty =
        DependencyProperty.Register(nameof(ShowRenameButton), typeof(bool), typeof(AttachmentRow),
            new PropertyMetadata(default(bool)));

    public bool ShowRenameButton
    {
        get => (bool)GetValue(ShowRenameButtonProperty);
        set => SetValue(ShowRenameButtonProperty, value);
    }

    /// <summary>
    /// Also defaults to false; no change callback is registered.
    /// </summary>
    public static readonly DependencyProperty ShowDeleteButtonProperty =
        DependencyProperty.Register(nameof(ShowDeleteButton), typeof(bool), typeof(AttachmentRow),
            new PropertyMetadata(default(bool)));

    public bool ShowDeleteButton
    {
        get => (bool)GetValue(ShowDeleteButtonProperty);
        set => SetValue(ShowDeleteButtonProperty, value);
    }
    public AttachmentRow()
    {
        InitializeComponent();
    }
}
